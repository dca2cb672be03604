using System;
using System.Text;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// Spherical Mercator grid coordinates.
    /// xValue, yValue are the pixel geographical coordinates
    /// DetailLevel is the Level of Detail
    /// WebMercator projection EPSG:3857
    /// </summary>
    public class GPGrid_SpherMerc : GPBaseProjection
    {
        #region Data

        private int ObjVersion = 100;

        private string coordinateLabel = "SpheMerc";

        #endregion

        #region Constructors.

        public GPGrid_SpherMerc()
        {
            this.x = 0.0;
            this.y = 0.0;
            this.height = 0.0;
            this.DetailLevel = 11;
        }

        /// <summary>
        /// Constructor from serialized member variables.
        /// </summary>		
        public GPGrid_SpherMerc(IGPElement igpElement)
            : base(igpElement)
        {
            this.DetailLevel = 11;
        }

        #endregion Constructors.

        #region Properties

        /// <summary>
        /// Level of detail; higher values give more detail.
        /// </summary>
        public int DetailLevel { get; set; }

        /// <summary>
        /// Gets the type of the grid.
        /// </summary>
        /// <value>The type of the grid.</value>
        public override string GridType
        {
            get
            {
                return "Spherical Mercator";
            }
        }

        /// <summary>
        /// Gets the _gGridType int for the Grid, needed for the Unity engine.
        /// </summary>
        /// <value>The type of the _g grid.</value>
        public override enGridType iGridType
        {
            get
            {
                return enGridType.SpherMerc;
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
            get { return 111; }
        }

        public static GPGrid_SpherMerc Create(int aDetailLevel, double x, double y, int aHeight = 0)
        {
            return new GPGrid_SpherMerc
            {
                xValue = x,
                yValue = y,
                heightValue = aHeight,
                DetailLevel = aDetailLevel
            };
        }

        public override GPDatum Datum()
        {
            return GPDatum.SpherMerc;
        }

        public override string ToStringUnit()
        {
            return "M / M (Spherical Mercator)";
        }

        /// <summary>
        /// Convert the grid to a different level of detail.
        /// </summary>
        /// <param name="LevelOfDetail"></param>
        /// <returns></returns>
        public IGP ConvertToLevelOfDetail(int LevelOfDetail)
        {
            GPGrid_SpherMerc result = (GPGrid_SpherMerc)Clone();
            int MoveDetailLevel = LevelOfDetail - DetailLevel;
            float Level = (float)System.Math.Pow(2, MoveDetailLevel);
            result.x = result.x * Level;
            result.y = result.y * Level;
            result.DetailLevel = LevelOfDetail;
            return new GP(result);
        }

        public override string ToString()
        {
            return "TBA";
        }

        /// <summary>
        /// Constrains a value to lie between two further values.
        /// </summary>
        /// <param name="n">The value to clip.</param>
        /// <param name="minValue">Minimum value.</param>
        /// <param name="maxValue">Maximum value.</param>
        /// <returns>The clipped value.</returns>
        static double Clip(double n, double minValue, double maxValue)
        {
            return System.Math.Min(System.Math.Max(n, minValue), maxValue);
        }

        /// <summary>
        /// Determines the map width and height (in pixels) at a specified level
        /// of detail.
        /// </summary>
        /// <param name="levelOfDetail">Level of detail, from 1 (lowest detail)
        /// to 23 (highest detail).</param>
        /// <returns>The map width and height in pixels.</returns>
        public static uint MapSize(int levelOfDetail)
        {
            return (uint)256 << levelOfDetail;
        }

        /// <summary>
        /// Determines the ground resolution (in meters per pixel) at a specified
        /// latitude and level of detail.
        /// </summary>
        /// <param name="latitude">Latitude (in degrees) at which to measure the
        /// ground resolution.</param>
        /// <param name="levelOfDetail">Level of detail, from 1 (lowest detail)
        /// to 23 (highest detail).</param>
        /// <returns>The ground resolution, in meters per pixel.</returns>
        public static double GroundResolution(double latitude, int levelOfDetail)
        {
            latitude = Clip(latitude, MinLatitude, MaxLatitude);
            return System.Math.Cos(latitude * System.Math.PI / 180) * 2 * System.Math.PI * EarthRadius / MapSize(levelOfDetail);
        }

        /// <summary>
        /// Determines the map scale at a specified latitude, level of detail,
        /// and screen resolution.
        /// </summary>
        /// <param name="latitude">Latitude (in degrees) at which to measure the
        /// ground resolution.</param>
        /// <param name="levelOfDetail">Level of detail, from 1 (lowest detail)
        /// to 23 (highest detail).</param>
        /// <param name="screenDpi">Resolution of the screen, in dots per inch.</param>
        /// <returns>The map scale, expressed as the denominator N of the ratio 1 : N.</returns>
        public static double MapScale(double latitude, int levelOfDetail, int screenDpi)
        {
            return GroundResolution(latitude, levelOfDetail) * screenDpi / 0.0254;
        }

        const double EarthRadius = 6378137;
        const double MinLatitude = -85.05112878;
        const double MaxLatitude = 85.05112878;
        const double MinLongitude = -180;
        const double MaxLongitude = 180;

        /// <summary>
        /// Converts a point from latitude/longitude WGS-84 coordinates (in degrees)
        /// into pixel XY coordinates at a specified level of detail.
        /// </summary>
        /// <param name="latitude">Latitude of the point, in degrees.</param>
        /// <param name="longitude">Longitude of the point, in degrees.</param>
        /// <param name="levelOfDetail">Level of detail, from 1 (lowest detail)
        /// to 23 (highest detail).</param>
        /// <returns>The pixel XY coordinates.</returns>
        public static Point LatLongToPixelXY(double latitude, double longitude, int levelOfDetail)
        {
            latitude = Clip(latitude, MinLatitude, MaxLatitude);
            longitude = Clip(longitude, MinLongitude, MaxLongitude);

            double x = (longitude + 180) / 360;
            double sinLatitude = System.Math.Sin(latitude * System.Math.PI / MaxLongitude);
            double y = 0.5 - System.Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * System.Math.PI);

            uint mapSize = MapSize(levelOfDetail);
            int pixelX = (int)Clip(x * mapSize + 0.5, 0, mapSize - 1);
            int pixelY = (int)(mapSize - Clip(y * mapSize + 0.5, 0, mapSize - 1));

            return new Point(){ x = pixelX, y = pixelY };
        }

        /// <summary>
        /// Converts a pixel from pixel XY coordinates at a specified level of detail
        /// into latitude/longitude WGS-84 coordinates (in degrees).
        /// </summary>
        /// <param name="pixelX">X coordinate of the point, in pixels.</param>
        /// <param name="pixelY">Y coordinates of the point, in pixels.</param>
        /// <param name="levelOfDetail">Level of detail, from 1 (lowest detail)
        /// to 23 (highest detail).</param>
        /// <param name="latitude">Output parameter receiving the latitude in degrees.</param>
        /// <param name="longitude">Output parameter receiving the longitude in degrees.</param>
        public static void PixelXYToLatLong(int pixelX, int pixelY, int levelOfDetail,
                                            out double latitude, out double longitude)
        {
            double mapSize = (double)MapSize(levelOfDetail);
            double x = (Clip(pixelX, 0, mapSize - 1) / mapSize) - 0.5;
            double y = 0.5 - (Clip(mapSize - pixelY, 0, mapSize - 1) / mapSize);

            latitude = 90 - 360 * System.Math.Atan(System.Math.Exp(-y * 2 * System.Math.PI)) / System.Math.PI;
            longitude = 360 * x;
        }

        /// <summary>
        /// Converts pixel XY coordinates into tile XY coordinates of the tile containing
        /// the specified pixel.
        /// </summary>
        /// <param name="pixelX">Pixel X coordinate.</param>
        /// <param name="pixelY">Pixel Y coordinate.</param>
        /// <param name="tileX">Output parameter receiving the tile X coordinate.</param>
        /// <param name="tileY">Output parameter receiving the tile Y coordinate.</param>
        public static void PixelXYToTileXY(int pixelX, int pixelY, out int tileX, out int tileY)
        {
            tileX = pixelX / 256;
            tileY = pixelY / 256;
        }
        /// <summary>
        /// Converts tile XY coordinates into pixel XY coordinates of the upper-left pixel
        /// of the specified tile.
        /// </summary>
        /// <param name="tileX">Tile X coordinate.</param>
        /// <param name="tileY">Tile Y coordinate.</param>
        /// <param name="pixelX">Output parameter receiving the pixel X coordinate.</param>
        /// <param name="pixelY">Output parameter receiving the pixel Y coordinate.</param>
        public static void TileXYToPixelXY(int tileX, int tileY, out int pixelX, out int pixelY)
        {
            pixelX = tileX * 256;
            pixelY = tileY * 256;
        }

        /// <summary>
        /// Converts tile XY coordinates into a QuadKey at a specified level of detail.
        /// </summary>
        /// <param name="tileX">Tile X coordinate.</param>
        /// <param name="tileY">Tile Y coordinate.</param>
        /// <param name="levelOfDetail">Level of detail, from 1 (lowest detail)
        /// to 23 (highest detail).</param>
        /// <returns>A string containing the QuadKey.</returns>
        public static string TileXYToQuadKey(int tileX, int tileY, int levelOfDetail)
        {
            StringBuilder quadKey = new StringBuilder();
            for (int i = levelOfDetail; i > 0; i--)
            {
                char digit = '0';
                int mask = 1 << (i - 1);
                if ((tileX & mask) != 0)
                {
                    digit++;
                }
                if ((tileY & mask) != 0)
                {
                    digit++;
                    digit++;
                }
                quadKey.Append(digit);
            }

            return quadKey.ToString();
        }

        /// <summary>
        /// Converts a QuadKey into tile XY coordinates.
        /// </summary>
        /// <param name="quadKey">QuadKey of the tile.</param>
        /// <param name="tileX">Output parameter receiving the tile X coordinate.</param>
        /// <param name="tileY">Output parameter receiving the tile Y coordinate.</param>
        /// <param name="levelOfDetail">Output parameter receiving the level of detail.</param>
        public static void QuadKeyToTileXY(string quadKey, out int tileX, out int tileY, out int levelOfDetail)
        {
            tileX = tileY = 0;
            levelOfDetail = quadKey.Length;
            for (int i = levelOfDetail; i > 0; i--)
            {
                int mask = 1 << (i - 1);
                switch (quadKey[levelOfDetail - i])
                {
                    case '0':
                        break;

                    case '1':
                        tileX |= mask;
                        break;

                    case '2':
                        tileY |= mask;
                        break;

                    case '3':
                        tileX |= mask;
                        tileY |= mask;
                        break;

                    default:
                        throw new System.ArgumentException("Invalid QuadKey digit sequence.");
                }
            }
        }

        #endregion Methods

        #region Converters

        /// <summary>
        /// Public use function to convert to other Grid types.
        /// </summary>
        /// <param name="targetPoint">Target grid type.</param>
        /// <returns>The specific target point.</returns>
        public override IGP ConvertToGeneric(ref IGP targetPoint)
        {
            if(targetPoint is GPGrid_WGS84)
            {
                return ConvertToSpecific((GPGrid_WGS84)targetPoint);
            }
            else if (targetPoint is GPGrid_UTM)
            {
                return ConvertToSpecific(new GPGrid_WGS84()).ConvertToGeneric(ref targetPoint);
            }
            else
            {
                return targetPoint;
            }
        }

        /// <summary>
        /// Convert to Lat/Long WGS84, our core grid.
        /// </summary>
        private IGP ConvertToSpecific(GPGrid_WGS84 targetCoordinate)
        {
            double Lat;
            double Long;

            PixelXYToLatLong((int)this.xValue, (int)this.yValue, DetailLevel, out Lat, out Long);

            targetCoordinate.latitudeValue = Lat;
            targetCoordinate.longitudeValue = Long;
            return targetCoordinate;
        }

        #endregion Converters
    }
}
