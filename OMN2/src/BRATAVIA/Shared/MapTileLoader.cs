/*
 * Loads map tile textures in the background from package files, with at most ConcurrentLoad loads
 * running at once. Callers add tiles to a locked queue, and StartLoads moves queued tiles into
 * CurrentlyLoading, which is keyed by tile point, and runs each one on a task. A load reads the
 * tile's bytes from its package file, zlib-decompresses them and builds a Texture2D on the shared
 * graphics device, then reports to TileCache. Each finished load frees its slot and calls
 * StartLoads again, so the queue drains as a chain of loads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Graphics;
using OMN2;
using OMN2.Grids;
using OMN2.Utils;
using OMN2.ViewModels;
using OMN2Core.Utils.Zlib;

namespace BRATAVIA.Shared
{
    public static class MapTileLoader
    {
        private static readonly LinkedList<MapTileTexture> _queue = new LinkedList<MapTileTexture>();
        private static readonly ConcurrentDictionary<MapTilePoint,MapTileTexture> CurrentlyLoading = new ConcurrentDictionary<MapTilePoint, MapTileTexture>();
        private static int ConcurrentLoad = 20;

        public static void QueueForLoad(MapTileTexture aMapTilePoint)
        {
            lock (_queue)
            {
                // A tile already waiting is not queued twice, but a StartLoads pass still runs.
                if (_queue.Contains(aMapTilePoint)) return;
                _queue.AddLast(aMapTilePoint);
            }
            StartLoads();
        }

        public static void StartLoads()
        {
            lock (_queue)
            {
                // Only free slots are filled: with 17 loading, 20 allowed and 10 queued, this
                // gives 3 passes; if more than 20 are loading, max is negative and nothing starts.
                var max = Math.Min(ConcurrentLoad - CurrentlyLoading.Count, _queue.Count);
                for (int i = 0; i < max; i++)
                {
                    var getQueue = _queue?.First?.Value;
                    if (getQueue?.MapTilePoint == null)
                        continue;
                    _queue.RemoveFirst();
                    if (CurrentlyLoading.Count >= ConcurrentLoad) continue;
                    // A point that is already loading goes to the back of the queue, so two loads
                    // never run for the same point.
                    if (CurrentlyLoading.ContainsKey(getQueue.MapTilePoint)) { _queue.AddLast(getQueue); continue; }
                    if (!CurrentlyLoading.TryAdd(getQueue.MapTilePoint,getQueue)) { _queue.AddLast(getQueue); continue; }
                    Task.Run(() => LoadTexture2D(getQueue)).LogExceptions();
                }
            }
        }


        public static void LoadTexture2D(MapTileTexture aMapTileTexture)
        {
            try
            {
                var bytes = GetTileBitmap(aMapTileTexture.MapTilePoint, aMapTileTexture);
                if (bytes == null)
                {
                    aMapTileTexture.Textture2D = null;
                    // A missing or unreadable tile is still marked as existing and loaded, with no
                    // texture, and is reported to TileCache.
                    aMapTileTexture.TileExists = true;
                    aMapTileTexture.Loaded = true;
                    aMapTileTexture.Downloading = false;
                    TileCache.TileLoaded(aMapTileTexture);
                    return;
                }
                // Skips decoding when the tile is already flagged as loaded.
                if (!aMapTileTexture.Loaded)
                {
                    aMapTileTexture.Textture2D = BytesToSetDataBytes(out aMapTileTexture.SetDataBytes, bytes);
                    aMapTileTexture.TileExists = true;
                    aMapTileTexture.Loaded = true;
                    TileCache.TileLoaded(aMapTileTexture);
                }

            }
            catch (System.Exception e)
            {
                // Clears the loaded flag and the texture after any failure during reading or
                // decoding.
                aMapTileTexture.Loaded = false;
                aMapTileTexture?.Textture2D?.Dispose();
                aMapTileTexture.Textture2D = null;
                Console.WriteLine(e);
            }
            finally
            {
                // The slot is released under the queue lock so that it does not change while
                // StartLoads reads the count.
                lock (_queue)
                {
                    MapTileTexture tmp;
                    CurrentlyLoading.TryRemove(aMapTileTexture.MapTilePoint, out tmp);
                }
                StartLoads();
            }
        }


        public static byte[] GetTileBitmap(MapTilePoint mapTile, MapTileTexture aMapTileTexture)
        {
            byte[] loadTileData = null;

            var getPackageFilePath = PackagesViewModel.PackageFilePath(aMapTileTexture.PkgPoint, aMapTileTexture.MtzData.MapType, aMapTileTexture.MtzData.Zoom, aMapTileTexture.MtzData.PkgSize);
            // Converts the map tile point into the tile's x and y inside its package.
            var getPoint = new PkgTilePoint(mapTile, aMapTileTexture.MtzData);
            if (!File.Exists(getPackageFilePath)) return null;
            try
            {
                // Read errors are logged and give null, the same result as a missing package file.
                loadTileData = PackagesViewModel.PackageIndex(getPackageFilePath, getPoint.x, getPoint.y, aMapTileTexture.PkgPoint);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error " + e.Message);
            }
            // An empty read waits 50 ms on the worker thread before returning, but a missing file
            // returns at once.
            if (loadTileData == null) Thread.Sleep(50);
            return loadTileData;
        }

        public static Texture2D Texture2DFromBitmap(byte[] aBitmapBytes)
        {
            Texture2D tReturn;
            using (MemoryStream getMemoryStream = new MemoryStream(aBitmapBytes))
            {
                // The stored bytes are zlib-compressed image data, so they are decompressed before
                // FromStream decodes the image.
                using (MemoryStream getZipMemoryStream = new MemoryStream(ZipStream.UnZlibBytes(getMemoryStream)))
                {
                    tReturn = Texture2D.FromStream(StaticGraphics.GraphicsDevice, getZipMemoryStream);
                }
            }
            return tReturn;
        }

        public static Texture2D BytesToSetDataBytes(out int[] aSetDataBytes, byte[] aBytes)
        {
            // The out array is never filled; only the texture is returned.
            aSetDataBytes = null;
            byte[] getUnZlibBytes;
            using (MemoryStream getZipMemoryStream = new MemoryStream(aBytes))
            {
                getUnZlibBytes = ZipStream.UnZlibBytes(getZipMemoryStream);
            }
            Texture2D tTextture2D = null;
            using (MemoryStream getMemoryStream = new MemoryStream(getUnZlibBytes))
            {
                tTextture2D = Texture2D.FromStream(StaticGraphics.GraphicsDevice, getMemoryStream);
            }

            return tTextture2D;
        }
    }
}
