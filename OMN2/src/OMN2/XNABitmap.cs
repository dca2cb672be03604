/*
 * Icons as map textures: a System.Drawing bitmap turned into a texture of the same pixels, and a
 * texture with its colours inverted (alpha kept).
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using XnaColor = Microsoft.Xna.Framework.Color;

namespace OMN2
{
    public static class XNABitmap
    {
        public static Texture2D BitmapToTexture(ref Bitmap aBitmap, GraphicsDevice aGraphicsDevice)
        {
            using (var tStream = new MemoryStream())
            {
                aBitmap.Save(tStream, ImageFormat.Png);
                tStream.Position = 0;
                return Texture2D.FromStream(aGraphicsDevice, tStream);
            }
        }

        public static Texture2D InvertColors(Texture2D aTexture, GraphicsDevice aGraphicsDevice)
        {
            var tPixels = new XnaColor[aTexture.Width * aTexture.Height];
            aTexture.GetData(tPixels);
            for (int i = 0; i < tPixels.Length; i++)
                tPixels[i] = new XnaColor(255 - tPixels[i].R, 255 - tPixels[i].G, 255 - tPixels[i].B, tPixels[i].A);
            var tInverted = new Texture2D(aGraphicsDevice, aTexture.Width, aTexture.Height);
            tInverted.SetData(tPixels);
            return tInverted;
        }
    }
}
