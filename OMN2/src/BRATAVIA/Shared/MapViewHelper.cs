/*
 * The small textures the map view draws with: a white pixel stretched into boxes behind labels,
 * a red ring and a filled dot for places, and the GPS marker (a filled disc with a ring), all
 * made once per graphics device in Init except the marker, which is made for the size and colours
 * asked and kept until they change.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BRATAVIA.Shared
{
    public static class MapViewHelper
    {
        const int CircleSize = 24;

        public static Texture2D Pixel { get; private set; }
        public static Texture2D CircleTexture2D { get; private set; }
        public static Texture2D CircleFilledTexture2D { get; private set; }

        static Texture2D _marker;
        static (GraphicsDevice, int, int, Color, Color) _markerKey;

        public static void Init(GraphicsDevice aGraphicsDevice)
        {
            Pixel = new Texture2D(aGraphicsDevice, 1, 1);
            Pixel.SetData(new[] { Color.White });
            CircleTexture2D = GpsMarker(aGraphicsDevice, CircleSize, 3, new Color(0, 0, 0, 0), Color.White);
            CircleFilledTexture2D = GpsMarker(aGraphicsDevice, CircleSize, 0, Color.White, Color.White);
        }

        /// <summary>
        /// A disc of aSize pixels across: aFill inside, aRing in the outer aRingThickness pixels,
        /// transparent outside.
        /// </summary>
        public static Texture2D GpsMarker(GraphicsDevice aGraphicsDevice, int aSize, int aRingThickness, Color aFill, Color aRing)
        {
            var key = (aGraphicsDevice, aSize, aRingThickness, aFill, aRing);
            if (_marker != null && key.Equals(_markerKey))
                return _marker;
            aSize = Math.Max(aSize, 1);
            var data = new Color[aSize * aSize];
            double radius = aSize / 2.0;
            for (int y = 0; y < aSize; y++)
            {
                for (int x = 0; x < aSize; x++)
                {
                    double d = Math.Sqrt(Math.Pow(x + 0.5 - radius, 2) + Math.Pow(y + 0.5 - radius, 2));
                    data[y * aSize + x] = d > radius ? new Color(0, 0, 0, 0) : d > radius - aRingThickness ? aRing : aFill;
                }
            }
            var texture = new Texture2D(aGraphicsDevice, aSize, aSize);
            texture.SetData(data);
            _markerKey = key;
            return _marker = texture;
        }
    }
}
