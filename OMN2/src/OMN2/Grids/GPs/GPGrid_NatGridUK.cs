/*
 * Stores a British national grid position as plain easting and northing plus a height, built from
 * text, numbers or a saved element. The position can be formatted as a digit string of
 * configurable precision and persisted either to a binary stream or to an IGPElement. It converts
 * to OSGB, OSGB lat/lon and WGS84 directly through GPConvert, while UTM, Irish and Lambert 93
 * targets are reached by converting to WGS84 first and handing over to that point.
 */
using System;
using System.IO;
using System.Globalization;
using OMN2.Utils;
namespace OMN2.Grids.GPs
{
    [Serializable]
    public class GPGrid_NatGridUK : IGP, IPersistObject<IGPElement>
    {
        private double height;
        /// <summary>
        /// Type number 101 is the first value written by CustomSaveToStream and is copied into
        /// IGPElement by Save.
        /// </summary>
        private int ObjType = 101;
        private int ObjVersion = 100;
        private string coordinateLabel = "NatGridUK";
        private double x;
        private double y;

        private System.IFormatProvider format = new CultureInfo("en-GB", true);

        public GPGrid_NatGridUK()
        {
            this.x = 0.0;
            this.y = 0.0;
            this.height = 0.0;
        }

        public GPGrid_NatGridUK(IGPElement igpElement)
        {
            this.x = igpElement.x;
            this.y = igpElement.y;
            this.height = igpElement.Height;
        }

        /// <summary>
        /// Accepts either two space-separated numbers or one unspaced run that is cut in half, with
        /// the first half taking floor(length/2) characters. Both parts are then multiplied by 100.
        /// For example, 1234 5678 and 12345678 both give x 123400 and y 567800, and 1234567 splits
        /// into 123 and 4567. If either part fails to parse, x and y are both left at 0 and the
        /// multiplication is skipped.
        /// </summary>
        public GPGrid_NatGridUK(string aCords)
        {
            char[] c = new char[] { ' ' };
            if (aCords.IndexOf(' ') != -1)
            {
                string[] cs = aCords.Split(c);
                if (!DoubleTryParse(cs[0], out x)) { x = 0.0; y = 0.0; return; }
                if (!DoubleTryParse(cs[1], out y)) { y = 0.0; x = 0.0; return; }
            }
            else
            {
                if (!DoubleTryParse(aCords.Substring(0, System.Convert.ToInt32(Math.Floor((double)((double)aCords.Length / 2)), CultureInfo.InvariantCulture)), out x)) { x = 0.0; y = 0.0; return; }
                if (!DoubleTryParse(aCords.Substring(System.Convert.ToInt32(Math.Floor((double)((double)aCords.Length / 2))), System.Convert.ToInt32(Math.Ceiling((double)((double)aCords.Length / 2)), CultureInfo.InvariantCulture)), out y)) { y = 0.0; x = 0.0; return; }
            }
            x = x * 100;
            y = y * 100;
        }

        public GPGrid_NatGridUK(double xValue, double yValue)
        {
            x = xValue;
            y = yValue;
            height = 0.0;
        }

        public GPGrid_NatGridUK(double xValue, double yValue, double heightValue)
        {
            x = xValue;
            y = yValue;
            height = heightValue;
        }

        public GPGrid_NatGridUK(OMN2.Grids.GD xValue, OMN2.Grids.GD yValue)
        {
            x = xValue.GetFlatDistance;
            y = yValue.GetFlatDistance;
            height = 0.0;
        }

        public GPGrid_NatGridUK(OMN2.Grids.GD xValue, OMN2.Grids.GD yValue, double heightValue)
        {
            x = xValue.GetFlatDistance;
            y = yValue.GetFlatDistance;
            height = heightValue;
        }

        /// <summary>
        /// Returns x divided by 1000 in invariant format, left-padded with zeros to at least two
        /// characters. For example, x 5000 gives 05 and x 123456 gives 123.456.
        /// </summary>
        public string Easting(bool aConvert = true)
        {
            return ((xValue / 1000.0)).ToString(CultureInfo.InvariantCulture).PadLeft(2, '0');
        }

        public string Northing(bool aConvert = true)
        {
            return ((yValue / 1000.0)).ToString(CultureInfo.InvariantCulture).PadLeft(2, '0');
        }

