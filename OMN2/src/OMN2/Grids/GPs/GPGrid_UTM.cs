/*
 * Stores a UTM position and turns it into display text or into other grids. Easting and northing
 * live in the inherited xValue and yValue, with Zone and IsNorth naming the zone and hemisphere.
 * Conversions go through WGS84 latitude and longitude via TransformIGN.UtmToWsg84, and a WGS84
 * point then converts itself into any other target grid.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// A point is only complete once Zone and IsNorth are set along with easting and northing,
    /// because every conversion passes all four to the transform.
    /// </summary>
    [Serializable]
    public class GPGrid_UTM : GPBaseProjection
    {
        private IFormatProvider _format = new CultureInfo("en-US", true);

        #region Constructors.

        public GPGrid_UTM()
        {
        }

        /// <summary>
        /// Constructor from serialized member variables.
        /// </summary>		
        public GPGrid_UTM(IGPElement igpElement)
            : base(igpElement){
        }

        #endregion Constructors.

        #region Properties

        /// <summary>
        /// CheckCoordinateInput accepts zones 1 to 60, but this setter does no range check.
        /// </summary>
        public int Zone { get; set; }
        /// <summary>
        /// Selects "N" or "S" in ToString and the hemisphere handed to TransformIGN.
        /// </summary>
        public bool IsNorth { get; set; }

        /// <summary>
        /// Gets the type of the grid.
        /// </summary>
        /// <value>The type of the grid.</value>
        public override string GridType
        {
            get
            {
                return "UTM";
            }
        }

        /// <summary>
        /// Gets the _gGridType int for the Grid.
        /// _gGridType is used by Unity Engine for push and pull messages.
        /// </summary>
        /// <value>The type of the _g grid.</value>
        public override enGridType iGridType
        {
            get
            {
                return enGridType.UTM;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets the type of the object.
        /// </summary>
        /// <value>The type of the object.</value>
        public override int ObjType
        {
            get { return 109; }
        }

        /// <summary>
        /// IsNorth comes from comparing the band letter with 'N': 'T' gives north and 'M' gives
        /// south, and the comparison is case-sensitive.
        /// </summary>
        public static GPGrid_UTM Create(int zone, char latitudeBand, double x, double y)
        {
            return new GPGrid_UTM
            {
                xValue = x,
                yValue = y,
                heightValue = 0.0,
                Zone = zone,
                IsNorth = latitudeBand >= 'N'
            };
        }

        public static GPGrid_UTM Create(int zone, char latitudeBand, double x, double y, double height)
        {
            return new GPGrid_UTM
            {
                xValue = x,
                yValue = y,
                heightValue = height,
                Zone = zone,
                IsNorth = latitudeBand >= 'N'
            };
        }

        public override GPDatum Datum()
        {
            return GPDatum.UTM;
        }
        public override string ToStringUnit()
        {
            return "M M (UTM)";
        }
        /// <summary>
        /// Check the Input from the Mostrar UTM Coordinate window.
        /// </summary>
        /// <returns>True if the input is valid.</returns>
        public static bool CheckCoordinateInput(string easting, string northing, string zoneS)
        {
            try
            {
                // Null input returns false here rather than reaching Regex.Replace.
                if (easting == null || northing == null || zoneS == null)
                    return false;
                
                //Remove whitespaces
                string strCoord1 = Regex.Replace(easting, @"\s+", "");
                string strCoord2 = Regex.Replace(northing, @"\s+", "");

                //Both coordinates must contain digits
                if (strCoord1.Length == 0 || strCoord2.Length == 0)
                    return false;

                //not a valid number, exception handled as a return false
                double utmeast = double.Parse(strCoord1);
                double utmnorth = double.Parse(strCoord2);
                // The zone is not stripped of whitespace, unlike easting and northing.
                int utmzone = int.Parse(zoneS);

                if (utmzone >= 1 && utmzone <= 60)
                    return true; //valid input
                else
                    return false; //invalid input
            }
            catch
            {
                return false;//invalid input
            }
        }



        public override string ToString()
        {
            double easting = this.xValue;
            double northing = this.yValue;
            NumberFormatInfo formatInfo = new NumberFormatInfo();
            formatInfo.NumberDecimalSeparator = ".";
            formatInfo.NumberGroupSeparator = ".";

            string resultString;
            // With UtmPrecision 3, toprint is 5 and toprint / 2 is 2, so easting 456789.9
            // truncates to "456789", pads to "0456789" and prints "04".
            int toprint = OMN2.Utils.StaticSettings.UtmPrecision + 2;

            string strE = Math.Truncate(easting).ToString();
            string strN = Math.Truncate(northing).ToString();
            while (strE.Length < 7)
                strE = "0" + strE;
            while (strN.Length < 7)
                strN = "0" + strN;
            string ns = "S";
            if (this.IsNorth)
                ns = "N";
            try
            {
                // Northing keeps one extra leading character for each digit past seven: 10000000
                // has eight digits, so it keeps toprint / 2 + 1 characters. If the requested
                // length exceeds the string, Substring throws and the text becomes "Error!".
                resultString = this.Zone + " " + ns + " " + strE.Substring(0, toprint / 2) + " " + strN.Substring(0, (toprint / 2) + (strN.Length - 7));
            }
            catch
            {
                resultString = "Error!";
            }

            return resultString;
        }

        /// <summary>
        /// The ref argument selects the target type and may be replaced, so callers should use the
        /// returned value or the updated reference.
        /// </summary>
        public override IGP ConvertToGeneric(ref IGP sourcePoint)
        {
            if (sourcePoint is GPGrid_WGS84)
            {
                return ConvertToSpecific((GPGrid_WGS84)sourcePoint);
            }
            else if (!(sourcePoint is GPGrid_UTM))
            {
                // A non-UTM target is reached in two steps: first UTM to a fresh WGS84 point, then
                // that point's own ConvertToGeneric fills the caller's target.
                GPGrid_WGS84 sourceCoordinate = new GPGrid_WGS84();
                double lat;
                double lon;
                TransformIGN.UtmToWsg84(out lat, out lon, xValue, yValue, Zone, IsNorth);
                sourceCoordinate.latitudeValue = lat;
                sourceCoordinate.longitudeValue = lon;
                try
                {
                    sourcePoint = sourceCoordinate.ConvertToGeneric(ref sourcePoint);
                }
                catch (Exception)
                {
                    // Any failure in the second step gives null rather than a partly filled
                    // target.
                    return null;
                }
            }
            else
            {
                // For a UTM target the caller's object is replaced by a copy of this point, so
                // zone and hemisphere carry over unchanged.
                sourcePoint = this.Clone();
            }
            return sourcePoint;
        }

        /// <summary>
        /// Convert to Lat/Long WGS84, our core grid.
        /// </summary>
        private IGP ConvertToSpecific(GPGrid_WGS84 targetCoordinate)
        {
            double Lat, Long;
            TransformIGN.UtmToWsg84(out Lat, out Long, this.xValue, this.yValue, this.Zone, this.IsNorth);
 
            targetCoordinate.latitudeValue = Lat;
            targetCoordinate.longitudeValue = Long;
            return targetCoordinate;
        }

        #endregion Methods
    }
}
