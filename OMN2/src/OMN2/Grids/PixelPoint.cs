/*
 * A pixel of one map, named by its map-type/zoom identifier, with y growing north. On projected
 * grids a pixel is tileSide / CMTileSide of a centimetre of ground; on WGS84 and spherical Mercator
 * maps the pixel is the coordinate itself, as GP(PixelPoint) reads it. Also a settings field, so it
 * keeps a public parameterless constructor and settable members for XmlSerializer.
 */
using OMN2.Grids.GPs;
using OMN2.Map;

namespace OMN2.Grids
{
    public class PixelPoint : BasePoint
    {
        public PixelPoint() { }

        public PixelPoint(double aX, double aY, int aMTZI)
            : base(aX, aY, aMTZI) { }

        /// <summary>
        /// The pixel of the map aMTZI at the grid point; the point is converted on a copy.
        /// </summary>
        public PixelPoint(GP aGP, int aMTZI)
            : base(aMTZI)
        {
            GPDatum lDatum = (GPDatum)MapTypes.MapDatum(aMTZI);
            GP lGP = (GP)aGP.Clone();
            lGP.ConvertTo(lDatum);
            x = lGP.xValue;
            y = lGP.yValue;
            if (lDatum != GPDatum.SpherMerc && lDatum != GPDatum.WGS84)
            {
                double lPixelsPerMetre = MapTypes.tileSide(aMTZI) * 100.0 / MapTypes.CMTileSide(aMTZI);
                x *= lPixelsPerMetre;
                y *= lPixelsPerMetre;
            }
        }

        /// <summary>
        /// The bottom-left pixel of the tile.
        /// </summary>
        public PixelPoint(MapTilePoint aMapTilePoint)
            : base(aMapTilePoint._MapTypeZoomID)
        {
            float lTileSide = MapTypes.tileSide(_MapTypeZoomID);
            x = aMapTilePoint.x * lTileSide;
            y = aMapTilePoint.y * lTileSide;
        }

        /// <summary>
        /// A corner or the centre of the package. Package units are kilometres: one of them is
        /// 100000 / CMPerPixel pixels.
        /// </summary>
        public PixelPoint(PkgPoint aPkgPoint, CornerCentre aCorner)
            : base(aPkgPoint._MapTypeZoomID)
        {
            double lPixelsPerUnit = 100000.0 / MapTypes.CMPerPixelFromMTZI(_MapTypeZoomID);
            double lOffset = 0;
            if (aCorner == CornerCentre.Centre)
                lOffset = MapTypes.PkgSize(_MapTypeZoomID) / 2.0;
            else if (aCorner == CornerCentre.TopRight)
                lOffset = MapTypes.PkgSize(_MapTypeZoomID);
            x = (aPkgPoint.x + lOffset) * lPixelsPerUnit;
            y = (aPkgPoint.y + lOffset) * lPixelsPerUnit;
        }

        public PixelPoint Clone()
        {
            return (PixelPoint)MemberwiseClone();
        }

        /// <summary>
        /// Moves the point, in place, to another map: by the ratio of centimetres per pixel within
        /// one datum, through a GP across datums. The same rules as PixelRect.ConvertToMTZI.
        /// </summary>
        public void ConvertToMTZI(int mtzi)
        {
            if (MapTypes.MapDatum(_MapTypeZoomID) == MapTypes.MapDatum(mtzi))
            {
                double lScale = MapTypes.CMPerPixelFromMTZI(_MapTypeZoomID) / MapTypes.CMPerPixelFromMTZI(mtzi);
                x *= lScale;
                y *= lScale;
            }
            else
            {
                PixelPoint lPoint = new PixelPoint(new GP(this), mtzi);
                x = lPoint.x;
                y = lPoint.y;
            }
            _MapTypeZoomID = mtzi;
        }
    }
}
