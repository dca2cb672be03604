/*
 * Helpers between System.Drawing and the map renderer's types: a System.Drawing colour as a
 * renderer colour, channel for channel.
 */
namespace OMN2
{
    public static class XnaDrawer
    {
        public static Microsoft.Xna.Framework.Color MakeColor(System.Drawing.Color aColor)
        {
            return new Microsoft.Xna.Framework.Color(aColor.R, aColor.G, aColor.B, aColor.A);
        }
    }
}
