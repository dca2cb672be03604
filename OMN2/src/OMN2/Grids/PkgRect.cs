/*
 * Represents an area in package coordinates and maps it onto a grid of downloadable packages. Each
 * package's side length comes from MapTypes.PkgSize for the rectangle's zoom ID. Rectangles are
 * built from pixel rectangles, from a point plus a distance, or from a single package corner, and
 * they grow or shrink with union and intersect. The ArraySize, ArrayOffset and ArrayX/Y methods
 * turn coordinate differences into whole-package counts by dividing by the package size and
 * truncating. save/load and saveOld/loadOld write two binary layouts, and each layout must be read
 * back with its own matching method.
 */
using System.IO;
using OMN2.Map;

namespace OMN2.Grids
{
    public class PkgRect : BaseRect
    {

        public PkgRect() : base() { }

        public PkgRect(int aMTZI) : base(aMTZI) { }

        public PkgRect(PkgPoint aX, PkgPoint aY)
            : base(aX, aY) { }

        public PkgRect(PixelRect aPixelRect)
        {
            tr = new PkgPoint(aPixelRect.TR,false);
            bl = new PkgPoint(aPixelRect.BL,false);

            // After conversion, both corners are set to the pixel rectangle's zoom ID.
            tr._MapTypeZoomID = bl._MapTypeZoomID = aPixelRect._MapTypeZoomID;
        }

        public PkgRect(PixelPoint aPixelPoint, int aDistance)
        {
            float l_PixelsToTravel = MapTypes.CMPerPixelFromMTZI(aPixelPoint._MapTypeZoomID);
            // The distance is multiplied by 100000 and divided by the centimetres-per-pixel value,
            // which gives a half-width in pixels. A distance of 2 at 500 cm per pixel gives 400,
            // so the box reaches 400 pixels on every side of the point.
            float l_CMs = (aDistance * 1000 * 100) / l_PixelsToTravel;

            PixelPoint l_tr = new PixelPoint(aPixelPoint.x + l_CMs, aPixelPoint.y + l_CMs, aPixelPoint._MapTypeZoomID);
            PixelPoint l_bl = new PixelPoint(aPixelPoint.x - l_CMs, aPixelPoint.y - l_CMs, aPixelPoint._MapTypeZoomID);
            //Make inclusive
            tr = new PkgPoint(l_tr, true);
            bl = new PkgPoint(l_bl, false);
        }


        public PkgPoint TR
        {
            get { return new PkgPoint(tr.x, tr.y, tr._MapTypeZoomID); }
        }

        public PkgPoint BL
        {
            get { return new PkgPoint(bl.x, bl.y, bl._MapTypeZoomID); }
        }

        public PkgPoint CentrePkgPoint
        {
            // Returns the midpoint of the corners, tagged with the bottom-left corner's zoom ID.
            get {return new PkgPoint(bl.x + (tr.x - bl.x) / 2.0, bl.y + (tr.y - bl.y) / 2.0, bl._MapTypeZoomID); }
        }

        public PkgRect(PkgPoint aPkgPoint)
        {
            bl = aPkgPoint;
            float l_PkgSize = MapTypes.PkgSize(aPkgPoint._MapTypeZoomID);
            // The rectangle covers exactly one package. With a package size of 256, a corner at
            // (512, 768) gives a top-right of (768, 1024).
            tr = new BasePoint(bl.x + l_PkgSize, bl.y + l_PkgSize, aPkgPoint._MapTypeZoomID);
        }

        public PkgRect union(PkgRect aRect)
        {
            return (PkgRect)((BaseRect)this).union(aRect);
        }

        public PkgRect union(PkgPoint aPoint)
        {
            // The point is first widened to its full one-package square, so the union covers that
            // whole package and not just the point.
            PkgRect lRect = new PkgRect(aPoint);
            return union(lRect);
        }

        public PkgRect intersect(PkgRect aRect)
        {
            return (PkgRect)((BaseRect)this).intersect(aRect);
        }

        public void save(BinaryWriter w)
        {
            base.save(w);
        }

        public void load(BinaryReader r)
        {
            base.load(r);
        }

        public void saveOld(BinaryWriter w)
        {
            base.saveOld(w);
            // The old layout appends the bottom-left zoom ID after the base data. loadOld reads it
            // back from the same position, so the two methods must stay in step; only bl's ID is
            // restored.
            w.Write(bl._MapTypeZoomID);
        }
        public void loadOld(BinaryReader r)
        {
            base.loadOld(r);
            bl._MapTypeZoomID = r.ReadInt32();
        }

