/*
 * UTM on the WGS84 ellipsoid: the central meridian of a zone and the inverse projection from
 * easting/northing to latitude/longitude. Angles are in radians. TransformIGN does the forward way.
 */
namespace OMN2.Grids.GPs
{
    class TransformUtm : TransformMath
    {
        const double a = 6378137.0;
        const double e2 = 0.00669437999014;
        const double k0 = 0.9996;
        const double FalseEasting = 500000.0;
        const double FalseNorthingSouth = 10000000.0;

        public static double UTMCentralMeridian(int zone)
        {
            return GridUtils.DegreeToRad(zone * 6 - 183);
        }

        public static void ToWsg84(out double phi, out double lambda, double east, double north, int zone, bool isNorth)
        {
            double ep2 = e2 / (1 - e2);
            double e1 = (1 - sqrt(1 - e2)) / (1 + sqrt(1 - e2));
            double m = (isNorth ? north : north - FalseNorthingSouth) / k0;
            double mu = m / (a * (1 - e2 / 4 - 3 * pow2(e2) / 64 - 5 * pow3(e2) / 256));

            double phi1 = mu + (3 * e1 / 2 - 27 * pow3(e1) / 32) * sin(2 * mu)
                          + (21 * pow2(e1) / 16 - 55 * pow4(e1) / 32) * sin(4 * mu)
                          + 151 * pow3(e1) / 96 * sin(6 * mu)
                          + 1097 * pow4(e1) / 512 * sin(8 * mu);

            double c1 = ep2 * pow2(cos(phi1));
            double t1 = pow2(tan(phi1));
            double n1 = a / sqrt(1 - e2 * pow2(sin(phi1)));
            double r1 = a * (1 - e2) / pow(1 - e2 * pow2(sin(phi1)), 1.5);
            double d = (east - FalseEasting) / (n1 * k0);

            phi = phi1 - n1 * tan(phi1) / r1 * (pow2(d) / 2
                  - (5 + 3 * t1 + 10 * c1 - 4 * pow2(c1) - 9 * ep2) * pow4(d) / 24
                  + (61 + 90 * t1 + 298 * c1 + 45 * pow2(t1) - 252 * ep2 - 3 * pow2(c1)) * pow6(d) / 720);
            lambda = UTMCentralMeridian(zone) + (d - (1 + 2 * t1 + c1) * pow3(d) / 6
                     + (5 - 2 * c1 + 28 * t1 - 3 * pow2(c1) + 8 * ep2 + 24 * pow2(t1)) * pow5(d) / 120) / cos(phi1);
        }
    }
}
