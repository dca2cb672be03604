/*
 * Schedules map package downloads, verifications and removals through two static queues and a
 * table of in-flight work. Map jobs added with AddToMapQueue are expanded into per-package items
 * only when the package queue is empty. Streaming requests from DownloadPkg jump to the front of
 * that queue. StartDownloads moves items from the head of the queue into CurrentlyDownloading, up
 * to a concurrency limit, and runs each one on the thread pool. Each finished package frees its
 * slot and calls StartDownloads again, which keeps work flowing without a loop. Init wires
 * NMDownloadPkg's result callback to MapPkgDownloadedCallBack, which updates the owning map's
 * counters and raises MapPkgDownloaded.
 */
#region Using

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OMN2.Grids;
using OMN2.Map;
using OMN2.Models.MyMaps;
using OMN2.Services;
using OMN2Core.Maps;
using OMN2Core.Utils;
#endregion

namespace OMN2.Utils
{
    public class NMDownloadService
    {
        /// <summary>
        /// In-flight limits: 4 when the item at the head of the package queue is streaming, 10
        /// otherwise. StartDownloads copies one of them into ConcurrentDownload on each call.
        /// </summary>
        private static int ConcurrentDownloadStream = 4;
        private static int ConcurrentDownloadNotStream = 10;
        private static int ConcurrentDownload = ConcurrentDownloadStream;
        /// <summary>
        /// Packages being processed, keyed by PkgPoint.ToString(). An entry is added just before
        /// its task starts and removed in DownloadPkg's finally block, or earlier when a failure is
        /// retried. AddToQueue skips any package whose key is present.
        /// </summary>
        private static ConcurrentDictionary<string, NMDPkgpoint> CurrentlyDownloading = new ConcurrentDictionary<string, NMDPkgpoint>();

        /// <summary>
        /// Pending whole-map jobs, guarded by locking the list itself and consumed by
        /// ProcessNextMap from the front.
        /// </summary>
        public static LinkedList<MapQueueItem> MapQueue = new LinkedList<MapQueueItem>();
        /// <summary>
        /// Per-package work, guarded by locking the list itself; streaming items go to the front
        /// and map packages to the back.
        /// </summary>
        private static LinkedList<NMDPkgpoint> _pkgQueue = new LinkedList<NMDPkgpoint>();
        public delegate void MapPkgDownloadedDelegate(NMDPkgpoint aPkgPoint);
        public delegate void MapDownloadFinishedDelegate();

        public static MapPkgDownloadedDelegate MapPkgDownloaded;
        public static MapDownloadFinishedDelegate MapDownloadFinished;

        /// <summary>
        /// Passed to NMDownloadPkg.DownloadPackage for every download and verify.
        /// </summary>
        public static bool DownloadFromServerNotEnabled;

        public static void Init(bool aDownloadFromServerNotEnabled)
        {
            DownloadFromServerNotEnabled = aDownloadFromServerNotEnabled;
            // Routes each package result from NMDownloadPkg to MapPkgDownloadedCallBack.
            NMDownloadPkg.MapPkgDownloadedCallBack = MapPkgDownloadedCallBack;
        }

        public static void MapPkgDownloadedCallBack(NMDPkgpoint aNMDPkgpoint)
        {
            Models.MyMaps.Map map = null;
            // Only positive ids are looked up; otherwise map stays null and the map-based test
            // below is skipped.
            if (aNMDPkgpoint.MapId > 0)
            {
                map = Models.MyMaps.Maps.GetMap(aNMDPkgpoint.MapId);
            }

            // Notifies listeners when the core code reports completion or a streaming save, for
            // every package marked PendingDownload, or when the map's processed count is a
            // multiple of 25 (for example 25 or 50; a count of 0 also matches). The core call runs
            // first, so the modulo test sees the counter it just updated.
            if (MapPkgDownloadedCallBackCoreCode(aNMDPkgpoint, map) || aNMDPkgpoint.DownloadStatus == DownloadStatus.PendingDownload || (map != null && map.TotalProcessed % 25 == 0))
            {
                MapPkgDownloaded?.Invoke(aNMDPkgpoint);
                StaticData.ForceRepaint = true;
            }
        }

