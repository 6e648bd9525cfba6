using System;
using System.Collections.Generic;
using Xamarin.Forms.GoogleMaps;

namespace _jalroVo
{
    /// <summary>
    ///     Set of tools to perform some geospatial calculations
    /// </summary>
    public static class GeoUtils
    {
        /// <summary>
        /// Mean Earth radius in metres, so areas come out in square metres.
        /// </summary>
        private const double EARTH_RADIUS = 6371009;//metri

        /// <summary>
        /// Converte un angolo da gradi a radianti
        /// </summary>
        private static double ToRadians(double input)
        {
            // For example, 90 gives π/2.
            return (input / 180) * Math.PI;
        }

        /// <summary>
        /// Returns the area of a closed path on Earth.
        /// </summary>
        /// <param name="path">A closed path.</param>
        /// <returns>The path's area in square meters.</returns>
        public static double ComputeArea(IList<Position> path)
        {
            // The sign depends on winding direction; the absolute value makes clockwise and
            // counter-clockwise rings give the same area.
            return Math.Abs(ComputeSignedArea(path, EARTH_RADIUS));
        }

        /// <summary>
        /// Returns the signed area of a closed path on a sphere of given radius.
        /// The computed area uses the same units as the radius squared.
        /// </summary>
        private static double ComputeSignedArea(IList<Position> path, double radius)
        {
            int size = path.Count;
            // Fewer than three vertices enclose no area.
            if (size < 3) { return 0; }
            double total = 0;

            // Starting from the last vertex closes the ring, so the path does not need to repeat
            // its first point at the end.
            Position prev = path[size - 1];
            // tan of half the colatitude, the form PolarTriangleArea expects.
            double prevTanLat = Math.Tan((Math.PI / 2 - ToRadians(prev.Latitude)) / 2);
            double prevLng = ToRadians(prev.Longitude);

            // For each edge, accumulate the signed area of the triangle formed by the North Pole
            // and that edge ("polar triangle").
            foreach (var point in path)
            {
                double tanLat = Math.Tan((Math.PI / 2 - ToRadians(point.Latitude)) / 2);
                double lng = ToRadians(point.Longitude);
                // Edges are taken from the previous vertex to the current one, so every edge
                // including last-to-first is counted exactly once.
                total += PolarTriangleArea(tanLat, lng, prevTanLat, prevLng);
                prevTanLat = tanLat;
                prevLng = lng;
            }
            // The sum is the area on a unit sphere; multiplying by r² converts it to square
            // metres.
            return total * (radius * radius);
        }

        /// <summary>
        /// Returns the signed area of a triangle which has North Pole as a vertex.
        /// </summary>
        private static double PolarTriangleArea(double tan1, double lng1, double tan2, double lng2)
        {
            double deltaLng = lng1 - lng2;
            double t = tan1 * tan2;
            // Atan2 keeps the correct sign and quadrant even when the denominator is near zero or
            // negative.
            return 2 * Math.Atan2(t * Math.Sin(deltaLng), 1 + t * Math.Cos(deltaLng));
        }
    }
}