        public int ArraySizeX()
        {
            int l_result = 0;

            float l_pkgSize = MapTypes.PkgSize(_MapTypeZoomID);
 
            if (tr.x - bl.x > 0 && l_pkgSize > 0)
            {
                // Truncating division counts whole packages only. A width of 768 with a size of
                // 256 gives 3, while a width of 700 gives 2.
                l_result = (int)((tr.x - bl.x) / l_pkgSize);
            }

            return l_result;
        }
        public int ArraySizeY()
        {
            int l_result = 0;
            float l_pkgSize = MapTypes.PkgSize(_MapTypeZoomID);
 
            if (tr.y - bl.y > 0 && l_pkgSize > 0)
            {
                l_result = (int)((tr.y - bl.y) / l_pkgSize);
            }

            return l_result;
        }
        public int ArraySizeXold()
        {
            int l_result = 0;

            float l_pkgSize = MapTypes.PkgSize(_MapTypeZoomID);
 
            if (tr.x - bl.x >= 0 && l_pkgSize > 0)
            {
                // The old count adds one so that both edge packages are included: a width of 512
                // with a size of 256 gives 3. A zero width is accepted here and gives 1, where
                // ArraySizeX returns 0.
                l_result = (int)((tr.x - bl.x) / l_pkgSize + 1);
            }

            return l_result;
        }
        public int ArraySizeYold()
        {
            int l_result = 0;
            float l_pkgSize = MapTypes.PkgSize(_MapTypeZoomID);
 
            if (tr.y - bl.y >= 0 && l_pkgSize > 0)
            {
                l_result = (int)((tr.y - bl.y) / l_pkgSize + 1);
            }

            return l_result;
        }

        public int ArrayOffsetX(PkgRect aPkgRect)
        {
            int l_result = 0;
 
            float l_pkgSize = MapTypes.PkgSize(_MapTypeZoomID);
 
            if (l_pkgSize > 0)
            {
                // Gives the offset in packages from this rectangle's bottom-left to the other's.
                // It can be negative, and the cast truncates toward zero, so -300 with a size of
                // 256 gives -1, not -2.
                l_result = (int)((aPkgRect.bl.x - bl.x) / l_pkgSize);
            }

            return l_result;
        }
        public int ArrayOffsetY(PkgRect aPkgRect)
        {
            int l_result = 0;
            float l_pkgSize = MapTypes.PkgSize(_MapTypeZoomID);

 
            if (l_pkgSize > 0)
            {
                l_result = (int)((aPkgRect.bl.y - bl.y) / l_pkgSize);
            }

            return l_result;
        }

        public int ArrayX(PkgPoint aPkgPoint)
        {
                int l_result = 0;

                float l_pkgSize = MapTypes.PkgSize(_MapTypeZoomID);
 
                // Points on or to the left of the bottom-left edge give column 0, so this never
                // returns a negative index. An x of 600 against a bl.x of 0 with a size of 256
                // gives column 2.
                if (aPkgPoint.x - bl.x > 0 && l_pkgSize > 0)
                {
                    l_result = (int)((aPkgPoint.x - bl.x) / l_pkgSize);
                }
                return l_result;
        }

        public int ArrayY(PkgPoint aPkgPoint)
        {
                int l_result = 0;
                float l_pkgSize = MapTypes.PkgSize(_MapTypeZoomID);
 
                if (aPkgPoint.y - bl.y > 0 && l_pkgSize > 0)
                {
                    l_result = (int)((aPkgPoint.y - bl.y) / l_pkgSize);
                }
                return l_result;
        }
        public Point ArrayXY(PkgPoint aPkgPoint,float aPkgSize = 0f)
        {
                // A zero size means the package size is looked up for this zoom ID, so callers can
                // pass in a size they already have. Column and row follow the same rules as ArrayX
                // and ArrayY.
                if (aPkgSize == 0) aPkgSize = MapTypes.PkgSize(_MapTypeZoomID);
                int l_x = 0;
                int l_y = 0;
 
                if (aPkgPoint.x - bl.x > 0 && aPkgSize > 0)
                    l_x = (int)((aPkgPoint.x - bl.x) / aPkgSize);
                            
                if (aPkgPoint.y - bl.y > 0 && aPkgSize > 0)
                    l_y = (int)((aPkgPoint.y - bl.y) / aPkgSize);

                Point l_result = new Point(l_x, l_y);
                return l_result;
        }
    }
}
