/*
 * Bitmap.ToNSImage(): a System.Drawing bitmap as an AppKit image, through the PNG conversion the
 * Mac windows already use (CALROREX.Mac.Utils).
 */
using System.Drawing;
using AppKit;

namespace OMN2.Utils
{
    public static class BitmapExtensions
    {
        public static NSImage ToNSImage(this Bitmap aBitmap)
        {
            return CALROREX.Mac.Utils.ToNSImage(aBitmap);
        }
    }
}
