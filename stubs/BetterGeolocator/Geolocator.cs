// Stands in for BetterGeolocator (a location fix on iOS; the app calls it only when
// Device.RuntimePlatform is iOS). The fix comes from the device: DeviceState.Location, set with
// DeviceState.SetLocation; none means no location provider.
using System;
using System.Threading.Tasks;

namespace BetterGeolocator
{
    public static class DeviceState
    {
        public static Coordinate Location { get; private set; }
        public static DateTimeOffset? LocationTime { get; private set; }

        public static void SetLocation(double latitude, double longitude, double accuracy, double? altitude = null)
        {
            Location = new Coordinate(latitude, longitude, accuracy, altitude);
            LocationTime = DateTimeOffset.Now;
        }

        public static void ClearLocation()
        {
            Location = null;
            LocationTime = null;
        }
    }

    public enum GeolocationStatus { Success, ProviderNotAvailable, Timeout }

    public sealed class Coordinate
    {
        public Coordinate(double latitude, double longitude, double accuracy, double? altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Accuracy = accuracy;
            Altitude = altitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        /// <summary>Radius of uncertainty in metres.</summary>
        public double Accuracy { get; }
        public double? Altitude { get; }
    }

    public sealed class Geolocation
    {
        internal Geolocation(GeolocationStatus status, Coordinate coordinate, DateTimeOffset? updateDateTime)
        {
            Status = status;
            Coordinate = coordinate;
            UpdateDateTime = updateDateTime;
        }

        public GeolocationStatus Status { get; }
        public Coordinate Coordinate { get; }
        public DateTimeOffset? UpdateDateTime { get; }

        public bool IsLocationAvailable() => Coordinate != null;
    }

    public class Geolocator
    {
        /// <summary>
        /// The device's fix when its accuracy is within doNotUseLaterThanMeters (Success); a worse fix
        /// gives Timeout and no fix ProviderNotAvailable, both without a coordinate.
        /// </summary>
        public Task<Geolocation> GetLocation(TimeSpan timeout, double doNotUseLaterThanMeters)
        {
            var fix = DeviceState.Location;
            if (fix == null)
                return Task.FromResult(new Geolocation(GeolocationStatus.ProviderNotAvailable, null, null));
            if (fix.Accuracy > doNotUseLaterThanMeters)
                return Task.FromResult(new Geolocation(GeolocationStatus.Timeout, null, null));
            return Task.FromResult(new Geolocation(GeolocationStatus.Success, fix, DeviceState.LocationTime));
        }
    }
}
