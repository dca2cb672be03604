/*
 * Stores an Ordnance Survey lettered grid reference as a two-letter square name, x and y values, a
 * height and a combined string of letters followed by digits. Conversion reads the string.
 * Constructors given a square and numbers build the string with BuildCoordinateString, while
 * constructors given a string right-pad it with AdjustCoordinateString and leave x and y at 0. The
 * class formats that string to a chosen precision and persists all fields to a binary stream or an
 * IGPElement. It converts to other types through GPConvert, with WGS84 as the route to anything
 * not handled directly.
 */
using System;
using System.IO;
using System.Globalization;
using OMN2.Utils;
namespace OMN2.Grids.GPs
{
    [Serializable]
    public class GPGrid_OSGB : IGP, IPersistObject<IGPElement>
    {

        private double height;
        /// <summary>
        /// Type number 102 is the first value written by CustomSaveToStream and is copied into
        /// IGPElement by Save.
        /// </summary>
        private int ObjType = 102;
        private int ObjVersion = 100;
        private string coordinateLabel = "OS Grid";
        private string squareName;
        /// <summary>
        /// Two letters, then easting digits followed by the same number of northing digits.
        /// ToString and AdjustCoordinateString split the digits at their midpoint.
        /// </summary>
        private string stringCoordinate;
        private double x;
        private double y;

        public GPGrid_OSGB()
        {
            this.squareName = "";
            this.x = 0.0;
            this.y = 0.0;
            this.height = 0.0;
            this.stringCoordinate = "";
        }

        public GPGrid_OSGB(IGPElement igpElement)
        {
            this.squareName = igpElement.SquareName;
            this.x = igpElement.x;
            this.y = igpElement.y;
            this.height = igpElement.Height;
            this.stringCoordinate = igpElement.StringCoordinate;
        }

        public GPGrid_OSGB(string squareNameValue, double xValue, double yValue)
        {
            squareName = squareNameValue;
            x = xValue;
            y = yValue;
            height = 0.0;
            BuildCoordinateString();
        }

        public GPGrid_OSGB(string squareNameValue, double xValue, double yValue, double heightValue)
        {
            squareName = squareNameValue;
            x = xValue;
            y = yValue;
            height = heightValue;
            BuildCoordinateString();
        }

        /// <summary>
        /// Only the string is taken. AdjustCoordinateString widens each half to five digits by
        /// appending zeros, so TQ123456 becomes TQ1230045600. The square name stays empty and x and
        /// y stay 0, so the position lives only in the string.
        /// </summary>
        public GPGrid_OSGB(string stringCoordinateValue)
        {
            this.squareName = "";
            this.x = 0.0;
            this.y = 0.0;
            this.height = 0.0;
            this.stringCoordinate = stringCoordinateValue;
            AdjustCoordinateString();
        }

        public GPGrid_OSGB(string stringCoordinateValue, double heightValue)
        {
            this.squareName = "";
            this.x = 0.0;
            this.y = 0.0;
            this.height = heightValue;
            this.stringCoordinate = stringCoordinateValue;
            AdjustCoordinateString();
        }

        public string squareNameValue
        {
            get
            {
                return squareName;
            }
            set
            {
                squareName = value;
            }
        }

        public string stringCoordinateValue
        {
            get
            {
                return stringCoordinate;
            }
            set
            {
                stringCoordinate = value;
            }
        }

        /// <summary>
        /// Takes the two letters and then the first (aPrecision - 2)/2 digits of each half, so the
        /// precision counts the letters too. With precision 8 and TQ1230045600, the halves 12300
        /// and 45600 shrink to 123 and 456, giving TQ 123 456 or TQ123456. Any failure returns an
        /// empty string, such as a string shorter than two characters or a precision beyond the
        /// stored digits.
        /// </summary>
        public string ToString(int aPrecision, bool aSpaces = true)
        {
            try
            {
                string sq, e, n, t, s;
                int p = aPrecision;
                bool spaces = aSpaces;

                sq = stringCoordinate.Substring(0, 2);
                t = stringCoordinate.Substring(2, stringCoordinate.Length - 2);
                e = t.Substring(0, t.Length / 2);
                e = e.Substring(0, (p - 2) / 2);
                n = t.Substring(t.Length / 2, t.Length / 2);
                n = n.Substring(0, (p - 2) / 2);

                if (spaces)
                {
                    s = sq + " " + e + " " + n;
                }
                else
                {
                    s = sq + e + n;
                }
                return s;
            }
            catch
            {
                return "";
            }
        }

