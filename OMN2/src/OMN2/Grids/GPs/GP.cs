/*
 * Wraps one concrete grid point, an IGP object chosen by datum, and passes coordinates, equality,
 * formatting and saving through to it. A point is built from a datum, a map pixel, a saved element
 * or a binary stream. ConvertTo replaces the wrapped object with one that GPConvert fills in for
 * another datum. Display and bearing methods convert a clone, so the stored point keeps its own
 * datum. Bearings move both ends to WGS84, run the Vincenty formula and turn the result into
 * compass degrees. Stream saving writes a header and then an inner type code; loading uses that
 * code to pick the concrete class.
 */
using System;
using System.IO;
using OMN2.Map;
using OMN2.Utils;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// This is the principal information element for all Map, Path and Data virtualisation
    /// </summary>
    [Serializable]
    public class GP : IGP, IPersistObject<IGPElement>
    {
        private const double MetrePerFoot = 0.3048;
        private const string HeightFormat = "###,##0.##";

        /// <summary>
        /// The wrapped point behind every coordinate, height and datum member. It stays null only
        /// after the IGPElement constructor gets null; nearly every member then throws.
        /// </summary>
        private IGP iGridPointCoordinate;

        /// <summary>
        /// Builds an empty point in StaticData.CurrentDatum. A datum with no case in GPByDatum,
        /// such as OSGBLatLon, throws.
        /// </summary>
        public GP()
            : base()
        {
            GPByDatum(StaticData.CurrentDatum);
        }

        /// <summary>
        /// The point is created in the map's own datum and the pixel position is written into it.
        /// </summary>
        public GP(PixelPoint pixelPoint) : this((GPDatum)MapTypes.MapDatum(pixelPoint._MapTypeZoomID))
        {
            // scale / tileSide is centimetres per pixel, and the / 100.0 below turns it into
            // metres. Example: a 100000 cm tile that is 250 pixels wide, at pixel x = 500, gives
            // 500 * 100000 / 250 / 100 = 2000.
            double scale = MapTypes.CMTileSide(pixelPoint._MapTypeZoomID); // tile size in cm
            double tileSide = MapTypes.tileSide(pixelPoint._MapTypeZoomID);
            int datum = MapTypes.MapDatum(pixelPoint._MapTypeZoomID);

            // Projected grids get metres. Spherical Mercator and WGS84 take the pixel values
            // unchanged. Any other datum leaves x and y as the default constructor set them.
            switch (datum)
            {
                // Projected points
                case (int)GPDatum.NatGridUK:
                case (int)GPDatum.Lambert93:
                case (int)GPDatum.NatGridIreland:
                    coordinatePoint.xValue = pixelPoint.x * scale / tileSide / 100.0;
                    coordinatePoint.yValue = pixelPoint.y * scale / tileSide / 100.0;
                    break;
                case (int)GPDatum.SpherMerc:
                case (int)GPDatum.WGS84:
                    coordinatePoint.xValue = pixelPoint.x;
                    coordinatePoint.yValue = pixelPoint.y;
                    break;
            }
            int pixelDatum = MapTypes.MapDatum(pixelPoint._MapTypeZoomID);
            // The target is a new empty point in the map's datum, so afterwards this point holds
            // that datum's concrete type.
            ConvertTo(new GP((GPDatum)pixelDatum));
        }


        /// <summary>
        /// Skips the default constructor, so only the stream decides the concrete type.
        /// </summary>
        public GP(BinaryReader aReader)
        {
            CustomLoadFromStream(aReader);
        }

        /// <summary>
        /// Header codes written by CustomSaveToStream. CustomLoadFromStream reads them back but
        /// does not check them.
        /// </summary>
        private readonly int ObjType = 2;
        private readonly int ObjVersion = 100;



        public GP(IGP coordinatePoint)
        {
            // Keeps the result of Clone() rather than the argument itself.
            this.iGridPointCoordinate = coordinatePoint.Clone();
        }

        public GP(IGPElement igpElement)
        {
            // A null element leaves iGridPointCoordinate null. GridType still answers, but members
            // that use the point throw.
            if (igpElement == null)
                return;

            // Fallback for a code not listed below: an empty NatGridUK point.
            IGP restoredGP = new GPGrid_NatGridUK();

            // Codes 101 to 111 are the concrete types' own ObjType values, the same set that
            // CustomLoadFromStream switches on. Codes 107 and 110 both restore a
            // GPGrid_OSINatGrid.
            switch (igpElement.ObjType)
            {
                case 101:
                    restoredGP = new GPGrid_NatGridUK(igpElement);
                    break;

                case 102:
                    restoredGP = new GPGrid_OSGB(igpElement);
                    break;
			
				case 103:
                    restoredGP = new GPGrid_OSGBLatLon(igpElement);
                    break;

                case 104:
                    restoredGP = new GPGrid_WGS84(igpElement);
                    break;

                case 105:
                    restoredGP = new GPGrid_OSI(igpElement);
                    break;

                case 106:
                    restoredGP = new GPGrid_OSILatLon(igpElement);
                    break;

                case 107:
                    restoredGP = new GPGrid_OSINatGrid(igpElement);
                    break;

                case 108:
                    restoredGP = new GPGrid_Lambert93(igpElement);
                    break;
                
                case 109:
                    restoredGP = new GPGrid_UTM(igpElement);
                    break;
                
                case 110:
                    restoredGP = new GPGrid_OSINatGrid(igpElement);
                    break;

                case 111:
                    restoredGP = new GPGrid_SpherMerc(igpElement);
                    break;
            }

            iGridPointCoordinate = restoredGP;
        }

        public GP(GPDatum aDatum)
        {
            GPByDatum(aDatum);
        }

        /// <summary>
        /// GPByDatumXY accepts OSGB and OSGBLatLon, which GPByDatumXYHeight rejects. Neither
        /// accepts OSI.
        /// </summary>
        public GP(GPDatum aDatum, double aXcoordinate, double aYcoordinate)
        {
            GPByDatumXY(aDatum, aXcoordinate, aYcoordinate);
        }

        /// <summary>
        /// Coordinates are read in StaticData.CurrentDatum, so the same numbers mean a different
        /// place if that setting changes.
        /// </summary>
        public GP(double aXcoordinate, double aYcoordinate)
        {
            GPByDatumXY(StaticData.CurrentDatum, aXcoordinate, aYcoordinate);
        }

        public GP(GPDatum aDatum, double aXcoordinate, double aYcoordinate, double aHeightcoordinate)
        {
            GPByDatumXYHeight(aDatum, aXcoordinate, aYcoordinate, aHeightcoordinate);
        }

        public GP(double aXcoordinate, double aYcoordinate, double aHeightcoordinate)
        {
            GPByDatumXYHeight(StaticData.CurrentDatum, aXcoordinate, aYcoordinate, aHeightcoordinate);
        }

        /// <summary>
        /// True only for the three metre-based national grids. It calls Datum() each time, so it
        /// throws when no point is held.
        /// </summary>
        public bool IsSquareGrid
        {
            get
            {
                return (this.Datum() == GPDatum.NatGridIreland)
                       || (this.Datum() == GPDatum.NatGridUK)
                       || (this.Datum() == GPDatum.Lambert93);
            }
        }
        // IGP interface implementation

        public IGP coordinatePoint
        {
            get { return iGridPointCoordinate; }
            set
            {
                iGridPointCoordinate = value;
            }
        }

        public string GridType
        {
            get
            {
                if (iGridPointCoordinate != null)
                {
                    return iGridPointCoordinate.GridType;
                }
                // Returned only when no point is held, for example after the IGPElement
                // constructor got null.
                return "OS Lat/Long"; // Default
            }
        }

        public enGridType iGridType
        {
            get
            {
                return iGridPointCoordinate.iGridType;
            }
        }

        public double heightValue
        {
            get
            {
                return iGridPointCoordinate.heightValue;
            }
            set
            {
                iGridPointCoordinate.heightValue = value;
            }
        }

        public double xValue
        {
            get
            {
                return iGridPointCoordinate.xValue;
            }
            set
            {
                iGridPointCoordinate.xValue = value;
            }
        }

        public double yValue
        {
            get
            {
                return iGridPointCoordinate.yValue;
            }
            set
            {
                iGridPointCoordinate.yValue = value;
            }
        }

        /// <summary>
        /// This wrapper's own code, 2, not the inner point's code. The inner code comes from
        /// iGridPointCoordinate.objTypeValue.
        /// </summary>
        public int objTypeValue
        {
            get
            {
                return ObjType;
            }
        }

        /// <summary>
        /// Write order is wrapper type, version, inner type code, then inner data.
        /// CustomLoadFromStream must read in exactly this order.
        /// </summary>
        public void CustomSaveToStream(BinaryWriter aWriter)
        {
            aWriter.Write(ObjType);
            aWriter.Write(ObjVersion);
            aWriter.Write(iGridPointCoordinate.objTypeValue);
            iGridPointCoordinate.CustomSaveToStream(aWriter);
        }

        /// <summary>
        /// Returns only the inner element, with no wrapper header. Its ObjType is the code the
        /// IGPElement constructor switches on.
        /// </summary>
        public IGPElement Save()
        {
            return iGridPointCoordinate.Save();
        }

        public void CustomLoadFromStream(BinaryReader aReader)
        {
            aReader.ReadInt32(); // ObjType
            aReader.ReadInt32(); // ObjVersion

            // The inner type code picks which class reads the rest of the stream. An unknown code
            // keeps the empty NatGridUK point and reads nothing more.
            int iGridPointType = aReader.ReadInt32();

            IGP restoredGP = new GPGrid_NatGridUK();

            switch (iGridPointType)
            {
                case 101:
                    restoredGP = new GPGrid_NatGridUK();
                    restoredGP.CustomLoadFromStream(aReader);
                    break;

                case 102:
                    restoredGP = new GPGrid_OSGB();
                    restoredGP.CustomLoadFromStream(aReader);
                    break;

                case 103:
                    restoredGP = new GPGrid_OSGBLatLon();
                    restoredGP.CustomLoadFromStream(aReader);
                    break;
                
                case 104:
                    restoredGP = new GPGrid_WGS84();
                    restoredGP.CustomLoadFromStream(aReader);
                    break;

                case 105:
                    restoredGP = new GPGrid_OSI();
                    restoredGP.CustomLoadFromStream(aReader);
                    break;

                case 106:
                    restoredGP = new GPGrid_OSILatLon();
                    restoredGP.CustomLoadFromStream(aReader);
                    break;

                case 107:
                    restoredGP = new GPGrid_OSINatGrid();
                    restoredGP.CustomLoadFromStream(aReader);
                    break;

                case 108:
                    restoredGP = new GPGrid_Lambert93();
                    restoredGP.CustomLoadFromStream(aReader);
                    break;
                
                case 109:
                    restoredGP = new GPGrid_UTM();
                    restoredGP.CustomLoadFromStream(aReader);
                    break;
                
                case 110:
                    restoredGP = new GPGrid_OSINatGrid();
                    restoredGP.CustomLoadFromStream(aReader);
                    break;

                case 111:
                    restoredGP = new GPGrid_SpherMerc();
                    restoredGP.CustomLoadFromStream(aReader);
                    break;
            }

            iGridPointCoordinate = restoredGP;
        }

        /// <summary>
        /// Display and bearing methods rely on this copy so they can convert without changing this
        /// point.
        /// </summary>
        public IGP Clone()
        {
            return new GP(this.coordinatePoint.Clone());
        }

        public bool Equals(double x, double y, double height)
        {
            return iGridPointCoordinate.Equals(x, y, height);
        }


        public bool Equals(IGP gp)
        {
            return iGridPointCoordinate.Equals(gp);
        }

        public GPDatum Datum()
        {
            return iGridPointCoordinate.Datum();
        }

        /// <summary>
        /// Returns null when no point is held, instead of throwing.
        /// </summary>
        public IGP ConvertToGeneric(ref IGP target)
        {
            return iGridPointCoordinate != null ? iGridPointCoordinate.ConvertToGeneric(ref target) : null;
        }

        /// <summary>
        /// Converts to StaticSettings.Datum, while ToString uses StaticData.CurrentDatum. The inner
        /// call always receives true, whatever aConvert was.
        /// </summary>
        public string Easting(bool aConvert = true)
        {
            GP theGP = (GP)this.Clone();
            if (aConvert)
                theGP.ConvertTo(StaticSettings.Datum);

            return theGP.iGridPointCoordinate.Easting(true);
        }

        public string Northing(bool aConvert = true)
        {
            GP theGP = (GP)this.Clone();
            if (aConvert)
                theGP.ConvertTo(StaticSettings.Datum);

            return theGP.iGridPointCoordinate.Northing(true);
        }

        public string ToStringUnit()
        {
            return iGridPointCoordinate.ToStringUnit();
        }

        public string ToString(int aPrecision, bool aSpaces = true)
        {
            GP theGP = (GP)this.Clone();
            // Formats in the current datum, whatever datum this point is stored in.
            theGP.ConvertTo(StaticData.CurrentDatum);

            return theGP.iGridPointCoordinate.ToString(aPrecision, aSpaces);
        }

        public override string ToString()
        {
            GP theGP = (GP)this.Clone();
            theGP.ConvertTo(StaticData.CurrentDatum);

            return theGP.iGridPointCoordinate.ToString();
        }

        public string ToStringNoConversion()
        {
            GP theGP = (GP)this.Clone();

            return theGP.iGridPointCoordinate.ToString();
        }

        /// <summary>
        /// Null checks run first, so comparing two nulls gives true and null with non-null gives
        /// false. Otherwise the inner point is compared with b passed as an IGP, which picks the
        /// IGP overload of Equals.
        /// </summary>
        public static bool operator ==(GP a, GP b)
        {
            if ((ReferenceEquals(a, null)) && (!ReferenceEquals(b, null)))
                return false;
            if ((!ReferenceEquals(a, null)) && (ReferenceEquals(b, null)))
                return false;
            if ((ReferenceEquals(a, null)) && (ReferenceEquals(b, null)))
                return true;
            if (ReferenceEquals(a, b))
                return true;
            return a.iGridPointCoordinate.Equals((IGP)b);
        }

        public static bool operator !=(GP a, GP b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Supports NatGridUK, OSGB, OSI, NatGridIreland, Lambert93, SpherMerc, WGS84 and UTM. Any
        /// other datum throws.
        /// </summary>
        private void GPByDatum(GPDatum aDatum)
        {
            switch (aDatum)
            {
                case GPDatum.NatGridUK:
                    {
                        iGridPointCoordinate = new GPGrid_NatGridUK();
                        break;
                    }
                case GPDatum.OSGB:
                    {
                        iGridPointCoordinate = new GPGrid_OSGB();
                        break;
                    }
                case GPDatum.OSI:
                    {
                        iGridPointCoordinate = new GPGrid_OSI();
                        break;
                    }
                case GPDatum.NatGridIreland:
                    {
                        iGridPointCoordinate = new GPGrid_OSINatGrid();
                        break;
                    }
                case GPDatum.Lambert93:
                    {
                        iGridPointCoordinate = new GPGrid_Lambert93();
                        break;
                    }
                case GPDatum.SpherMerc:
                    {
                        iGridPointCoordinate = new GPGrid_SpherMerc();
                        break;
                    }
                case GPDatum.WGS84:
                    {
                        iGridPointCoordinate = new GPGrid_WGS84();
                        break;
                    }
                case GPDatum.UTM:
                    {
                        iGridPointCoordinate = new GPGrid_UTM();
                        break;
                    }
                default:
                    throw new Exception("Error creating GP: invalid map datum");
            }
        }

        /// <summary>
        /// The two national grids take coordinates through constructor arguments. The other types
        /// get xValue and yValue through object initialisers.
        /// </summary>
        private void GPByDatumXY(GPDatum aDatum, double aXcoordinate, double aYcoordinate)
        {
            switch (aDatum)
            {
                case GPDatum.NatGridUK:
                    iGridPointCoordinate = new GPGrid_NatGridUK(aXcoordinate, aYcoordinate);
                    break;
                case GPDatum.NatGridIreland:
                    iGridPointCoordinate = new GPGrid_OSINatGrid(aXcoordinate, aYcoordinate);
                    break;
                case GPDatum.Lambert93:
                    iGridPointCoordinate = new GPGrid_Lambert93 { xValue = aXcoordinate, yValue = aYcoordinate };
                    break;
                case GPDatum.WGS84:
                    iGridPointCoordinate = new GPGrid_WGS84 {xValue = aXcoordinate, yValue = aYcoordinate};
					break;
                case GPDatum.UTM:
                    iGridPointCoordinate = new GPGrid_UTM { xValue = aXcoordinate, yValue = aYcoordinate };
                    break;
                case GPDatum.SpherMerc:
                    iGridPointCoordinate = new GPGrid_SpherMerc { xValue = aXcoordinate, yValue = aYcoordinate };
                    break;
                case GPDatum.OSGBLatLon:
                    iGridPointCoordinate = new GPGrid_OSGBLatLon { xValue = aXcoordinate, yValue = aYcoordinate };
                    break;
                case GPDatum.OSGB:
                    iGridPointCoordinate = new GPGrid_OSGB { xValue = aXcoordinate, yValue = aYcoordinate };
                    break;
                default:
                    throw new Exception("Error creating GP: invalid map datum");
            }
        }

        /// <summary>
        /// Same as GPByDatumXY plus a height, but OSGB and OSGBLatLon are not accepted here and
        /// throw.
        /// </summary>
        private void GPByDatumXYHeight(GPDatum aDatum, double aXcoordinate, double aYcoordinate, double aHeightcoordinate)
        {
            switch (aDatum)
            {
                case GPDatum.NatGridUK:
                    {
                        iGridPointCoordinate = new GPGrid_NatGridUK(aXcoordinate, aYcoordinate, aHeightcoordinate);
                        break;
                    }
                case GPDatum.NatGridIreland:
                    {
                        iGridPointCoordinate = new GPGrid_OSINatGrid(aXcoordinate, aYcoordinate, aHeightcoordinate);
                        break;
                    }
                case GPDatum.Lambert93:
                    {
                        iGridPointCoordinate = new GPGrid_Lambert93 { xValue = aXcoordinate, yValue = aYcoordinate, heightValue = aHeightcoordinate };
                        break;
                    }
                case GPDatum.UTM:
                    {
                        iGridPointCoordinate = new GPGrid_UTM { xValue = aXcoordinate, yValue = aYcoordinate, heightValue = aHeightcoordinate };
                        break;
                    }
                case GPDatum.SpherMerc:
                    {
                        iGridPointCoordinate = new GPGrid_SpherMerc { xValue = aXcoordinate, yValue = aYcoordinate, heightValue = aHeightcoordinate };
                        break;
                    }
                case GPDatum.WGS84:
                    {
                        iGridPointCoordinate = new GPGrid_WGS84 { xValue = aXcoordinate, yValue = aYcoordinate, heightValue = aHeightcoordinate };
                        break;
                    }
                default:
                    throw new Exception("Error creating GP: invalid map datum");
            }
        }

        public void ConvertTo(GPDatum aDatum)
        {
            // The target is an empty point made by GPByDatum, so this throws for datums GPByDatum
            // does not support.
            this.ConvertTo(new GP(aDatum));
        }

        public void ConvertTo(GP ConversionTargetPoint)
        {
            IGP fromGP = coordinatePoint;
            IGP targetGP = ConversionTargetPoint.coordinatePoint;

            // GPConvert receives the target by ref. This point then takes whatever object
            // GPConvert leaves in targetGP, and its previous object is dropped.
            GPConvert.ConvertTo(ref targetGP, fromGP);

            coordinatePoint = targetGP;
        }

        public GD GetFlatLineDistance(GP lineStartGP, GP lineEndGP)
        {
            // The distance is computed by GD from this point and the two line ends. Any datum
            // handling is left to GD.
            return new GD(this, lineStartGP, lineEndGP);
        }

        private double BearingValueDetailed(GP endPoint)
        {
            // Both ends are converted on clones to WGS84, so the stored points and their datums
            // stay unchanged.
            GP startGP = (GP)this.Clone();
            startGP.ConvertTo(GPDatum.WGS84);

            GP endGP = (GP)endPoint.Clone();
            endGP.ConvertTo(GPDatum.WGS84);

            double InitialBearing = 0.0;
            double FinalBearing = 0.0;

            // y is passed before x for each end. The initial and final bearings come back through
            // the ref arguments.
            OMN2Core.Grids.Vincenty.vincentyFormula(startGP.yValue, startGP.xValue, endGP.yValue, endGP.xValue, ref InitialBearing, ref FinalBearing);

            PolarPoint.Radian2Degree(OMN2Core.Grids.Vincenty.VincentyRadians2AvgpsRadians(InitialBearing));

            double FinalBearingAvgaps = PolarPoint.Radian2Degree(OMN2Core.Grids.Vincenty.VincentyRadians2AvgpsRadians(FinalBearing));

            // Only the final bearing is used.
            double Result = FinalBearingAvgaps;

            // These steps compute (90 - b) wrapped into 0 to 360. Example: b = 0 gives -90, then
            // 270, then 90. b = 90 gives 0, then 360, then 0. b = 180 gives 90, then 270.
            Result = Result - 90;
            if (Result < 0)
            {
                Result = Result + 360;
            }

            Result = 360 - Result;
            if (Result >= 360)
            {
                Result = Result - 360;
            }

            return Result;
        }

        public int BearingValue(GP endPoint)
        {
            // Convert.ToInt32 rounds half to even, and the result is not wrapped again, so 359.5
            // or more comes out as 360.
            return Convert.ToInt32(BearingValueDetailed(endPoint));
        }

        public int BearingValueVariation(GP endPoint)
        {
            // Variation is added before rounding, and the sum is wrapped once. Example: 350.2 + 12
            // rounds to 362, giving 2. A sum of exactly 0 becomes 360, so north shows as 360 here.
            int Result = Convert.ToInt32(BearingValueDetailed(endPoint) + StaticData.MagneticVariation);

            if (Result <= 0)
            {
                Result = Result + 360;
            }
            else
                if (Result >= 360)
                {
                    Result = Result - 360;
                }
            return Result;
        }

        public string Bearing(GP endPoint)
        {
            // True bearing without magnetic variation, shown as a whole number followed by a
            // degree sign.
            int Brg = BearingValue(endPoint);

            char temp = '°';
            return Brg.ToString() + temp.ToString();
        }
    }
}
