/*
 * Helpers between System.Drawing and the map renderer's types: a System.Drawing colour as a
 * renderer colour, channel for channel, and a straight line of a given width drawn as the map
 * view's white pixel stretched and turned from one point to the other.
 */
using System;
using System.Drawing;
using Microsoft.Xna.Framework.Graphics;

namespace OMN2
{
    public static class XnaDrawer
    {
        public static Microsoft.Xna.Framework.Color MakeColor(System.Drawing.Color aColor)
        {
            return new Microsoft.Xna.Framework.Color(aColor.R, aColor.G, aColor.B, aColor.A);
        }

        public static void DrawLine(SpriteBatch aSpriteBatch, GraphicsDevice aGraphicsDevice, System.Drawing.Color aColor, int aWidth, PointF aP1, PointF aP2, float aDepth)
        {
            DrawLine(aSpriteBatch, aGraphicsDevice, aColor, aWidth, aP1.X, aP1.Y, aP2.X, aP2.Y, aDepth);
        }

        public static void DrawLine(SpriteBatch aSpriteBatch, GraphicsDevice aGraphicsDevice, System.Drawing.Color aColor, int aWidth, float aX1, float aY1, float aX2, float aY2, float aDepth)
        {
            double length = Math.Sqrt((aX2 - aX1) * (aX2 - aX1) + (aY2 - aY1) * (aY2 - aY1));
            float angle = (float)Math.Atan2(aY2 - aY1, aX2 - aX1);
            var dest = new Microsoft.Xna.Framework.Rectangle((int)aX1, (int)aY1, (int)Math.Ceiling(length), aWidth);
            aSpriteBatch.Draw(BRATAVIA.Shared.MapViewHelper.Pixel, dest, null, MakeColor(aColor), angle, new Microsoft.Xna.Framework.Vector2(0, 0.5f), SpriteEffects.None, aDepth);
        }
    }
}
