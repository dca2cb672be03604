/*
 * Holds a map-grid rectangle as two BasePoint corners, bl with the smallest x and y and tr with
 * the largest, tagged with a zoom id carried on bl. The default constructors start inverted so
 * that union calls can grow it from nothing. The other methods merge, clip, move, enlarge and
 * compare corners, and read or write them in a versioned or older unversioned binary layout. Each
 * layout must be read with the load method that matches the save method that wrote it.
 */
using System;
using System.Drawing;
using System.IO;

namespace OMN2.Grids
{
    public class BaseRect
    {
        public int Version { get; set; }
        public BasePoint bl = null,
                         tr = null;
        public int _MapTypeZoomID { get { return bl._MapTypeZoomID; } }

        #region Constructors
        public BaseRect()
        {
            bl = new BasePoint();
            tr = new BasePoint();
            // The corners are inverted: bl is at the maximum and tr at the minimum. Any union
            // therefore replaces every coordinate, and isReady stays false until that happens.
            bl.x = bl.y = Int32.MaxValue;
            tr.x = tr.y = Int32.MinValue;
        }
        public BaseRect(int aMTZI)
        {
            bl = new BasePoint(aMTZI);
            tr = new BasePoint(aMTZI);
            bl.x = bl.y = Int32.MaxValue;
            tr.x = tr.y = Int32.MinValue;
        }
        public BaseRect(BasePoint aBL, BasePoint aTR)
        {
            bl = aBL;
            tr = aTR;
        }
        public BaseRect(BasePoint aCentre, Double aWidth, Double aHeight)
        {
            tr = new BasePoint(aCentre.x + aWidth / 2, aCentre.y + aHeight / 2, aCentre._MapTypeZoomID);
            bl = new BasePoint(aCentre.x - aWidth / 2, aCentre.y - aHeight / 2, aCentre._MapTypeZoomID);
        }
        #endregion
        public override string ToString()
        {
            return "BL:" + bl + " TR:" + tr;
        }
        public BaseRect Clone()
        {
            BaseRect lRect = (BaseRect) this.MemberwiseClone();
            lRect.bl = new BasePoint(bl.x, bl.y, bl._MapTypeZoomID);
            lRect.tr = new BasePoint(tr.x, tr.y, tr._MapTypeZoomID);
            return lRect;
        }
        /// <summary>
        /// The copy shares bl and tr with this instance, so changing a corner of either one changes
        /// both.
        /// </summary>
        public BaseRect EmptyClone()
        {
            return (BaseRect) this.MemberwiseClone();
        }
        /// <summary>
        /// Takes the smaller bl and larger tr per axis. For example, an empty rect united with
        /// (0,0)-(10,5) gives (0,0)-(10,5). The zoom id comes from the argument.
        /// </summary>
        public BaseRect union(BaseRect aRect)
        {
            BaseRect lRect = Clone();
            if (aRect.bl.x < bl.x) lRect.bl.x = aRect.bl.x;
            if (aRect.bl.y < bl.y) lRect.bl.y = aRect.bl.y;
            if (aRect.tr.x > tr.x) lRect.tr.x = aRect.tr.x;
            if (aRect.tr.y > tr.y) lRect.tr.y = aRect.tr.y;
            lRect.bl._MapTypeZoomID = aRect.bl._MapTypeZoomID;
            return lRect;
        }
        public Boolean isReady()
        {
            return (bl.x < tr.x && bl.y < tr.y);
        }
        public Boolean contains(BaseRect aRect)
        {
            if (aRect.bl.x < bl.x) return false;
            if (aRect.bl.y < bl.y) return false;
            if (aRect.tr.x > tr.x) return false;
            if (aRect.tr.y > tr.y) return false;
            return true;
        }
        public BaseRect union(BasePoint aPoint)
        {
            // MemberwiseClone shares the corner objects, so the expansion below also changes this
            // rectangle.
            BaseRect lRect = (BaseRect) this.MemberwiseClone();
            if (aPoint.x < bl.x) lRect.bl.x = aPoint.x;
            if (aPoint.y < bl.y) lRect.bl.y = aPoint.y;
            if (aPoint.x > tr.x) lRect.tr.x = aPoint.x;
            if (aPoint.y > tr.y) lRect.tr.y = aPoint.y;
            lRect.bl._MapTypeZoomID = aPoint._MapTypeZoomID;
            return lRect;
        }
        public BaseRect intersect(BaseRect aRect)
        {
            BaseRect lRect = Clone();
            // RectangleF is single precision, so coordinates above about 16.7 million lose whole
            // units.
            var rect1 = new System.Drawing.RectangleF((Single)bl.x, (Single)bl.y, (Single)(tr.x - bl.x), (Single)(tr.y - bl.y));
            var rect2 = new System.Drawing.RectangleF((Single)aRect.bl.x, (Single)aRect.bl.y, (Single)(aRect.tr.x - aRect.bl.x), (Single)(aRect.tr.y - aRect.bl.y));

            // Example: (0,0)-(10,10) and (5,5)-(20,20) give (5,5)-(10,10). Disjoint rects give an
            // empty RectangleF, which becomes a zero-size rect at the origin.
            var lIntRect = System.Drawing.RectangleF.Intersect(rect1, rect2);

            lRect.bl.x = lIntRect.Left;
            // RectangleF's Top is its smaller y, so it maps to bl.y, and its Bottom maps to tr.y.
            lRect.bl.y = lIntRect.Top;
            lRect.tr.x = lIntRect.Right;
            lRect.tr.y = lIntRect.Bottom;
            lRect.bl._MapTypeZoomID = aRect.bl._MapTypeZoomID;

            return lRect;
        }
        public void save(BinaryWriter w)
        {
            w.Write(Version);
            bl.Save(w);
            tr.Save(w);
        }
        public void load(BinaryReader r)
        {
            Version = r.ReadInt32();
            bl.Load(r);
            tr.Load(r);
            // Repairs a tr that was stored without a valid zoom id by copying bl's id.
            if (tr._MapTypeZoomID < 0 && bl._MapTypeZoomID > 0)
                tr._MapTypeZoomID = bl._MapTypeZoomID;
        }
        /// <summary>
        /// The older layout has no Version and interleaves the axes: bl.x, tr.x, bl.y, tr.y.
        /// </summary>
        public void saveOld(BinaryWriter w)
        {
            w.Write((Int32)bl.x);
            w.Write((Int32)tr.x);
            w.Write((Int32)bl.y);
            w.Write((Int32)tr.y);
        }
        public void loadOld(BinaryReader r)
        {
            bl.LoadOld(r);
            tr.LoadOld(r);
            // If each LoadOld fills x then y, bl now holds (bl.x, tr.x) and tr holds (bl.y, tr.y).
            // Exchanging tr.x and bl.y restores the corners. The Int32 cast truncates.
            Int32 tmp = (Int32)tr.x;
            tr.x = bl.y;
            bl.y = tmp;
        }
        public double Left { get { return bl.x; } set { bl.x = value; } }
        public double Right { get { return tr.x; } set { tr.x = value; } }
        /// <summary>
        /// Here y grows upward, so Top is tr.y, unlike RectangleF.
        /// </summary>
        public double Top { get { return tr.y; } set { tr.y = value; } }
        public double Bottom { get { return bl.y; } set { bl.y = value; } }
        public double Width { get { return tr.x - bl.x; } }
        public double Height { get { return tr.y - bl.y; } }
        public BasePoint BL()
        {
            return bl;
        }
        public BasePoint TR()
        {
            return tr;
        }
        #region Overrides
        public static Boolean operator ==(BaseRect a, BaseRect b)
        {
            // Two null operands are equal. A single null operand throws on member access and is
            // caught, so the result is false.
            if (ReferenceEquals(a, b)) return true;
            try
            {
                if (a.tr.x != b.tr.x) return false;
                if (a.tr.y != b.tr.y) return false;
                if (a.bl.x != b.bl.x) return false;
                if (a.bl.y != b.bl.y) return false;
                return true;
            }
            catch { return false; }
        }
        public BasePoint Centre()
        {
            BasePoint lPoint = new BasePoint(bl.x + (tr.x - bl.x) / 2, bl.y + (tr.y - bl.y) / 2, _MapTypeZoomID);
            return lPoint;
        }
        public static Boolean operator !=(BaseRect a, BaseRect b) { return !(a == b); }
        public override Boolean Equals(System.Object obj)
        { return (obj is BaseRect && this == (BaseRect)obj); }
        /// <summary>
        /// The hash uses only the corner values, so rectangles that are equal under == hash alike.
        /// </summary>
        public override int GetHashCode()
        { return (bl.y * bl.x * (tr.y - tr.x)).GetHashCode(); }
        public void Move(double aX, double aY) {  bl.x += aX; tr.x += aX; bl.y += aY; tr.y += aY; }
        /// <summary>
        /// The ratio applies to each side. For example, width 100 with ratio 0.1 gives lW=10, so
        /// the width becomes 120.
        /// </summary>
        public void Enlarge(double aRatio) { Int32 lW = (Int32)((Right - Left) * aRatio); Int32 lH = (Int32)((Top - Bottom) * aRatio); Left -= lW; Right += lW; Bottom -= lH; Top += lH; }
        #endregion
    }
}
