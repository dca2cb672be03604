/*
 * A block of map tiles from the bottom-left tile BL up to, but not including, the top-right TR.
 */
using System;
using System.Collections.Generic;
using OMN2.Map;

namespace OMN2.Grids
{
    public class MapTileRect : BaseRect
    {
        public MapTileRect() : base() { }

        /// <summary>
        /// Every tile of one package: TilesPerSideOfPkg tiles each way from its corner.
        /// </summary>
        public MapTileRect(PkgPoint aPkgPoint)
        {
            int lMTZI = aPkgPoint._MapTypeZoomID;
            int lTilesPerPkg = MapTypes.TilesPerSideOfPkg(lMTZI);
            float lPkgSize = MapTypes.PkgSize(lMTZI);
            bl = new MapTilePoint(Math.Round(aPkgPoint.x / lPkgSize) * lTilesPerPkg, Math.Round(aPkgPoint.y / lPkgSize) * lTilesPerPkg, lMTZI);
            tr = new MapTilePoint(bl.x + lTilesPerPkg, bl.y + lTilesPerPkg, lMTZI);
        }

        public MapTilePoint BL
        {
            get { return new MapTilePoint(bl.x, bl.y, bl._MapTypeZoomID); }
        }

        public MapTilePoint TR
        {
            get { return new MapTilePoint(tr.x, tr.y, tr._MapTypeZoomID); }
        }

        public new int Left { get { return (int)bl.x; } }
        public new int Right { get { return (int)tr.x; } }
        public new int Bottom { get { return (int)bl.y; } }
        public new int Top { get { return (int)tr.y; } }

        public List<MapTilePoint> GetMapTilePoints()
        {
            List<MapTilePoint> lTiles = new List<MapTilePoint>();
            for (int x = Left; x < Right; x++)
                for (int y = Bottom; y < Top; y++)
                    lTiles.Add(new MapTilePoint(x, y, _MapTypeZoomID));
            return lTiles;
        }
    }
}
