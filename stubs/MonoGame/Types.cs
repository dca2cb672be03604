// Plain stand-in for MonoGame for Mac: the value types the map view uses (colour, vector, rectangle, touch location).
namespace Microsoft.Xna.Framework
{
    // Four bytes in memory in R, G, B, A order, as MonoGame's SurfaceFormat.Color.
    public struct Color
    {
        public byte R, G, B, A;

        public Color(int r, int g, int b, int a) { R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a); }
        static byte Clamp(int v) => (byte)(v < 0 ? 0 : v > 255 ? 255 : v);

        public static Color White => new Color(255, 255, 255, 255);
        public static Color Black => new Color(0, 0, 0, 255);
        public static Color Red => new Color(255, 0, 0, 255);
        public static Color MelvatraBlue => new Color(0, 0, 255, 255);
    }

    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
        public static Vector2 Zero => new Vector2(0, 0);
    }

    public struct Rectangle
    {
        public int X, Y, Width, Height;
        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
        public int Left => X;
        public int Right => X + Width;
        public int Top => Y;
        public int Bottom => Y + Height;
    }
}

namespace Microsoft.Xna.Framework.Input.Touch
{
    public struct TouchLocation { }
}
