/*
 * The index of a map tile of one map; a tile is MapTypes.tileSide pixels square and tile (0,0)
 * starts at pixel (0,0).
 */
using System;
using OMN2.Map;

namespace OMN2.Grids
{
    public class MapTilePoint : BasePoint
    {
        public MapTilePoint(double aX, double aY, int aMTZI)
            : base(aX, aY, aMTZI) { }

        /// <summary>
        /// The tile holding the pixel.
        /// </summary>
        public MapTilePoint(PixelPoint aPixelPoint)
            : base(aPixelPoint._MapTypeZoomID)
        {
            float lTileSide = MapTypes.tileSide(_MapTypeZoomID);
            x = Math.Floor(aPixelPoint.x / lTileSide);
            y = Math.Floor(aPixelPoint.y / lTileSide);
        }
    }
}
