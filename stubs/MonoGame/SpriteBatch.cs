// Plain stand-in for MonoGame for Mac: sprite batches and fonts. Drawing draws nothing; a font measures a text from its
// length (width = characters x size x 0.6, height = size), the size read from the asset name ("arial-12").
using System;
using System.Globalization;
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteSortMode { Deferred, Immediate }
    public enum SpriteEffects { None }

    public class BlendState
    {
        BlendState() { }
        public static readonly BlendState AlphaBlend = new BlendState();
        public static readonly BlendState NonPremultiplied = new BlendState();
    }

    public interface IGraphicsDeviceService { GraphicsDevice GraphicsDevice { get; } }

    public class SpriteFont
    {
        readonly float _size;
        internal SpriteFont(float size) { _size = size; }
        public Vector2 MeasureString(string text) => new Vector2(text.Length * _size * 0.6f, _size);
    }

    public class SpriteBatch : IDisposable
    {
        public SpriteBatch(GraphicsDevice graphicsDevice) { }
        public void Begin(SpriteSortMode sortMode = SpriteSortMode.Deferred, BlendState blendState = null) { }
        public void End() { }
        public void Draw(Texture2D texture, Vector2 position) { }
        public void Draw(Texture2D texture, Vector2 position, Color color) { }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, SpriteEffects effects, float layerDepth) { }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) { }
        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color) { }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color,
            float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { }
        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color,
            float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { }
        public void Dispose() { }
    }
}

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager : IDisposable
    {
        public ContentManager(IServiceProvider serviceProvider, string rootDirectory) { }
        public void Dispose() { }

        // There are no content files: fonts are made from their names; nothing else is loaded.
        public T Load<T>(string assetName)
        {
            if (typeof(T) != typeof(SpriteFont))
                throw new NotSupportedException("No content files: " + assetName);
            string size = assetName.Substring(assetName.LastIndexOf('-') + 1);
            return (T)(object)new SpriteFont(float.Parse(size, CultureInfo.InvariantCulture));
        }
    }
}
