// Stands in for Android.Locations.Location.DistanceBetween: the distance on the WGS84 ellipsoid by
// Vincenty's inverse formula (T. Vincenty, 1975; NOAA "Inverse Formula", section 4), as Android computes it.
using System;

namespace Android.Locations
{
    /// <summary>
    /// Android's Location also holds a fix's latitude, longitude, time and provider, but this stub
    /// class has only the static DistanceBetween.
    /// </summary>
    public class Location : Java.Lang.Object
    {
        /// <summary>results[0] = metres; results[1], results[2] = initial and final bearing in degrees, when there is room.</summary>
        public static void DistanceBetween(double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
        {
            if (results == null || results.Length < 1)
                throw new ArgumentException("results is null or has length < 1");

            const double a = 6378137.0;            // WGS84 semi-major axis
            const double b = 6356752.3142;         // WGS84 semi-minor axis
            const double f = (a - b) / a;
            double aSqMinusBSqOverBSq = (a * a - b * b) / (b * b);

            double L = ToRadians(endLongitude - startLongitude);
            double U1 = Math.Atan((1.0 - f) * Math.Tan(ToRadians(startLatitude)));
            double U2 = Math.Atan((1.0 - f) * Math.Tan(ToRadians(endLatitude)));
            double sinU1 = Math.Sin(U1), cosU1 = Math.Cos(U1);
            double sinU2 = Math.Sin(U2), cosU2 = Math.Cos(U2);

            double lambda = L;
            double sigma = 0, sinSigma = 0, cosSigma = 0, cosSqAlpha = 0, cos2SM = 0;
            double sinLambda = 0, cosLambda = 0;
            double A = 0, B = 0;

            for (int i = 0; i < 20; i++)
            {
                double lambdaOld = lambda;
                sinLambda = Math.Sin(lambda);
                cosLambda = Math.Cos(lambda);
                double t1 = cosU2 * sinLambda;
                double t2 = cosU1 * sinU2 - sinU1 * cosU2 * cosLambda;
                sinSigma = Math.Sqrt(t1 * t1 + t2 * t2);
                cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
                sigma = Math.Atan2(sinSigma, cosSigma);
                double sinAlpha = sinSigma == 0 ? 0.0 : cosU1 * cosU2 * sinLambda / sinSigma;
                cosSqAlpha = 1.0 - sinAlpha * sinAlpha;
                cos2SM = cosSqAlpha == 0 ? 0.0 : cosSigma - 2.0 * sinU1 * sinU2 / cosSqAlpha;

                double uSquared = cosSqAlpha * aSqMinusBSqOverBSq;
                A = 1 + uSquared / 16384.0 * (4096.0 + uSquared * (-768 + uSquared * (320.0 - 175.0 * uSquared)));
                B = uSquared / 1024.0 * (256.0 + uSquared * (-128.0 + uSquared * (74.0 - 47.0 * uSquared)));
                double C = f / 16.0 * cosSqAlpha * (4.0 + f * (4.0 - 3.0 * cosSqAlpha));
                lambda = L + (1.0 - C) * f * sinAlpha
                    * (sigma + C * sinSigma * (cos2SM + C * cosSigma * (-1.0 + 2.0 * cos2SM * cos2SM)));

                if (lambda != 0 && Math.Abs((lambda - lambdaOld) / lambda) < 1.0e-12)
                    break;
            }

            double deltaSigma = B * sinSigma * (cos2SM + B / 4.0
                * (cosSigma * (-1.0 + 2.0 * cos2SM * cos2SM)
                   - B / 6.0 * cos2SM * (-3.0 + 4.0 * sinSigma * sinSigma) * (-3.0 + 4.0 * cos2SM * cos2SM)));

            results[0] = (float)(b * A * (sigma - deltaSigma));
            if (results.Length > 1)
            {
                results[1] = (float)ToDegrees(Math.Atan2(cosU2 * sinLambda, cosU1 * sinU2 - sinU1 * cosU2 * cosLambda));
                if (results.Length > 2)
                    results[2] = (float)ToDegrees(Math.Atan2(cosU1 * sinLambda, -sinU1 * cosU2 + cosU1 * sinU2 * cosLambda));
            }
        }

        static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
    }
}