        public override string ToString()
        {
            return ToString(StaticSettings.OsgbPrecision, StaticSettings.OsgbUseSpaces);
        }
        /// <summary>
        /// Reads x, not the string, so a point built from a string alone gives 00 here.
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
                return enGridType.OSGB;
            }
        }

        /// <summary>
        /// Unlike the NatGridUK version, the square name and string coordinate are saved too, so a
        /// point built from a string alone round-trips through its string.
        /// </summary>
        public IGPElement Save()
        {
            return new IGPElement()
            {
                ObjType = ObjType,
                SquareName = squareName,
                x = x,
                y = y,
                Height = height,
                StringCoordinate = stringCoordinate
            };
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
            // Fields are written in the order CustomLoadFromStream reads them, with strings
            // length-prefixed by BinaryWriter. BinaryWriter rejects a null string, so squareName
            // and stringCoordinate must be non-null here.
            aWriter.Write(squareName);
            aWriter.Write(x);
            aWriter.Write(y);
            aWriter.Write(height);
            aWriter.Write(stringCoordinate);
        }

        public void CustomLoadFromStream(BinaryReader aReader)
        {
            // Type and version are skipped without checking, then each field is read in the save
            // order.
            aReader.ReadInt32();
            aReader.ReadInt32();
            String readSquareName = aReader.ReadString();
            squareName = readSquareName;
            Double readX = aReader.ReadDouble();
            x = readX;
            Double readY = aReader.ReadDouble();
            y = readY;
            Double readHeight = aReader.ReadDouble();
            height = readHeight;
            String readStringCoordinate = aReader.ReadString();
            stringCoordinate = readStringCoordinate;

        }
        /// <summary>
        /// Shallow copy. All fields are numbers or immutable strings, so the copy can be changed
        /// independently.
        /// </summary>
        public IGP Clone()
        {
            return this.MemberwiseClone() as GPGrid_OSGB;
        }

        /// <summary>
        /// Only x, y and height are compared, exactly. The square name and string coordinate are
        /// not part of the comparison.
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
        public bool Equals(IGP gp)
        {
            return gp.Equals(x, y, height);
        }

        public GPDatum Datum()
        {
            return GPDatum.OSGB;
        }

        /// <summary>
        /// NatGridUK, OSGB lat/lon and WGS84 targets are filled in place and returned. Every other
        /// target, including another OSGB point, gets a new WGS84 point made from this one and then
        /// that point's ConvertToGeneric. GPConvert.ConvertTo returns early for matching types, so
        /// it does not take that route.
        /// </summary>
        public IGP ConvertToGeneric(ref IGP targetPoint)
        {
            if (targetPoint is GPGrid_NatGridUK)
            {
                GPGrid_NatGridUK targetCoordinate = (GPGrid_NatGridUK)targetPoint;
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

            GPGrid_WGS84 wgs84Coordinate = new GPGrid_WGS84();
            GPConvert.ConvertToSpecific(this, ref wgs84Coordinate);
            return wgs84Coordinate.ConvertToGeneric(ref targetPoint);
        }

        /// <summary>
        /// Rounds x and y to whole numbers, with halves going to the even number, and left-pads
        /// each to five digits after the square name. For example, square SU with x 1234.6 and y
        /// 98765 gives SU0123598765. Values of six or more digits are kept whole.
        /// </summary>
        public void BuildCoordinateString()
        {
            int easting = (int)Math.Round(this.xValue);
            int northing = (int)Math.Round(this.yValue);
            string estring = easting.ToString();
            string nstring = northing.ToString();
            while (estring.Length < 5)
                estring = "0" + estring;
            while (nstring.Length < 5)
                nstring = "0" + nstring;
            this.stringCoordinate = this.squareNameValue + estring + nstring;
        }

        /// <summary>
        /// Right-pads each half with zeros to five digits, so TQ1234 becomes TQ1200034000 and an
        /// already full ten-digit reference is unchanged. Substring throws for a string shorter
        /// than two characters, and nothing here catches it.
        /// </summary>
        public void AdjustCoordinateString()
        {
            string sq = this.stringCoordinate.Substring(0, 2);
            string e, n;
            string t = this.stringCoordinate.Substring(2, this.stringCoordinate.Length - 2);
            e = t.Substring(0, t.Length / 2);
            n = t.Substring(t.Length / 2, t.Length / 2);
            while (e.Length < 5) e = e + "0";
            while (n.Length < 5) n = n + "0";
            this.stringCoordinate = sq + e + n;
        }

        /// <summary>
        /// Validates typed-in parts. There must be exactly two characters that char.IsLetter
        /// accepts, the digit strings may contain only ASCII digits, and an empty digit string
        /// counts as 0. Each number times precisionMultiplier must be 0 to 99999. For example, 123
        /// and 456 with multiplier 100 give 12300 and 45600 and pass, while 1000 with multiplier
        /// 100 gives 100000 and fails.
        /// </summary>
        public static bool CheckCoordinateInput(string iLetters, string iEast, string iNorth, long precisionMultiplier)
        {
            if (iLetters.Length != 2) return false;
            foreach (char c in iLetters)
            {
                if (!char.IsLetter(c)) return false;
            }
            foreach (char c in iEast)
            {
                if (c < '0' || c > '9') return false;
            }
            foreach (char c in iNorth)
            {
                if (c < '0' || c > '9') return false;
            }
            if (iEast == "") iEast = "0";
            if (iNorth == "") iNorth = "0";
            long eastValue, northValue;
            if (!long.TryParse(iEast, NumberStyles.None, CultureInfo.InvariantCulture, out eastValue)) return false;
            if (!long.TryParse(iNorth, NumberStyles.None, CultureInfo.InvariantCulture, out northValue)) return false;
            long result1 = eastValue * precisionMultiplier;
            if (result1 < 0 || result1 > 99999) return false;
            long result2 = northValue * precisionMultiplier;
            if (result2 < 0 || result2 > 99999) return false;
            return true;
        }
    }
}