        public string ToStringUnit()
        {
            return "National Grid";
        }

        public double xValue
        {
            get
            {
                return x;
            }
            set
            {
                x = value;
            }
        }

        public double yValue
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
            }
        }

        public double heightValue
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        public int objTypeValue
        {
            get
            {
                return ObjType;
            }
        }

        public string GridType
        {
            get
            {
                return coordinateLabel;
            }
        }

        public enGridType iGridType
        {
            get
            {
                return enGridType.NatGridUK;
            }
        }

        /// <summary>
        /// Pads each truncated value to six digits and keeps the first aPrecision/2 digits of each.
        /// When the northing has more than six digits, its extra leading digits are kept too. With
        /// precision 8, x 123456.7 gives 1234 and y 1234567 gives 12345, so the spaced form is 1234
        /// 12345. A precision needing more digits than exist makes Substring throw, and the result
        /// is Error!.
        /// </summary>
        public string ToString(int aPrecision, bool aSpaces = true)
        {
            double h = x;
            double a = y;
            string s;
            int p = aPrecision;
            bool spaces = aSpaces;
            string e = Math.Truncate(h).ToString(CultureInfo.InvariantCulture);
            string n = Math.Truncate(a).ToString(CultureInfo.InvariantCulture);
            while (e.Length < 6)
                e = "0" + e;
            while (n.Length < 6)
                n = "0" + n;
            try
            {
                if (spaces)
                {
                    s = e.Substring(0, p / 2) + " " + n.Substring(0, p / 2 + n.Length - 6);
                }
                else
                {
                    s = e.Substring(0, p / 2) + n.Substring(0, p / 2 + n.Length - 6);
                }
            }
            catch
            {
                s = "Error!";
            }
            return s;
        }

        /// <summary>
        /// Uses the OSGB precision and spacing settings, so the same two settings shape both the
        /// plain and the lettered grid text.
        /// </summary>
        public override string ToString()
        {
            return ToString(StaticSettings.OsgbPrecision, StaticSettings.OsgbUseSpaces);
        }

        /// <summary>
        /// // ****-CUSTOM FILE READ WRITE CODE
        /// </summary>
        public void CustomSaveToStream(BinaryWriter aWriter)
        {
            // Write the relative Id of the typed object to file
            aWriter.Write(ObjType);
            // Write the fileVerison of the typed object to file
            // increment if there are any structural changes to the class
            aWriter.Write(ObjVersion);
            // These three fields follow the type and version integers in exactly the order
            // CustomLoadFromStream reads them back, so the two methods must change together.
            aWriter.Write(x);
            aWriter.Write(y);
            aWriter.Write(height);
        }
        /// <summary>
        /// Copies only type, x, y and height into the element, the same values the IGPElement
        /// constructor reads back.
        /// </summary>
        public IGPElement Save()
        {
            return new IGPElement()
            {
                ObjType = ObjType,
                x = x,
                y = y,
                Height = height,
            };
        }

        public void CustomLoadFromStream(BinaryReader aReader)
        {
            // The stored type and version numbers are read and discarded without checking, so the
            // reader must already be positioned at a NatGridUK record.
            aReader.ReadInt32();
            aReader.ReadInt32();
            Double readX = aReader.ReadDouble();
            x = readX;
            Double readY = aReader.ReadDouble();
            y = readY;
            Double readHeight = aReader.ReadDouble();
            height = readHeight;
        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy. The fields are numbers, strings and a shared
        /// format provider, so changing the copy's coordinates leaves this point alone.
        /// </summary>
        public IGP Clone()
        {
            return this.MemberwiseClone() as GPGrid_NatGridUK;
        }

        /// <summary>
        /// Exact floating-point comparison of all three values, so points that differ only by
        /// rounding are unequal.
        /// </summary>
        public bool Equals(double x, double y, double height)
        {
            if (this.x != x)
            {
                return false;
            }
            if (this.y != y)
            {
                return false;
            }
            if (this.height != height)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Delegates to the other point's three-value Equals with this point's values, so the
        /// result follows gp's implementation and the two point types are not compared here.
        /// </summary>
        public bool Equals(IGP gp)
        {
            return gp.Equals(x, y, height);
        }

        public GPDatum Datum()
        {
            return GPDatum.NatGridUK;
        }

        /// <summary>
        /// For OSGB, OSGB lat/lon and WGS84 targets, the passed target object itself is filled and
        /// returned. A same-type target is instead replaced through the ref parameter by a clone of
        /// this point. UTM, Irish and Lambert 93 targets are reached by building a new WGS84 point
        /// and calling its ConvertToGeneric with the original target.
        /// </summary>
        public IGP ConvertToGeneric(ref IGP targetPoint)
        {
            if (targetPoint is GPGrid_NatGridUK)
            {
                targetPoint = Clone();
                return targetPoint;
            }
            else if (targetPoint is GPGrid_OSGB)
            {
                GPGrid_OSGB targetCoordinate = (GPGrid_OSGB)targetPoint;
                GPConvert.ConvertToSpecific(this, ref targetCoordinate);
                return targetCoordinate;
            }
            else if (targetPoint is GPGrid_OSGBLatLon)
            {
                GPGrid_OSGBLatLon targetCoordinate = (GPGrid_OSGBLatLon)targetPoint;
                GPConvert.ConvertToSpecific(this, ref targetCoordinate);
                return targetCoordinate;
            }
            else if (targetPoint is GPGrid_WGS84)
            {
                GPGrid_WGS84 targetCoordinate = (GPGrid_WGS84)targetPoint;
                GPConvert.ConvertToSpecific(this, ref targetCoordinate);
                return targetCoordinate;
            }
            else if (targetPoint is GPGrid_UTM)
            {
                GPGrid_WGS84 targetCoordinate = new GPGrid_WGS84();
                GPConvert.ConvertToSpecific(this, ref targetCoordinate);
                return targetCoordinate.ConvertToGeneric(ref targetPoint);
            }
            else if (targetPoint is GPGrid_OSI)
            {
                GPGrid_WGS84 targetCoordinate = new GPGrid_WGS84();
                GPConvert.ConvertToSpecific(this, ref targetCoordinate);
                return targetCoordinate.ConvertToGeneric(ref targetPoint);
            }
            else if (targetPoint is GPGrid_OSINatGrid)
            {
                GPGrid_WGS84 targetCoordinate = new GPGrid_WGS84();
                GPConvert.ConvertToSpecific(this, ref targetCoordinate);
                return targetCoordinate.ConvertToGeneric(ref targetPoint);
            }
            else if (targetPoint is GPGrid_Lambert93)
            {
                GPGrid_WGS84 targetCoordinate = new GPGrid_WGS84();
                GPConvert.ConvertToSpecific(this, ref targetCoordinate);
                return targetCoordinate.ConvertToGeneric(ref targetPoint);
            }

            // Any other target comes back untouched, and a null target returns null because every
            // is test fails.
            return targetPoint;
        }

        /// <summary>
        /// No format provider is passed, so the current culture decides the decimal separator.
        /// </summary>
        private bool DoubleTryParse(string doublestring, out double doublevalue)
        {
            return Double.TryParse(doublestring, out doublevalue);
        }

        /// <summary>
        /// Checks typed-in grid digits before parsing. Each string must be all digits and an empty
        /// string counts as 0. Each number times precisionMultiplier must fall in 0 to 700000 for
        /// east and 0 to 1300000 for north. For example, 123 and 456 with multiplier 1000 give
        /// 123000 and 456000 and pass, while east 8 with multiplier 100000 gives 800000 and fails.
        /// </summary>
        public static bool CheckCoordinateInput(string iEast, string iNorth, long precisionMultiplier)
        {
            foreach (char c in iEast)
            {
                if (!char.IsDigit(c)) return false;
            }
            foreach (char c in iNorth)
            {
                if (!char.IsDigit(c)) return false;
            }
            if (iEast == "") iEast = "0";
            if (iNorth == "") iNorth = "0";
            long result1 = long.Parse(iEast) * precisionMultiplier;
            if (result1 < 0 || result1 > 700000) return false;
            long result2 = long.Parse(iNorth) * precisionMultiplier;
            if (result2 < 0 || result2 > 1300000) return false;
            return true;
        }
    }
}
