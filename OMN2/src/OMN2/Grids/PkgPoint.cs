/*
 * The bottom-left corner of a map package on the package grid of one map. Package units are
 * kilometres (pixels × CMPerPixel / 100000), and corners fall on multiples of MapTypes.PkgSize; the
 * package file is {PkgSize}/{x}/{x}_{y}.pkg.
 */
using System;
using OMN2.Grids.GPs;
using OMN2.Map;

namespace OMN2.Grids
{
    public class PkgPoint : BasePoint
    {
        public PkgPoint(double aX, double aY, int aMTZI)
            : base(aX, aY, aMTZI) { }

        /// <summary>
        /// The package holding the pixel; aRoundUp takes the next package boundary instead, so
        /// that a top-right corner includes the pixel's package.
        /// </summary>
        public PkgPoint(PixelPoint aPixelPoint, bool aRoundUp)
            : base(aPixelPoint._MapTypeZoomID)
        {
            double lUnitsPerPixel = MapTypes.CMPerPixelFromMTZI(_MapTypeZoomID) / 100000.0;
            double lPkgSize = MapTypes.PkgSize(_MapTypeZoomID);
            x = Snap(aPixelPoint.x * lUnitsPerPixel / lPkgSize, aRoundUp) * lPkgSize;
            y = Snap(aPixelPoint.y * lUnitsPerPixel / lPkgSize, aRoundUp) * lPkgSize;
        }

        public PkgPoint(GP aGP, int aMTZI, bool aRoundUp)
            : this(new PixelPoint(aGP, aMTZI), aRoundUp) { }

        /// <summary>
        /// The package holding the tile.
        /// </summary>
        public PkgPoint(MapTilePoint aMapTilePoint)
            : base(aMapTilePoint._MapTypeZoomID)
        {
            int lTilesPerPkg = MapTypes.TilesPerSideOfPkg(_MapTypeZoomID);
            double lPkgSize = MapTypes.PkgSize(_MapTypeZoomID);
            x = Math.Floor(aMapTilePoint.x / lTilesPerPkg) * lPkgSize;
            y = Math.Floor(aMapTilePoint.y / lTilesPerPkg) * lPkgSize;
        }

        public string HashString()
        {
            return string.Format("{0}_{1}_{2}", _MapTypeZoomID, x, y);
        }

        static double Snap(double aValue, bool aRoundUp)
        {
            return aRoundUp ? Math.Ceiling(aValue) : Math.Floor(aValue);
        }
    }
}
