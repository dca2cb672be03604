/*
 * Holds a Lambert 93 easting/northing pair on top of GPBaseProjection, with fixed labels and a
 * text form cut to a configured precision. Conversion treats WGS84 as the route to every other
 * point type.
 */
using System;
using OMN2.Utils;
namespace OMN2.Grids.GPs
{
    [Serializable]
    public class GPGrid_Lambert93 : GPBaseProjection
    {
        public GPGrid_Lambert93()
        {
        }
        public GPGrid_Lambert93(IGPElement igpElement) : base(igpElement)
        {
        }

        public GPGrid_Lambert93(double xValue, double yValue)
        {
            x = xValue;
            y = yValue;
            height = 0.0;
        }

        public override string GridType
        {
            get
            {
                return "Lambert 93";
            }
        }
        public override enGridType iGridType
        {
            get
            {
                return enGridType.Lambert93;
            }
        }

        public override int ObjType
        {
            get
            {
                return 108;
            }
        }

        public override GPDatum Datum()
        {
            return GPDatum.Lambert93;
        }

        public override string ToStringUnit()
        {
            return "M / M (Lambert93)";
        }

        /// <summary>
        /// Pads each truncated value to seven digits and keeps the first p/2 digits of each, with
        /// any digits beyond seven added to the northing's share. With p = 10, x 652469.3 pads to
        /// 0652469 and keeps 06524, and y 6862035 keeps 68620, giving 06524 68620. A precision
        /// asking for more digits than exist makes Substring throw, and the result is Error!.
        /// </summary>
        public override string ToString()
        {
            double h = xValue;
            double a = yValue;
            string s;
            int p = StaticSettings.Lambert93Precision;
            bool spaces = true;
            string e = Math.Truncate(h).ToString();
            string n = Math.Truncate(a).ToString();
            while (e.Length < 7)
                e = "0" + e;
            while (n.Length < 7)
                n = "0" + n;
            try
            {
                if (spaces)
                {
                    s = e.Substring(0, p / 2) + " " + n.Substring(0, p / 2 + n.Length - 7);
                }
                else
                {
                    s = e.Substring(0, p / 2) + n.Substring(0, p / 2 + n.Length - 7);
                }
            }
            catch
            {
                s = "Error!";
            }
            return s;
        }
        /// <summary>
        /// A WGS84 target is filled in place and returned, and a Lambert 93 target is replaced by a
        /// copy of this point. Any other target first gets a new WGS84 point and then that point's
        /// own ConvertToGeneric.
        /// </summary>
        public override IGP ConvertToGeneric(ref IGP targetPoint)
        {
            if (targetPoint is GPGrid_WGS84)
            {
                return ConvertToSpecific((GPGrid_WGS84)targetPoint);
            }
            else if (targetPoint is GPGrid_Lambert93)
            {
                targetPoint = Clone();
                return targetPoint;
            }
            else
            {
                GPGrid_WGS84 gpGrid_WGS84 = new GPGrid_WGS84();
             
                IGP result = ConvertToSpecific(gpGrid_WGS84);
                return result.ConvertToGeneric(ref targetPoint);
            }
        }
        /// <summary>
        /// Only latitude and longitude are written. The target's height keeps whatever value it
        /// already had.
        /// </summary>
        private IGP ConvertToSpecific(GPGrid_WGS84 targetCoordinate)
        {
            double latitude;
            double longitude;
            TransformIGN.LambertToWsg84(out latitude, out longitude, xValue, yValue);
            targetCoordinate.latitudeValue = latitude;
            targetCoordinate.longitudeValue = longitude;

            return targetCoordinate;
        }
    }
}
