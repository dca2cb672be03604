/*
 * The place of a map tile inside its package: columns and rows from the package's bottom-left
 * tile, as the package index stores them.
 */
using System;
using OMN2.Map;

namespace OMN2.Grids
{
    public class PkgTilePoint
    {
        public float x { get; set; }
        public float y { get; set; }

        public PkgTilePoint(MapTilePoint aMapTilePoint)
            : this(aMapTilePoint, MapTypes.TilesPerSideOfPkg(aMapTilePoint._MapTypeZoomID)) { }

        /// <summary>
        /// Takes the map's figures from aMtzData instead of looking them up.
        /// </summary>
        public PkgTilePoint(MapTilePoint aMapTilePoint, MtzData aMtzData)
            : this(aMapTilePoint, (int)Math.Round(aMtzData.PkgSize * 100000.0 / (aMtzData.CmPerPixel * aMtzData.TileSide))) { }

        PkgTilePoint(MapTilePoint aMapTilePoint, int aTilesPerPkg)
        {
            x = (float)(aMapTilePoint.x - Math.Floor(aMapTilePoint.x / aTilesPerPkg) * aTilesPerPkg);
            y = (float)(aMapTilePoint.y - Math.Floor(aMapTilePoint.y / aTilesPerPkg) * aTilesPerPkg);
        }
    }
}
