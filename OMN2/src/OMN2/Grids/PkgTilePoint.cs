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
        {
            // The tiles a package holds on a side, as PkgPoint counts them to find the package.
            int lTilesPerPkg = MapTypes.TilesPerSideOfPkg(aMapTilePoint._MapTypeZoomID);
            x = (float)(aMapTilePoint.x - Math.Floor(aMapTilePoint.x / lTilesPerPkg) * lTilesPerPkg);
            y = (float)(aMapTilePoint.y - Math.Floor(aMapTilePoint.y / lTilesPerPkg) * lTilesPerPkg);
        }

        /// <summary>
        /// The loader's form: the map's figures in aMtzData give the same place.
        /// </summary>
        public PkgTilePoint(MapTilePoint aMapTilePoint, MtzData aMtzData) : this(aMapTilePoint) { }
    }
}
