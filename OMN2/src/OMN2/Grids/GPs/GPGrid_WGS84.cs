using System;
using System.IO;
using System.Xml.Serialization;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// Represents WGS84 global Latitude Longitude coordinates. 
    /// </summary>
    [Serializable()]
    [XmlRoot("gpgrid_wgs84", Namespace = "http://www.melvatra.com/GPX/1/1")]
    public class GPGrid_WGS84 : IGP, IPersistObject<IGPElement>
    {
        #region Data

        private double height;
        private double latitude;
        private double longitude;

        /// <summary>
        /// Grid Coordinate object type.
        /// </summary>
        private int ObjType = 104;

        /// <summary>
        /// Grid Coordinate object version.
        /// </summary>
        private int ObjVersion = 100;

        private string coordinateLabel = "Lat/Long";

        #endregion

        #region Constructors.

        /// <summary>
        /// Constructor from serialized member variables.
        /// </summary>
        public GPGrid_WGS84(IGPElement igpElement)
        {
            latitude = igpElement.Latitude;
            longitude = igpElement.Longitude;
            height = igpElement.Height;
        }

        /// <summary>
        /// Constructor in Decimal Degrees.
        /// </summary>
        public GPGrid_WGS84()
        {
            latitude = 0.0;
            longitude = 0.0;
            height = 0.0;
        }

        /// <summary>
        /// Constructor from latitude, longitude, decimal degrees.
        /// </summary>
        /// <param name="latitudeValue">Latitude</param>
        /// <param name="longitudeValue">Longitude</param>
        public GPGrid_WGS84(double latitudeValue, double longitudeValue)
        {
            latitude = latitudeValue;
            longitude = longitudeValue;
            height = 0.0;
        }

        /// <summary>
        /// Constructor from latitude, longitude, decimal degrees and height.
        /// </summary>
        /// <param name="latitudeValue">Latitude value</param>
        /// <param name="longitudeValue">Longitude value</param>
        /// <param name="heightValue">Height value</param>
        public GPGrid_WGS84(double latitudeValue, double longitudeValue, double heightValue)
        {
            latitude = latitudeValue;
            longitude = longitudeValue;
            height = heightValue;
        }

        /// <summary>
        /// Constructor setting coordinates in Degrees, Minutes, Seconds.
        /// </summary>
        /// <param name="latDegree">Latitude decimal degree.</param>
        /// <param name="latMin">Latitude decimal minutes.</param>
        /// <param name="latSec">Latitude decimal seconds.</param>
        /// <param name="longDegree">Longitude decimal degrees.</param>
        /// <param name="longMin">Longitude decimal minutes.</param>
        /// <param name="longSec">Longitude decimal seconds.</param>
        public GPGrid_WGS84(double latDegree, double latMin, double latSec, double longDegree, double longMin, double longSec)
        {
            double longSign = 1.0;
            if (longDegree < 0 || longMin < 0 || longSec < 0)
                longSign = -1.0;

            longDegree = Math.Abs(longDegree);
            longMin = Math.Abs(longMin);
            longSec = Math.Abs(longSec);

            double latSign = 1.0;
            if (latDegree < 0 || latMin < 0 || latSec < 0)
                latSign = -1.0;

            latDegree = Math.Abs(latDegree);
            latMin = Math.Abs(latMin);
            latSec = Math.Abs(latSec);

            latitude = latSign * (Math.Abs(latDegree) + ((latMin * 60 + latSec) / 3600));
            longitude = longSign * (Math.Abs(longDegree) + ((longMin * 60 + longSec) / 3600));
        }

        /// <summary>
        /// Constructor setting coordinates in Degrees, Minutes, Seconds and Height value.
        /// </summary>
        /// <param name="latDegree">Latitude decimal degree.</param>
        /// <param name="latMin">Latitude decimal minutes.</param>
        /// <param name="latSec">Latitude decimal seconds.</param>
        /// <param name="longDegree">Longitude decimal degrees.</param>
        /// <param name="longMin">Longitude decimal minutes.</param>
        /// <param name="longSec">Longitude decimal seconds.</param>
        /// <param name="heightValue">Height value.</param>
        public GPGrid_WGS84(double latDegree, double latMin, double latSec, double longDegree, double longMin, double longSec, double heightValue)
        {
            latitude = latDegree + ((latMin * 60 + latSec) / 3600);
            longitude = longDegree + ((longMin * 60 + longSec) / 3600);
            height = heightValue;
        }

        /// <summary>
        /// Special WGS Constructor for handling negative values.
        /// </summary>
        /// <param name="latDegree"></param>
        /// <param name="latMin"></param>
        /// <param name="latSec"></param>
        /// <param name="longDegree"></param>
        /// <param name="longMin"></param>
        /// <param name="longSec"></param>
        /// <param name="heightValue"></param>
        /// <param name="Dummy"></param>
        public GPGrid_WGS84(double latDegree, double latMin, double latSec, double longDegree, double longMin, double longSec, double heightValue, bool Dummy)
        {
            latitude = Math.Sign(1 / latDegree) * (Math.Abs(latDegree) + ((latMin * 60 + latSec) / 3600));
            longitude = Math.Sign(1 / longDegree) * (Math.Abs(longDegree) + ((longMin * 60 + longSec) / 3600));
            height = heightValue;
        }

        #endregion Constructors.

        #region Properties

        public double latitudeValue
        {
            get
            {
                return this.latitude;
            }
            set
            {
                this.latitude = value;
            }
        }

        /// <summary>
        /// Longitude of Grid Point Coordinate.
        /// </summary>
        public double longitudeValue
        {
            get
            {
                return this.longitude;
            }
            set
            {
                this.longitude = value;
            }
        }

        /// <summary>
        /// Prints coordinate value into string for display.
        /// </summary>
        /// <returns>Formatted string of coordinate.</returns>
        public override String ToString()
        {
            String latHemi, longHemi;
            double tempLat, tempLong;
            int deg, min;
            double sec;

            char degChar = '\u00B0', minChar = '\'', secChar = '"';

            tempLat = this.latitude;
            if (tempLat < 0)
            {
                latHemi = "S";
                tempLat = -tempLat;
            }
            else
                latHemi = "N";
            deg = (int)(tempLat);
            min = (int)((tempLat - deg) * 60);
            sec = ((((tempLat - deg) * 60) - min) * 60);
            sec = Math.Round(sec, 0);
            if (sec == 60)
            {
                min = min + 1;
                sec = 0;
            }
            if (min == 60)
            {
                deg = deg + 1;
                min = 0;
            }
            String latString = latHemi + " " + deg + degChar + min + minChar + sec + secChar;

            tempLong = this.longitude;
            if (tempLong < 0)
            {
                longHemi = "W";
                tempLong = -tempLong;
            }
            else
                longHemi = "E";
            deg = (int)(tempLong);
            min = (int)((tempLong - deg) * 60);
            sec = ((((tempLong - deg) * 60) - min) * 60);
            sec = Math.Round(sec, 0);
            if (sec == 60)
            {
                min = min + 1;
                sec = 0;
            }
            if (min == 60)
            {
                deg = deg + 1;
                min = 0;
            }
            String longString = longHemi + " " + deg + degChar + min + minChar + sec + secChar;

            return latString + " " + longString;
        }

        public string ToStringUnit()
        {
            return "Latitude/Longitude (WGS84)";
        }
        /// <summary>
        /// Gets the current height value.
        /// </summary>
        public double heightValue
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// Returns the longitude value (xValue).
        /// Very important to Natural Earth classes which use global grids.
        /// </summary>
        public double xValue
        {
            get
            {
                return this.longitude;
            }
            set
            {
                this.longitude = value;
            }
        }

        /// <summary>
        /// Returns the latitude value.
        /// Very important to Natural Earth classes which use global grids.
        /// </summary>
        public double yValue
        {
            get
            {
                return this.latitude;
            }
            set
            {
                this.latitude = value;
            }
        }

        /// <summary>
        /// Grid Coordinate object type.
        /// </summary>
        public int objTypeValue
        {
            get { return ObjType; }
        }

        /// <summary>
        /// Object to represent grid is used on the web from Unity engine.
        /// </summary>
        public string GridType
        {
            get
            {
                return coordinateLabel;
            }
        }

        /// <summary>
        /// Gets the _gGridType int for the Grid.
        /// _gGridType is used by Unity Engine for push and pull messages.
        /// </summary>
        /// <value>The type of the _g grid.</value>
        public enGridType iGridType
        {
            get
            {
                return enGridType.WGS84;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Save the contents of Grid Coordinate object to a system serializable
        /// structure. 
        /// </summary>
        /// <returns>Returns Grid Coordinate structure containing all vital
        /// information.</returns>
        public IGPElement Save()
        {
            return new IGPElement()
            {
                 ObjType = ObjType,
                 Latitude = latitude,
                 Longitude = longitude,
                 Height = height
            };

        }

        public void CustomSaveToStream(BinaryWriter aWriter)
        {
            aWriter.Write(ObjType);
            aWriter.Write(ObjVersion);

            aWriter.Write(latitude);
            aWriter.Write(longitude);
            aWriter.Write(height);
        }

        public void CustomLoadFromStream(BinaryReader aReader)
        {
            int ObjectType = aReader.ReadInt32();
            int SquareObjVersion = aReader.ReadInt32();


            double readLatitude = aReader.ReadDouble();
            this.latitude = readLatitude;
            double readLongitude = aReader.ReadDouble();
            this.longitude = readLongitude;
            double readHeight = aReader.ReadDouble();
            this.height = readHeight;

        }

        /// <summary>
        /// Clone WGS84 grid.
        /// </summary>
        /// <returns></returns>
        public IGP Clone()
        {
            return (GPGrid_WGS84)this.MemberwiseClone();
        }

        /// <summary>
        /// Returns true if this point equals the suppled.
        /// x y z coordinates. 
        /// </summary>
        /// <param name="x">X coordinate use latitude for WGS84.</param>
        /// <param name="y">Y coordinate use Longitude for WGS84.</param>
        /// <param name="height">Height of the real world coordinate..</param>
        /// <returns></returns>
        public bool Equals(double x, double y, double height)
        {
            if (this.latitude != x)
            {
                return false;
            }
            if (this.longitude != y)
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
        /// Equals overload which calls the double double double method!
        /// Its easier that way!
        /// </summary>
        /// <param name="gp">Grid Coordinate to compare.</param>
        /// <returns></returns>
        public bool Equals(IGP gp)
        {
            return gp.Equals(this.latitude, this.longitude, this.height);
        }

        ///<summary>
        ///Return a datum enum associated with this grid.
        ///</summary>
        public GPDatum Datum()
        {
            return GPDatum.WGS84;
        }
        public String ToString(int displayFormat)
        {
            switch (displayFormat)
            {
                case 1:
                    return "Lat: " + latitude + "  Lon: " + longitude;

                case 2:
                    return "Latitude: " + latitude + "  Longitude: " + longitude;

                default:
                    return latitude + "  " + longitude;
            }
        }

        public string ToString(int aPrecision, bool aSpaces = true)
        {
            return ToString();
        }

        public string Easting(bool aConvert = true)
        {
            return longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public string Northing(bool aConvert = true)
        {
            return latitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }


        public IGP ConvertToGeneric()
        {
            return ConvertToGeneric(OMN2.Utils.StaticSettings.Datum);
        }

        /// <summary>
        /// This is used for the global static settings for grid.
        /// </summary>
        /// <param name="aDatum">The datum from the static global.</param>
        /// <returns></returns>
        public IGP ConvertToGeneric(GPDatum aDatum)
        {
            GP temp = new GP(aDatum);
            IGP tempGP = temp.coordinatePoint;

            return ConvertToGeneric(ref tempGP);
        }

        /// <summary>
        /// Public use function to convert to other Grid types.
        /// </summary>
        /// <param name="targetPoint"></param>
        /// <returns></returns>
        public IGP ConvertToGeneric(ref IGP targetPoint)
        {

            if (targetPoint is GPGrid_NatGridUK)
            {
                GPGrid_NatGridUK targetCoordinate = (GPGrid_NatGridUK)targetPoint;
                GPConvert.ConvertToSpecific(this, ref targetCoordinate);
                return targetCoordinate;
            }
            if (targetPoint is GPGrid_OSGB)
            {
                GPGrid_OSGB targetCoordinate = (GPGrid_OSGB)targetPoint;
                GPConvert.ConvertToSpecific(this, ref targetCoordinate);
                return targetCoordinate;
            }
            if (targetPoint is GPGrid_OSGBLatLon)
            {
                GPGrid_OSGBLatLon targetCoordinate = (GPGrid_OSGBLatLon)targetPoint;
                GPConvert.ConvertToSpecific(this, ref targetCoordinate);
                return targetCoordinate;
            }
            if (targetPoint is GPGrid_OSINatGrid)
            {
                return ConvertToSpecific((GPGrid_OSINatGrid)targetPoint);
            }
            if (targetPoint is GPGrid_OSI)
            {
                return ConvertToSpecific((GPGrid_OSI)targetPoint);
            }
            if (targetPoint is GPGrid_OSILatLon)
            {
                GPGrid_OSILatLon targetCoordinate = (GPGrid_OSILatLon)targetPoint;
                GPConvert.ConvertToSpecific(this, ref targetCoordinate);
                return targetCoordinate;
            }
            if (targetPoint is GPGrid_Lambert93)
            {
                return ConvertToSpecific((GPGrid_Lambert93)targetPoint);
            }
            if (targetPoint is GPGrid_UTM)
            {
                return ConvertToSpecific((GPGrid_UTM)targetPoint);
            }
            if (targetPoint is GPGrid_SpherMerc)
            {
                return ConvertToSpecific((GPGrid_SpherMerc)targetPoint);
            }
            if (targetPoint is GPGrid_WGS84)
            {
                targetPoint.xValue = this.xValue;
                targetPoint.yValue = this.yValue;
            }
            return targetPoint;
        }
        #endregion Methods

        #region Converters

        private IGP ConvertToSpecific(GPGrid_UTM targetCoordinate)
        {
            double E;
            double N;
            int z;
            bool isNorth;

            TransformIGN.Wsg84ToUtm(out E, out N, out z, out isNorth, this.latitudeValue, this.longitudeValue);
            targetCoordinate.xValue = E;
            targetCoordinate.yValue = N;
            targetCoordinate.Zone = z;
            targetCoordinate.IsNorth = isNorth;

            return targetCoordinate;
        }
        private IGP ConvertToSpecific(GPGrid_Lambert93 targetCoordinate)
        {
            double E;
            double N;

            TransformIGN.Wsg84ToLambert(out E, out N, this.latitudeValue, this.longitudeValue);
            targetCoordinate.xValue = E;
            targetCoordinate.yValue = N;
            return targetCoordinate;
        }
        private IGP ConvertToSpecific(GPGrid_OSI targetCoordinate)
        {
            GPGrid_OSINatGrid tempCoordinate = new GPGrid_OSINatGrid();
            this.ConvertToSpecific(tempCoordinate);

            IGP osiCoordinate = targetCoordinate;
            tempCoordinate.ConvertToGeneric(ref osiCoordinate);

            return osiCoordinate;
        }
        private IGP ConvertToSpecific(GPGrid_OSINatGrid targetCoordinate)
        {
            double E;
            double N;

            TransformOSI.WGS84ToOSINatGrid(out E, out N, out _, this.latitudeValue, this.longitudeValue, this.heightValue);
            targetCoordinate.xValue = E;
            targetCoordinate.yValue = N;
            return targetCoordinate;
        }
        private IGP ConvertToSpecific(GPGrid_SpherMerc targetCoordinate)
        {
            Point tempPoint = GPGrid_SpherMerc.LatLongToPixelXY(this.latitudeValue, this.longitudeValue, targetCoordinate.DetailLevel);

            targetCoordinate.xValue = tempPoint.x;
            targetCoordinate.yValue = tempPoint.y;
            return targetCoordinate;
        }


        #endregion Converters

    }

}
