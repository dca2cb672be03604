/*
 * Converts a point from one grid system to another by filling a target point object with values
 * from the TransformOS and TransformOSI routines. ConvertTo is the public entry: it makes a blank
 * instance of the wanted type through GPFactory and passes it to the source point's
 * ConvertToGeneric, which picks one of the internal ConvertToSpecific overloads by the target's
 * runtime type. There are two groups with the same shape. Great Britain types pivot on
 * GPGrid_NatGridUK and Irish types pivot on GPGrid_OSINatGrid, and GPGrid_WGS84 is reachable from
 * both. In this class, direct transforms exist only between a pivot and each other type, and every
 * other pair is two overloads chained through a temporary pivot instance.
 */
using System;
namespace OMN2.Grids.GPs
{
    public class GPConvert
    {
        /// <summary>
        /// The second argument is the point being converted, and destPoint only supplies the wanted
        /// type. On return destPoint refers to the converted point. When both runtime types match,
        /// destPoint takes the very same object as targetPoint, so the two references share one
        /// instance and no copy is made.
        /// </summary>
        public static void ConvertTo(ref IGP destPoint, IGP targetPoint)
        {
            if (targetPoint.GetType() == destPoint.GetType())
            {
                destPoint = targetPoint;
                return;
            }
            // A fresh default instance is the target, so the conversion writes into a new object
            // and not into the caller's original destPoint. The object returned by
            // ConvertToGeneric is what the caller gets, because a chained conversion returns the
            // final point of the chain.
            IGP temp = GPFactory.BuildFromGP(destPoint);
            destPoint = targetPoint.ConvertToGeneric(ref temp);
        }

        /// <summary>
        /// Splits a plain national grid easting/northing into a square name plus x and y, and
        /// copies the height unchanged. BuildCoordinateString must run after those are set, because
        /// conversions out of GPGrid_OSGB read that string and not x and y.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_NatGridUK sourceCoordinate, ref GPGrid_OSGB targetCoordinate)
        {
            string square;
            double x;
            double y;
            double sourceX = sourceCoordinate.xValue;
            double sourceY = sourceCoordinate.yValue;
            TransformOS.NatGridUKToOSGB(out square, out x, out y, sourceX, sourceY);
            targetCoordinate.squareNameValue = square;
            targetCoordinate.xValue = x;
            targetCoordinate.yValue = y;
            targetCoordinate.heightValue = sourceCoordinate.heightValue;
            targetCoordinate.BuildCoordinateString();
        }

        /// <summary>
        /// Only easting and northing feed the transform, so the latitude and longitude come from
        /// position alone and the height is carried over as it stands.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_NatGridUK sourceCoordinate, ref GPGrid_OSGBLatLon targetCoordinate)
        {
            double latitude;
            double longitude;
            double sourceX = sourceCoordinate.xValue;
            double sourceY = sourceCoordinate.yValue;
            TransformOS.NatGridUKToOSGBLatLon(out latitude, out longitude, sourceX, sourceY);
            targetCoordinate.latitudeValue = latitude;
            targetCoordinate.longitudeValue = longitude;
            targetCoordinate.heightValue = sourceCoordinate.heightValue;
        }

        /// <summary>
        /// Unlike the lat/lon overload, this one passes the height through the transform and stores
        /// the height it returns, so the WGS84 height can differ from the source height.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_NatGridUK sourceCoordinate, ref GPGrid_WGS84 targetCoordinate)
        {
            double latitude;
            double longitude;
            double height;
            double sourceX = sourceCoordinate.xValue;
            double sourceY = sourceCoordinate.yValue;
            double sourceHeight = sourceCoordinate.heightValue;
            // Any height below -1000 is replaced by 0 before transforming. For example, -9999 goes
            // in as 0 while -999 goes in unchanged. Only the local copy changes, not the source
            // point.
            if (sourceHeight < -1000.0)
            {
                sourceHeight = 0.0;
            }
            TransformOS.NatGridUKToWGS84(out latitude, out longitude, out height, sourceX, sourceY, sourceHeight);
            targetCoordinate.latitudeValue = latitude;
            targetCoordinate.longitudeValue = longitude;
            targetCoordinate.heightValue = height;
        }

