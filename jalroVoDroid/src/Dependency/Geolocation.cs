/*
 * Computes the distance between two latitude/longitude points with Android's
 * Location.DistanceBetween, which writes the result in meters into the first array slot; that
 * float is returned widened to double.
 */
using Android.Locations;
using _jalroVo.Dependency;

[assembly: Xamarin.Forms.Dependency(typeof(_jalroVo.Droid.Dependency.Geolocation))]

namespace _jalroVo.Droid.Dependency
{
    public class Geolocation : IGeolocation
    {
        public double Distance(double lat_1, double lon_1, double lat_2, double lon_2)
        {
            float[] result = new float[1];
            Location.DistanceBetween(lat_1, lon_1, lat_2, lon_2, result);
            return result[0];
        }
    }
}
