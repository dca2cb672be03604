/*
 * Finds which collection a GPX item belongs to, moves waypoints, routes, tracks and track segments
 * between or within those collections, and closes and saves open GPX documents locally or in the
 * cloud. Each lookup walks every open GPX in GPXS by Id, and locks a point collection while
 * reading it. The move methods first resolve a source and a destination collection and then change
 * them, so any failed lookup leaves everything unchanged. Closing goes through SaveChangesOnClose,
 * which asks or auto-saves, and only a true result lets the document leave GPXS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OMN2Core;
using OMN2Core.Utils;
using Newtonsoft.Json;
using OMN2.Utils;
using OMN2.Models;
using OMN2Core.DataObject;
using CALROREX.Azure;
using Microsoft.WindowsAzure.MobileServices;

namespace OMN2.Map
{
    // Manages all gpx lists, open, save, close and closeall

    public static partial class GPXManager
    {
        /// <summary>
        /// Returns the segment list of the track that owns aId, when aId is one of its segments or
        /// a point inside one of them. If aId matches a GPX root, waypoint, route or track, the
        /// item sits above segment level: aAbove is set to true and null is returned. The method
        /// never sets aAbove to false, so callers must initialise it.
        /// </summary>
        public static DirtyCollection<trkseg> GetTrackSegCollection(ID aId, ref bool aAbove)
        {
            foreach (var tGpx in GPXS)
            {
                if (tGpx.Id == aId) // aka Root
                {
                    aAbove = true;
                    return null;
                }

                if (tGpx.Waypoints.Where(x => x.Id == aId).ToList().Any())
                {
                    aAbove = true;
                    return null;
                }

                if (tGpx.Routes.Where(x => x.Id == aId).ToList().Any())
                {
                    aAbove = true;
                    return null;
                }

                if (tGpx.Tracks.Where(x => x.Id == aId).ToList().Any())
                {
                    aAbove = true;
                    return null;
                }

                foreach (var tTrk in tGpx.Tracks)
                {
                    if (tTrk.trkseg.Where(x => x.Id == aId).ToList().Any())
                        return tTrk.trkseg;

                    foreach(var tSeg in tTrk.trkseg)
                    {
                        // Points are read under the same lock that other code in this class takes
                        // on a point collection.
                        lock (tSeg.TrackPoints)
                        {
                            if (tSeg.TrackPoints.Where(x => x.Id == aId).ToList().Any())
                                return tTrk.trkseg;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the point collection that a new or moved waypoint should join for the target
        /// aId. A GPX id, or an id whose number is the negative of the GPX's id (for example -5 for
        /// a GPX with id 5), maps to the GPX's own waypoints. A route maps to its route points, and
        /// a track maps to the points of its last segment. A segment, or any point already inside
        /// it, maps to that segment's points. The result is null when nothing matches or aId is
        /// null.
        /// </summary>
        public static DirtyCollection<Waypoint> FindDirtyCollection (ID aId)
        {
            if (aId == null)
                return null;

            foreach (var tGpx in GPXS)
            {
                if (tGpx.Id == aId || tGpx.Id.Id == -aId.Id)
                    return tGpx.Waypoints;

                var wp1 = tGpx.Waypoints.Where(x => x.Id == aId).ToList();

                if (wp1.Any())
                    return tGpx.Waypoints;

                foreach (var tRt in tGpx.Routes)
                {
                    if (tRt.Id == aId)
                        return tRt.RoutePoints;

                    lock (tRt.RoutePoints)
                    {
                        wp1 = tRt.RoutePoints.Where(x => x.Id == aId).ToList();
                    }

                    if (wp1.Any())
                        return tRt.RoutePoints;
                }

                foreach (var tTrk in tGpx.Tracks)
                {
                    // A track with no segments gets no collection here. It falls through to the
                    // segment loop, which then has nothing to scan.
                    if (tTrk.Id == aId && tTrk.trkseg.Count > 0)
                        return tTrk.trkseg[tTrk.trkseg.Count - 1].TrackPoints;

                    foreach(var tSeg in tTrk.trkseg)
                    {
                        lock (tSeg.TrackPoints)
                        {
                            if (tSeg.Id == aId)
                                return tSeg.TrackPoints;
                            
                            wp1 = tSeg.TrackPoints.Where(x => x.Id == aId).ToList();
                            if (wp1.Any())
                                return tSeg.TrackPoints;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same search order as FindDirtyCollection but returns the line style of the
        /// owning route or segment. GPX-level targets and loose waypoints have no line style, so
        /// null is returned for them.
        /// </summary>
        public static LineStyle FindCollectionLineStyle(ID aId)
        {
            foreach (var tGpx in GPXS)
            {
                if (tGpx.Id == aId || tGpx.Id.Id == -aId.Id)
                    return null;

                var wp1 = tGpx.Waypoints.Where(x => x.Id == aId).ToList();

                if (wp1.Any())
                    return null;

                foreach (var tRt in tGpx.Routes)
                {
                    if (tRt.Id == aId)
                        return tRt.LineStyle;

                    lock (tRt.RoutePoints)
                    {
                        wp1 = tRt.RoutePoints.Where(x => x.Id == aId).ToList();
                    }

                    if (wp1.Any())
                        return tRt.LineStyle;
                }

                foreach (var tTrk in tGpx.Tracks)
                {
                    if (tTrk.Id == aId && tTrk.trkseg.Count > 0)
                        return tTrk.trkseg[tTrk.trkseg.Count - 1].LineStyle;

                    foreach (var tSeg in tTrk.trkseg)
                    {
                        lock (tSeg.TrackPoints)
                        {
                            if (tSeg.Id == aId)
                                return tSeg.LineStyle;

                            wp1 = tSeg.TrackPoints.Where(x => x.Id == aId).ToList();
                            if (wp1.Any())
                                return tSeg.LineStyle;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Moves every selected waypoint into the collection that FindDirtyCollection picks for
        /// destId. Nothing happens when Waypoints is null or the target can't be resolved.
        /// </summary>
        public static void MoveSelectedWaypoints(ID destId)
        {
            var wps = Waypoints;
            if (wps == null)
                return;

            var destDirtyCollection = FindDirtyCollection(destId);
            if (destDirtyCollection == null)
                return;

            // Selected waypoints are gathered into a separate list first, so the removals below do
            // not run while wps is being enumerated.
            var moveWps = new List<Waypoint>();

            foreach (var wp in wps)
            {
                if (wp.IsSelected)
                    moveWps.Add(wp);
            }

            foreach (var wp in moveWps)
            {
                // The waypoint is taken out of its old place before it is added to the
                // destination, so it never sits in two collections.
                RemoveWaypoint(wp.Id);

                // A waypoint keeps its own line style. Only one without a style takes the
                // destination's style, which is null for GPX-level waypoints.
                if (wp.LineStyle == null)
                    wp.LineStyle = FindCollectionLineStyle(destId);

                wp.Parent = destDirtyCollection;
                destDirtyCollection.Add(wp);
                wp.ParentType = OMN2Core.GPX.TreeNodeType.Nothing;
                wp.ResetStatsAfterUpdate();
            }
        }


        /// <summary>
        /// Moves all waypoints from the source's collection to the destination's. It stops early
        /// when the ids are equal or when both resolve to the same collection.
        /// </summary>
        public static void MoveWaypoints(ID srcId, ID destId)
        {
            if (srcId == destId)
                return;

            var srcDirtyCollection  = GetWaypointsCollection(srcId);
            var destDirtyCollection = GetWaypointsCollection(destId);

            if (srcDirtyCollection == destDirtyCollection)
                return;

            // The source is only read inside the loop and is emptied once afterwards with Clear,
            // so it is never changed while being enumerated.
            foreach (var wp in srcDirtyCollection)
            {
                wp.Parent = destDirtyCollection;
                destDirtyCollection.Add(wp);
                wp.ParentType = OMN2Core.GPX.TreeNodeType.Nothing;
                wp.ResetStatsAfterUpdate();
            }

            srcDirtyCollection.Clear();
        }

        /// <summary>
        /// Removes the route from whichever collection GetRoutesCollection reports. If no
        /// collection is found, nothing is removed.
        /// </summary>
        public static void RemoveRoute(ID aId)
        {
            bool tAbove = false;
            var route = GetRoute(aId);
            if (route == null)
                return;

            var dcoll = GetRoutesCollection(aId, ref tAbove);

            dcoll?.Remove(route);
        }


        /// <summary>
        /// Reorders a route within its collection, or moves it to another route collection. aAbove
        /// picks whether it goes before or after the route destId.
        /// </summary>
        public static void MoveRoute(ID srcId, ID destId, bool aAbove)
        {
            if (srcId == destId)
                return;

            // tAbove is passed to both collection lookups, so its value when used below is
            // whatever those lookups leave in it.
            bool tAbove = false;
            var srcRoute = GetRoute(srcId);
            if (srcRoute == null)
                return;

            var srcDirtyCollection = GetRoutesCollection(srcId, ref tAbove);
            if (srcDirtyCollection == null)
                return;

            var distDirtyCollection = GetRoutesCollection(destId, ref tAbove);
            if (distDirtyCollection == null)
                return;

            // Removing first matters because the destination index is computed afterwards. For
            // [A,B,C], moving A below C removes A to give [B,C], C is at 1, 1+1=2, and the result
            // is [B,C,A].
            srcDirtyCollection.Remove(srcRoute);

            if (srcDirtyCollection == distDirtyCollection)
            {
                var destRoute = distDirtyCollection.Where(x => x.Id == destId).ToList().FirstOrDefault();
                var tIdx = distDirtyCollection.IndexOf(destRoute);

                // When destId is not a route in this collection, the insert falls back to the
                // front if tAbove is true, or to index 1 otherwise.
                if (tIdx == -1)
                {
                    tIdx = 0;
                    aAbove = tAbove;
                }

                if (aAbove == false)
                    ++tIdx;

                distDirtyCollection.Insert(tIdx, srcRoute);
                return;
            }

            // Across collections the exact position of destId is not used: the route goes first
            // when tAbove is set and last otherwise.
            if (tAbove)
            {
                distDirtyCollection.Insert(0, srcRoute);
                return;
            }
            distDirtyCollection.Add(srcRoute);
        }

        /// <summary>
        /// Same as RemoveRoute, applied to tracks.
        /// </summary>
        public static void RemoveTrack(ID aId)
        {
            bool tAbove = false;
            var track = GetTrack(aId);
            if (track == null)
                return;

            var dcoll = GetTracksCollection(aId, ref tAbove);

            dcoll?.Remove(track);
        }


        /// <summary>
        /// Same placement rules as MoveRoute, applied to tracks. For example, moving C above A in
        /// [A,B,C] removes C to give [A,B], A is at 0, and inserting there gives [C,A,B].
        /// </summary>
        public static void MoveTrack(ID srcId, ID destId, bool aAbove)
        {
            if (srcId == destId)
                return;

            bool tAbove = false;
            var srcTrack = GetTrack(srcId);
            if (srcTrack == null)
                return;

            var srcDirtyCollection = GetTracksCollection(srcId, ref tAbove);
            if (srcDirtyCollection == null)
                return;

            var distDirtyCollection = GetTracksCollection(destId, ref tAbove);
            if (distDirtyCollection == null)
                return;

            srcDirtyCollection.Remove(srcTrack);

            if (srcDirtyCollection == distDirtyCollection)
            {
                var destTrack = distDirtyCollection.Where(x => x.Id == destId).ToList().FirstOrDefault();
                var tIdx = distDirtyCollection.IndexOf(destTrack);

                if (tIdx == -1)
                {
                    tIdx = 0;
                    aAbove = tAbove;
                }

                if (aAbove == false)
                    ++tIdx;


                distDirtyCollection.Insert(tIdx, srcTrack);
                return;
            }

            if (tAbove)
            {
                distDirtyCollection.Insert(0, srcTrack);
                return;
            }
            distDirtyCollection.Add(srcTrack);
        }

        /// <summary>
        /// Removes a segment from the segment list of its owning track, when GetTrackSegCollection
        /// finds one.
        /// </summary>
        public static void RemoveTrackSeg(ID aId)
        {
            bool tAbove = false;
            var seg = GetTrackSeg(aId);
            if (seg == null)
                return;

            var dcoll = GetTrackSegCollection(aId, ref tAbove);

            dcoll?.Remove(seg);
        }


        /// <summary>
        /// Same placement rules as MoveRoute, applied to track segments. Moving a segment into
        /// another track's list counts as a cross-collection move.
        /// </summary>
        public static void MoveTrackSeg(ID srcId, ID destId, bool aAbove)
        {
            if (srcId == destId)
                return;

            bool tAbove = false;
            var srcSeg = GetTrackSeg(srcId);
            if (srcSeg == null)
                return;

            var srcDirtyCollection = GetTrackSegCollection(srcId, ref tAbove);
            if (srcDirtyCollection == null)
                return;

            var distDirtyCollection = GetTrackSegCollection(destId, ref tAbove);
            if (distDirtyCollection == null)
                return;

            srcDirtyCollection.Remove(srcSeg);

            if (srcDirtyCollection == distDirtyCollection)
            {
                var destSeg = distDirtyCollection.Where(x => x.Id == destId).ToList().FirstOrDefault();
                var tIdx = distDirtyCollection.IndexOf(destSeg);

                if (tIdx == -1)
                {
                    tIdx = 0;
                    aAbove = tAbove;
                }

                if (aAbove == false)
                    ++tIdx;

                distDirtyCollection.Insert(tIdx, srcSeg);
                return;
            }

            if (tAbove)
            {
                distDirtyCollection.Insert(0, srcSeg);
                return;
            }
            distDirtyCollection.Add(srcSeg);
        }

        /// <summary>
        /// Names are copied into a list before closing, because CloseFile removes entries from
        /// GPXS. If two open files share a name, the name appears twice, and each call closes the
        /// current first match. A cancelled close does not stop the loop.
        /// </summary>
        public static async Task CloseAll()
        {
            var tNames = GPXS.Select(x => x.name).ToList();
            foreach (var tName in tNames)
            {
                await CloseFile(tName);
            }
        }

        /// <summary>
        /// Looks up the first open GPX with this name and closes it once SaveChangesOnClose allows.
        /// On cancel the early return also skips the repaint flag. Exceptions are caught and
        /// reported in a message box.
        /// </summary>
        public static async Task CloseFile(string aName)
        {
            try
            {
                GPX tGPX = GPXS.FirstOrDefault(x => x.name == aName);
                if (!await SaveChangesOnClose(tGPX))
                    return;

                GPXS.Remove(tGPX);
                // Closing clears the shared Waypoints list and raises the selection event so
                // listeners refresh.
                Waypoints.Clear();
                GPXSelectionEventUpdate?.Invoke();
            }
            catch (Exception e1)
            {
                MessageBoxShared.ShowNonAsync(String.Format("Failed to close file: {0}", aName), "Error");
            }

            StaticData.ForceRepaint = true;
        }

        /// <summary>
        /// Same as CloseFile, but matches on DatabaseID, shows no error message and raises no
        /// selection event.
        /// </summary>
        public static async Task CloseFileId(string aId)
        {
            try
            {
                GPX tGPX = GPXS.FirstOrDefault(x => x.DatabaseID == aId);

                if (!await SaveChangesOnClose(tGPX))
                    return ;

                GPXS.Remove(tGPX);
                Waypoints.Clear();
            }
            catch (Exception e1)
            {
            }

            StaticData.ForceRepaint = true;
        }

        /// <summary>
        /// Returns true when the close may go ahead. A clean or empty document closes without
        /// saving. With AutoSave on, the save result decides. Otherwise the user is asked: cancel
        /// (null) returns false, yes returns the save result, and no discards the changes and
        /// returns true.
        /// </summary>
        private static async Task<bool> SaveChangesOnClose(GPX aGpx)
        {
            if (aGpx.IsDirty == false || aGpx.IsEmpty())
                return true;

            if (StaticSettings.AutoSave)
            {
                return await Save(aGpx);
            }

            bool? tSave = await MessageBoxShared.ShowQuestionCancelAsync(String.Format("Save changes to file {0}?", aGpx.name), "Save Changes?");
            if (tSave == null)
                return false;

            if (tSave.Value)
                return await Save(aGpx);

            return true;
        }

        /// <summary>
        /// Saves the currently selected GPX.
        /// </summary>
        public static async Task Save()
        {
            await Save(GetSelectedGpx());
        }

        /// <summary>
        /// Picks the save path. A cloud document with no name goes to the cloud Save As prompt. A
        /// local document with no FileName goes to the file dialog. Any other document is saved in
        /// place.
        /// </summary>
        public static async Task<bool> Save(GPX aGpx)
        {
            if (aGpx == null)
                return false;

            if (aGpx.Cloud)
            {
                if (String.IsNullOrEmpty(aGpx.name))
                    return await SaveAsToCloud(aGpx);

                return await SaveToCloud(aGpx);
            }

            if (String.IsNullOrEmpty(aGpx.FileName))
                return SaveAsToFile(aGpx);

            return SaveToFile(aGpx);
        }

        public static bool SaveToFile(GPX aGpx)
        {
            if (aGpx == null)
                return false;

            return aGpx.Save();
        }

        /// <summary>
        /// CloudSave returns an empty string when it fails. The database id is stored only when the
        /// save succeeded.
        /// </summary>
        public static async Task<bool> SaveToCloud(GPX aGpx)
        {
            if (aGpx == null)
                return false;

            var tDatabaseId = await CloudSave(aGpx);
            if (tDatabaseId != "")
                aGpx.DatabaseID = tDatabaseId;

            return tDatabaseId != "" ? true : false;
        }


        public static async Task SaveAsToCloud()
        {
            await SaveAsToCloud(GetSelectedGpx());
        }

        /// <summary>
        /// Prompts for a new name, using the current name as the default. An empty answer counts as
        /// a cancel. The name, Cloud flag and clean state change only after CloudSave returns an
        /// id, so a failed save leaves the document as it was.
        /// </summary>
        public static async Task<bool> SaveAsToCloud(GPX aGpx)
        {
            if (aGpx == null)
                return false;

            string tFileName = await MessageBoxShared.ShowInputAsync("Please enter the new file name.", "Save As", aGpx.name);

            if (String.IsNullOrEmpty(tFileName))
                return false;

            var tDatabaseId = await CloudSave(aGpx, "", tFileName, true);

            if (tDatabaseId == "")
                return false;

            aGpx.DatabaseID = tDatabaseId;

            aGpx.name = tFileName;
            aGpx.Cloud = true;
            aGpx.IsDirty = false;

            return true;
        }

        /// <summary>
        /// Saves the document to the cloud database and returns the id from
        /// AzureCloud.SaveGpxToDatabase. The empty string is returned for a null document and is
        /// treated as failure by every caller here.
        /// </summary>
        public static async Task<string> CloudSave(GPX aGpx, string aFolder = "", string aFileName = "", bool aDontOverwrite = false)
        {
            if (aGpx == null)
                return "";

            if (aFileName == "")
                aFileName = aGpx.name;

            // Names longer than 260 characters are cut to their first 259. For example, a
            // 300-character name becomes 259 characters, and a 260-character name is kept whole.
            if (aFileName.Length > 260)
                aFileName = aFileName.Substring(0, 259);

            // Folder precedence is the explicit argument, then the document's own Folder, then the
            // default "My Routes".
            if (aFolder == "" && aGpx.Folder != null)
                aFolder = aGpx.Folder;

            if (aFolder == "")
                aFolder = "My Routes";
             
            var tOwnerId = await AzureCloud.SaveGpxToDatabase(aGpx, aFolder, aFileName);

            // The dirty flag is cleared only when a non-empty id came back.
            if (tOwnerId != "")
                aGpx.IsDirty = false;

            return tOwnerId;
        }

        /// <summary>
        /// Creates a folder record for the current user unless one with that name already exists.
        /// Both store calls run on the thread pool and are waited on synchronously, so this method
        /// blocks until they finish.
        /// </summary>
        public static void NewFolder(string aFolder, bool aSilent = false)
        {
            List<GpxDb> tGpx = null;

            Task.Run(async () =>
            {
                // Single quotes in the folder name are doubled to keep the SQL string literal
                // intact. A null folder is looked up as the empty string. LIMIT 1 is enough
                // because only existence matters.
                tGpx = await CALROREX.Mac.AppDelegate.Store.ReadAsync<OMN2Core.DataObject.GpxDb>("SELECT * FROM GpxDbs WHERE Folder = '" +
                   (aFolder ?? "").Replace("'", "''") + "' AND UserId = " + StaticSettings.UserId + " LIMIT 1");
            }).GetAwaiter().GetResult();

            if (tGpx != null && tGpx.Count > 0)
            {
                // aSilent suppresses the duplicate message. In that case an existing folder simply
                // returns without creating anything.
                if (aSilent == false)
                    MessageBoxShared.ShowNonAsync(String.Format("Folder already exists: {0}", aFolder), "Error");

                return;
            }

            // A folder is stored as a GpxDb row carrying only the user id and folder name.
            var tGpxDb = new GpxDb()
            {
                UserId = (int)StaticSettings.UserId,
                Folder = aFolder
            };

            try
            {
                Task.Run(async () =>
                {
                    await CALROREX.Mac.AppDelegate.Store.SaveItemAsync<GpxDb>(tGpxDb);
                }).GetAwaiter().GetResult();
            }
            catch (Exception e1)
            {
                MessageBoxShared.ShowNonAsync(String.Format("Failed to create new folder: {0}", aFolder), "Error");
            }
        }

        /// <summary>
        /// Runs Save As to a local file for the currently selected GPX.
        /// </summary>
        public static void SaveAsToFile()
        {
            SaveAsToFile(GetSelectedGpx());
        }


        /// <summary>
        /// Returns false when the document is null or the file dialog is cancelled. Otherwise the
        /// document is written to the chosen path.
        /// </summary>
        public static bool SaveAsToFile(GPX aGpx)
        {
            if (aGpx == null)
                return false;

            string tFile;

            if (!MessageBoxShared.SaveFileDialog(out tFile, aGpx))
                return false;

            return aGpx.Save(tFile);
        }

        /// <summary>
        /// Reports whether a document with this DatabaseID is open. Any exception during the search
        /// yields false.
        /// </summary>
        public static bool IsOpen(string aId)
        {
            try
            {
                if (GPXS.Any(x => x.DatabaseID == aId))
                    return true;
            }
            catch (Exception e1)
            {
            }

            return false;
        }
        
        /// <summary>
        /// Drops the matching document from GPXS without the save prompt or waypoint clearing that
        /// CloseFileId performs.
        /// </summary>
        public static void CloseDb(string aId)
        {
            try
            {
                GPXS.Remove(GPXS.FirstOrDefault(x => x.DatabaseID == aId));
            }
            catch (Exception e1)
            {
            }

            StaticData.ForceRepaint = true;
        }

         /// <summary>
         /// Builds a GPX 1.0 object from the current model. Metadata fields are flattened into
         /// top-level name, desc, author, email and keywords, and only the first link of any
         /// element is kept, as url and urlname. An empty creator becomes "not specified", and
         /// version is always set to "1.0".
         /// </summary>
         public static GPX1_0 ConvertToOld1_0Version(GPX objGPX)
        {
            GPX1_0 gpx = new GPX1_0();

            gpx.creator = objGPX.creator;

            if (string.IsNullOrEmpty(gpx.creator))
            {
                gpx.creator = "not specified";
            }

            if (objGPX.metadata != null)
            {
                gpx.name = objGPX.metadata.name;
                gpx.desc = objGPX.metadata.desc;

                if (objGPX.metadata.author != null)
                {
                    gpx.author = objGPX.metadata.author.name;

                    if (objGPX.metadata.author.email != null)
                    {
                        gpx.email = objGPX.metadata.author.email.id;
                    }
                }
                gpx.keywords = objGPX.metadata.keywords;
                gpx.time = objGPX.metadata.time;
                gpx.timeSpecified = objGPX.metadata.timeSpecified;

                if (objGPX.metadata.link != null && objGPX.metadata.link.Count() > 0)
                {
                    gpx.url = objGPX.metadata.link[0].href;
                    gpx.urlname = objGPX.metadata.link[0].text;
                }

            }
            gpx.version = "1.0";

            if (objGPX.Waypoints != null)
            {
                List<GPX1_0Waypoint> gpxWaypoint = new List<GPX1_0Waypoint>();
                foreach (var list in objGPX.Waypoints)
                {
                    GPX1_0Waypoint gpxw = Create1_0Waypoint(list);

                    gpxWaypoint.Add(gpxw);
                }
                gpx.wpt = gpxWaypoint.ToArray();
            }

            // Each track is copied with its segments, and each segment's points go through
            // Create1_0Waypoint. A segment whose TrackPoints is null is left out entirely rather
            // than written as an empty segment.
            if (objGPX.Tracks != null)
            {
                List<GPX1_0Track> gpxTracks = new List<GPX1_0Track>();

                foreach (var trks in objGPX.Tracks)
                {
                    GPX1_0Track gpxTrack = new GPX1_0Track();

                    if (trks.extensions != null)
                    {
                        gpxTrack.Any = trks.extensions.Any;
                    }
                    gpxTrack.cmt = trks.cmt;
                    gpxTrack.desc = trks.desc;
                    gpxTrack.name = trks.name;
                    gpxTrack.number = trks.number;
                    gpxTrack.src = trks.src;

                    if (trks.link != null && trks.link.Count() > 0)
                    {
                        gpxTrack.url = trks.link[0].href;
                        gpxTrack.urlname = trks.link[0].text;
                    }

                    if (trks.trkseg != null)
                    {
                        List<GPX1_0TrackSegment> trkseg = new List<GPX1_0TrackSegment>();
                        foreach (var seg in trks.trkseg)
                        {
                            if (seg.TrackPoints != null)
                            {
                                List<GPX1_0Waypoint> trkpts = new List<GPX1_0Waypoint>();
                                // The point collection is locked while it is copied, matching how
                                // the lookup methods above read it.
                                lock(seg.TrackPoints)
                                {
                                    foreach (var trkspts in seg.TrackPoints)
                                    {
                                        GPX1_0Waypoint trkpt = Create1_0Waypoint(trkspts);
                                        trkpts.Add(trkpt);
                                    }                                    
                                }
                                trkseg.Add(new GPX1_0TrackSegment { trkpt = trkpts.ToArray() });
                            }
                        }
                        gpxTrack.trkseg = trkseg.ToArray();
                    }
                    gpxTracks.Add(gpxTrack);
                }
                gpx.trk = gpxTracks.ToArray();
            }

            // Routes are copied the same way, with their route points taken under the collection's
            // lock.
            if (objGPX.Routes != null)
            {
                List<GPX1_0Route> gpxRoutes = new List<GPX1_0Route>();

                foreach (var route in objGPX.Routes)
                {
                    GPX1_0Route gpxRoute = new GPX1_0Route();

                    if (route.extensions != null)
                    {
                        gpxRoute.Any = route.extensions.Any;
                    }
                    gpxRoute.cmt = route.cmt;
                    gpxRoute.desc = route.desc;
                    gpxRoute.name = route.name;
                    gpxRoute.number = route.number;
                    gpxRoute.src = route.src;

                    if (route.link != null && route.link.Count() > 0)
                    {
                        gpxRoute.url = route.link[0].href;
                        gpxRoute.urlname = route.link[0].text;
                    }

                    if (route.RoutePoints != null)
                    {
                        List<GPX1_0Waypoint> rteseg = new List<GPX1_0Waypoint>();

                        lock(route.RoutePoints)
                        {
                            foreach (var rtepts in route.RoutePoints)
                            {
                                GPX1_0Waypoint rtept = Create1_0Waypoint(rtepts);
                                rteseg.Add(rtept);
                            }
                        }
                        gpxRoute.rtept = rteseg.ToArray();
                    }
                    gpxRoutes.Add(gpxRoute);
                }
                gpx.rte = gpxRoutes.ToArray();
            }

            return gpx;
        }

        /// <summary>
        /// Copies every waypoint field one to one into the GPX 1.0 waypoint type, including the
        /// Specified flags that say whether an optional value is present.
        /// </summary>
        private static GPX1_0Waypoint Create1_0Waypoint(Waypoint wp)
        {
            GPX1_0Waypoint gpxw = new GPX1_0Waypoint();

            if (wp.extensions != null)
            {
                gpxw.Any = wp.extensions.Any;
            }
            gpxw.ageofdgpsdata = wp.ageofdgpsdata;
            gpxw.ageofdgpsdataSpecified = wp.ageofdgpsdataSpecified;
            gpxw.cmt = wp.cmt;
            gpxw.desc = wp.desc;
            gpxw.dgpsid = wp.dgpsid;
            gpxw.ele = wp.ele;
            gpxw.eleSpecified = wp.eleSpecified;
            // The fix value is converted by its name, so both enums must share member names. A
            // name missing from fixType makes Enum.Parse throw.
            gpxw.fix = (fixType)Enum.Parse(typeof(fixType), wp.fix.ToString());
            gpxw.fixSpecified = wp.fixSpecified;
            gpxw.geoidheight = wp.geoidheight;
            gpxw.geoidheightSpecified = wp.geoidheightSpecified;
            gpxw.hdop = wp.hdop;
            gpxw.hdopSpecified = wp.hdopSpecified;
            gpxw.lat = wp.lat;
            gpxw.lon = wp.lon;
            gpxw.magvar = wp.magvar;
            gpxw.magvarSpecified = wp.magvarSpecified;
            gpxw.name = wp.name;
            gpxw.pdop = wp.pdop;
            gpxw.pdopSpecified = wp.pdopSpecified;
            gpxw.sat = wp.sat;
            gpxw.src = wp.src;
            gpxw.sym = wp.sym;
            gpxw.time = wp.time;
            gpxw.timeSpecified = wp.timeSpecified;
            gpxw.type = wp.type;

            if (wp.link != null && wp.link.Count() > 0)
            {
                gpxw.url = wp.link[0].href;
                gpxw.urlname = wp.link[0].text;
            }
            gpxw.vdop = wp.vdop;
            gpxw.vdopSpecified = wp.vdopSpecified;

            return gpxw;
        }
    }
}
