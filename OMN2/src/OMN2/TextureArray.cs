/*
 * Holds the grid of map tile textures that covers the visible map plus one spare tile on each
 * side, and draws it. ScreenPixelRect.CalculatePixelRect calls SetBuffer on each rebuild;
 * SetBuffer builds a new grid, moving over tiles it can keep, queueing packages on disk for
 * loading and starting downloads where streaming is allowed, and then records the offsets Draw
 * uses to place tiles on screen. Draw shows a logo and animated wait icon until startup completes,
 * then draws only the screen part of the grid in parallel, counts tiles still loading and updates
 * the subscription prompt. LoadContentCommon creates the textures Draw needs; Dispose releases
 * them with the tile cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Microsoft.Xna.Framework.Graphics;
using OMN2.Grids;
using OMN2.Helpers;
using OMN2.Map;
using OMN2.Services;
using OMN2.Utils;
using OMN2.ViewModels;
using BRATAVIA.Shared;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = Microsoft.Xna.Framework.Color;
using Texture2D = Microsoft.Xna.Framework.Graphics.Texture2D;

namespace OMN2
{
    public class TextureArray : IDisposable
    {
        /// <summary>
        /// Indexed [column, row] from the buffer's bottom-left tile, rows counting upward.
        /// </summary>
        MapTileTexture[,] _array;
        double _tileSize;
        MtzData _mtzData;
        /// <summary>
        /// Tile coordinates of the grid's [0, 0] cell.
        /// </summary>
        int xInd, yInd;
        /// <summary>
        /// Screen offset in points of the grid's bottom-left corner from the visible rectangle's
        /// bottom-left; with tileSide 256, left 600 and zoom 1, the buffer starts at tile 1 and xx
        /// is 256 - 600 = -344.
        /// </summary>
        int xx, yy;

        Texture2D _Shade;
        
        Texture2D _waitIcon1;
        Texture2D _waitIcon2;
        Texture2D _waitIcon3;
        Texture2D _waitIcon4;
        Texture2D _waitIcon5;
        Texture2D _waitIcon6;
        Texture2D _logoRectangle;

        private Rectangle dRect;

        /// <summary>
        /// Releases the tile cache and the textures created by LoadContentCommon.
        /// </summary>
        public void Dispose()
        {
            TileCache.Dispose();
            _Shade?.Dispose();
            _waitIcon1?.Dispose();
            _waitIcon2?.Dispose();
            _waitIcon3?.Dispose();
            _waitIcon4?.Dispose();
            _waitIcon5?.Dispose();
            _waitIcon6?.Dispose();
            _logoRectangle?.Dispose();
        }

        private GBA _gba;
        private GBA _gbaIntersect;
        private StatisticsViewModel _statsViewModel;
        PixelRect _buffer = new PixelRect();
        MapTileRect _MapTileRectScreen = new MapTileRect();
        MapTileRect _MapTileRectBuffer = new MapTileRect();

        public TextureArray()
        {
            // A 1x1 grid so the first SetBuffer has an array to compare against.
            _array = new MapTileTexture[1, 1];
            _statsViewModel = OMN2.Services.ServiceLocator.Instance.GetService<StatisticsViewModel>();
        }

        public void LoadContentCommon()
        {
            TileCache.LoadContentCommon();

            // Each texture is disposed before being recreated, so calling this again replaces
            // textures instead of orphaning them.
            _Shade?.Dispose();
            dRect = new Rectangle(0, 0, 200, 200);
            // A faint black tint with alpha 15 of 255.
            _Shade = TileCache.CreateWordTexture(StaticGraphics.GraphicsDevice, "", new Color(0,0,0,15), StaticGraphics.Arial20);
            _logoRectangle?.Dispose();
            // One-pixel texture stretched over the whole screen behind the startup icon.
            _logoRectangle = new Texture2D(StaticGraphics.GraphicsDevice,1,1);
            _logoRectangle.SetData(new[] {Color.MelvatraBlue});

            _waitIcon1?.Dispose();
            _waitIcon1 = IconManager.GetTexture(StaticGraphics.GraphicsDevice, NSImage.ImageNamed("loading1.png"));
            _waitIcon2?.Dispose();
            _waitIcon2 = IconManager.GetTexture(StaticGraphics.GraphicsDevice, NSImage.ImageNamed("loading2.png"));
            _waitIcon3?.Dispose();
            _waitIcon3 = IconManager.GetTexture(StaticGraphics.GraphicsDevice, NSImage.ImageNamed("loading3.png"));
            _waitIcon4?.Dispose();
            _waitIcon4 = IconManager.GetTexture(StaticGraphics.GraphicsDevice, NSImage.ImageNamed("loading4.png"));
            _waitIcon5?.Dispose();
            _waitIcon5 = IconManager.GetTexture(StaticGraphics.GraphicsDevice, NSImage.ImageNamed("loading5.png"));
            _waitIcon6?.Dispose();
            _waitIcon6 = IconManager.GetTexture(StaticGraphics.GraphicsDevice, NSImage.ImageNamed("loading6.png"));
        }

        /// <summary>
        /// Grid indices of the screen part are shifted by xInd and yInd back to absolute tile
        /// coordinates; right and top bounds are exclusive, as in Draw.
        /// </summary>
        public List<string> TilesInUse()
        {
            List<string> s = new List<string>();
            int iStartX = _MapTileRectScreen.Left - _MapTileRectBuffer.Left;
            int iEndX = _MapTileRectScreen.Right - _MapTileRectBuffer.Left;
            int iStartY = _MapTileRectScreen.Bottom - _MapTileRectBuffer.Bottom;
            int iEndY = _MapTileRectScreen.Top - _MapTileRectBuffer.Bottom;

            for (int x = iStartX; x <iEndX ; x++)
            {
                for (int y = iStartY; y < iEndY; y++)
                {
                    MapTilePoint aMapTilePoint = new MapTilePoint(x + xInd, y + yInd, _buffer._MapTypeZoomID);
                    s.Add(aMapTilePoint.ToString());
                }
            }
            return s;
        }


        public int TilesToComplete { get; set; }

        /// <summary>
        /// Lays the grid of tiles over the screen rectangle, with one tile to spare on each side.
        /// Tiles already made for cells still in the grid are kept, unless forced or on another
        /// map; new tiles whose package is on disk are queued for loading, and missing packages
        /// are streamed where streaming is allowed and the map is available for download.
        /// </summary>
        public void SetBuffer(PixelRect aPixelRect, double aInternalZoom, bool aForce)
        {
            // With no positive tile side the level is not usable, and the current grid is left
            // unchanged.
            int mtzi = aPixelRect._MapTypeZoomID;
            double tileSide = MapTypes.tileSide(mtzi);
            if (tileSide <= 0)
                return;
            var screen = new MapTileRect();
            // Floor of the low edges and ceiling of the high edges include partly visible tiles;
            // with side 256, left 600 and right 1400 the screen spans tiles 2 to 5, with 6 as
            // exclusive end.
            screen.bl = new MapTilePoint(Math.Floor(aPixelRect.Left / tileSide), Math.Floor(aPixelRect.Bottom / tileSide), mtzi);
            screen.tr = new MapTilePoint(Math.Ceiling(aPixelRect.Right / tileSide), Math.Ceiling(aPixelRect.Top / tileSide), mtzi);
            var buffer = new MapTileRect();
            // One spare tile on each side; columns 2 to 6 become 1 to 7, a width of 6.
            buffer.bl = new MapTilePoint(screen.Left - 1, screen.Bottom - 1, mtzi);
            buffer.tr = new MapTilePoint(screen.Right + 1, screen.Top + 1, mtzi);

            var mtzData = MapTypes.GetMtzData(mtzi);
            int mapTypeId = MapTypes.MapTypeID(mtzi);
            // Old tiles are reused only when not forced, the old buffer is ready and it is on the
            // same map level.
            bool keep = !aForce && _array != null && _MapTileRectBuffer.isReady() && _MapTileRectBuffer._MapTypeZoomID == mtzi;
            var array = new MapTileTexture[buffer.Right - buffer.Left, buffer.Top - buffer.Bottom];
            var onDisk = new Dictionary<PkgPoint, bool>();
            bool? streaming = null;
            for (int i = 0; i < array.GetLength(0); i++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    int x = buffer.Left + i, y = buffer.Bottom + j;
                    // Cell position in the old grid; a reused tile is cleared from the old array
                    // so the disposal pass below leaves it alone.
                    int oi = x - _MapTileRectBuffer.Left, oj = y - _MapTileRectBuffer.Bottom;
                    if (keep && oi >= 0 && oj >= 0 && oi < _array.GetLength(0) && oj < _array.GetLength(1) && _array[oi, oj] != null)
                    {
                        array[i, j] = _array[oi, oj];
                        _array[oi, oj] = null;
                        continue;
                    }
                    var tile = new MapTileTexture { MapTilePoint = new MapTilePoint(x, y, mtzi), MtzData = mtzData };
                    tile.PkgPoint = new PkgPoint(tile.MapTilePoint);
                    bool exists;
                    // Many tiles share one package, so the disk check runs once per package per
                    // call.
                    if (!onDisk.TryGetValue(tile.PkgPoint, out exists))
                        onDisk[tile.PkgPoint] = exists = PackagesViewModel.DoesPkgExistOnDisk(tile.MapTilePoint, tile.PkgPoint, mtzData.MapType, mtzData.Zoom);
                    tile.PkgOnDisk = tile.PkgExists = exists;
                    if (exists)
                    {
                        MapTileLoader.QueueForLoad(tile);
                    }
                    else
                    {
                        // Streaming is evaluated at most once per call, on the first missing
                        // package.
                        if (streaming == null)
                            streaming = StaticSettings.StreamingNow(mapTypeId) && BRATAVIA.Shared.Utils.Plugins.Streaming;
                        tile.NotDownloaded = true;
                        tile.StreamingDisabled = !streaming.Value;
                        // Subscribe is flagged only when not streaming and the map type is a
                        // subscription type; Draw reads it to show the prompt.
                        tile.Subscribe = !streaming.Value && MapTypes.IsSubscriptionMapTypeId(mapTypeId);
                        // A download starts only when streaming and the package lies inside the
                        // download area; a null area compares as not true.
                        if (streaming.Value && MasterPkgsManager.GetDownloadGBA(mtzData.MapType)?.ContainsPkgPoint(tile.PkgPoint) == true)
                        {
                            tile.Downloading = true;
                            OMN2Core.Maps.NMDownload.DownloadPkg(tile.PkgPoint).LogExceptions();
                        }
                    }
                    array[i, j] = tile;
                }
            }
            // Whatever was not moved into the new grid is disposed.
            if (_array != null)
                foreach (var old in _array)
                    old?.Dispose();

            _mtzData = mtzData;
            // Screen size of one tile, unrounded; Draw rounds positions per tile instead.
            _tileSize = tileSide * aInternalZoom;
            xInd = buffer.Left;
            yInd = buffer.Bottom;
            xx = (int)Math.Round((buffer.Left * tileSide - aPixelRect.Left) * aInternalZoom);
            yy = (int)Math.Round((buffer.Bottom * tileSide - aPixelRect.Bottom) * aInternalZoom);
            _buffer = new PixelRect(buffer);
            _MapTileRectBuffer = buffer;
            _MapTileRectScreen = screen;
            _array = array;
        }


        public void Draw(SpriteBatch aSpriteBatch, GraphicsDevice aGraphicsDevice, ScreenPixelRect aScreenPixelRect, System.Drawing.Size aSize )
        {
            // Until startup completes a logo fill and a wait icon are drawn, the icon a quarter of
            // the height up to 600 and centred. The current millisecond picks one of six frames in
            // bands of about 167 ms, so 400 shows the third; ForceRepaint keeps frames coming.
            if (!StaticData.StartupComplete)
            {
                Rectangle r = new Rectangle(0, 0, aSize.Width,aSize.Height);
                aSpriteBatch.Draw(_logoRectangle,r,Color.White);
                int iSideLength = Math.Min(aSize.Height/4, 600);
                int xStart = aSize.Width/2 - iSideLength/2;
                int yStart = aSize.Height/2 - iSideLength/2;
                r = new Rectangle(xStart, yStart, iSideLength, iSideLength);
                var tmp = DateTime.Now.Millisecond;
                if (tmp >= 0 && tmp < 167)
                {
                    aSpriteBatch.Draw(_waitIcon1, r, _waitIcon1.Bounds, Color.White, 0,
                        Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.9f);
                }
                else if (tmp >= 167 && tmp < 334)
                {
                    aSpriteBatch.Draw(_waitIcon2, r, _waitIcon2.Bounds, Color.White, 0,
                        Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.9f);
                }
                else if (tmp >= 334 && tmp < 501)
                {
                    aSpriteBatch.Draw(_waitIcon3, r, _waitIcon3.Bounds, Color.White, 0,
                        Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.9f);
                }
                else if (tmp >= 501 && tmp < 668)
                {
                    aSpriteBatch.Draw(_waitIcon4, r, _waitIcon4.Bounds, Color.White, 0,
                        Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.9f);
                }
                else if (tmp >= 668 && tmp < 835)
                {
                    aSpriteBatch.Draw(_waitIcon5, r, _waitIcon5.Bounds, Color.White, 0,
                        Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.9f);
                }
                else if (tmp >= 835 && tmp < 1001)
                {
                    aSpriteBatch.Draw(_waitIcon6, r, _waitIcon6.Bounds, Color.White, 0,
                        Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.9f);
                }
                else
                {
                    aSpriteBatch.Draw(_waitIcon1, r, _waitIcon1.Bounds, Color.White, 0,
                        Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.9f);
                }
                StaticData.ForceRepaint = true;
                return;
            }
            try
            {
                int tTilesNotComplete = 0;
                // Screen tile range converted to grid indices, as in TilesInUse.
                int iStartX = _MapTileRectScreen.Left - _MapTileRectBuffer.Left;
                int iEndX = _MapTileRectScreen.Right- _MapTileRectBuffer.Left;
                int iStartY = _MapTileRectScreen.Bottom - _MapTileRectBuffer.Bottom;
                int iEndY = _MapTileRectScreen.Top - _MapTileRectBuffer.Bottom;
                // Rounded up so each tile reaches the next tile's truncated start position.
                int tileSizeCeiling = (int)Math.Ceiling(_tileSize);
                bool tSub = false;
                // Columns are drawn in parallel; SpriteBatch calls are locked because the batch is
                // shared, and the counter uses Interlocked.
                Parallel.For(iStartX, iEndX, x =>
                {
                    for (int y = iStartY; y < iEndY; y++)
                    {
                        if (_array[x, y] == null)
                        { 
                            continue;
                        }
                        if (_array[x, y].Subscribe)
                        {
                            tSub = true;
                        }

                        var pixelX = xx + ((int)x * _tileSize);
                        // Rows count upward but screen y grows downward, so the row's top edge is
                        // the height minus its offset minus one tile: height 800, yy -100, row 2,
                        // tile 256 gives 800 - 412 - 256 = 132.
                        var pixelY = aSize.Height - (yy + ((int)y * _tileSize)) - _tileSize;
                        Rectangle r = new Rectangle((int)pixelX, (int)pixelY, tileSizeCeiling, tileSizeCeiling);
                        lock (aSpriteBatch)
                        {
                            if (_array[x, y].Textture2D != null)
                            {
                                aSpriteBatch.Draw(_array[x, y].Textture2D, r, _array[x, y].Textture2D.Bounds, Color.White, 0, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.9f);
                            }
                        }
                        // A tile whose package exists but whose TileExists has no value yet counts
                        // as still loading.
                        if (_array[x, y] != null && _array[x, y].PkgExists && !_array[x, y].TileExists.HasValue)
                        {
                            Interlocked.Increment(ref tTilesNotComplete);
                        }
                    }
                });
                // The prompt is switched on when any visible tile needs a subscription, and off
                // only when none do and StaticData.LastPosition is null.
                if (!_statsViewModel.BuySubscription && tSub)
                {
                    _statsViewModel.BuySubscription = true;
                }
                if (!tSub && StaticData.LastPosition == null)
                {
                    _statsViewModel.BuySubscription = false;
                }
                TilesToComplete = tTilesNotComplete;
            }
            catch (Exception e)
            {
                // Errors are written to the console and the frame carries on.
                Console.WriteLine(e);
            }
        }
    }
}
