// Headless stand-in for Xamarin.Mac's CoreGraphics (points, sizes, rectangles and colours as values) and
// CoreAnimation (the layer behind a view, which keeps its background colour).
using System;

namespace CoreGraphics
{
    public struct CGPoint
    {
        public CGPoint(nfloat x, nfloat y) { X = x; Y = y; }
        public CGPoint(double x, double y) { X = (nfloat)x; Y = (nfloat)y; }

        public nfloat X { get; set; }
        public nfloat Y { get; set; }

        public static readonly CGPoint Empty;
        public override string ToString() => $"{{X={X}, Y={Y}}}";
    }

    public struct CGSize
    {
        public CGSize(nfloat width, nfloat height) { Width = width; Height = height; }
        public CGSize(double width, double height) { Width = (nfloat)width; Height = (nfloat)height; }
        public CGSize(CGSize size) { Width = size.Width; Height = size.Height; }

        public nfloat Width { get; set; }
        public nfloat Height { get; set; }

        public static readonly CGSize Empty;
        public override string ToString() => $"{{Width={Width}, Height={Height}}}";
    }

    public struct CGRect
    {
        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) { X = x; Y = y; Width = width; Height = height; }
        public CGRect(double x, double y, double width, double height) : this((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height) { }
        public CGRect(CGPoint location, CGSize size) : this(location.X, location.Y, size.Width, size.Height) { }

        public nfloat X { get; set; }
        public nfloat Y { get; set; }
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }

        public CGSize Size => new CGSize(Width, Height);
        public nfloat Left => X;
        public nfloat Top => Y;
        public nfloat Right => X + Width;
        public nfloat Bottom => Y + Height;

        public bool Contains(CGPoint point) => point.X >= X && point.X < X + Width && point.Y >= Y && point.Y < Y + Height;

        public static readonly CGRect Empty;
        public override string ToString() => $"{{X={X}, Y={Y}, Width={Width}, Height={Height}}}";
    }

    public class CGColor
    {
        public CGColor(nfloat red, nfloat green, nfloat blue, nfloat alpha) { }
    }
}

namespace CoreAnimation
{
    public class CALayer : Foundation.NSObject
    {
        public CoreGraphics.CGColor BackgroundColor { get; set; }
    }
}