        /// <summary>
        /// The position is parsed from the lettered string coordinate, not from the source's x and
        /// y, so the string must already be built or adjusted before this runs. The two trailing
        /// numeric arguments are passed as 0, and the source height is copied across afterwards.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_OSGB sourceCoordinate, ref GPGrid_NatGridUK targetCoordinate)
        {
            double x;
            double y;
            string sourceString = sourceCoordinate.stringCoordinateValue;
            double sourceHeight = 0.0;
            double sourceRef = 0.0;
            TransformOS.OSGBToNatGridUK(out x, out y, sourceString, sourceHeight, sourceRef);
            targetCoordinate.xValue = x;
            targetCoordinate.yValue = y;
            targetCoordinate.heightValue = sourceCoordinate.heightValue;
        }

        /// <summary>
        /// Chains through a temporary national grid point: first lettered string to
        /// easting/northing, then easting/northing to latitude/longitude. The height survives both
        /// steps because each step copies it.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_OSGB sourceCoordinate, ref GPGrid_OSGBLatLon targetCoordinate)
        {
            GPGrid_NatGridUK natGridUK_Coord = new GPGrid_NatGridUK();
            GPConvert.ConvertToSpecific(sourceCoordinate, ref natGridUK_Coord);
            GPConvert.ConvertToSpecific(natGridUK_Coord, ref targetCoordinate);
        }

        /// <summary>
        /// Same two-step path, but ending in the WGS84 transform, so a height below -1000 carried
        /// over from the source is turned into 0 on the way.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_OSGB sourceCoordinate, ref GPGrid_WGS84 targetCoordinate)
        {
            GPGrid_NatGridUK natGridUK_Coord = new GPGrid_NatGridUK();
            GPConvert.ConvertToSpecific(sourceCoordinate, ref natGridUK_Coord);
            GPConvert.ConvertToSpecific(natGridUK_Coord, ref targetCoordinate);
        }

        /// <summary>
        /// The inverse of the NatGridUK-to-lat/lon overload: only latitude and longitude are
        /// transformed, and the height is copied as it is.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_OSGBLatLon sourceCoordinate, ref GPGrid_NatGridUK targetCoordinate)
        {
            double x;
            double y;
            double sourceLat = sourceCoordinate.latitudeValue;
            double sourceLon = sourceCoordinate.longitudeValue;
            TransformOS.OSGBLatLonToNatGridUK(out x, out y, sourceLat, sourceLon);
            targetCoordinate.xValue = x;
            targetCoordinate.yValue = y;
            targetCoordinate.heightValue = sourceCoordinate.heightValue;
        }

        /// <summary>
        /// Latitude/longitude reaches the lettered grid through easting/northing, and the second
        /// step also rebuilds the target's string coordinate.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_OSGBLatLon sourceCoordinate, ref GPGrid_OSGB targetCoordinate)
        {
            GPGrid_NatGridUK natGridUK_Coord = new GPGrid_NatGridUK();
            GPConvert.ConvertToSpecific(sourceCoordinate, ref natGridUK_Coord);
            GPConvert.ConvertToSpecific(natGridUK_Coord, ref targetCoordinate);
        }

        /// <summary>
        /// Going through easting/northing means the WGS84 step sees the copied height and applies
        /// the below -1000 rule to it.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_OSGBLatLon sourceCoordinate, ref GPGrid_WGS84 targetCoordinate)
        {
            GPGrid_NatGridUK natGridUK_Coord = new GPGrid_NatGridUK();
            GPConvert.ConvertToSpecific(sourceCoordinate, ref natGridUK_Coord);
            GPConvert.ConvertToSpecific(natGridUK_Coord, ref targetCoordinate);
        }

        /// <summary>
        /// The WGS84 height is transformed along with the position, and the result replaces the
        /// target's height.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_WGS84 sourceCoordinate, ref GPGrid_NatGridUK targetCoordinate)
        {
            double x;
            double y;
            double height;
            double sourceLat = sourceCoordinate.latitudeValue;
            double sourceLon = sourceCoordinate.longitudeValue;
            double sourceHeight = sourceCoordinate.heightValue;
            TransformOS.WGS84ToNatGridUK(out x, out y, out height, sourceLat, sourceLon, sourceHeight);
            targetCoordinate.xValue = x;
            targetCoordinate.yValue = y;
            targetCoordinate.heightValue = height;
        }

