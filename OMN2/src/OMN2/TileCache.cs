/*
 * The map view's texture cache: the tiles whose textures are loaded, so that they can be freed
 * together, and marked for loading again when a package arrives (a streamed package, or the
 * packages of a downloaded map). Loaded or reloaded tiles ask the view to draw again.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OMN2.Grids;
using OMN2.Utils;

namespace OMN2
{
    public static class TileCache
    {
        private static readonly List<MapTileTexture> _loaded = new List<MapTileTexture>();

        public static void LoadContentCommon()
        {
            Dispose();
        }

        public static void Dispose()
        {
            lock (_loaded)
            {
                foreach (var tile in _loaded)
                    tile.Dispose();
                _loaded.Clear();
            }
        }

        /// <summary>
        /// A texture of the word's size in the font, filled with the colour and the word drawn on it.
        /// </summary>
        public static Texture2D CreateWordTexture(GraphicsDevice aGraphicsDevice, string aWord, Color aColor, SpriteFont aFont)
        {
            var size = aFont.MeasureString(aWord);
            var target = new RenderTarget2D(aGraphicsDevice, System.Math.Max(1, (int)size.X), System.Math.Max(1, (int)size.Y));
            aGraphicsDevice.SetRenderTarget(target);
            aGraphicsDevice.Clear(aColor);
            using (var batch = new SpriteBatch(aGraphicsDevice))
            {
                batch.Begin();
                batch.DrawString(aFont, aWord, Vector2.Zero, Color.Black);
                batch.End();
            }
            aGraphicsDevice.SetRenderTarget(null);
            return target;
        }

        public static void TileLoaded(MapTileTexture aMapTileTexture)
        {
            lock (_loaded)
            {
                _loaded.RemoveAll(t => t.Disposed);
                _loaded.Add(aMapTileTexture);
            }
            StaticData.ForceRepaint = true;
        }

        public static void PackageDownloadComplete(PkgPoint aPkgPoint)
        {
            lock (_loaded)
                _loaded.RemoveAll(t => aPkgPoint.Equals(t.PkgPoint));
            RefreshCachePostDownload();
        }

        /// <summary>
        /// The view builds its tiles afresh on its next draw, reading the packages now on disk.
        /// </summary>
        public static void RefreshCachePostDownload()
        {
            StaticData.ForceTileReload = true;
            StaticData.ForceRepaint = true;
        }
    }
}
