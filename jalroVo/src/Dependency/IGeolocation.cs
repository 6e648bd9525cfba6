/*
 * Platform service returning the distance between two latitude/longitude points.
 */
namespace _jalroVo.Dependency
{
    public interface IGeolocation
    {
        double Distance(double lat_1, double lon_1, double lat_2, double lon_2);
    }
}