        /// <summary>
        /// WGS84 reaches the lettered grid and the GB lat/lon form only through the national grid
        /// pivot. The pivot point is a local that is never returned.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_WGS84 sourceCoordinate, ref GPGrid_OSGB targetCoordinate)
        {
            GPGrid_NatGridUK natGridUK_Coord = new GPGrid_NatGridUK();
            GPConvert.ConvertToSpecific(sourceCoordinate, ref natGridUK_Coord);
            GPConvert.ConvertToSpecific(natGridUK_Coord, ref targetCoordinate);
        }

        internal static void ConvertToSpecific(GPGrid_WGS84 sourceCoordinate, ref GPGrid_OSGBLatLon targetCoordinate)
        {
            GPGrid_NatGridUK natGridUK_Coord = new GPGrid_NatGridUK();
            GPConvert.ConvertToSpecific(sourceCoordinate, ref natGridUK_Coord);
            GPConvert.ConvertToSpecific(natGridUK_Coord, ref targetCoordinate);
        }

        //OSI
        internal static void ConvertToSpecific(GPGrid_OSINatGrid sourceCoordinate, ref GPGrid_OSI targetCoordinate)
        {
            // The Irish counterpart of the NatGridUK-to-OSGB overload: the transform splits
            // easting/northing into a square name plus x and y, and the height is copied. The
            // lettered string is rebuilt last so that later conversions from this point read
            // current values.
            string square;
            double x;
            double y;
            double sourceX = sourceCoordinate.xValue;
            double sourceY = sourceCoordinate.yValue;
            TransformOSI.OSINatGridToOSI(out square, out x, out y, sourceX, sourceY);
            targetCoordinate.squareNameValue = square;
            targetCoordinate.xValue = x;
            targetCoordinate.yValue = y;
            targetCoordinate.heightValue = sourceCoordinate.heightValue;
            targetCoordinate.BuildCoordinateString();
        }

        /// <summary>
        /// Latitude and longitude come from easting and northing alone, and the height is copied
        /// unchanged.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_OSINatGrid sourceCoordinate, ref GPGrid_OSILatLon targetCoordinate)
        {
            double latitude;
            double longitude;
            double sourceX = sourceCoordinate.xValue;
            double sourceY = sourceCoordinate.yValue;
            TransformOSI.OSINatGridToOSILatLon(out latitude, out longitude, sourceX, sourceY);
            targetCoordinate.latitudeValue = latitude;
            targetCoordinate.longitudeValue = longitude;
            targetCoordinate.heightValue = sourceCoordinate.heightValue;
        }

        /// <summary>
        /// The source height is passed to the transform as it is, and the returned height replaces
        /// the target's.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_OSINatGrid sourceCoordinate, ref GPGrid_WGS84 targetCoordinate)
        {
            double latitude;
            double longitude;
            double height;
            double sourceX = sourceCoordinate.xValue;
            double sourceY = sourceCoordinate.yValue;
            double sourceHeight = sourceCoordinate.heightValue;
            TransformOSI.OSINatGridToWGS84(out latitude, out longitude, out height, sourceX, sourceY, sourceHeight);
            targetCoordinate.latitudeValue = latitude;
            targetCoordinate.longitudeValue = longitude;
            targetCoordinate.heightValue = height;
        }

        internal static void ConvertToSpecific(GPGrid_OSI sourceCoordinate, ref GPGrid_OSINatGrid targetCoordinate)
        {
            double x;
            double y;
            // As with the GB lettered grid, the position is parsed from the string coordinate and
            // the source's x and y are not read. The height is copied afterwards.
            string sourceString = sourceCoordinate.stringCoordinateValue;
            Console.WriteLine("====== " + sourceString);
            double sourceHeight = 0.0;
            double sourceRef = 0.0;
            TransformOSI.OSIToOSINatGrid(out x, out y, sourceString, sourceHeight, sourceRef);
            targetCoordinate.xValue = x;
            targetCoordinate.yValue = y;
            targetCoordinate.heightValue = sourceCoordinate.heightValue;
        }

