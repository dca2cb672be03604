// Plain stand-in for MonoGame for Mac: the graphics device and textures. Textures keep their pixels (RGBA bytes, as
// SurfaceFormat.Color); PNG/JPEG (and an NSImage's TIFF data) are decoded with System.Drawing.
// Clear fills the render target; nothing else is drawn.
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum GraphicsProfile { HiDef }

    public class GraphicsAdapter
    {
        GraphicsAdapter() { }
        public static GraphicsAdapter DefaultAdapter { get; } = new GraphicsAdapter();
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; } = 800;
        public int BackBufferHeight { get; set; } = 480;
        public IntPtr DeviceWindowHandle { get; set; }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class GraphicsDevice : IDisposable
    {
        RenderTarget2D _renderTarget;

        public GraphicsDevice(GraphicsAdapter adapter, GraphicsProfile graphicsProfile, PresentationParameters presentationParameters)
        {
            PresentationParameters = presentationParameters;
        }

        public PresentationParameters PresentationParameters { get; }
        public Viewport Viewport { get; set; }

        public void SetRenderTarget(RenderTarget2D renderTarget) { _renderTarget = renderTarget; }

        public void Clear(Color color)
        {
            var pixels = _renderTarget?.Pixels;
            for (int i = 0; pixels != null && i < pixels.Length; i += 4)
            {
                pixels[i] = color.R; pixels[i + 1] = color.G; pixels[i + 2] = color.B; pixels[i + 3] = color.A;
            }
        }

        public void Dispose() { }
    }

    public class Texture2D : IDisposable
    {
        internal readonly byte[] Pixels; // RGBA, rows from the top

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            Width = width;
            Height = height;
            Pixels = new byte[width * height * 4];
        }

        public int Width { get; }
        public int Height { get; }
        public Rectangle Bounds => new Rectangle(0, 0, Width, Height);

        public void SetData<T>(T[] data) where T : struct => Copy(data, true);
        public void GetData<T>(T[] data) where T : struct => Copy(data, false);

        void Copy<T>(T[] data, bool set) where T : struct
        {
            if (Marshal.SizeOf(typeof(T)) * data.Length != Pixels.Length)
                throw new ArgumentException("The data does not match the texture's size.", nameof(data));
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                if (set) Marshal.Copy(handle.AddrOfPinnedObject(), Pixels, 0, Pixels.Length);
                else Marshal.Copy(Pixels, 0, handle.AddrOfPinnedObject(), Pixels.Length);
            }
            finally { handle.Free(); }
        }

        public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream)
        {
            using (var bitmap = new System.Drawing.Bitmap(stream))
                return FromBitmap(graphicsDevice, bitmap);
        }

        // The Mac-only overload: the image's pixels (an image with none gives no texture).
        public static Texture2D FromStream(GraphicsDevice graphicsDevice, AppKit.NSImage image)
        {
            var tiff = image?.AsTiff();
            return tiff == null ? null : FromStream(graphicsDevice, new MemoryStream(tiff.ToArray()));
        }

        static Texture2D FromBitmap(GraphicsDevice graphicsDevice, System.Drawing.Bitmap bitmap)
        {
            var texture = new Texture2D(graphicsDevice, bitmap.Width, bitmap.Height);
            var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(data.Scan0, texture.Pixels, 0, texture.Pixels.Length);
            bitmap.UnlockBits(data);
            for (int i = 0; i < texture.Pixels.Length; i += 4) // BGRA -> RGBA
            {
                byte b = texture.Pixels[i];
                texture.Pixels[i] = texture.Pixels[i + 2];
                texture.Pixels[i + 2] = b;
            }
            return texture;
        }

        public void Dispose() { }
    }

    public class RenderTarget2D : Texture2D
    {
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height) : base(graphicsDevice, width, height) { }
    }
}
