// Stands in for Xam.Plugin.ExternalMaps: NavigateTo hands the route to the phone's maps app, which here
// means recording it in DeviceState.Asked, e.g. "navigate 45.07,7.68 Default Vigna".
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.ExternalMaps.Abstractions;

namespace Plugin.ExternalMaps
{
    public static class CrossExternalMaps
    {
        public static ExternalMapsImplementation Current { get; } = new ExternalMapsImplementation();
    }

    public class ExternalMapsImplementation
    {
        public Task<bool> NavigateTo(string name, double latitude, double longitude, NavigationType navigationType = NavigationType.Default)
        {
            lock (DeviceState.Asked)
                DeviceState.Asked.Add(string.Format(CultureInfo.InvariantCulture, "navigate {0},{1} {2} {3}", latitude, longitude, navigationType, name));
            return Task.FromResult(true);
        }
    }

    public static class DeviceState
    {
        // The routes the app asked the maps app for, oldest first.
        public static List<string> Asked { get; } = new List<string>();
    }
}

namespace Plugin.ExternalMaps.Abstractions
{
    public enum NavigationType { Default, Walking, Driving }
}
