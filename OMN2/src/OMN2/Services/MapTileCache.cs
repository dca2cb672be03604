/*
 * An entry of the tile store in TilesForMap: a tile's column and row, keyed by the pair.
 */
using System;

namespace OMN2.Services
{
    public class MapTileCache
    {
        public double x { get; set; }
        public double y { get; set; }

        public Tuple<double, double> Coord
        {
            get { return Tuple.Create(x, y); }
        }
    }
}
