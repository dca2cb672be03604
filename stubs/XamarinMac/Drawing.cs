// Headless stand-in for Xamarin.Mac's AppKit colours and images. An NSImage holds real pixels in a
// System.Drawing bitmap: read from a file or stream (PNG, JPEG, ...), blank of a size, or drawn into.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSColor : NSObject
    {
        NSColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
        {
            RedComponent = red;
            GreenComponent = green;
            BlueComponent = blue;
            AlphaComponent = alpha;
        }

        public static NSColor FromRgba(byte red, byte green, byte blue, byte alpha) => new NSColor(red / 255f, green / 255f, blue / 255f, alpha / 255f);
        public static NSColor FromRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);

        public static NSColor White => new NSColor(1, 1, 1, 1);
        public static NSColor Black => new NSColor(0, 0, 0, 1);
        public static bool IgnoresAlpha { get; set; } = true;

        public nfloat RedComponent { get; }
        public nfloat GreenComponent { get; }
        public nfloat BlueComponent { get; }
        public nfloat AlphaComponent { get; }
        public CGColor CGColor => new CGColor(RedComponent, GreenComponent, BlueComponent, AlphaComponent);
        public NSColor UsingColorSpace(NSColorSpace space) => this; // every colour here is RGB already
    }

    public class NSColorSpace : NSObject
    {
        public static NSColorSpace GenericRGBColorSpace { get; } = new NSColorSpace();
    }

    public class NSColorPanel : NSWindow
    {
        public static NSColorPanel SharedColorPanel { get; } = new NSColorPanel();
    }

    public enum NSImageInterpolation : ulong { Default = 0, None = 1, Low = 2, High = 3, Medium = 4 }

    public enum NSCompositingOperation : ulong { Clear = 0, Copy = 1, SourceOver = 2 }

    public class NSGraphicsContext : NSObject
    {
        public static NSGraphicsContext CurrentContext { get; } = new NSGraphicsContext();

        public NSImageInterpolation ImageInterpolation { get; set; }
    }

    public class NSImage : NSObject
    {
        [ThreadStatic] static Stack<NSImage> focus;

        internal Bitmap Bitmap { get; private set; }

        public NSImage() { }

        public NSImage(CGSize aSize) { Size = aSize; }

        // A missing file gives an image with no pixels, as referencing a file does in AppKit.
        public NSImage(string fileName)
        {
            var path = File.Exists(fileName) ? fileName : NSBundle.MainBundle.PathForResource(fileName, null);
            if (path != null)
                using (var stream = File.OpenRead(path))
                    SetBitmap(Decode(stream));
        }

        NSImage(Bitmap bitmap) { SetBitmap(bitmap); }

        public CGSize Size { get; set; }

        public static NSImage FromStream(Stream stream)
        {
            var bitmap = Decode(stream);
            return bitmap == null ? null : new NSImage(bitmap);
        }

        public static NSImage ImageNamed(string name)
        {
            var path = NSBundle.MainBundle.PathForResource(name, null);
            return path == null ? null : new NSImage(path);
        }

        static Bitmap Decode(Stream stream)
        {
            try
            {
                using (var image = new Bitmap(stream))
                    return new Bitmap(image);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        void SetBitmap(Bitmap bitmap)
        {
            Bitmap = bitmap;
            if (bitmap != null)
                Size = new CGSize(bitmap.Width, bitmap.Height);
        }

        // Drawing goes into the image that has the focus.
        public void LockFocus()
        {
            if (Bitmap == null)
                Bitmap = new Bitmap(Math.Max(1, (int)Size.Width), Math.Max(1, (int)Size.Height), PixelFormat.Format32bppArgb);
            (focus ?? (focus = new Stack<NSImage>())).Push(this);
        }

        public void UnlockFocus() => focus.Pop();

        public void Draw(CGPoint point, CGRect fromRect, NSCompositingOperation op, nfloat delta)
        {
            if (Bitmap == null || focus == null || focus.Count == 0)
                return;
            double sx = Bitmap.Width / (double)Size.Width, sy = Bitmap.Height / (double)Size.Height;
            using (var g = Graphics.FromImage(focus.Peek().Bitmap))
            {
                if (op == NSCompositingOperation.Copy)
                    g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                g.DrawImage(Bitmap, new RectangleF((float)point.X, (float)point.Y, (float)fromRect.Width, (float)fromRect.Height),
                    new RectangleF((float)(fromRect.X * sx), (float)(fromRect.Y * sy), (float)(fromRect.Width * sx), (float)(fromRect.Height * sy)), GraphicsUnit.Pixel);
            }
        }

        // The pixels as TIFF data (an empty image gives none).
        public NSData AsTiff()
        {
            if (Bitmap == null)
                return null;
            using (var stream = new MemoryStream())
            {
                Bitmap.Save(stream, ImageFormat.Tiff);
                return new NSData(stream.ToArray());
            }
        }
    }
}
