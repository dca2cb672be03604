/*
 * Reads and changes the line styles, waypoint styles and icon names (sym) on the points of every
 * loaded GPX file in GPXS. Each call is driven either by the last tree selection (_lastIdSelected,
 * _lastSelectedCollection) or by each point's own IsSelected flag. Getters walk each file's
 * waypoints, route points and track-segment points, locking each point list while reading it. They
 * put lowercased names into a HashSet, so the returned list has no case duplicates and no fixed
 * order. Setters walk the same hierarchy, write sym or call SetWpStyle on the matching points, and
 * then set StaticData.ForceRepaint. The "OnSelections" entry points test whether the last selected
 * id is a waypoint and pick the per-point path or the collection path from that. A selected id
 * equal to the negation of a file's Id stands for that file's waypoint list rather than the whole
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OMN2Core;
using OMN2Core.GPX;
using OMN2Core.Utils;
using OMN2.Utils;

namespace OMN2.Map
{
    public static partial class GPXManager
    {
        /// <summary>
        /// Returns line-style names for whatever the last tree selection refers to. It returns null
        /// when nothing is selected, when no file is found for the id, or when the id matches no
        /// file, waypoint list, route, track or segment. aGetAll is used only on the waypoint path,
        /// where it widens the scan from selected points to every point in every file.
        /// </summary>
        public static List<string> GetLineStylesOnSelections(bool aGetAll = false)
        {
            if (_lastIdSelected == null)
                return null;

            // A point selection skips the tree lookup entirely and goes by each point's IsSelected
            // flag across all files.
            if (IsIdaWaypoint(_lastIdSelected))
                return GetLineStylesOnPts(aGetAll);

            var gpx = GetGpxFromId(_lastIdSelected);
            if (gpx == null)
                return null;

            // The file itself is selected. GetLineStylesOnPtsAll scans every loaded file, not only
            // this one, so the result covers all points everywhere.
            if (gpx.Id.Id == _lastIdSelected.Id)
                return GetLineStylesOnPtsAll();

            // The negated id is the file's waypoint-list node; for example, file Id 5 selected as
            // -5. Only this file's waypoints contribute, and route and track points are left out.
            if (gpx.Id.Id == -_lastIdSelected.Id)
            {
                var lineStyles = new HashSet<string>();
                lock (gpx.Waypoints)
                {
                    foreach (var wp in gpx.Waypoints)
                    {
                        if (wp.LineStyle != null)
                            lineStyles.Add(wp.LineStyle.Name.ToLowerInvariant());
                    }
                }
                return lineStyles.ToList();
            }

            // Route, track and segment are tried in that order. The first match returns its own
            // LineStyles list unchanged, without the lowercasing and deduplication used above.
            var route = GetRoute(_lastIdSelected);
            if (route != null)
                return route.LineStyles;

            var trk = GetTrack(_lastIdSelected);
            if (trk != null)
                return trk.LineStyles;

            var trkSeg = GetTrackSeg(_lastIdSelected);
            if (trkSeg != null)
                return trkSeg.LineStyles;

            return null;
        }

        /// <summary>
        /// Works from _lastSelectedCollection, not _lastIdSelected, so it can differ from what
        /// GetLineStylesOnSelections reports.
        /// </summary>
        public static List<string> GetIconNamesOnSelectedPtsCollection()
        {
            return GetIconNamesOnSelectedPtsCollection(_lastSelectedCollection);
        }

        /// <summary>
        /// Collects distinct lowercased sym values from points under the given tree item. A null
        /// item gives an empty list, not null. Points with a null or empty sym are skipped.
        /// Example: syms "Flag" and "flag" on two waypoints yield the single entry "flag".
        /// </summary>
        static List<string> GetIconNamesOnSelectedPtsCollection(ID lastSelectedTrvItem)
        {
            if (lastSelectedTrvItem == null)
                return new List<string>();

            var iconNames = new HashSet<string>();
       
            foreach (var gpx in GPXS)
            {
                // Matches either the whole file or its waypoint-list node (negated id). When only
                // the waypoint list is selected, the route and track checks below can still match
                // only by their own ids.
                if (gpx.Id == lastSelectedTrvItem || gpx.Id.Id == -lastSelectedTrvItem.Id)
                {
                    lock (gpx.Waypoints)
                    {
                        foreach (var wp in gpx.Waypoints)
                        {
                            if (!string.IsNullOrEmpty(wp.sym))
                                iconNames.Add(wp.sym.ToLowerInvariant());
                        }
                    }
                }

                foreach(var route in gpx.Routes)
                {
                    // A route contributes when the whole file is selected. It also contributes
                    // when the route itself is the item and it has a WpStyle; a route selected on
                    // its own without a WpStyle adds nothing.
                    if (gpx.Id == lastSelectedTrvItem || (route.Id == lastSelectedTrvItem && route.WpStyle != null))
                    {
                        lock (route.RoutePoints)
                        {
                            foreach (var wp in route.RoutePoints)
                            {
                                if (!string.IsNullOrEmpty(wp.sym))
                                    iconNames.Add(wp.sym.ToLowerInvariant());
                            }
                        }
                    }
                }

                foreach (var track in gpx.Tracks)
                {
                    foreach (var trkSeg in track.trkseg)
                    {
                        // Selecting the file or the track includes all of the track's segments. A
                        // segment selected alone counts only if it has a WpStyle.
                        if (gpx.Id == lastSelectedTrvItem || track.Id == lastSelectedTrvItem || (trkSeg.Id == lastSelectedTrvItem && trkSeg.WpStyle != null))
                        {
                            lock (trkSeg.TrackPoints)
                            {
                                foreach (var wp in trkSeg.TrackPoints)
                                {
                                    if (!string.IsNullOrEmpty(wp.sym))
                                        iconNames.Add(wp.sym.ToLowerInvariant());
                                }
                            }
                        }
                    }
                }
            }

            return iconNames.ToList();
        }


        /// <summary>
        /// Public wrapper that reads line styles for the current collection selection.
        /// </summary>
        public static List<string> GetLineStylesOnSelectedObjectsCollection()
        {
            return GetLineStylesOnSelectedObjectsCollection(_lastSelectedCollection);
        }

        /// <summary>
        /// Same walk as the icon collector but over LineStyle names, and a null item gives null
        /// rather than an empty list. Besides point styles, each matched route, track and segment
        /// adds its own style name; the track's is added only when it is set.
        /// </summary>
        private static List<string> GetLineStylesOnSelectedObjectsCollection(ID lastSelectedTrvItem)
        {
            if (lastSelectedTrvItem == null)
                return null;

            var lineStyles = new HashSet<string>();

            foreach (var gpx in GPXS)
            {
                if (gpx.Id == lastSelectedTrvItem || gpx.Id.Id == -lastSelectedTrvItem.Id)
                {
                    lock (gpx.Waypoints)
                    {
                        foreach (var wp in gpx.Waypoints)
                        {
                            if (wp.LineStyle != null)
                                lineStyles.Add(wp.LineStyle.Name.ToLowerInvariant());
                        }
                    }
                }

                foreach(var route in gpx.Routes)
                {
                    if (gpx.Id == lastSelectedTrvItem || route.Id == lastSelectedTrvItem)
                    {
                        // The route's own style goes in before its points' styles. The HashSet
                        // keeps a name shared by the route and its points only once.
                        lineStyles.Add(route.LineStyle.Name.ToLowerInvariant());
                        lock (route.RoutePoints)
                        {
                            foreach (var wp in route.RoutePoints)
                            {
                                if (wp.LineStyle != null)
                                    lineStyles.Add(wp.LineStyle.Name.ToLowerInvariant());
                            }
                        }
                    }
                }

                foreach (var track in gpx.Tracks)
                {
                    // The track's own style is checked separately from its segments. Selecting a
                    // track therefore adds its style, every segment's style and every track
                    // point's style.
                    if (gpx.Id == lastSelectedTrvItem || track.Id == lastSelectedTrvItem)
                    {
                        if (track.LineStyle != null)
                            lineStyles.Add(track.LineStyle.Name.ToLowerInvariant());
                    }
                    foreach (var trkSeg in track.trkseg)
                    {
                        if (gpx.Id == lastSelectedTrvItem || track.Id == lastSelectedTrvItem || trkSeg.Id == lastSelectedTrvItem)
                        {
                            lineStyles.Add(trkSeg.LineStyle.Name.ToLowerInvariant());
                            lock (trkSeg.TrackPoints)
                            {
                                foreach (var wp in trkSeg.TrackPoints)
                                {
                                    if (wp.LineStyle != null)
                                        lineStyles.Add(wp.LineStyle.Name.ToLowerInvariant());
                                }
                            }
                        }
                    }
                }
            }

            return lineStyles.ToList();
        }

        /// <summary>
        /// Sets each point's Parent to the list that holds it and sets ParentType to the kind of
        /// that list: Waypoints, Route or TrackSeg. It covers every point in every file and locks
        /// each list while its points are updated.
        /// </summary>
        public static void ResetParentsOnAllWaypoints()
        {
            foreach (var gpx in GPXS)
            {
                lock (gpx.Waypoints)
                {
                    foreach (var waypoint in gpx.Waypoints)
                    {
                        waypoint.Parent = gpx.Waypoints;
                        waypoint.ParentType = TreeNodeType.Waypoints;
                    }
                }

                foreach (var route in gpx.Routes)
                {
                    lock (route.RoutePoints)
                    {
                        foreach (var routePoint in route.RoutePoints)
                        {
                            routePoint.Parent = route.RoutePoints;
                            routePoint.ParentType = TreeNodeType.Route;
                        }
                    }
                }

                foreach (var track in gpx.Tracks)
                {
                    foreach (var trackSeg in track.trkseg)
                    {
                        lock (trackSeg.TrackPoints)
                        {
                            foreach (var trackPoint in trackSeg.TrackPoints)
                            {
                                trackPoint.Parent = trackSeg.TrackPoints;
                                trackPoint.ParentType = TreeNodeType.TrackSeg;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Line styles of selected points in all files, or of every point when aGetAll is true.
        /// Points without a LineStyle are skipped.
        /// </summary>
        static List<string> GetLineStylesOnPts(bool aGetAll = false)
        {
            var lineStyles = new HashSet<string>();

            foreach (var gpx in GPXS)
            {
                lock(gpx.Waypoints)
                {
                    foreach (var wp in gpx.Waypoints)
                    {
                        // With aGetAll set, the IsSelected flag is ignored and every point is
                        // taken.
                        if (wp.IsSelected || aGetAll)
                        {
                            if (wp.LineStyle != null)
                                lineStyles.Add(wp.LineStyle.Name.ToLowerInvariant());
                        }
                    }
                }
                foreach (var route in gpx.Routes)
                {
                    lock(route.RoutePoints)
                    {
                        foreach (var wp in route.RoutePoints)
                        {
                            if (wp.IsSelected || aGetAll)
                            {
                                if (wp.LineStyle != null)
                                    lineStyles.Add(wp.LineStyle.Name.ToLowerInvariant());
                            }
                        }
                    }
                }

                foreach (var track in gpx.Tracks)
                {
                    foreach (var trkSeg in track.trkseg)
                    {
                        lock(trkSeg.TrackPoints)
                        {
                            foreach (var wp in trkSeg.TrackPoints)
                            {
                                if (wp.IsSelected || aGetAll)
                                {
                                    if (wp.LineStyle != null)
                                        lineStyles.Add(wp.LineStyle.Name.ToLowerInvariant());
                                }
                            }
                        }
                    }
                }
            }
            // Removes a null entry from the set, so the list holds only names.
            lineStyles.Remove(null);

            return lineStyles.ToList();
        }

        /// <summary>
        /// Unfiltered scan over every point in every file. It gives the same set as
        /// GetLineStylesOnPts(true).
        /// </summary>
        static List<string> GetLineStylesOnPtsAll()
        {
            var lineStyles = new HashSet<string>();

            foreach (var gpx in GPXS)
            {
                lock(gpx.Waypoints)
                {
                    foreach (var wp in gpx.Waypoints)
                    {
                        if (wp.LineStyle != null)
                            lineStyles.Add(wp.LineStyle.Name.ToLowerInvariant());

                    }
                }
                foreach (var route in gpx.Routes)
                {
                    lock(route.RoutePoints)
                    {
                        foreach (var wp in route.RoutePoints)
                        {
                            if (wp.LineStyle != null)
                                lineStyles.Add(wp.LineStyle.Name.ToLowerInvariant());

                        }
                    }
                }

                foreach (var track in gpx.Tracks)
                {
                    foreach (var trkSeg in track.trkseg)
                    {
                        lock(trkSeg.TrackPoints)
                        {
                            foreach (var wp in trkSeg.TrackPoints)
                            {
                                if (wp.LineStyle != null)
                                    lineStyles.Add(wp.LineStyle.Name.ToLowerInvariant());
                            }
                        }
                    }
                }
            }

            lineStyles.Remove(null);
            return lineStyles.ToList();
        }

        /// <summary>
        /// Waypoint-style names of selected points, or of every point when aGetAll is true,
        /// lowercased and deduplicated. Track points are added only when they have a WpStyle.
        /// </summary>
        static List<string> GetWpStylesOnPts(bool aGetAll = false)
        {
            var wpStyles = new HashSet<string>();

            foreach (var gpx in GPXS)
            {
                lock(gpx.Waypoints)
                {
                    foreach (var wp in gpx.Waypoints)
                    {
                        if (wp.IsSelected || aGetAll)
                            wpStyles.Add(wp.WpStyle.Name.ToLowerInvariant());
                    }
                }
                foreach (var route in gpx.Routes)
                {
                    lock(route.RoutePoints)
                    {
                        foreach (var wp in route.RoutePoints)
                        {
                            if (wp.IsSelected || aGetAll)
                                wpStyles.Add(wp.WpStyle.Name.ToLowerInvariant());
                        }
                    }
                }

                foreach (var track in gpx.Tracks)
                {
                    foreach (var trkSeg in track.trkseg)
                    {
                        lock(trkSeg.TrackPoints)
                        {
                            foreach (var wp in trkSeg.TrackPoints)
                            {
                                if (wp.IsSelected || aGetAll)
                                    if (wp.WpStyle != null)
                                        wpStyles.Add(wp.WpStyle.Name.ToLowerInvariant());
                            }
                        }
                    }
                }
            }
            wpStyles.Remove(null);

            return wpStyles.ToList();
        }

        /// <summary>
        /// Icon names for the per-point selection. Route points also count when their route is
        /// selected, and track points when their segment or track is selected. File waypoints count
        /// only by their own flag.
        /// </summary>
        static List<string> GetIconNamesOnSelectedPts()
        {
            var iconNames = new HashSet<string>();

            foreach (var gpx in GPXS)
            {
                lock(gpx.Waypoints)
                {
                    foreach (var wp in gpx.Waypoints)
                    {
                        if (wp.IsSelected && !string.IsNullOrEmpty(wp.sym))
                            iconNames.Add(wp.sym.ToLowerInvariant());
                    }
                }
                foreach (var route in gpx.Routes)
                {
                    lock(route.RoutePoints)
                    {
                        foreach (var wp in route.RoutePoints)
                        {
                            if (wp.IsSelected || route.IsSelected)
                            {
                                if(!string.IsNullOrEmpty(wp.sym))
                                    iconNames.Add(wp.sym.ToLowerInvariant());
                            }
                        }
                    }
                }

                foreach (var track in gpx.Tracks)
                {
                    foreach (var trkSeg in track.trkseg)
                    {
                        lock(trkSeg.TrackPoints)
                        {
                            foreach (var wp in trkSeg.TrackPoints)
                            {
                                if (wp.IsSelected || trkSeg.IsSelected || track.IsSelected)
                                {
                                    if(!string.IsNullOrEmpty(wp.sym))
                                        iconNames.Add(wp.sym.ToLowerInvariant());
                                }
                            }
                        }
                    }
                }
            }

            // Also includes the sym of StaticData.AboveWaypoint when it is set, whether or not
            // that point is selected.
            if (StaticData.AboveWaypoint != null && !string.IsNullOrEmpty(StaticData.AboveWaypoint.sym))
                iconNames.Add(StaticData.AboveWaypoint.sym.ToLowerInvariant());

            iconNames.Remove(null);

            return iconNames.ToList();
        }

        /// <summary>
        /// Line styles of selected points only, with no aGetAll switch. The result equals
        /// GetLineStylesOnPts(false).
        /// </summary>
        static List<string> GetLineStylesOnSelectedObjects()
        {
            var lineStyles = new HashSet<string>();

            foreach (var gpx in GPXS)
            {
                lock(gpx.Waypoints)
                {
                    foreach (var wp in gpx.Waypoints)
                    {
                        if (wp.IsSelected)
                        {
                            if (wp.LineStyle != null)
                                lineStyles.Add(wp.LineStyle.Name.ToLowerInvariant());
                        }
                    }
                }
                foreach (var route in gpx.Routes)
                {
                    lock(route.RoutePoints)
                    {
                        foreach (var wp in route.RoutePoints)
                        {
                            if (wp.IsSelected && wp.LineStyle != null)
                                lineStyles.Add(wp.LineStyle.Name.ToLowerInvariant());
                        }
                    }
                }

                foreach (var track in gpx.Tracks)
                {
                    foreach (var trkSeg in track.trkseg)
                    {
                        lock(trkSeg.TrackPoints)
                        {
                            foreach (var wp in trkSeg.TrackPoints)
                            {
                                if (wp.IsSelected && wp.LineStyle != null)
                                    lineStyles.Add(wp.LineStyle.Name.ToLowerInvariant());
                            }
                        }
                    }
                }
            }
            lineStyles.Remove(null);
            return lineStyles.ToList();
        }

        /// <summary>
        /// A waypoint selection changes icons by each point's IsSelected flag. Any other selection
        /// changes every point under _lastSelectedCollection.
        /// </summary>
        public static void SetWpIconOnSelections(string aIconName)
        {
            if (IsIdaWaypoint(_lastIdSelected))
                SetWpIconOnSelectedObjects(aIconName);
            else
                SetWpIconOnSelectedObjectsCollection(aIconName, _lastSelectedCollection);
        }

        /// <summary>
        /// Public wrapper that sets icons under the current collection selection.
        /// </summary>
        public static void SetWpIconOnSelectedObjectsCollection(string aIconName)
        {
            SetWpIconOnSelectedObjectsCollection(aIconName, _lastSelectedCollection);
        }

        /// <summary>
        /// Writes aIconName into sym on every point under the item; a null item does nothing.
        /// Unlike the icon getter, routes and segments match here without any WpStyle condition.
        /// </summary>
        static void SetWpIconOnSelectedObjectsCollection(string aIconName, ID aId)
        {
            if (aId == null)
                return;
       
            foreach (var gpx in GPXS)
            {
                // Matches the whole file or its waypoint-list node (negated id), as in the
                // getters.
                if (gpx.Id == aId || gpx.Id.Id == -aId.Id)
                {
                    lock (gpx.Waypoints)
                    {
                        // Parallel.ForEach runs the writes on worker threads while this thread
                        // holds the lock. ForEach returns only after every write is done, so no
                        // other code that locks the list sees a half-updated list.
                        Parallel.ForEach(gpx.Waypoints, waypoint => { waypoint.sym = aIconName; });
                    }
                }

                foreach(var route in gpx.Routes)
                {
                    // Route points are updated one by one, not in parallel, but under the same
                    // kind of lock.
                    if (gpx.Id == aId || route.Id == aId)
                    {
                        lock (route.RoutePoints)
                        {
                            foreach (var wp in route.RoutePoints)
                            {
                                wp.sym = aIconName;
                            }
                        }
                    }
                }

                foreach (var track in gpx.Tracks)
                {
                    foreach (var trkSeg in track.trkseg)
                    {
                        // Selecting the file or the track updates all its segments. A selected
                        // segment alone updates only itself.
                        if (gpx.Id == aId || track.Id == aId || trkSeg.Id == aId)
                        {
                            lock (trkSeg.TrackPoints)
                            {
                                Parallel.ForEach(trkSeg.TrackPoints,
                                    trkPt => { trkPt.sym = aIconName; });
                                
                            }
                        }
                    }
                }
            }

            // Flags a repaint once all icon writes are done.
            StaticData.ForceRepaint = true;
        }

        /// <summary>
        /// Writes aIconName into sym on every point whose IsSelected is true, in every file. The
        /// value is written as given, including null or empty.
        /// </summary>
        public static void SetWpIconOnSelectedObjects(string aIconName)
        {
            foreach (var gpx in GPXS)
            {
                lock (gpx.Waypoints)
                {
                    foreach (var wp in gpx.Waypoints)
                    {
                        if (wp.IsSelected)
                            wp.sym = aIconName;
                    }
                }

                foreach (var route in gpx.Routes)
                {
                    lock(route.RoutePoints)
                    {
                        foreach (var wp in route.RoutePoints)
                        {
                            if (wp.IsSelected)
                                wp.sym = aIconName;
                        }
                    }
                }

                foreach (var track in gpx.Tracks)
                {
                    foreach (var trkSeg in track.trkseg)
                    {
                        lock(trkSeg.TrackPoints)
                        {
                            foreach (var wp in trkSeg.TrackPoints)
                            {
                                if (wp.IsSelected)
                                    wp.sym = aIconName;
                            }
                        }
                    }
                }
            }
            StaticData.ForceRepaint = true;
        }

        /// <summary>
        /// A waypoint selection styles the selected points. Any other selection styles the objects
        /// under _lastSelectedCollection.
        /// </summary>
        public static void SetWpStyleOnSelections(string aStyle)
        {
            if (IsIdaWaypoint(_lastIdSelected))
                SetWpStyleOnSelectedObjects(aStyle);
            else
                SetWpStyleOnSelectedObjectsCollection(aStyle, _lastSelectedCollection);
        }

        /// <summary>
        /// Public wrapper that sets the waypoint style under the current collection selection.
        /// </summary>
        public static void SetWpStyleOnSelectedObjectsCollection(string aStyle)
        {
            SetWpStyleOnSelectedObjectsCollection(aStyle, _lastSelectedCollection);
        }

        /// <summary>
        /// Hands the change to the objects' own SetWpStyle methods instead of walking points here.
        /// The whole file uses gpx.SetWpStyle, its waypoint-list node (negated id) uses
        /// SetWpStyleWpsNode, and a route, track or segment calls its own method. This method takes
        /// no locks itself.
        /// </summary>
        static void SetWpStyleOnSelectedObjectsCollection(string aStyle, ID lastSelectedTrvItem)
        {
            if (lastSelectedTrvItem == null)
                return;
       
            foreach (var gpx in GPXS)
            {
                if (gpx.Id == lastSelectedTrvItem)
                    gpx.SetWpStyle(aStyle);

                if(gpx.Id.Id == -lastSelectedTrvItem.Id)
                    gpx.SetWpStyleWpsNode(aStyle);

                foreach(var route in gpx.Routes)
                {
                    if (route.Id == lastSelectedTrvItem)
                        route.SetWpStyle(aStyle);
                }

                foreach (var track in gpx.Tracks)
                {
                    if (track.Id == lastSelectedTrvItem)
                        track.SetWpStyle(aStyle);

                    // Segments are checked even when their track already matched, so the track and
                    // each matching segment get separate calls.
                    foreach (var trkSeg in track.trkseg)
                    {
                        if (trkSeg.Id == lastSelectedTrvItem)
                            trkSeg.SetWpStyle(aStyle);
                    }
                }
            }

            // Flags a repaint once all style changes are done.
            StaticData.ForceRepaint = true;
        }

        /// <summary>
        /// Calls SetWpStyle on every selected point in every file. Each list is locked while its
        /// points run in parallel, and unselected points are left unchanged.
        /// </summary>
        static void SetWpStyleOnSelectedObjects(string aStyle)
        {
            foreach (var gpx in GPXS)
            {
                lock(gpx.Waypoints)
                {
                    // The IsSelected test runs inside each worker. Every point is visited, but
                    // only selected points are changed.
                    Parallel.ForEach(gpx.Waypoints, waypoint => { if(waypoint.IsSelected) waypoint.SetWpStyle(aStyle); });
                }

                foreach (var route in gpx.Routes)
                {
                    lock(route.RoutePoints)
                    {
                        Parallel.ForEach(route.RoutePoints, routeRoutePoint => { if (routeRoutePoint.IsSelected) routeRoutePoint.SetWpStyle(aStyle); });
                    }
                }

                foreach (var track in gpx.Tracks)
                {
                    foreach (var trkSeg in track.trkseg)
                    {
                        lock(trkSeg.TrackPoints)
                        {
                            Parallel.ForEach(trkSeg.TrackPoints, trackPoint => { if (trackPoint.IsSelected) trackPoint.SetWpStyle(aStyle); });
                        }
                    }
                }
            }
            StaticData.ForceRepaint = true;
        }
    }
}
