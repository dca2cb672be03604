/*
 * Provides static tree and collection commands for the GPX documents held in GPXS. These cover
 * converting a GPX 1.0 object into the 1.1 model, keeping a capped set of loaded mtzi values, and
 * enabling and running rename and delete from the tree selection. They also save or reload
 * documents before exit, before sync or when the cloud copy has changed, reorder selected points,
 * and query selections, styles and pixel points. Most commands act on state kept elsewhere in the
 * class, chiefly GPXS, _lastIdSelected and _lastSelectedCollection, and finish by raising
 * GPXSelectionEventUpdate, refreshing the list view or setting StaticData.ForceRepaint so the UI
 * catches up. A collection id equal to the negated id of a GPX stands for that GPX's standalone
 * waypoint list, and both deletion and pixel-point lookup rely on this.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using OMN2.Grids;
using OMN2.Utils;
using OMN2Core.DataObject;
using OMN2Core.GPX;
using OMN2Core.Utils;

namespace OMN2.Map
{
    public static partial class GPXManager
    {
        #region Converter
        /// <summary>
        /// Builds a new 1.1 GPX from a 1.0 object field by field and only reads the source.
        /// Metadata is always created, even when every 1.0 header field is empty. Waypoint, track
        /// and route collections are set only when the matching 1.0 array is non-null, so a null
        /// array leaves the new object's default in place.
        /// </summary>
        public static GPX ConvertTo1_1Version(GPX1_0 objGPX1_0)
        {
            var tGPX = new GPX();
            tGPX.creator = objGPX1_0.creator;
            // A null creator is replaced by placeholder text so the creator attribute, which the
            // 1.1 schema requires, is always filled.
            if (tGPX.creator == null)
            {
                tGPX.creator = "not specified";
            }

            tGPX.metadata = new metadata();
            tGPX.metadata.name = objGPX1_0.name;
            tGPX.metadata.desc = objGPX1_0.desc;
            // Bounds are copied into a fresh object only when the source has them; otherwise
            // metadata.bounds stays unset.
            if (objGPX1_0.bounds != null)
            {
                var tbounds = new bounds();
                tbounds.maxlat = objGPX1_0.bounds.maxlat;
                tbounds.maxlon = objGPX1_0.bounds.maxlon;
                tbounds.minlat = objGPX1_0.bounds.minlat;
                tbounds.minlon = objGPX1_0.bounds.minlon;
                tGPX.metadata.bounds = tbounds;
            }

            // An author person is made when either an author name or an email exists, so an email
            // with no name still yields an author whose name is null or empty.
            if (!string.IsNullOrEmpty(objGPX1_0.email) || !string.IsNullOrEmpty(objGPX1_0.author))
            {
                tGPX.metadata.author = new person();
                tGPX.metadata.author.name = objGPX1_0.author;
                if (!string.IsNullOrEmpty(objGPX1_0.email))
                {
                    tGPX.metadata.author.email = new email();
                    tGPX.metadata.author.email.id = objGPX1_0.email;
                    // The id receives the full email string, and the domain receives the part
                    // after the first '@' as worked out by ExtractDomainname.
                    tGPX.metadata.author.email.domain = ExtractDomainname(objGPX1_0.email);
                }
            }

            tGPX.metadata.keywords = objGPX1_0.keywords;
            tGPX.metadata.time = objGPX1_0.time;
            tGPX.metadata.timeSpecified = objGPX1_0.timeSpecified;
            // 1.0 carries one url and urlname per element while 1.1 uses a link list, so they
            // become a single-entry collection whose entry is filled through index 0 after
            // assignment. Tracks, routes and waypoints repeat the same pattern below.
            if (!string.IsNullOrEmpty(objGPX1_0.url))
            {
                var tlinks = new DirtyCollection<link>();
                tlinks.Add(new link());
                tGPX.metadata.link = tlinks;
                tGPX.metadata.link[0].href = objGPX1_0.url;
                tGPX.metadata.link[0].text = objGPX1_0.urlname;
            }

            tGPX.version = "1.1";
            if (objGPX1_0.wpt != null)
            {
                var tws = new DirtyCollection<Waypoint>();
                // Each 1.0 waypoint goes through CreateWaypoint, and the source order is kept.
                foreach (var objGPX1_0Waypoint in objGPX1_0.wpt)
                {
                    var tW = CreateWaypoint(objGPX1_0Waypoint);
                    tws.Add(tW);
                }

                tGPX.Waypoints = tws;
            }

            if (objGPX1_0.trk != null)
            {
                var tTracks = new DirtyCollection<Track>();
                foreach (var objGPX1_0Track in objGPX1_0.trk)
                {
                    var tTrack = new Track();
                    // Extra 1.0 elements carried in Any are moved under a 1.1 extensions node,
                    // which is created only when there is something to put in it.
                    if (objGPX1_0Track.Any != null)
                    {
                        tTrack.extensions = new extensions();
                        if (tTrack.extensions != null) tTrack.extensions.Any = objGPX1_0Track.Any;
                    }


                    tTrack.cmt = objGPX1_0Track.cmt;
                    tTrack.desc = objGPX1_0Track.desc;
                    tTrack.name = objGPX1_0Track.name;
                    tTrack.number = objGPX1_0Track.number;
                    tTrack.src = objGPX1_0Track.src;
                    if (!string.IsNullOrEmpty(objGPX1_0Track.url))
                    {
                        var tlinks = new DirtyCollection<link>();
                        tlinks.Add(new link());
                        tTrack.link = tlinks;
                        tTrack.link[0].href = objGPX1_0Track.url;
                        tTrack.link[0].text = objGPX1_0Track.urlname;
                    }

                    // Segments keep their order, and a segment whose trkpt array is null becomes
                    // an empty segment rather than being skipped, so the segment count matches the
                    // source.
                    if (objGPX1_0Track.trkseg != null)
                    {
                        tTrack.trkseg = new DirtyCollection<trkseg>();
                        foreach (var objGPX1_0TrackSeg in objGPX1_0Track.trkseg)
                        {
                        var tws = new DirtyCollection<Waypoint>();
                        var tTrackSeg = new trkseg();
                        foreach (var objGPX1_0Waypoint in objGPX1_0TrackSeg.trkpt ?? new GPX1_0Waypoint[0])
                        {
                            var tW = CreateWaypoint(objGPX1_0Waypoint);
                            tws.Add(tW);
                        }

                        tTrackSeg.TrackPoints = tws;
                        tTrack.trkseg.Add(tTrackSeg);
                        }
                    }

                    tTracks.Add(tTrack);
                }

                tGPX.Tracks = tTracks;
            }

            if (objGPX1_0.rte != null)
            {
                var tRoutes = new DirtyCollection<Route>();
                foreach (var objGPX1_0Route in objGPX1_0.rte)
                {
                    var tRoute = new Route();
                    if (objGPX1_0Route.Any != null)
                    {
                        tRoute.extensions = new extensions();
                        if (tRoute.extensions != null) tRoute.extensions.Any = objGPX1_0Route.Any;
                    }


                    tRoute.cmt = objGPX1_0Route.cmt;
                    tRoute.desc = objGPX1_0Route.desc;
                    tRoute.name = objGPX1_0Route.name;
                    tRoute.number = objGPX1_0Route.number;
                    tRoute.src = objGPX1_0Route.src;
                    if (!string.IsNullOrEmpty(objGPX1_0Route.url))
                    {
                        var tlinks = new DirtyCollection<link>();
                        tlinks.Add(new link());
                        tRoute.link = tlinks;
                        tRoute.link[0].href = objGPX1_0Route.url;
                        tRoute.link[0].text = objGPX1_0Route.urlname;
                    }

                    // A route with a null rtept array leaves RoutePoints at its default instead of
                    // getting an empty collection.
                    if (objGPX1_0Route.rtept != null)
                    {
                        var tws = new DirtyCollection<Waypoint>();
                        foreach (var objGPX1_0Waypoint in objGPX1_0Route.rtept)
                        {
                            var tW = CreateWaypoint(objGPX1_0Waypoint);
                            tws.Add(tW);
                        }

                        tRoute.RoutePoints = tws;
                    }

                    tRoutes.Add(tRoute);
                }

                tGPX.Routes = tRoutes;
            }

            return tGPX;
        }

        /// <summary>
        /// Returns the text after the first '@'. With no '@', IndexOf yields -1, so Substring(0,
        /// Length) returns the whole string. A trailing '@' yields an empty string.
        /// </summary>
        private static string ExtractDomainname(string email)
        {
            var tAtPOsition = email.IndexOf("@");
            return email.Substring(tAtPOsition + 1, email.Length - tAtPOsition - 1);
        }

        /// <summary>
        /// Copies one 1.0 point into a 1.1 Waypoint, carrying each optional value's Specified flag
        /// across so values absent in the source stay marked absent.
        /// </summary>
        private static Waypoint CreateWaypoint(GPX1_0Waypoint wp)
        {
            var tWaypoint = new Waypoint();
            if (wp.Any != null)
            {
                tWaypoint.extensions = new extensions();
                if (tWaypoint.extensions != null) tWaypoint.extensions.Any = wp.Any;
            }

            tWaypoint.ageofdgpsdata = wp.ageofdgpsdata;
            tWaypoint.ageofdgpsdataSpecified = wp.ageofdgpsdataSpecified;
            tWaypoint.cmt = wp.cmt;
            tWaypoint.desc = wp.desc;
            tWaypoint.dgpsid = wp.dgpsid;
            tWaypoint.ele = wp.ele;
            tWaypoint.eleSpecified = wp.eleSpecified;
            // The fix value is mapped by member name, not by number, so Enum.Parse throws
            // ArgumentException if the 1.1 fix enum has no member named like the 1.0 value. This
            // parse runs even when fixSpecified is false.
            tWaypoint.fix = (fix) Enum.Parse(typeof(fix), wp.fix.ToString());
            tWaypoint.fixSpecified = wp.fixSpecified;
            tWaypoint.geoidheight = wp.geoidheight;
            tWaypoint.geoidheightSpecified = wp.geoidheightSpecified;
            tWaypoint.hdop = wp.hdop;
            tWaypoint.hdopSpecified = wp.hdopSpecified;
            tWaypoint.lat = wp.lat;
            tWaypoint.lon = wp.lon;
            tWaypoint.magvar = wp.magvar;
            tWaypoint.magvarSpecified = wp.magvarSpecified;
            tWaypoint.name = wp.name;
            tWaypoint.pdop = wp.pdop;
            tWaypoint.pdopSpecified = wp.pdopSpecified;
            tWaypoint.sat = wp.sat;
            tWaypoint.src = wp.src;
            tWaypoint.sym = wp.sym;
            tWaypoint.time = wp.time;
            tWaypoint.timeSpecified = wp.timeSpecified;
            tWaypoint.type = wp.type;
            if (!string.IsNullOrEmpty(wp.url))
            {
                var tlinks = new DirtyCollection<link>();
                tlinks.Add(new link());
                tWaypoint.link = tlinks;
                tWaypoint.link[0].href = wp.url;
                tWaypoint.link[0].text = wp.urlname;
            }

            tWaypoint.vdop = wp.vdop;
            tWaypoint.vdopSpecified = wp.vdopSpecified;
            return tWaypoint;
        }

        #endregion

        #region LoadedItems
        /// <summary>
        /// Created lazily under GPXDictionaryLock so concurrent first callers share one instance.
        /// Keys are mtzi values, and each value is the time that key was added, which Add uses to
        /// evict the oldest.
        /// </summary>
        private static ConcurrentDictionary<int, DateTime> LoadedMTZIs
        {
            get
            {
                lock (GPXDictionaryLock)
                {
                    if (_LoadedMTZIs == null)
                    {
                        _LoadedMTZIs = new ConcurrentDictionary<int, DateTime>();
                    }

                    return _LoadedMTZIs;
                }
            }
        }

        /// <summary>
        /// Reports whether mtzi was already tracked: true means it was present and left untouched,
        /// with its time not refreshed, and false means it has just been added. The set holds at
        /// most five entries, so with keys added at times t1 to t5, adding a new key first drops
        /// the t1 entry.
        /// </summary>
        public static bool Add(int mtzi)
        {
            DateTime tDT;
            if (LoadedMTZIs.TryGetValue(mtzi, out tDT))
            {
                return true;
            }

            // Eviction happens before insertion, so the count drops to four and the new key brings
            // it back to five.
            if (LoadedMTZIs.Count == 5)
            {
                RemoveOneInstance();
            }

            // GetOrAdd keeps any entry that another caller added for the same key in between.
            var tWasAdded = LoadedMTZIs.GetOrAdd(mtzi, DateTime.Now);

            return false;
        }

        /// <summary>
        /// Finds the smallest stored time and removes the first key holding it, so on a tie only
        /// one entry goes. Add calls this only when five entries exist; Min would throw
        /// InvalidOperationException on an empty dictionary.
        /// </summary>
        private static void RemoveOneInstance()
        {
            var tKVP = from mtzis in LoadedMTZIs select mtzis;
            var tMinDateTime = tKVP.Min(g => g.Value);
            var tLoadedMTZIs = from g in tKVP where g.Value == tMinDateTime select g.Key;
            DateTime tDT;
            LoadedMTZIs.TryRemove(tLoadedMTZIs.First(), out tDT);
        }
        #endregion

        #region PublicProperties

        /// <summary>
        /// Read-only pass-through to the static setting; nothing here caches the value.
        /// </summary>
        public static bool GPXOMN1StripExtensions
        {
            get { return StaticSettings.GPXOMN1StripExtension; }
        }

        #endregion

        #region Rename

        /// <summary>
        /// Renaming is offered only for a selected route or track node. Segments, other node types
        /// and an empty selection all return false.
        /// </summary>
        public static bool TrvRenameEnabled()
        {
            var tSelectedTreeViewItem = SelectedTreeViewItem();
            if (tSelectedTreeViewItem == null)
            {
                return false;
            }

            return tSelectedTreeViewItem.NodeType == TreeNodeType.Route ||
                   tSelectedTreeViewItem.NodeType == TreeNodeType.Track;
        }

        public static bool TrvRouteSelected()
        {
            var tSelection = SelectedTreeViewItem();
            // A null selection yields false; otherwise the result is true only for a Route node.
            return tSelection == null ? false : tSelection.NodeType == TreeNodeType.Route
                ? true
                : false;
        }

        public static bool TrvSegmentSelected()
        {
            var tSelection = SelectedTreeViewItem();
            // Same pattern as TrvRouteSelected, but for a TrackSeg node.
            return tSelection == null ? false : tSelection.NodeType == TreeNodeType.TrackSeg
                ? true
                : false;
        }

        /// <summary>
        /// Broader than TrvRenameEnabled, since it is also true for a track segment.
        /// </summary>
        public static bool TrvTrackRouteOrSegSelected()
        {
            var tTreeViewItem = SelectedTreeViewItem();
            if (tTreeViewItem == null)
            {
                return false;
            }

            if (tTreeViewItem.NodeType == TreeNodeType.Route ||
                tTreeViewItem.NodeType == TreeNodeType.Track ||
                tTreeViewItem.NodeType == TreeNodeType.TrackSeg)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Prompts with the current name and writes the answer both to the tree item and to the
        /// route or track found by the item's Id, so the tree and the model agree. An empty answer
        /// returns without changes, and node types other than Route and Track fall through the
        /// switch and do nothing.
        /// </summary>
        public static async Task TrvRename()
        {
            var tSelectedTreeViewItem = SelectedTreeViewItem();
            if (tSelectedTreeViewItem == null)
            {
                return;
            }

            var tNodeType = tSelectedTreeViewItem.NodeType;

            switch (tNodeType)
            {
                case TreeNodeType.Route:

                    var tNameField = await MessageBoxShared.ShowInputAsync("Please input the new name for the Route.",
                        "Rename Route", tSelectedTreeViewItem.name);

                    if (string.IsNullOrEmpty(tNameField))
                    {
                        return;
                    }

                    var tRoute = GetRoute(tSelectedTreeViewItem.Id);
                    tRoute.name = tNameField;
                    tSelectedTreeViewItem.name = tRoute.name = tNameField;

                    break;

                case TreeNodeType.Track:
                    var tName = await MessageBoxShared.ShowInputAsync("Please input the new name for the Track.",
                        "Rename Track", tSelectedTreeViewItem.name);

                    if (string.IsNullOrEmpty(tName))
                    {
                        return;
                    }

                    var tTrack = GetTrack(tSelectedTreeViewItem.Id);
                    tSelectedTreeViewItem.name = tTrack.name = tName;

                    break;
            }
        }

        #endregion

        #region TrvWaypoint

        /// <summary>
        /// Decides from the last selected ID. A GPX node can never be deleted and a waypoint always
        /// can, while any other node can be deleted only when its Id equals that of the last
        /// selected collection.
        /// </summary>
        public static bool CanDelete()
        {
            if (_lastIdSelected == null)
            {
                return false;
            }

            if (IsIDaGpx(_lastIdSelected))
            {
                return false;
            }

            if (IsIdaWaypoint(_lastIdSelected))
            {
                return true;
            }

            if (_lastSelectedCollection == null)
            {
                return false;
            }

            if (_lastIdSelected.Id == _lastSelectedCollection.Id)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Dispatches on the kind of the last selected ID. A waypoint selection deletes every
        /// selected point in all documents, and anything else deletes the last selected collection;
        /// listeners are notified afterward in both cases.
        /// </summary>
        public static async Task DeleteSelections()
        {
            if (IsIdaWaypoint(_lastIdSelected))
            {
                DeleteSelectedWaypoints();
            }
            else
            {
                await DeleteCollection();
            }

            GPXSelectionEventUpdate?.Invoke();
        }

        /// <summary>
        /// For each document, gathers the selected standalone waypoints, route points and track
        /// points into one list first and removes them by Id afterwards, so none of those
        /// collections is changed while it is being enumerated. Route and track point lists are
        /// locked only while they are read, not during removal.
        /// </summary>
        private static void DeleteSelectedWaypoints()
        {
            foreach (var tGpx in GPXS)
            {
                var tWaypointsToDelete = tGpx.Waypoints.Where(waypoint => waypoint.IsSelected).ToList();

                foreach (var tRoute in tGpx.Routes)
                {
                    lock (tRoute.RoutePoints)
                    {
                        foreach (var tWaypoint in tRoute.RoutePoints)
                        {
                            if (tWaypoint.IsSelected)
                            {
                                tWaypointsToDelete.Add(tWaypoint);
                            }
                        }
                    }
                }

                foreach (var tTrack in tGpx.Tracks)
                {
                    foreach (var tTrackSeg in tTrack.trkseg)
                    {
                        lock (tTrackSeg.TrackPoints)
                        {
                            foreach (var tWaypoint in tTrackSeg.TrackPoints)
                            {
                                if (tWaypoint.IsSelected)
                                {
                                    tWaypointsToDelete.Add(tWaypoint);
                                }
                            }
                        }
                    }
                }

                foreach (var tWaypoint in tWaypointsToDelete)
                {
                    RemoveWaypoint(tWaypoint.Id);
                }
            }

            // Flags that a delete happened, rebuilds the list view selection and requests a map
            // repaint.
            DeletedSelectedWaypoints = true;
            SelectWaypointsForListView();
            StaticData.ForceRepaint = true;
        }


        /// <summary>
        /// Deletes the last selected collection, asking for confirmation, then clears every
        /// selection and the route-plotting state so nothing still refers to removed items, and
        /// notifies listeners.
        /// </summary>
        public static async Task DeleteCollection()
        {
            await DeleteCollection(_lastSelectedCollection);
            UnSelectAll();
            StaticData.PlottingRoute = false;
            StaticData.SelectedRouteArc1 = null;
            ClearSelection();
            GPXSelectionEventUpdate?.Invoke();
        }


        /// <summary>
        /// Removes whatever matches aId in every loaded document. Routes, tracks and segments each
        /// ask the user before removal. A waypoint list is matched when aId is the negated GPX id,
        /// so a GPX with id 7 matches aId -7; it is emptied without asking, and only when its tree
        /// node has children.
        /// </summary>
        public static async Task DeleteCollection(ID aId)
        {
            if (aId == null)
            {
                return;
            }

            foreach (var tGpx in GPXS)
            {
                if (tGpx.WaypointsNode != null && tGpx.WaypointsNode.Count > 0 && -tGpx.Id.Id == aId.Id)
                {
                    // ToList takes a snapshot of the waypoints, so the walk is not affected if
                    // RemoveWaypoint changes the collection.
                    foreach (var tWaypoint in tGpx.Waypoints.ToList())
                    {
                        RemoveWaypoint(tWaypoint.Id);
                    }
                }

                // Matching routes are copied to a list before prompting, so removing a route does
                // not disturb the enumeration.
                var tRoutes = tGpx.Routes.Where(route => route.Id == aId).ToList();
                foreach (var tRoute in tRoutes)
                {
                    // Route plotting is switched off before each prompt, even if the user then
                    // declines.
                    StaticData.PlottingRoute = false;
                    if (await MessageBoxShared.ShowQuestionAsync($"Delete route: {tRoute.name} ?", "Delete ?"))
                    {
                        RemoveRoute(tRoute.Id);
                    }
                }

                // Track and segment ids are only collected during the walk and removed after it,
                // segments before tracks, because the Tracks and trkseg collections are still
                // being enumerated while the awaited prompts run.
                var tTracks = new List<ID>();
                var tTrackSegs = new List<ID>();
                foreach (var tTrack in tGpx.Tracks)
                {
                    if (tTrack.Id == aId)
                    {
                        if (await MessageBoxShared.ShowQuestionAsync($"Delete track: {tTrack.name} ?", "Delete ?"))
                        {
                            tTracks.Add(tTrack.Id);
                        }
                    }

                    foreach (var tTrackSeg in tTrack.trkseg)
                    {
                        if (tTrackSeg.Id == aId)
                        {
                            if (await MessageBoxShared.ShowQuestionAsync("Delete segment ?", "Delete ?"))
                            {
                                tTrackSegs.Add(tTrackSeg.Id);
                            }
                        }
                    }
                }

                foreach (var tTrackSeg in tTrackSegs)
                {
                    RemoveTrackSeg(tTrackSeg);
                }

                foreach (var tTrack in tTracks)
                {
                    RemoveTrack(tTrack);
                }
            }

            // Runs even when nothing matched, so the list view and map are refreshed after every
            // call with a non-null id.
            SelectWaypointsForListView();
            StaticData.ForceRepaint = true;
        }
        #endregion

        /// <summary>
        /// Returns whether the app may close, and returns true at once when no document is dirty.
        /// Otherwise AutoSave counts as a yes, and without it a yes/no/cancel question decides.
        /// Cancel (null) blocks exit, yes saves every dirty document and allows exit only if each
        /// save succeeded, and no allows exit without saving.
        /// </summary>
        public static async Task<bool> AllowExit(string caption, string title)
        {
            bool tRes = true;
            foreach (var gpx in GPXS)
            {
                if (gpx.IsDirty)
                {
                    tRes = false;
                }
            }


            if (!tRes)
            {
                bool? tAnswer = null;

                if (StaticSettings.AutoSave)
                {
                    tAnswer = true;
                }
                else
                {
                    tAnswer = await Utils.MessageBoxShared.ShowQuestionCancelAsync(caption, title);
                }


                if (!tAnswer.HasValue)
                {
                    return false;
                }

                if (tAnswer.Value)
                {
                    bool tSaved = true;
                    // Every dirty document is attempted even after one save fails; the failure is
                    // only remembered.
                    foreach (var gpx in GPXS.Where(gpx => gpx.IsDirty))
                    {
                        if (!await Save(gpx))
                        {
                            tSaved = false;
                        }
                    }

                    return tSaved;
                }
            }
            else
            {
                return true;
            }

            // Reached when the user answered no, so exit proceeds without saving.
            return true;
        }

        /// <summary>
        /// Works like AllowExit but asks a yes/no question and gives a stricter outcome. Declining
        /// to save returns false, so syncing proceeds only when nothing is dirty or every dirty
        /// document saved.
        /// </summary>
        public static async Task<bool> AllowSync(string caption, string title)
        {
            bool tRes = true;
            foreach (var gpx in GPXS)
            {
                if (gpx.IsDirty)
                {
                    tRes = false;
                }
            }

            if (!tRes)
            {
                bool tAnswer = false;

                if (StaticSettings.AutoSave)
                {
                    tAnswer = true;
                }
                else
                {
                    tAnswer = await MessageBoxShared.ShowQuestionAsync(caption, title);
                }

                if (tAnswer)
                {
                    bool tRes2 = true;
                    foreach (var gpx in GPXS.Where(gpx => gpx.IsDirty))
                    {
                        if (!await Save(gpx))
                        {
                            tRes2 = false;
                        }
                    }

                    return tRes2;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares each loaded document's DatabaseVersion with the Version of its row in the cloud
        /// GpxDb table and reloads those that differ by closing and reopening them from the
        /// database. Documents with no matching row are left alone.
        /// </summary>
        public static async Task LoadChanges()
        {
            MobileServiceCollection<GpxDb, GpxDb> gpxs = null;
            var tGPXS = new DirtyCollection<GPX>();
            foreach (var gpx in GPXS)
            {
                // The query runs on a pool thread and the caller blocks on it with GetResult, so
                // documents are checked one after another and any exception from the query
                // surfaces here synchronously.
                Task.Run(
                    async () =>
                    {
                        // Only the Version column of at most one row is fetched. gpxs is
                        // reassigned on every pass, so a result from an earlier document is not
                        // reused.
                        gpxs = await CALROREX.Azure.AzureCloud.MobileService.GetTable<GpxDb>()
                            .Where(g => g.Id == gpx.DatabaseID)
                            .Take(1)
                            .Select(g => new GpxDb {Version = g.Version}).ToCollectionAsync();
                    }).GetAwaiter().GetResult();
                var tGpx = gpxs?.FirstOrDefault();

                if (tGpx != null)
                {
                    if (gpx.DatabaseVersion != tGpx.Version)
                    {
                        tGPXS.Add(gpx);
                    }
                }
            }

            // Reloading happens after the scan because OpenGpxFromDb adds to GPXS, which must not
            // change while the first loop enumerates it.
            foreach (var tGPX in tGPXS)
            {
                CloseDb(tGPX.DatabaseID);
                await OpenGpxFromDb(tGPX.DatabaseID);
            }
        }

        #region OpenGPXFromDb
        /// <summary>
        /// Loads a document by database id. On success it subscribes to the document's property
        /// changes, adds it to GPXS, relinks waypoint parents across all documents and notifies
        /// listeners. A null result is returned as is, with no state changed.
        /// </summary>
        public static async Task<GPX> OpenGpxFromDb(string aID)
        {
            var tGpx = await GPXFromDatabase.GpxFromDatabase(aID);
            if (tGpx != null)
            {
                tGpx.PropertyChanged += PropertyUpdate;
                GPXS.Add(tGpx);
                ResetParentsOnAllWaypoints();
                GPXSelectionEventUpdate?.Invoke();
            }

            return tGpx;
        }

        /// <summary>
        /// Only changes of IsDirty or name are forwarded as selection updates, so other property
        /// changes do not refresh the tree.
        /// </summary>
        private static void PropertyUpdate(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDirty" || e.PropertyName == "name")
                GPXSelectionEventUpdate?.Invoke();
        }
        #endregion

        #region Reorder and Stats

        /// <summary>
        /// Moves every selected waypoint in the collection holding aWaypoint so they sit together
        /// next to it, keeping their relative order. Dropping a single selected point onto itself
        /// does nothing.
        /// </summary>
        public static void ReorderWaypoints(Waypoint aWaypoint, bool aAbove)
        {
            var tWaypoints = FindDirtyCollection(aWaypoint.Id);
            if (tWaypoints.Count(x => x.IsSelected) == 1)
                if (tWaypoints.First(x => x.IsSelected).Id == aWaypoint.Id)
                    return;

            //target index to insert selected waypoints
            var tTargetIndex = tWaypoints.IndexOf(aWaypoint);

            //move to last location that is still selected
            while (tTargetIndex >= 0 && tWaypoints[tTargetIndex].IsSelected == true)
            {
                tTargetIndex--;
            }

            // If aWaypoint is itself selected, the target walks back to the nearest unselected
            // point before it, because selected points are about to be removed. A value of -1
            // means no unselected point remains before it, so the block goes to the front.
            var tTargetWaypoint = tTargetIndex >= 0 ? tWaypoints[tTargetIndex] : null;

            var tSelecteItems = new DirtyCollection<Waypoint>();
            foreach (var waypoint in tWaypoints.Where(x => x.IsSelected == true))
            {
                tSelecteItems.Add(waypoint);
            }

            // removed selected waypoints from List
            foreach (var waypoint in tSelecteItems)
            {
                tWaypoints.Remove(waypoint);
            }

            //Find true insert index
            int tInsertAtIndex = 0;
            // Example with points A B C D E where B and D are selected. Dropping on D walks the
            // target back to C, removal leaves A C E, and since C is not aWaypoint the index
            // becomes 2, giving A C B D E. Dropping on unselected C with aAbove true keeps index 1
            // and gives A B D C E; with aAbove false it gives A C B D E.
            if (tTargetWaypoint != null)
            {
                tInsertAtIndex = tWaypoints.IndexOf(tTargetWaypoint);
                if (tTargetWaypoint.Id != aWaypoint.Id || aAbove == false)
                {
                    ++tInsertAtIndex;
                }
            }

            // Inserting the reversed block at one fixed index restores the original order of the
            // selected points.
            foreach (var waypoint in tSelecteItems.Reverse())
            {
                tWaypoints.Insert(tInsertAtIndex, waypoint);
            }

            // Every point in the collection, not only the moved ones, has its stats reset after
            // the order changes.
            foreach (Waypoint waypoint in tWaypoints)
            {
                waypoint.ResetStatsAfterUpdate();
            }

            SelectWaypointsForListView();
        }

        /// <summary>
        /// Recomputes and publishes stats for every route point and track point in all documents,
        /// leaving standalone waypoints untouched. Each point list is locked while it is walked.
        /// </summary>
        public static void ResetAllStats()
        {
            foreach (var Gpx in GPXS)
            {
                foreach (var tRoute in Gpx.Routes)
                {
                    lock (tRoute.RoutePoints)
                    {
                        foreach (Waypoint waypoint in tRoute.RoutePoints)
                        {
                            waypoint.CalculateStats();

                            waypoint.StatsPropertyChanged();
                        }
                    }
                }

                foreach (var tTrack in Gpx.Tracks)
                {
                    foreach (var tTrackSeg in tTrack.trkseg)
                    {
                        lock (tTrackSeg.TrackPoints)
                        {
                            foreach (Waypoint waypoint in tTrackSeg.TrackPoints)
                            {
                                waypoint.CalculateStats();

                                waypoint.StatsPropertyChanged();
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region SelectedQueries
        /// <summary>
        /// Counts selected entries in Waypoints and stops at the second, so it returns true as soon
        /// as two are found and false for zero or one.
        /// </summary>
        public static bool MoreThanOneSelectedInWaypoints()
        {
            int selectedCount = 0;
            foreach (var waypoint in Waypoints)
            {
                if (waypoint.IsSelected)
                {
                    selectedCount++;
                    if (selectedCount > 1)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses one counter across all documents and all standalone waypoints, route points and
        /// track points. One selected waypoint in one document plus one selected track point in
        /// another therefore already returns true.
        /// </summary>
        public static bool MoreThanOneItemSelected()
        {
            int selectedCount = 0;
            foreach (var tGpx in GPXS)
            {
                lock (tGpx.Waypoints)
                {
                    foreach (var waypoint in tGpx.Waypoints)
                    {
                        if (waypoint.IsSelected)
                        {
                            selectedCount++;
                            if (selectedCount > 1)
                            {
                                return true;
                            }
                        }
                    }
                }

                foreach (var tRoute in tGpx.Routes)
                {
                    lock (tRoute.RoutePoints)
                    {
                        foreach (Waypoint waypoint in tRoute.RoutePoints)
                        {
                            if (waypoint.IsSelected)
                            {
                                selectedCount++;
                                if (selectedCount > 1)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                foreach (var tTrack in tGpx.Tracks)
                {
                    foreach (var tTrackSeg in tTrack.trkseg)
                    {
                        lock (tTrackSeg.TrackPoints)
                        {
                            foreach (Waypoint waypoint in tTrackSeg.TrackPoints)
                            {
                                if (waypoint.IsSelected)
                                {
                                    selectedCount++;
                                    if (selectedCount > 1)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }
        #endregion


        /// <summary>
        /// Searches documents, then their routes, tracks and track segments, in that order, and
        /// returns the lowercased LineStyle name of the first match that has a style. A match with
        /// no LineStyle does not stop the search, and an empty string is returned when nothing
        /// matches.
        /// </summary>
        public static string GetStyleFromCollectionId(ID id)
        {
            foreach (var gpx in GPXS)
            {
                if (gpx.Id == id)
                {
                    if (gpx.LineStyle != null)
                    {
                        return gpx.LineStyle.Name.ToLowerInvariant();
                    }
                }
                foreach (var gpxroute in gpx.Routes)
                {
                    if (gpxroute.Id == id)
                    {
                        if (gpxroute.LineStyle != null)
                        {
                            return gpxroute.LineStyle.Name.ToLowerInvariant();
                        }
                    }
                }

                foreach (var gpxtrack in gpx.Tracks)
                {
                    if (gpxtrack.Id == id)
                    {
                        if (gpxtrack.LineStyle != null)
                        {
                            return gpxtrack.LineStyle.Name.ToLowerInvariant();
                        }
                    }

                    foreach (var gpxtrackseg in gpxtrack.trkseg)
                    {
                        if (gpxtrackseg.Id == id)
                        {
                            if (gpxtrackseg.LineStyle != null)
                            {
                                return gpxtrackseg.LineStyle.Name.ToLowerInvariant();
                            }
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the first track segment in any document whose points include the id, or null.
        /// Standalone waypoints and route points are not searched.
        /// </summary>
        public static trkseg GetTrackSegContainsWaypointID(ID id)
        {
            foreach (var gpx in GPXS)
            {
                foreach (Track track in gpx.Tracks)
                {
                    foreach (trkseg trackseg in track.trkseg)
                    {
                        lock (trackseg.TrackPoints)
                            if (trackseg.TrackPoints.Where(x => x.Id == id).Any())
                                return trackseg;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the last selected collection and returns its pixel points for the given mtzi.
        /// The GPX's own id yields the whole document's points, while its negated id, standing for
        /// the waypoint list, yields null. Otherwise route, track and segment are tried in that
        /// order, and no selection or no owning document also yields null.
        /// </summary>
        public static List<PixelPoint> GetPixelPointsLastRouteOrTrack(int aMtzi)
        {
            if (_lastSelectedCollection == null)
            {
                return null;
            }

            var tGpx = GetGpxFromId(_lastSelectedCollection);
            if (tGpx == null)
            {
                return null;
            }

            if (tGpx.Id.Id == _lastSelectedCollection.Id)
            {
                return tGpx.PixelPointList(aMtzi);
            }

            if (tGpx.Id.Id == -_lastSelectedCollection.Id)
            {
                return null;
            }

            var tRoute = GetRoute(_lastSelectedCollection);
            if (tRoute != null)
            {
                return tRoute.PixelPointList(aMtzi);
            }

            var tTrack = GetTrack(_lastSelectedCollection);
            if (tTrack != null)
            {
                return tTrack.PixelPointList(aMtzi);
            }

            var tTrackSeg = GetTrackSeg(_lastSelectedCollection);
            if (tTrackSeg != null)
            {
                return tTrackSeg.PixelPointList(aMtzi);
            }

            return null;
        }
    }
}