        public static void AddToMapQueue(List<int> aMapIds, DownloadStatus aDownloadStatus)
        {
            foreach (var mapId in aMapIds)
            {
                AddToMapQueue(mapId, aDownloadStatus);
            }
        }

        /// <summary>
        /// Duplicates, as judged by MapQueueItem's equality, are dropped. The job is not expanded
        /// until StartDownloads finds the package queue empty.
        /// </summary>
        public static void AddToMapQueue(int aMapId, DownloadStatus aDownloadStatus)
        {
            MapQueueItem pMapQueueItem = new MapQueueItem()
            {
                MapId = aMapId,
                DownloadStatus = aDownloadStatus
            };

            lock (MapQueue)
            {
                if (MapQueue.Contains(pMapQueueItem))
                {
                    return;
                }
                MapQueue.AddLast(pMapQueueItem);
            }
        }

        private static void ProcessNextMap()
        {
            // Called from StartDownloads with the _pkgQueue lock already held, so locks are taken
            // in the order _pkgQueue, then MapQueue.
            lock (MapQueue)
            {
                // Keeps taking maps until one yields packages or the map queue runs out. Items
                // with other statuses, and maps with nothing to do, are removed without any work.
                while (MapQueue.Count > 0 && _pkgQueue.Count < 1)
                {
                    MapQueueItem pMapQueueItem = MapQueue.First.Value;
                    MapQueue.RemoveFirst();

                    if (pMapQueueItem.DownloadStatus == DownloadStatus.PendingDownload || pMapQueueItem.DownloadStatus == DownloadStatus.PendingVerify || pMapQueueItem.DownloadStatus == DownloadStatus.PendingRemove)
                    {
                        QueuePkgs(pMapQueueItem);
                    }
                }

            }
        }

        /// <summary>
        /// Streaming request for one package: it goes to the front of the queue, and scheduling
        /// starts at once.
        /// </summary>
        public static async Task DownloadPkg(PkgPoint aPkgPoint)
        {
            AddToQueue(new NMDPkgpoint()
            {
                PkgPoint = aPkgPoint,
                Streaming = true,
                DownloadStatus = DownloadStatus.PendingDownload,
            });
            await StartDownloads();
        }

        /// <summary>
        /// Sends a failed package back through the same duplicate checks and restarts scheduling;
        /// the item keeps its FailedCount.
        /// </summary>
        public static async Task ReQueue(NMDPkgpoint aNMDPkgpoint)
        {
            AddToQueue(aNMDPkgpoint);
            await StartDownloads();
        }

        /// <summary>
        /// When aCheckQueue is false the linear Contains scan is skipped; QueuePkgs passes false
        /// and removes duplicates in one pass afterwards. The in-flight check applies in every
        /// case.
        /// </summary>
        private static void AddToQueue(NMDPkgpoint aNMDPkgpoint, bool aCheckQueue = true)
        {
            lock (_pkgQueue)
            {
                if (aCheckQueue && _pkgQueue.Contains(aNMDPkgpoint))
                {
                    return;
                }
                if (CurrentlyDownloading.ContainsKey(aNMDPkgpoint.PkgPoint.ToString()))
                {
                    return;
                }
                if (aNMDPkgpoint.Streaming)
                {
                    _pkgQueue.AddFirst(aNMDPkgpoint);
                }
                else
                {
                    _pkgQueue.AddLast(aNMDPkgpoint);
                }
            }
        }

