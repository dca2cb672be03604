/*
 * Turns raw values into display text, choosing metric or imperial units from the distance and
 * height flags in StaticSettings. Distance takes metres, Area square metres and Speed km/h. For
 * these, null, zero, negative or MaxValue input gives an empty string. Bearing turns a radian
 * bearing into a compass degree string.
 */
using System;
using OMN2.Grids;
using OMN2.Utils;
using OMN2Core.Grids;

namespace OMN2Core.Utils
{
    public static class DisplayStrings
    {
        private const double KmPerMile = 1.609344;
        private const double MetrePerFoot = 0.3048;
        private const double SqFtPerSqMtr = 10.76391041670972;

        public static string Distance(GD gd)
        {
            // Formats gd.GetFlatDistance through the double? overload below.
            return Distance(gd.GetFlatDistance);
        }

        public static double MetresPerDistanceSetting()
        {
            return StaticSettings.UnitsDistanceImperial ? KmPerMile * 1000 : 1000;
        }

        public static double MetresPerHeightSetting()
        {
            // Gives 100 metres, or 100 feet expressed as 30.48 metres.
            return StaticSettings.UnitsHeightImperial ? MetrePerFoot * 100 : 100;
        }

        public static double MiOrKminMetres(double aDistance)
        {
            // Converts an amount in the current distance unit to metres: 2 in imperial gives
            // 3218.688, and 2 in metric gives 2000.
            return StaticSettings.UnitsDistanceImperial ? aDistance * KmPerMile * 1000 : aDistance * 1000;
        }

        public static string DistanceString()
        {
            return StaticSettings.UnitsDistanceImperial ? "mi" : "km";
        }

        public static string HeightString()
        {
            return StaticSettings.UnitsHeightImperial ? "ft" : "m";
        }

        public static string Distance(double? aDistance)
        {
            if (aDistance != null && aDistance > 0 && aDistance < double.MaxValue)
            {
                if (StaticSettings.UnitsDistanceImperial)
                    return string.Format("{0:N2} mi", aDistance / KmPerMile / 1000);
                return string.Format("{0:N2} km", aDistance / 1000);
            }
            return "";
        }

        public static string Area(double? area)
        {
            if (area != null && area > 0 && area < double.MaxValue)
            {
                if (StaticSettings.UnitsDistanceImperial)
                    return string.Format("{0:N0} ft²", area * SqFtPerSqMtr);
                return string.Format("{0:N0} m²", area);
            }
            return "";
        }
        public static string Speed(double? aDistance)
        {
            if (aDistance != null && aDistance > 0 && aDistance < Double.MaxValue)
            {
                if (StaticSettings.UnitsDistanceImperial)
                    return string.Format("{0:N1} mi/h", aDistance / KmPerMile);
                return string.Format("{0:N1} km/h", aDistance);
            }
            return "";
        }
        public static string Height(double? aHeight)
        {
            // Negative heights are shown; only MinValue and MaxValue are blanked.
            if (aHeight != null && aHeight > Double.MinValue && aHeight < Double.MaxValue)
            {
                if (StaticSettings.UnitsHeightImperial)
                    return string.Format("{0:N0} ft", aHeight / MetrePerFoot);
                return string.Format("{0:N0} m", aHeight);
            }
            return "";
        }

        public static string TimeSpan(TimeSpan? aTimeSpan)
        {
            // Days are not shown: 1 day 2 hours prints as "02:00:00".
            return aTimeSpan == null ? "" : string.Format("{0:hh\\:mm\\:ss}", aTimeSpan);
        }

        public static string Bearing(double? aBearing)
        {
            if (aBearing == null)
                return "";
            double bearing = PolarPoint.Radian2Degree(Vincenty.VincentyRadians2AvgpsRadians(aBearing.Value));
            // Shifts by 90° and wraps into 0 to 360 before mirroring. A converted value of 0
            // becomes -90, then 270, then 90. A value of 90 becomes 0, then 360, then 0.
            bearing = bearing - 90.0;
            if (bearing < 0)
                bearing += 360;
            //angles are in compass headings, ie anti clockwise, so the standard maths is flipped.
            //here we correct this
            bearing = 360 - bearing;
            if (bearing >= 360) //if the distance is less than 1 m, it can be slightly over 360
                bearing -= 360;
            return string.Format("{0:N1}°", bearing);
        }

        public static string BearingDegrees(double? aBearing, bool noDps = false)
        {
            // A null argument throws InvalidOperationException; the value is taken as degrees and
            // shown unchanged, with one decimal or none.
            var bearing = aBearing.Value;
            if (!noDps)
                return string.Format("{0:N1}°", bearing);
            return string.Format("{0:N0}°", bearing);
        }
    }
}
