/*
 * Keeps every loaded gpx in static state, along with a separate waypoint collection, and records
 * which tree item was last selected. That item can be a gpx, its waypoints node, a route, a track,
 * a track segment or a single point. SelectItemById does the selecting: it clears the previous
 * selection, finds the given id in every gpx, then rewrites the IsSelected and IsExpanded flags
 * across the whole tree and raises the style and selection events. The LastSelection and
 * IsLastSelection queries read the ids it leaves in _lastSelectedCollection and _lastIdSelected,
 * and so do the style and icon queries at the end. A gpx's waypoints node is identified by the
 * negated id of that gpx. Creating or loading a gpx adds it to GPXS and then resets the parent
 * links on all waypoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OMN2.Models;
using OMN2.Utils;
using OMN2Core.Utils;
using System.IO;
using System.Threading.Tasks;
using static OMN2.Utils.StaticSettings;
using System.Collections.Concurrent;

namespace OMN2.Map
{
    public static partial class GPXManager

    {
        /// <summary>
        /// Backing field for Waypoints. LastSelectionWasWayPointsCollection returns this collection
        /// for any negative last id.
        /// </summary>
        private static DirtyCollection<Waypoint> _waypoints = new DirtyCollection<Waypoint>();

        /// <summary>
        /// Every loaded gpx, in the order the selection, mouse-over and style loops visit them.
        /// </summary>
        public static DirtyCollection<GPX> GPXS { get; set; } = new DirtyCollection<GPX>();

        public static DirtyCollection<Waypoint> Waypoints
        {
            get { return _waypoints; }
            set { _waypoints = value; }
        }

        /// <summary>
        /// The container of the last selection: the id of a clicked gpx, waypoints node, route,
        /// track or segment, or the route or segment that owns a clicked point. A click on a plain
        /// gpx waypoint leaves it null, and ClearSelection nulls it.
        /// </summary>
        private static ID _lastSelectedCollection = null;
        /// <summary>
        /// The waypoint or route point object matched by the last SelectItemById.
        /// </summary>
        private static Waypoint _lastSelectedWaypoint = null;
        /// <summary>
        /// The raw id last passed to SelectItemById. ClearSelection does not reset it, so it still
        /// holds a zero id after a click on nothing.
        /// </summary>
        private static ID _lastIdSelected = null;

        private static object GPXDictionaryLock = new object();
        private static ConcurrentDictionary<int, DateTime> _LoadedMTZIs;

        public static bool IsLastSelectionAGpx()
        {
            return IsIDaGpx(_lastSelectedCollection);
        }

        public static bool IsLastSelectionAWaypoint()
        {
            // Tests _lastIdSelected rather than the collection, because a click on a plain gpx
            // waypoint leaves _lastSelectedCollection null.
            return IsIdaWaypoint(_lastIdSelected);
        }

        public static bool IsLastSelectionARoute()
        {
            return IsIDaRoute(_lastSelectedCollection);
        }

        public static bool IsLastSelectionATrackOrTrackSeg()
        {
            return IsIDaTrack(_lastSelectedCollection) || IsIDaTrackSeg(_lastSelectedCollection);
        }

        public static bool IsLastSelectionATrack()
        {
            return IsIDaTrack(_lastSelectedCollection);
        }

        public static bool IsLastSelectionATrackSeg()
        {
            return IsIDaTrackSeg(_lastSelectedCollection);
        }

        public static bool CollectionSelectedLast()
        {
            return _lastSelectedCollection != null;
        }

        public static bool CollectionNotWaypointsSelectedLast()
        {
            // Both ids must be set. A negative collection id is a gpx's waypoints node, so
            // requiring a positive id excludes that node.
            if (_lastSelectedCollection == null || _lastIdSelected == null)
                return false;
            return _lastSelectedCollection.Id > 0;
        }

        public static GPX LastSelectionWasAGpx()
        {
            if (IsLastSelectionAGpx())
            {
                return GetGpx(_lastIdSelected);
            }

            return null;
        }

        public static DirtyCollection<Waypoint> LastSelectionWasWayPointsCollection()
        {
            // When _lastIdSelected is null, the lifted comparison is false and null is returned.
            // Any negative id, meaning the waypoints node of any gpx, returns the static Waypoints
            // collection, not that gpx's own list.
            if (_lastIdSelected?.Id<0)
            {
                return Waypoints;
            }

            return null;
        }

        public static Waypoint LastSelectionWasAWaypoint()
        {
            if (IsLastSelectionAWaypoint())
            {
                return GetOneSelectedWaypoint();
            }

            return null;
        }

        public static Route LastSelectionWasARoute()
        {
            if (IsLastSelectionARoute())
            {
                return GetRoute(_lastIdSelected);
            }

            return null;
        }

        public static trkseg LastSelectionWasATrkSeg()
        {
            if (IsLastSelectionATrackSeg())
            {
                return GetTrackSeg(_lastIdSelected);
            }

            return null;
        }

        public static Track LastSelectionWasATrack()
        {
            if (IsLastSelectionATrack())
            {
                return GetTrack(_lastIdSelected);
            }

            return null;
        }

        /// <summary>
        /// selects the point or waypoint after ClearSelection is called
        /// </summary>
        public static void SelectByIdForGE()
        {
            // With no remembered collection, every item is unselected and listeners are told the
            // selection changed.
            if (_lastSelectedCollection == null)
            {
                UnSelectAll();
                GPXSelectionEventUpdate?.Invoke();
                return;
            }

            // The lookup can return a gpx for one of its children, so the id test below picks out
            // the case where the collection is the gpx itself.
            var selectedgpx = GetGpxFromId(_lastSelectedCollection);

            //first check gpxs' waypoints
            if (selectedgpx != null && selectedgpx.Id.Id == _lastSelectedCollection.Id)
            {
                lock (selectedgpx.Waypoints)
                {
                    foreach (Waypoint wpt in selectedgpx.Waypoints)
                    {
                        if (wpt.IsSelected)
                        {
                            SelectItemById(wpt.Id);
                            return;
                        }
                    }
                }
                //now check the routes
                foreach (Route rte in selectedgpx.Routes)
                {
                    lock (rte.RoutePoints)
                    {
                        foreach (Waypoint rteWpt in rte.RoutePoints)
                        {
                            if (rteWpt.IsSelected)
                            {
                                SelectItemById(rteWpt.Id);
                                return;
                            }
                        }
                    }
                }
                //and the tracks
                foreach (Track trk in selectedgpx.Tracks)
                    foreach (trkseg trkSeg in trk.trkseg)
                    {
                        lock (trkSeg.TrackPoints)
                        {
                            foreach (Waypoint trkPt in trkSeg.TrackPoints)
                            {
                                if (trkPt.IsSelected)
                                {
                                    SelectItemById(trkPt.Id);
                                    return;
                                }
                            }
                        }
                    }

                // No selected point under this gpx: return without changing the selection or
                // raising an event.
                return;
            }

            //loop through showing waypoints
            if (selectedgpx != null && selectedgpx.Id.Id == -_lastSelectedCollection.Id)
            {
                lock (selectedgpx.Waypoints)
                {
                    foreach (Waypoint wpt in selectedgpx.Waypoints)
                    {
                        if (wpt.IsSelected)
                        {
                            SelectItemById(wpt.Id);
                            return;
                        }
                    }
                    return;
                }
            }

            // A route collection: look among its points only.
            var selectedRoute = GetRoute(_lastSelectedCollection);
            if (selectedRoute != null)
            {
                lock (selectedRoute.RoutePoints)
                {
                    foreach (Waypoint wpt in selectedRoute.RoutePoints)
                    {
                        if (wpt.IsSelected)
                        {
                            SelectItemById(wpt.Id);
                            return;
                        }
                    }
                    return;
                }
            }

            // A track collection: each segment's points are scanned in segment order.
            var selectedtrack = GetTrack(_lastSelectedCollection);
            if (selectedtrack != null)
            {
                foreach (trkseg trkSeg in selectedtrack.trkseg)
                {
                    lock (trkSeg.TrackPoints)
                    {
                        foreach (Waypoint trkPt in trkSeg.TrackPoints)
                        {
                            if (trkPt.IsSelected)
                            {
                                SelectItemById(trkPt.Id);
                                return;
                            }
                        }
                    }
                }

                return;
            }


            // A segment collection. If none of its points is selected, control falls through to
            // the event below.
            var selectedTrackseg = GetTrackSeg(_lastSelectedCollection);
            if (selectedTrackseg != null)
            {
                lock (selectedTrackseg.TrackPoints)
                {
                    foreach (Waypoint trkPt in selectedTrackseg.TrackPoints)
                    {
                        if (trkPt.IsSelected)
                        {
                            SelectItemById(trkPt.Id);
                            return;
                        }
                    }
                }
            }


            // Reached only when the collection matched none of the kinds above, or when a segment
            // had no selected point.
            GPXSelectionEventUpdate?.Invoke();
        }

        /// <summary>
        /// clears all selections on objects and their parents
        /// </summary>
        public static void ClearSelection()
        {
            // Resets only the bookkeeping. The IsSelected flags on items stay as they are until
            // SelectItemById's second pass rewrites them.
            _lastSelectedCollection = null;
            IsWayoint = false;
            IsRoutePoint = false;
            IsTrackPoint = false;
            DeletedSelectedWaypoints = false;
            _lastSelectedWaypoint = null;
            // The highlighted route arcs are tied to the old selection, so they are dropped as
            // well.
            StaticData.SelectedRouteArc2 = null;
            StaticData.SelectedRouteArc1 = null;
        }

        /// <summary>
        /// These record which kind of point the last SelectItemById matched. ClearSelection resets
        /// them.
        /// </summary>
        public static bool IsWayoint = false;
        public static bool IsRoutePoint = false;
        public static bool IsTrackPoint = false;
        public static bool DeletedSelectedWaypoints = false;

        /// <summary>
        /// The style events carry the WpStyle and LineStyle of the matched item, or null when the
        /// id matched nothing.
        /// </summary>
        public static event GPXSelectedItemUpdatedWpStyle GPXSelectedItemUpdatedEventWpStyle;

        public static event GPXSelectedItemUpdatedLineStyle GPXSelectedItemUpdatedEventLineStyle;

        public static event GPXSelectionUpdate GPXSelectionEventUpdate;

        private const int maxSlots = 5;

        /// <summary>
        /// Works in two passes over GPXS. The first pass finds aId and records what to select and
        /// expand and which styles to report. The second pass sets the flags on every gpx, route,
        /// track, segment and point, then raises the events. The first pass keeps the last match in
        /// iteration order.
        /// </summary>
        public static void SelectItemById(ID aId)
        {
            //clear selections
            ClearSelection();
            // Set before the zero check, so a zero id is still remembered. After an early return,
            // item flags stay as they were and no event fires.
            _lastIdSelected = aId;
            bool collections = false;


            //empty id return
            if (aId.IsZero)
                return;

            // Target ids for the second pass. Each stays ID(0), meaning no target, unless a match
            // in the first pass sets it. routetoselect holds the id of any matched point:
            // waypoint, route point or track point.
            ID collscolId = new ID(0);
            var colscoltoSelect = new ID(0);
            var trkOwnertoSelect = new ID(0);
            var pttoselect = new ID(0);
            var clOwnertoSelect = new ID(0);
            var tracktoselect = new ID(0);
            var trksegtoselect = new ID(0);
            var routetoselect = new ID(0);
            WpStyle aWpStyle = null;
            LineStyle aLineStyle = null;


            //double loop try to make faster
            foreach (var gpX in GPXS)
            {
                //if the gpx was selected
                if (gpX.Id == aId)
                {
                    // Clicking a gpx selects the gpx itself (collscolId) and expands it. Its
                    // waypoints node is not selected.
                    _lastSelectedCollection = aId;
                    //means the waypoints
                    colscoltoSelect = gpX.Id;
                    collscolId = gpX.Id;
                    aWpStyle = gpX.WpStyle;
                    aLineStyle = gpX.LineStyle;
                }

                //means to select waypoints
                if (gpX.Id.Id == -aId.Id)
                {
                    // aId is the waypoints node of this gpx. For gpx 7 and aId -7, pttoselect
                    // becomes ID(-7), the node's own id. The gpx is only expanded, not selected.
                    _lastSelectedCollection = aId;
                    colscoltoSelect = gpX.Id;
                    pttoselect = new ID(-gpX.Id.Id);
                    aWpStyle = gpX.WpStyle;
                    aLineStyle = gpX.LineStyle;
                }

                //waypoints
                lock (gpX.Waypoints)
                {
                    foreach (Waypoint wp in gpX.Waypoints)
                    {
                        if (wp.Id == aId)
                        {
                            // A waypoint match selects the point, selects its gpx's waypoints node
                            // and expands the gpx. _lastSelectedCollection stays null on this
                            // path.
                            _lastSelectedWaypoint = wp;
                            Console.WriteLine(@"waypointSelected");
                            IsWayoint = true;
                            if (collections)
                            {
                                collscolId = gpX.Id;
                                _lastSelectedCollection = gpX.Id;
                            }
                            else
                            {
                                colscoltoSelect = gpX.Id;
                                pttoselect = new ID(-gpX.Id.Id);
                            }

                            routetoselect = wp.Id;
                            aWpStyle = wp.WpStyle;
                            aLineStyle = wp.LineStyle;
                        }
                    }
                }

                foreach (Route rte in gpX.Routes)
                {
                    if (rte.Id == aId)
                    {
                        // A route match selects the route and expands its gpx. No point is
                        // targeted, so the second pass deselects every point.
                        _lastSelectedCollection = aId;

                        colscoltoSelect = gpX.Id;
                        
                        clOwnertoSelect = rte.Id;
                        aWpStyle = rte.WpStyle;
                        aLineStyle = rte.LineStyle;
                    }

                    lock (rte.RoutePoints)
                    {
                        foreach (Waypoint rtPt in rte.RoutePoints)
                        {
                            if (rtPt.Id == aId)
                            {
                                // A route point match also selects the owning route and makes that
                                // route the remembered collection.
                                _lastSelectedWaypoint = rtPt;

                                IsRoutePoint = true;
                                if (collections)
                                {
                                    collscolId = gpX.Id;
                                    _lastSelectedCollection = gpX.Id;
                                }
                                else
                                {
                                    colscoltoSelect = gpX.Id;
                                    clOwnertoSelect = rte.Id;
                                    _lastSelectedCollection = rte.Id;
                                }

                                routetoselect = rtPt.Id;
                                aWpStyle = rtPt.WpStyle;
                                aLineStyle = rtPt.LineStyle;
                            }
                        }
                    }
                }

                foreach (Track trk in gpX.Tracks)
                {
                    if (trk.Id == aId)
                    {
                        // A track match selects the track, which the second pass also shows on the
                        // map and expands.
                        _lastSelectedCollection = aId;

                        colscoltoSelect = gpX.Id;
                        tracktoselect = trk.Id;
                        trkOwnertoSelect = trk.Id;
                        aWpStyle = trk.WpStyle;
                        aLineStyle = trk.LineStyle;
                    }

                    foreach (trkseg trkSeg in trk.trkseg)
                    {
                        if (trkSeg.Id == aId)
                        {
                            // A segment match selects the segment and expands its track, but
                            // leaves the track itself unselected.
                            _lastSelectedCollection = aId;

                            colscoltoSelect = gpX.Id;
                            trkOwnertoSelect = trk.Id;
                            trksegtoselect = trkSeg.Id;
                            aWpStyle = trkSeg.WpStyle;
                            aLineStyle = trkSeg.LineStyle;
                        }

                        lock (trkSeg.TrackPoints)
                        {
                            foreach (Waypoint trkPt in trkSeg.TrackPoints)
                            {
                                if (trkPt.Id == aId)
                                {
                                    // A track point match selects the point and its segment,
                                    // expands the track, and remembers the segment as the
                                    // collection.
                                    IsTrackPoint = true;
                                    if (collections)
                                    {
                                        collscolId = gpX.Id;
                                        _lastSelectedCollection = gpX.Id;
                                    }
                                    else
                                    {
                                        colscoltoSelect = gpX.Id;
                                        trkOwnertoSelect = trk.Id;
                                        trksegtoselect = trkSeg.Id;

                                        _lastSelectedCollection = trkSeg.Id;
                                    }

                                    routetoselect = trkPt.Id;
                                    aWpStyle = trkPt.WpStyle;
                                    aLineStyle = trkPt.LineStyle;
                                }
                            }
                        }
                    }
                }
            }
            
            //if ctrl or ShiftDwon and selecting a single waypoint
            bool addToCurrentSel = (StaticData.CtrlKeyDown || StaticData.ShiftDown)
                && routetoselect.NotZero;

            //end for each gpx
            //now loop through selecting the objects;
            foreach (GPX gpX in GPXS)
            {
                // Exactly the gpx equal to collscolId is selected, and every other gpx is
                // deselected.
                gpX.IsSelected = (gpX.Id == collscolId);

                // Expansion is only ever switched on here. Gpx items expanded by earlier clicks
                // stay expanded.
                if ((gpX.Id == colscoltoSelect))
                    gpX.IsExpanded = true;

                Waypoints wpts = gpX.WaypointsNode.FirstOrDefault();
                if (wpts != null)
                {
                    // The first waypoints node of the gpx is selected only when its id equals the
                    // node id recorded for a node or waypoint match.
                    wpts.IsSelected = (wpts.Id == pttoselect);
                }

                lock (gpX.Waypoints)
                {
                    foreach (Waypoint wp in gpX.Waypoints)
                    {
                        // IF NOT A MULTI SELECT
                        if (!addToCurrentSel && StaticData.RightMouseDown != true)
                        {
                            wp.IsSelected = wp.Id == routetoselect;
                        }                     
                        else if (wp.Id == routetoselect)
                        {
                            // In multi-select or right-click mode only the clicked point changes.
                            // Right-click and Shift force it on, while Ctrl toggles it.
                            // Ctrl-clicking a point that is already selected gives !true, so it is
                            // deselected.
                            wp.IsSelected =  StaticData.RightMouseDown==true || StaticData.ShiftDown || !wp.IsSelected;
                        }
                    }
                }

                foreach (Route rte in gpX.Routes)
                {
                    // Routes follow the same single-select rule: only the route recorded in
                    // clOwnertoSelect stays selected.
                    rte.IsSelected = (rte.Id == clOwnertoSelect);
                    lock (rte.RoutePoints)
                    {
                        foreach (Waypoint rtept in rte.RoutePoints)
                        {
                            if (!addToCurrentSel && StaticData.RightMouseDown != true)
                            {
                                rtept.IsSelected = rtept.Id == routetoselect;

                            }
                            else if (rtept.Id == routetoselect)
                                rtept.IsSelected = StaticData.RightMouseDown==true || StaticData.ShiftDown || !rtept.IsSelected;
                        }
                    }
                }

                foreach (Track trk in gpX.Tracks)
                {
                    // The selected track is forced visible on the map.
                    trk.IsSelected = (trk.Id == tracktoselect);
                    if (trk.IsSelected)
                        trk.ShowOnMap = true;

                    if (trk.Id == trkOwnertoSelect)
                        trk.IsExpanded = true;

                    foreach (trkseg trkSeg in trk.trkseg)
                    {
                        // Only the segment recorded by a segment or track point match stays
                        // selected.
                        trkSeg.IsSelected = (trkSeg.Id == trksegtoselect);
                        lock (trkSeg.TrackPoints)
                        {
                            foreach (Waypoint trkpt in trkSeg.TrackPoints)
                            {
                                // Track points use the same plain-click and multi-select rules as
                                // waypoints.
                                if (!addToCurrentSel && StaticData.RightMouseDown != true)
                                {
                                    trkpt.IsSelected = trkpt.Id == routetoselect;

                                }
                                else if (trkpt.Id == routetoselect)
                                    trkpt.IsSelected = StaticData.RightMouseDown==true || StaticData.ShiftDown || !trkpt.IsSelected;
                            }
                        }
                    }
                }
            }
            //end for each gpx

            GPXSelectedItemUpdatedEventWpStyle?.Invoke(aWpStyle);
            GPXSelectedItemUpdatedEventLineStyle?.Invoke(aLineStyle);

            // Listeners are notified, and ForceRepaint is set so the map redraws the new
            // selection.
            GPXSelectionEventUpdate?.Invoke();
            StaticData.ForceRepaint = true;
        }

        public static Waypoint LastSeletedWaypoint()
        {
            return _lastSelectedWaypoint;
        }

        private static GPXVersions GetGPXVersion(string filePath)
        {
            // Despite the variable's name, the whole file is read. A missing file throws here.
            string firstLine = File.ReadAllText(filePath);

            // Any text containing the GPX 1.0 namespace path counts as 1.0. Everything else,
            // including a file with no namespace, is treated as 1.1.
            if (firstLine.Contains(@"/GPX/1/0"))
            {
                return GPXVersions.Version1_0;
            }

            return GPXVersions.Version1_1;
        }

        /// <summary>
        /// Create a new GPX file
        /// </summary>
        /// <param name="aSelect">if true, select it</param>
        /// <param name="aName"></param>
        /// <param name="aFolder"></param>
        public static GPX NewGPX(bool aSelect, string aName = "", string aFolder = "")
        {
            // Names to avoid: those of every loaded gpx, plus, further down, the file names
            // already in the target folder.
            List<string> usedNames = GPXS.Select(a => a.name).ToList();
            if (string.IsNullOrEmpty(aFolder))
                aFolder = StaticData.GMSelectedFolder;
            List<string> fileList = new List<string>();

            // The listing runs on the thread pool, and GetResult blocks the caller until it
            // finishes. The root and folder are joined by plain concatenation, so any separator
            // must already be part of one of them.
            Task.Run(async () => fileList = await GPXManager.FilesListFromPathAsync(OMN2.Utils.StaticSettings.OMNRootGeoData+aFolder, MarkingProcessor.GpxExtension)).GetAwaiter().GetResult();
            usedNames.AddRange(fileList);

            if (string.IsNullOrEmpty(aName))
                aName = @"New GPX";
            // With no name given, the default is made distinct from every collected name before
            // the gpx is built.
            aName = UniqueString.MakeUnique(usedNames, aName);
            var newgpx = new GPX();
            newgpx.name = aName;
            newgpx.Folder = aFolder;
            newgpx.Cloud = StaticSettings.CloudFileManagementStatic;
            // The gpx is added to GPXS and parent links are reset before the optional selection,
            // so SelectItemById can find it by id.
            GPXManager.AddGpx(newgpx);
            ResetParentsOnAllWaypoints();

            if (aSelect)
                GPXManager.SelectItemById(newgpx.Id);
            // Styles and adjusted times are applied after selection, so the style events raised by
            // SelectItemById see the gpx as it was before these steps.
            newgpx.SetMelvatraStylesFromExtensions();
            newgpx.SetAdjustedTimes();
            return newgpx;
        }

        /// <summary>
        /// The names, without extension, of the files of one extension in a folder; none when the
        /// folder does not exist.
        /// </summary>
        public static Task<List<string>> FilesListFromPathAsync(string aPath, string aExtension)
        {
            // A missing folder yields an empty list rather than an exception.
            if (!Directory.Exists(aPath))
                return Task.FromResult(new List<string>());
            // Runs synchronously and returns an already completed task. The file names are
            // returned without their extension, to match gpx names.
            return Task.FromResult(Directory.GetFiles(aPath, "*" + aExtension).Select(Path.GetFileNameWithoutExtension).ToList());
        }

        public static async Task<GPX> LoadGPXFile(string aFileName)
        {
            // Icons are loaded before AddGpx. If AddGpx refuses the gpx, null is returned and
            // parent links are not reset.
            var gpx1 = LoadGPXDataFromFile(aFileName);
            
            await gpx1.LoadIcons();
            if (!AddGpx(gpx1))
            {
                return null;
            }

            ResetParentsOnAllWaypoints();

            return gpx1;
        }

        public static async Task<GPX> LoadGPXFileFromCompressedBytes(byte[] aBytes, string aFileName, string aFolder, string aId, string aVersion)
        {
            var gpx1 = LoadGPXFileFromCompressedBytesPure(aBytes, aFileName, aFolder, aId, aVersion);

            await gpx1.LoadIcons();

            if (AddGpx(gpx1))
            {
                ResetParentsOnAllWaypoints();
                // IsDirty is cleared after the add and the parent reset, so the gpx starts out
                // unmodified whatever those steps did to the flag.
                gpx1.IsDirty = false;
                return gpx1;
            }

            return null;
        }

        /// <summary>
        /// no point or line are mouse over
        /// </summary>
        public static void MouseOverClearAll()
        {
            // Clears MouseOver on every point, route, track and segment of every gpx. The repaint
            // is requested only when at least one flag was actually set.
            bool redPaint = false;
            foreach (GPX gpX in GPXS)
            {
                lock (gpX.Waypoints)
                {
                    foreach (Waypoint wp in gpX.Waypoints)
                    {
                        if (wp.MouseOver)
                            redPaint = true;
                        wp.MouseOver = false;
                    }
                }

                foreach (Route rte in gpX.Routes)
                {
                    if (rte.MouseOver)
                        redPaint = true;
                    rte.MouseOver = false;
                    lock (rte.RoutePoints)
                    {
                        foreach (Waypoint rWpt in rte.RoutePoints)
                        {
                            if (rWpt.MouseOver)
                                redPaint = true;
                            rWpt.MouseOver = false;
                        }
                    }
                }

                foreach (Track trk in gpX.Tracks)
                {
                    if (trk.MouseOver)
                        redPaint = true;
                    trk.MouseOver = false;
                    foreach (trkseg trkSeg in trk.trkseg)
                    {
                        if (trkSeg.MouseOver)
                            redPaint = true;
                        trkSeg.MouseOver = false;
                        lock (trkSeg.TrackPoints)
                        {
                            foreach (Waypoint trkPt in trkSeg.TrackPoints)
                            {
                                if (trkPt.MouseOver)
                                    redPaint = true;
                                trkPt.MouseOver = false;
                            }
                        }
                    }
                }
            }

            if (redPaint)
                StaticData.ForceRepaint = true;
        }

        /// <summary>
        /// make all waypoints of myGPX mouseover when moving the mouse over the first waypoint
        /// </summary>
        public static bool MouseOverCollection(ID aId)
        {
            bool returnVal = false;
            foreach (GPX gpX in GPXS)
            {
                // A gpx id or its negated waypoints node id hovers all of that gpx's waypoints.
                // Only the gpx id itself also reaches the routes and tracks below.
                if ((gpX.Id == aId || gpX.Id.Id == -aId.Id))
                {
                    returnVal = true;
                    // A gpx with a null or empty waypoint list is still counted as a match.
                    if (gpX.Waypoints != null)
                        if (gpX.Waypoints.Count > 0)
                        {
                            gpX.Waypoints[0].MouseOver = true;
                            lock (gpX.Waypoints)
                            {
                                foreach (Waypoint wp1 in gpX.Waypoints)
                                {
                                    wp1.MouseOver = true;
                                }
                            }
                        }
                }

                foreach (Route rte in gpX.Routes)
                {
                    // A route is hovered for its own id or its gpx's id. Route points are not
                    // matched individually.
                    if (gpX.Id == aId || rte.Id == aId)
                    {
                        returnVal = true;
                        rte.MouseOver = true;
                    }
                }

                foreach (Track trk in gpX.Tracks)
                {
                    if ((gpX.Id == aId || trk.Id == aId))
                    {
                        returnVal = true;
                        trk.MouseOver = true;
                    }

                    // A segment is hovered for its gpx, its track or its own id, so hovering a
                    // track lights all its segments.
                    foreach (trkseg trkSeg in trk.trkseg)
                    {
                        if ((gpX.Id == aId || trk.Id == aId || trkSeg.Id == aId))
                        {
                            returnVal = true;
                            trkSeg.MouseOver = true;
                        }
                    }
                }
            }

            // Flags are only added, never cleared here. The result tells the caller whether any
            // item matched, and a repaint is requested only then.
            if (returnVal)
                StaticData.ForceRepaint = true;
            return returnVal;
        }

        /// <summary>
        /// gets the potential waypoint styles on a collection
        /// </summary>
        /// <returns></returns>
        private static List<string> GetWpStylesOnSelectedPtsCollection(ID lastSelectedTrvItem)
        {
            // Collects distinct lower-cased waypoint style names under a collection id. The list
            // is built from a HashSet, so its order is unspecified.
            HashSet<string> rVal = new HashSet<string>();
            if (lastSelectedTrvItem == null)
                return rVal.ToList();

            foreach (GPX gpX in GPXS)
            {
                if ((gpX.Id == lastSelectedTrvItem || gpX.Id.Id == -lastSelectedTrvItem.Id))
                {
                    //waypoints
                    lock (gpX.Waypoints)
                    {
                        foreach (Waypoint wp in gpX.Waypoints)
                        {
                            if (wp.WpStyle != null)
                                rVal.Add(wp.WpStyle.Name.ToLowerInvariant());
                        }
                    }
                }

                foreach (Route rte in gpX.Routes)
                {
                    // Because && binds tighter than ||, a route id match counts only when the
                    // route has a WpStyle, while a gpx id match counts for every route.
                    if ((gpX.Id == lastSelectedTrvItem || rte.Id == lastSelectedTrvItem && rte.WpStyle != null))
                    {
                        if (rte.WpStyle != null)
                            rVal.Add(rte.WpStyle.Name.ToLowerInvariant());
                        lock (rte.RoutePoints)
                        {
                            foreach (Waypoint wp in rte.RoutePoints)
                            {
                                if (wp.WpStyle != null)
                                    rVal.Add(wp.WpStyle.Name.ToLowerInvariant());
                            }
                        }
                    }
                    //end is any selected in route
                }

                foreach (Track trk in gpX.Tracks)
                {
                    foreach (trkseg trkSeg in trk.trkseg)
                    {
                        // The same precedence applies: a gpx or track id matches every segment,
                        // but a segment id match requires the segment to have a style.
                        if ((gpX.Id == lastSelectedTrvItem || trk.Id == lastSelectedTrvItem || trkSeg.Id == lastSelectedTrvItem && trkSeg.WpStyle != null))
                        {
                            if (trkSeg.WpStyle != null)
                                rVal.Add(trkSeg.WpStyle.Name.ToLowerInvariant());
                            lock (trkSeg.TrackPoints)
                            {
                                foreach (Waypoint wp in trkSeg.TrackPoints)
                                {
                                    if (wp.WpStyle != null)
                                        rVal.Add(wp.WpStyle.Name.ToLowerInvariant());
                                }
                            }
                        }
                    }
                    //end is any selected in track
                }
            }

            return rVal.ToList();
        }

        public static List<string> GetIconNamesOnSelections()
        {
            // With no point selected, icon names come from the last selected collection. Otherwise
            // they come from the selected points.
            if (!AnyWaypointsSelected())
            {
                return GetIconNamesOnSelectedPtsCollection(_lastSelectedCollection);
            }
            else
            {
                return GetIconNamesOnSelectedPts();
            }
        }

        public static List<string> GetWpStylesOnCollection()
        {
            // Null when no collection matches the last id, which yields an empty list.
            var wps = FindDirtyCollection(_lastIdSelected);

            HashSet<string> rVal = new HashSet<string>();
            if (wps != null)
            {
                foreach (var wp in wps)
                {
                    // Each item must have a WpStyle with a name, otherwise this throws. Names are
                    // lower-cased, so case variants collapse into one entry.
                    rVal.Add(wp.WpStyle.Name.ToLowerInvariant());
                }
            }

            return rVal.ToList();
        }

        public static List<string> GetLineStylesOnCollection()
        {
            var wps = FindDirtyCollection(_lastIdSelected);

            HashSet<string> rVal = new HashSet<string>();

            if (wps != null)
            {
                if (wps.Count > 0)
                {
                    // A copy of the collection is taken so it can be indexed.
                    var count2 = wps.ToList();
                    // The loop starts at index 1, so the first item's line style is not collected.
                    // With three items, only indexes 1 and 2 contribute, and a single item gives
                    // an empty list.
                    for (int i = 1; i < count2.Count; i++)
                    {
                        rVal.Add(count2[i].LineStyle.Name.ToLowerInvariant());
                    }
                }
            }

            return rVal.ToList();
        }

        public static List<string> GetWpStylesOnSelections()
        {
            // Unlike the collection queries, this returns null rather than an empty list when
            // nothing resolves, so callers must handle null.
            if (_lastIdSelected == null) return null;

            // Point ids are checked first. The flag passed to GetWpStylesOnPts is true only for
            // the whole-gpx case below.
            if (IsIdaWaypoint(_lastIdSelected))
            {
                return GetWpStylesOnPts(false);
            }

            var selGpx = GetGpxFromId(_lastIdSelected);
            if (selGpx == null) return null;

            // The id is the gpx itself rather than one of its children.
            if (selGpx.Id.Id == _lastIdSelected.Id)
            {
                return GetWpStylesOnPts(true);
            }

            // The id is the gpx's waypoints node. Every waypoint must have a styled WpStyle here,
            // as in GetWpStylesOnCollection.
            if (selGpx.Id.Id == -_lastIdSelected.Id)
            {
                HashSet<string> hs = new HashSet<string>();
                lock (selGpx.Waypoints)
                {
                    foreach (Waypoint wp in selGpx.Waypoints)
                    {
                        hs.Add(wp.WpStyle.Name.ToLowerInvariant());
                    }
                }

                return hs.ToList();
            }

            //check route
            var selRte = GetRoute(_lastIdSelected);
            // Route, track and segment are tried in that order, and the first one found supplies
            // its own WpStyles list.
            if (selRte != null)
            {
                return selRte.WpStyles;
            }

            //or track
            var selTrk = GetTrack(_lastIdSelected);
            if (selTrk != null)
            {
                return selTrk.WpStyles;
            }

            var selTrkseg = GetTrackSeg(_lastIdSelected);
            if (selTrkseg != null)
            {
                return selTrkseg.WpStyles;
            }

            // The id resolved to nothing known.
            return null;
        }
    }
}