        /// <summary>
        /// Two steps through a temporary OSINatGrid point, so the string coordinate alone decides
        /// the resulting latitude and longitude.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_OSI sourceCoordinate, ref GPGrid_OSILatLon targetCoordinate)
        {
            GPGrid_OSINatGrid osiNatGrid_Coord = new GPGrid_OSINatGrid();
            GPConvert.ConvertToSpecific(sourceCoordinate, ref osiNatGrid_Coord);
            GPConvert.ConvertToSpecific(osiNatGrid_Coord, ref targetCoordinate);
        }

        internal static void ConvertToSpecific(GPGrid_OSI sourceCoordinate, ref GPGrid_WGS84 targetCoordinate)
        {
            GPGrid_OSINatGrid osiNatGrid_Coord = new GPGrid_OSINatGrid();
            GPConvert.ConvertToSpecific(sourceCoordinate, ref osiNatGrid_Coord);
            GPConvert.ConvertToSpecific(osiNatGrid_Coord, ref targetCoordinate);
        }

        /// <summary>
        /// Only latitude and longitude are transformed, and the height is copied.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_OSILatLon sourceCoordinate, ref GPGrid_OSINatGrid targetCoordinate)
        {
            double x;
            double y;
            double sourceLat = sourceCoordinate.latitudeValue;
            double sourceLon = sourceCoordinate.longitudeValue;
            TransformOSI.OSILatLonToOSINatGrid(out x, out y, sourceLat, sourceLon);
            targetCoordinate.xValue = x;
            targetCoordinate.yValue = y;
            targetCoordinate.heightValue = sourceCoordinate.heightValue;
        }

        /// <summary>
        /// The path goes through the Irish national grid, so the final step rebuilds the target's
        /// lettered string.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_OSILatLon sourceCoordinate, ref GPGrid_OSI targetCoordinate)
        {
            GPGrid_OSINatGrid osiNatGrid_Coord = new GPGrid_OSINatGrid();
            GPConvert.ConvertToSpecific(sourceCoordinate, ref osiNatGrid_Coord);
            GPConvert.ConvertToSpecific(osiNatGrid_Coord, ref targetCoordinate);
        }

        internal static void ConvertToSpecific(GPGrid_OSILatLon sourceCoordinate, ref GPGrid_WGS84 targetCoordinate)
        {
            GPGrid_OSINatGrid osiNatGrid_Coord = new GPGrid_OSINatGrid();
            GPConvert.ConvertToSpecific(sourceCoordinate, ref osiNatGrid_Coord);
            GPConvert.ConvertToSpecific(osiNatGrid_Coord, ref targetCoordinate);
        }

        /// <summary>
        /// Position and height are both transformed, and the target's previous height is
        /// overwritten with the transform's output.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_WGS84 sourceCoordinate, ref GPGrid_OSINatGrid targetCoordinate)
        {
            double x;
            double y;
            double height;
            double sourceLat = sourceCoordinate.latitudeValue;
            double sourceLon = sourceCoordinate.longitudeValue;
            double sourceHeight = sourceCoordinate.heightValue;
            TransformOSI.WGS84ToOSINatGrid(out x, out y, out height, sourceLat, sourceLon, sourceHeight);
            targetCoordinate.xValue = x;
            targetCoordinate.yValue = y;
            targetCoordinate.heightValue = height;
        }

        /// <summary>
        /// WGS84 reaches the Irish lettered and lat/lon forms only by first making a temporary
        /// OSINatGrid point.
        /// </summary>
        internal static void ConvertToSpecific(GPGrid_WGS84 sourceCoordinate, ref GPGrid_OSI targetCoordinate)
        {
            GPGrid_OSINatGrid osiNatGrid_Coord = new GPGrid_OSINatGrid();
            GPConvert.ConvertToSpecific(sourceCoordinate, ref osiNatGrid_Coord);
            GPConvert.ConvertToSpecific(osiNatGrid_Coord, ref targetCoordinate);
        }

        internal static void ConvertToSpecific(GPGrid_WGS84 sourceCoordinate, ref GPGrid_OSILatLon targetCoordinate)
        {
            GPGrid_OSINatGrid osiNatGrid_Coord = new GPGrid_OSINatGrid();
            GPConvert.ConvertToSpecific(sourceCoordinate, ref osiNatGrid_Coord);
            GPConvert.ConvertToSpecific(osiNatGrid_Coord, ref targetCoordinate);
        }
    }
}