        /// <summary>
        /// Works out which packages to act on for one map and sets that map's progress counters.
        /// The map area is clipped to the downloadable area for its map type, and each zoom is
        /// compared with the packages already present. PendingDownload lists the missing packages;
        /// verify and remove list the present ones. Example: 100 packages per zoom over 3 zooms
        /// with 40 present gives Total 300. If the 260 missing ones are listed, a download sets
        /// TotalProcessed 40 and TotalToProcess 300, while a verify sets 0 and 40.
        /// </summary>
        private static List<PkgPoint> GetPkgPoints(MapQueueItem aMapQueueItem)
        {
            var pGBA = MasterPkgsManager.GetUserMapGBA(aMapQueueItem.MapId.ToString());
            string pMapType = MapTypes.GetMapTypeFromMTZI(pGBA.pkgRect._MapTypeZoomID);
            var pDownloadGBA = MasterPkgsManager.GetDownloadGBA(pMapType);

            var pDownloadUserGBA = pGBA.Intersect(pDownloadGBA);
            int pMapTypeId = MapTypes.MapTypeID(pGBA.pkgRect._MapTypeZoomID);
            var pFloats = MapTypes.GetMapTypeZooms(pMapType);
            int pCompleted = 0;
            int pTotal = 0;
            var pPkgPoints = new List<PkgPoint>();
            foreach (var pValue in pFloats)
            {
                var pGBAHave = MasterPkgsManager.GetPkgsGBA(pMapType, pValue);
                // When nothing is present at this zoom, the whole area is needed.
                var pGBANeed = pGBAHave == null ? pDownloadUserGBA : pDownloadUserGBA.Subtract(pGBAHave);
                var pGBAHaveNeed = pGBAHave?.Intersect(pDownloadUserGBA);

                if (pGBANeed != null)
                {
                    pTotal += pGBANeed.GetCount();
                }

                if (pGBAHaveNeed != null)
                {
                    pCompleted += pGBAHaveNeed.GetCount();
                }

                int pMapTypeZoom = MapTypes.MapTypeZoomID(pMapTypeId, pValue);

                List<PkgPoint> mIPkgsNeeded = new List<PkgPoint>();

                switch (aMapQueueItem.DownloadStatus)
                {
                    case DownloadStatus.PendingDownload:
                        mIPkgsNeeded = pGBANeed?.ListPkgPoints(pMapTypeZoom);
                        break;
                    case DownloadStatus.PendingVerify:
                    case DownloadStatus.PendingRemove:
                        mIPkgsNeeded = pGBAHaveNeed?.ListPkgPoints(pMapTypeZoom);
                        break;
                }

                if (mIPkgsNeeded != null)
                {
                    foreach (var pPkgPoint in mIPkgsNeeded)
                    {
                        pPkgPoints.Add(pPkgPoint);
                    }
                }
            }
            var pMap = Models.MyMaps.Maps.GetMap(aMapQueueItem.MapId);
            // Counts every zoom whether or not packages were found. GetMap's result is used
            // without a null check, so the map id has to exist.
            pMap.Total = pDownloadUserGBA.GetCount() * pFloats.Count();

            switch (aMapQueueItem.DownloadStatus)
            {
                case DownloadStatus.PendingDownload:
                    pMap.TotalProcessed = pCompleted;
                    pMap.TotalToProcess = pPkgPoints.Count + pMap.TotalProcessed;
                    break;
                case DownloadStatus.PendingVerify:
                case DownloadStatus.PendingRemove:
                    pMap.TotalProcessed = 0;
                    pMap.TotalToProcess = pCompleted;
                    break;
            }
            return pPkgPoints;
        }

