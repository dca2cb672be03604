/*
 * The package rectangles that a bounding box (GBB) covers at one map type and zoom: one per
 * corner pair of the box, each widened to whole packages, and the rectangle around them all.
 */
using System.Collections.Generic;
using OMN2.Grids.GPs;

namespace OMN2.Grids
{
    public class PkgRects
    {
        private readonly int _mapTypeZoomID;

        public List<PkgRect> _pkgRects = new List<PkgRect>();

        public PkgRects(GBB aGbb, int aMapTypeZoomID)
        {
            _mapTypeZoomID = aMapTypeZoomID;
            foreach (var tCorners in aGbb.GPRects)
            {
                _pkgRects.Add(new PkgRect(aMapTypeZoomID)
                    .union(new PkgPoint(tCorners.Item1, aMapTypeZoomID, false))
                    .union(new PkgPoint(tCorners.Item2, aMapTypeZoomID, false)));
            }
        }

        public PkgRect MinMax()
        {
            var tRect = new PkgRect(_mapTypeZoomID);
            foreach (var tPkgRect in _pkgRects)
                tRect = tRect.union(tPkgRect);
            return tRect;
        }
    }
}
