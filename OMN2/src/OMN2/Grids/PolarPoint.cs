/*
 * A point on a plane given either by x and y or by a radius and an angle in radians, plus the
 * degree and radian conversions the grid code shares.
 */
using System;

namespace OMN2.Grids
{
    public class PolarPoint
    {
        public enum PointRepresentation { Rectangular, Polar }

        readonly double x;
        readonly double y;

        public PolarPoint(double aX, double aY)
            : this(aX, aY, PointRepresentation.Rectangular) { }

        /// <summary>
        /// With Polar, the first value is the radius and the second the angle in radians from the
        /// x axis.
        /// </summary>
        public PolarPoint(double aFirst, double aSecond, PointRepresentation aRepresentation)
        {
            if (aRepresentation == PointRepresentation.Polar)
            {
                x = aFirst * Math.Cos(aSecond);
                y = aFirst * Math.Sin(aSecond);
            }
            else
            {
                x = aFirst;
                y = aSecond;
            }
        }

        public Point RectangularPoint()
        {
            return new Point((int)x, (int)y);
        }

        public static double Radian2Degree(double aRadians)
        {
            return GPs.GridUtils.RadToDegre(aRadians);
        }

        public static double Degree2Radian(double aDegrees)
        {
            return GPs.GridUtils.DegreeToRad(aDegrees);
        }
    }
}