        /// <summary>
        /// Expands one map into package items at the back of the queue. pDict first makes the
        /// points distinct; they are then added without the per-item queue scan. Exceptions from
        /// GetPkgPoints reach the caller.
        /// </summary>
        private static void QueuePkgs(MapQueueItem aMapQueueItem)
        {
            try
            {
                var pPkgPoints = GetPkgPoints(aMapQueueItem);
                if (pPkgPoints == null)
                {
                    return;
                }
                var pDict = new ConcurrentDictionary<PkgPoint, byte>();
                foreach (var pPkgPoint in pPkgPoints)
                {
                    pDict.TryAdd(pPkgPoint, 1);
                }
                lock (_pkgQueue)
                {
                    foreach (var aPkgPoint in pDict.Keys.ToList())
                    {
                        AddToQueue(new NMDPkgpoint()
                        {
                            PkgPoint = aPkgPoint,
                            Streaming = false,
                            MapId = aMapQueueItem.MapId,
                            DownloadStatus = aMapQueueItem.DownloadStatus,
                        }, false);
                    }
                    // Rebuilds the queue keeping the first copy of each item, as judged by
                    // NMDPkgpoint's equality and hash. Order is preserved, so streaming items stay
                    // ahead of map packages.
                    var hashSet = new HashSet<NMDPkgpoint>();
                    {
                        var newLinkedList = new LinkedList<NMDPkgpoint>();
                        foreach (var tNMDPkgpoint in _pkgQueue)
                        {
                            if (!hashSet.Contains(tNMDPkgpoint))
                            {
                                hashSet.Add(tNMDPkgpoint);
                                newLinkedList.AddLast(tNMDPkgpoint);
                            }
                        }
                        _pkgQueue.Clear();
                        foreach (var tNMDPkgpoint in newLinkedList)
                        {
                            _pkgQueue.AddLast(tNMDPkgpoint);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Drops queued packages only; map jobs and in-flight packages are left alone.
        /// </summary>
        public static void Reset()
        {
            lock (_pkgQueue)
            {
                _pkgQueue.Clear();
            }
        }

        /// <summary>
        /// True while anything is queued or running at either level.
        /// </summary>
        public static bool PkgsDownloading()
        {
            bool aPkgsDownloading = false;
            if (_pkgQueue.Count > 0 || CurrentlyDownloading.Count > 0 || MapQueue.Count > 0)
            {
                aPkgsDownloading = true;
            }
            return aPkgsDownloading;
        }

        /// <summary>
        /// Returns once the starts are issued, not when packages finish; any exception inside is
        /// swallowed.
        /// </summary>
        public static async Task StartDownloads()
        {
            try
            {
                await Task.Run(() =>
                {
                    int tTodo = 0;
                    lock (_pkgQueue)
                    {
                        // The queue is refilled from the next map only when it has run dry, so a
                        // map is expanded only after the earlier queued packages have all been
                        // started or dropped.
                        if (_pkgQueue.Count < 1)
                        {
                            ProcessNextMap();
                        }

                        if (_pkgQueue.Count < 1 && CurrentlyDownloading.Count < 1)
                        {
                            return;
                        }

                        if (_pkgQueue?.First == null)
                        {
                            return;
                        }

                        // The limit follows the head item. With a streaming head, 1 in flight and
                        // 7 queued, tTodo = min(4 - 1, 7) = 3; with a map package head it is
                        // min(10 - 1, 7) = 7. A negative result, possible when more than 4 are
                        // running and the limit drops to 4, starts nothing.
                        ConcurrentDownload = _pkgQueue.First.Value.Streaming ? ConcurrentDownloadStream : ConcurrentDownloadNotStream;

                        tTodo = Math.Min(ConcurrentDownload - CurrentlyDownloading.Count, _pkgQueue.Count);
                        // Verify and remove work starts at most one package per call; later ones
                        // start as finished packages call StartDownloads again.
                        if (_pkgQueue.First.Value.DownloadStatus != DownloadStatus.PendingDownload)
                        {
                            tTodo = tTodo > 0 ? 1 : 0;
                        }
                        
                        for (int i = 0; i < tTodo; i++)
                        {
                            if (_pkgQueue?.First != null)
                            {
                                var tNMDPkgPoint = _pkgQueue.First.Value;
                                if (tNMDPkgPoint.PkgPoint != null)
                                {
                                    // An item already in flight is dropped from the queue and
                                    // still uses up one pass of the loop.
                                    if (CurrentlyDownloading.ContainsKey(tNMDPkgPoint.PkgPoint.ToString()))
                                    {
                                        _pkgQueue.RemoveFirst();
                                    }
                                    else if (CurrentlyDownloading.Count < ConcurrentDownload)
                                    {
                                        if (CurrentlyDownloading.TryAdd(tNMDPkgPoint.PkgPoint.ToString(), tNMDPkgPoint))
                                        {
                                            // The task is not awaited, so the lock is released
                                            // while the package runs; its task is passed to
                                            // LogExceptions.
                                            Task.Run(() =>
                                            {
                                                DownloadPkg(tNMDPkgPoint);
                                            }).LogExceptions();
                                            // Dequeued only after TryAdd succeeds; otherwise the
                                            // item stays at the head for a later call.
                                            _pkgQueue.RemoveFirst();
                                        }
                                    }
                                }
                            }
                        }
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs one package synchronously on a pool thread, choosing download or removal from its
        /// status.
        /// </summary>
        private static void DownloadPkg(NMDPkgpoint aNMDPkgPoint)
        {
            try
            {
                System.Console.WriteLine($"Download: {aNMDPkgPoint.PkgPoint}");
                if (aNMDPkgPoint.DownloadStatus == DownloadStatus.PendingDownload || aNMDPkgPoint.DownloadStatus == DownloadStatus.PendingVerify)
                {
                    NMDownloadPkg.DownloadPackage(aNMDPkgPoint, DownloadFromServerNotEnabled);
                }
                if (aNMDPkgPoint.DownloadStatus == DownloadStatus.PendingRemove)
                {
                    NMDownloadPkg.RemovePackage(aNMDPkgPoint);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
            finally
            {
                // The slot is freed when a PkgPoint is set, and the next round is always
                // scheduled, so an exception here does not stall the queue.
                if (aNMDPkgPoint.PkgPoint != null)
                {
                    System.Console.WriteLine($"Remove: {aNMDPkgPoint.PkgPoint}");
                    NMDPkgpoint tNMDPkgpoint;
                    if (!CurrentlyDownloading.TryRemove(aNMDPkgPoint.PkgPoint.ToString(), out tNMDPkgpoint))
                    {
                        System.Console.WriteLine("failed to remove from CurrentlyDownloading");
                    }
                }
                
                Task.Run(async () =>
                {
                    await StartDownloads();
                }).LogExceptions();
            }
        }

        /// <summary>
        /// Stops map work by clearing pending map jobs and queued non-streaming packages; packages
        /// already running are not interrupted.
        /// </summary>
        public static async Task ClearDownloads()
        {
            lock (MapQueue)
            {
                MapQueue.Clear();
            }
            await Stop(false);
        }

        public static async Task ClearStreaming()
        {
            await Stop(true);
        }

        /// <summary>
        /// Keeps only items whose Streaming flag differs from aStreaming, in their original order,
        /// so Stop(true) drops streaming requests and Stop(false) drops map packages. With an empty
        /// queue it returns without restarting scheduling.
        /// </summary>
        private static async Task Stop(bool aStreaming)
        {
            lock (_pkgQueue)
            {
                if (_pkgQueue.Count < 1)
                {
                    return;
                }
                List<NMDPkgpoint> pTemp = new List<NMDPkgpoint>();
                foreach (var aNMDPkgpoint in _pkgQueue)
                {
                    if (aNMDPkgpoint.Streaming != aStreaming)
                    {
                        pTemp.Add(aNMDPkgpoint);
                    }
                }
                _pkgQueue.Clear();
                foreach (var aNMDPkgpoint in pTemp)
                {
                    _pkgQueue.AddLast(aNMDPkgpoint);
                }
            }
            await StartDownloads();
        }

        /// <summary>
        /// Returns true only when a streaming package is saved or a map reaches TotalToProcess.
        /// Unlisted sources, maps at NoAction and exceptions all give false.
        /// </summary>
        private static bool MapPkgDownloadedCallBackCoreCode(NMDPkgpoint aNMDPkgpoint, Models.MyMaps.Map aMap)
        {
            try
            {
                bool aComplete = false;
                switch (aNMDPkgpoint.DownloadedFrom)
                {
                    case DownloadedFrom.Download:
                    case DownloadedFrom.Network:
                    case DownloadedFrom.Usb:
                    case DownloadedFrom.AlreadyPresent:
                    case DownloadedFrom.Removed:
                        // Streaming results are saved straight to the package GBA for their map
                        // type and touch no map counters.
                        if (aNMDPkgpoint.Streaming)
                        {
                            MasterPkgsManager.SavePkgsGBA(MapTypes.GetMapTypeFromMTZI(aNMDPkgpoint.PkgPoint._MapTypeZoomID));
                            return true;
                        }
                        else
                        {
                            if (aMap != null)
                            {
                                // Maps already at NoAction are left untouched, so results arriving
                                // after completion do not change their counters.
                                if (aMap.DownloadStatus != DownloadStatus.NoAction)
                                {
                                    aMap.DownloadedFromWhere = aNMDPkgpoint.DownloadedFrom;

                                    if (aNMDPkgpoint.DownloadStatus == DownloadStatus.PendingVerify)
                                    {
                                        aMap.TotalProcessed++;
                                        if (aMap.TotalProcessed >= aMap.TotalToProcess)
                                        {
                                            MasterPkgsManager.SavePkgsGBA(MapTypes.GetMapTypeFromMTZI(aNMDPkgpoint.PkgPoint._MapTypeZoomID));
                                            aMap.DownloadStatus = DownloadStatus.NoAction;
                                            aMap.Status = aMap.GetMapStatus();
                                            aComplete = true;
                                        }
                                        else
                                        {
                                            aMap.DownloadStatus = DownloadStatus.Verifying;
                                        }
                                    }
                                    else if (aNMDPkgpoint.DownloadStatus == DownloadStatus.PendingDownload)
                                    {
                                        aMap.TotalProcessed++;
                                        if (aMap.TotalProcessed >= aMap.TotalToProcess)
                                        {
                                            MasterPkgsManager.SavePkgsGBA(MapTypes.GetMapTypeFromMTZI(aNMDPkgpoint.PkgPoint._MapTypeZoomID));
                                            aMap.DownloadStatus = DownloadStatus.NoAction;
                                            aMap.Status = aMap.GetMapStatus();
                                            aComplete = true;
                                        }
                                        else
                                        {
                                            aMap.DownloadStatus = DownloadStatus.Downloading;
                                        }
                                    }
                                    else if (aNMDPkgpoint.DownloadStatus == DownloadStatus.PendingRemove)
                                    {
                                        aMap.TotalProcessed++;
                                        if (aMap.TotalProcessed >= aMap.TotalToProcess)
                                        {
                                            MasterPkgsManager.SavePkgsGBA(MapTypes.GetMapTypeFromMTZI(aNMDPkgpoint.PkgPoint._MapTypeZoomID));
                                            aMap.DownloadStatus = DownloadStatus.NoAction;
                                            aMap.Status = aMap.GetMapStatus();
                                            aComplete = true;
                                        }
                                        else
                                        {
                                            aMap.DownloadStatus = DownloadStatus.Removing;
                                        }
                                    }
                                    // Progress fires on completion and on every tenth package, for
                                    // example at TotalProcessed 10, 20 and 30.
                                    if (aComplete || aMap.TotalProcessed % 10 == 0)
                                    {
                                        aMap.MapProgress?.Invoke();
                                    }
                                    return aComplete;
                                }
                            }
                        }
                        break;
                    case DownloadedFrom.Failed:
                        // While FailedCount stays below 3 after the increment, the slot is freed
                        // and the package is requeued, with this callback waiting on ReQueue
                        // synchronously. Once it reaches 3, the package is counted as processed so
                        // the map can still finish.
                        aNMDPkgpoint.FailedCount++;
                        if (aNMDPkgpoint.FailedCount < 3)
                        {
                            CurrentlyDownloading.TryRemove(aNMDPkgpoint.PkgPoint.ToString(), out _);
                            Task.Run(async () =>
                            {
                                await ReQueue(aNMDPkgpoint);
                            }).GetAwaiter().GetResult();
                        }
                        else
                        {
                            if (aMap != null)
                            {
                                aMap.TotalProcessed++;
                                if (aMap.TotalProcessed >= aMap.TotalToProcess)
                                {
                                    aMap.Status = aMap.GetMapStatus();
                                    MasterPkgsManager.SavePkgsGBA(MapTypes.GetMapTypeFromMTZI(aNMDPkgpoint.PkgPoint._MapTypeZoomID));
                                    aMap.DownloadStatus = DownloadStatus.NoAction;
                                }
                                aMap.MapProgress?.Invoke();
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
            return false;
        }

    }
}
