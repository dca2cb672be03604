/*
 * Represents a rectangle in screen pixels by its bottom-left and top-right corners, each tagged
 * with a map type and zoom ID, and gives its corners, centre and equality. Corner getters and
 * Clone hand out new point objects, so changing a returned point leaves this rectangle's corners
 * as they were. ConvertToMTZI moves the rectangle to another zoom ID. Within one map datum it
 * rescales the coordinates; across datums it passes each corner through a GP and back into pixels.
 */
using System;
using OMN2.Map;

namespace OMN2.Grids
{
    public class PixelRect : BaseRect
    {

        public PixelRect() : base() { }

        public PixelRect(PixelPoint aBL, PixelPoint aTR)
            : base(aBL, aTR) { }

        public PixelRect(PixelPoint aCentre, double aWidth, double aHeight)
            : base(aCentre, aWidth, aHeight) { }

        public PixelRect(MapTileRect aMapTileRect)
        {
            tr = new PixelPoint(aMapTileRect.TR);
            bl = new PixelPoint(aMapTileRect.BL);
        }

        public PixelPoint TR
        {
            get { return new PixelPoint(tr.x, tr.y, tr._MapTypeZoomID); }
        }

        public PixelPoint BL
        {
            get { return new PixelPoint(bl.x, bl.y, bl._MapTypeZoomID); }
        }

        public PixelPoint TL
        {
            // The two mixed corners take x and y from different stored corners. TL carries the
            // top-right's zoom ID and BR carries the bottom-left's.
            get { return new PixelPoint(bl.x, tr.y, tr._MapTypeZoomID); }
        }

        public PixelPoint BR
        {
            get { return new PixelPoint(tr.x, bl.y, bl._MapTypeZoomID); }
        }

        public PixelPoint PixelPointCentre()
        {
            BasePoint l_centre = base.Centre();
            return new PixelPoint(l_centre.x, l_centre.y, l_centre._MapTypeZoomID);
        }

        public bool Equals(PixelRect aRect)
        {
            // Two rectangles are equal when no edge differs by more than 0.1 pixel, so small float
            // rounding doesn't break equality. For example, a Left of 10.05 still matches 10.0.
            if (Math.Abs(Left - aRect.Left) > 0.1) return false;
            if (Math.Abs(Right - aRect.Right) > 0.1) return false;
            if (Math.Abs(Top - aRect.Top) > 0.1) return false;
            if (Math.Abs(Bottom - aRect.Bottom) > 0.1) return false;
            return true;
        }


        public bool contains(PixelRect aPixelRect)
        {
            return base.contains((BaseRect)aPixelRect);
        }

        public PixelRect Clone()
        {
            PixelRect l_result = (PixelRect)this.MemberwiseClone();
            // Fresh corner points stop the clone from sharing its corner objects with the
            // original, which MemberwiseClone alone would do.
            l_result.bl = new BasePoint(bl.x, bl.y, bl._MapTypeZoomID);
            l_result.tr = new BasePoint(tr.x, tr.y, tr._MapTypeZoomID);

            return l_result;
        }
        public void ConvertToMTZI(int mtzi)
        {
            int l_thisMapDatum = OMN2.Map.MapTypes.MapDatum(_MapTypeZoomID);
            int l_mapDatum = OMN2.Map.MapTypes.MapDatum(mtzi);
            //Same mapDatum then just increase density
            if (l_thisMapDatum == l_mapDatum)
            {
                float l_thisCMPerPixel = OMN2.Map.MapTypes.CMPerPixelFromMTZI(_MapTypeZoomID);
                float l_cmPerPixel = OMN2.Map.MapTypes.CMPerPixelFromMTZI(mtzi);
                // The scale is the ratio of the two centimetres-per-pixel values. Going from 200
                // cm per pixel to 100 gives a scale of 2, so a corner at x 50 moves to x 100.
                float l_scale =  l_thisCMPerPixel / l_cmPerPixel;

                bl.x = bl.x * l_scale;
                bl.y = bl.y * l_scale;
                tr.x = tr.x * l_scale;
                tr.y = tr.y * l_scale;

                bl._MapTypeZoomID = tr._MapTypeZoomID = mtzi;
                return;
            }
            //For different mapDatums, more difficult, regrid via GPs
            OMN2.Grids.GPs.GP l_blNew = new GPs.GP(BL);
            OMN2.Grids.GPs.GP l_trNew = new GPs.GP(TR);

            // Both corners are rebuilt as pixel points for mtzi from their GP forms, replacing the
            // stored corners outright.
            this.bl = new PixelPoint(l_blNew, mtzi);
            this.tr = new PixelPoint(l_trNew, mtzi);
        }

        public PixelPoint Centre()
        {
            // Returns the midpoint of the corners: a bl.x of 10 and a tr.x of 30 give an x of 20.
            // The result uses the rectangle's own zoom ID.
            return new PixelPoint((bl.x + (tr.x - bl.x) / 2.0), (bl.y + (tr.y - bl.y) / 2.0), _MapTypeZoomID);
        }
    }
}
