/*
 * Lists the map tile points covered by a package point, using a MapTileRect built from it.
 */
using System.Collections.Generic;
using OMN2.Grids;

namespace OMN2BL.Grids
{
    public static class GridsHelper
    {
        public static List<MapTilePoint> MapTilesInPkg(PkgPoint aPkgPoint)
        {
            var mapTileRect = new MapTileRect(aPkgPoint);
            return mapTileRect.GetMapTilePoints();
        }
    }
}
