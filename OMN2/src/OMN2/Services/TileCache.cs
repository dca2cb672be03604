/*
 * Keeps one shared store of map tiles and a list of map views, and works out which tiles to keep
 * around a position. Distances are counted in tiles and turned into meters through the tile size
 * for the current MapTypeZoomID. A tile lookup rounds the position to a tile index and scans a
 * square around it. It keeps only tiles found on disk and fetches or creates their entries in
 * GlobalTilesForMapInstance. StartThread hands a position to ParallelLoadingLoop on a single
 * background thread.
 */
using System;
using System.Collections.Generic;
using OMN2.Grids;
using System.Threading;
using OMN2.Utils;
using System.Collections.Concurrent;
using OMN2.Map;
using OMN2.ViewModels;
using Newtonsoft.Json;
using System.Collections;

namespace OMN2.Services
{
    public class TileCache
    {
        /// <summary>
        /// Created on the first read of Instance and then reused, so every caller shares the same
        /// tiles and the same map list.
        /// </summary>
        private static TileCache _instance;

        protected Thread backGroundThread;
        /// <summary>
        /// Half-width in tiles of the square scanned around a position; 5 gives an 11 by 11 square
        /// of 121 candidates.
        /// </summary>
        protected const int CacheMapDistanceInTiles = 5;
        protected const int UpdateTileDistance = 2;
        protected const int CacheTotalSize = 20;

        public static TileCache Instance
        {
            get { if (_instance == null) { _instance = new TileCache(); } return _instance; }
        }

        protected TileCache()
        {
            GlobalTilesForMapInstance = new TilesForMap();
            MapsList = new List<MapMovementControl>();
        }

        public virtual TilesForMap GlobalTilesForMapInstance{ get; private set; }

        public virtual List<MapMovementControl> MapsList{ get; private set; }

        /// <summary>
        /// Each new view is added to MapsList so the shared cache tracks every map on screen, and
        /// the caller gets the same instance that was stored.
        /// </summary>
        public virtual MapMovementControl GetNewMap()
        {
            var mapView = new MapMovementControl();
            MapsList.Add(mapView);

            return mapView;
        }


        public int MapTypeZoomID
        {
            get;
            set;
        }

        public float TileSizeInMeters
        {
            get
            {
                // Centimeters per pixel divided by 100 gives meters per pixel, and times the tile
                // side in pixels gives meters per tile; for example 50 cm per pixel and a 256
                // pixel side give 0.5 * 256 = 128 m.
                return MapTypes.CMPerPixelFromMTZI(MapTypeZoomID) / 100f * MapTypes.tileSide(MapTypeZoomID);
            }
        }

        public float DistanceAroundCameraForCarchTiles
        {
            get
            {
                // With 128 m tiles this is 5 * 128 = 640 m; the update and global distances below
                // scale the same way, by 2 and by 20.
                return TileCache.CacheMapDistanceInTiles * TileSizeInMeters;
            }
        }

        public float DistanceAroundCameraForCacheUpdates
        {
            get
            {
                return TileCache.UpdateTileDistance * TileSizeInMeters;
            }
        }

        public float DistanceAroundCameraForGlobalCache
        {
            get
            {
                return TileCache.CacheTotalSize * TileSizeInMeters;
            }
        }

        public void StartThread(object position)
        {
            // Only the first call starts a thread; later calls return at once and their position
            // is ignored.
            if (backGroundThread != null)
                return;

            // A background thread does not keep the process alive on exit, and below-normal
            // priority ranks it behind normal-priority threads.
            backGroundThread = new Thread(ParallelLoadingLoop) { IsBackground = true, Priority = ThreadPriority.BelowNormal };
            backGroundThread.Start(position);
        }

        /// <summary>
        /// Receives the position given to StartThread; the body is empty in this class, so the
        /// thread ends at once unless a derived class overrides it.
        /// </summary>
        protected virtual void ParallelLoadingLoop(object position)
        {
        }

        protected virtual void CleanCache(PixelPoint position)
        {
        }


        protected static CancellationTokenSource cancellationSource = new CancellationTokenSource();

        protected static List<MapTilePoint> TilesLoadingQueue = new List<MapTilePoint>();

        protected virtual IEnumerable<MapTileCache> GetTilesAroundTileCoord(PixelPoint position)
        {
            // Runs lazily: entries are looked up or created only as the caller enumerates, and
            // only for tiles found on disk.
            foreach (var tileNumber in GetTilesNumberAroundTileCoord(position))
            {
                MapTileCache tile = null;

                if (GlobalTilesForMapInstance.Tiles.TryGetValue(tileNumber, out tile))
                {
                    yield return tile;
                }
                else
                {
                    // A tile not yet cached gets a fresh entry that is stored before it is
                    // returned, so the next lookup for that coordinate finds it.
                    tile = new MapTileCache() { x = tileNumber.Item1, y = tileNumber.Item2 };
                    GlobalTilesForMapInstance.Tiles.Add(tile.Coord, tile);
                    yield return tile;
                }
            }
        }

        protected virtual IEnumerable<Tuple<double, double>> GetTilesNumberAroundTileCoord(PixelPoint position)
        {
            // Rounding to the nearest index picks the center tile; with 128 m tiles, x = 300 gives
            // 300 / 128 = 2.34, which rounds to 2, so x runs from -3 to 7.
            var roundedTileNumberX = (int)Math.Round(position.x / TileSizeInMeters);
            var roundedTileNumberY = (int)Math.Round(position.y / TileSizeInMeters);

            for (var x = roundedTileNumberX - TileCache.CacheMapDistanceInTiles; x <= roundedTileNumberX + TileCache.CacheMapDistanceInTiles; x++)
            {
                for (var y = roundedTileNumberY - TileCache.CacheMapDistanceInTiles; y <= roundedTileNumberY + TileCache.CacheMapDistanceInTiles; y++)
                {
                    var tilepoint = new MapTilePoint(x, y, this.MapTypeZoomID);
                    // Coordinates with no tile on disk are skipped, so fewer than 121 pairs can
                    // come back.
                    if (PackagesViewModel.Instance.DoesTileExistOnDisk(tilepoint))
                        yield return Tuple.Create<double, double>(x, y);
                }
            }
        }
    }
}
