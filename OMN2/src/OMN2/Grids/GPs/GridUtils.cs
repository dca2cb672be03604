/*
 * Converts angles between radians and degrees; the overloads fold minutes and seconds into
 * fractional degrees before scaling, so 10 degrees 30 minutes becomes 10.5 degrees, about 0.18326
 * radians.
 */
using System;

namespace OMN2.Grids.GPs
{
    public static class GridUtils
    {
        public static double RadToDegre(double r)
        {
            return 180 * r / Math.PI;
        }

        public static double DegreeToRad(double deg)
        {
            return deg * Math.PI / 180;
        }

        public static double DegreeToRad(double deg, double min)
        {
            return DegreeToRad(deg + min / 60);
        }

        public static double DegreeToRad(double deg, double min, double seg)
        {
            return DegreeToRad(deg, min + seg / 60);
        }

    }
}
