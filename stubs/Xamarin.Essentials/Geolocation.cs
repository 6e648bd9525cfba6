// Stands in for Xamarin.Essentials' Location, GeolocationRequest and Geolocation: the position is the
// phone's current GPS fix (DeviceState.Location), null when it has none; without the location
// permission the call fails, as on Android.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
            : this(latitude, longitude, DateTimeOffset.UtcNow)
        {
        }

        public Location(double latitude, double longitude, DateTimeOffset timestamp)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = timestamp;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
    }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// The request's accuracy and timeout are ignored, unlike Xamarin.Essentials, which waits
        /// up to the timeout for a fix; a denied permission there throws PermissionException, a
        /// subclass of UnauthorizedAccessException, and the fix keeps its own timestamp rather than
        /// the call's.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            if (!DeviceState.PermissionsGranted)
                throw new UnauthorizedAccessException("The location permission was not granted.");
            var fix = DeviceState.Location;
            if (fix == null)
                return Task.FromResult<Location>(null);
            return Task.FromResult(new Location(fix.Latitude, fix.Longitude, DateTimeOffset.UtcNow) { Accuracy = fix.Accuracy, Altitude = fix.Altitude });
        }
    }
}
