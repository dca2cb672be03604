/*
 * Answers questions about, changes and clears the selection state of the loaded GPX files in the
 * shared GPXS list, and loads GPX data from files or compressed bytes. Every scan walks each GPX
 * in GPXS order through three point sources: the file's own waypoints, each route's points, and
 * each track segment's points. Most scans lock the point collection they enumerate, using the
 * collection object itself as the lock. The selection flags sit on the GPX, route, track, segment
 * and point objects themselves, so these methods read and write them in place. Each style change
 * sets StaticData.ForceRepaint so the map redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OMN2;
using OMN2.Utils;
using OMN2Core.Utils;

namespace OMN2.Map
{
    public static partial class GPXManager
    {
        /// <summary>
        /// Looks only at point-level selection (file waypoints, route points, track points); a
        /// route, track or segment that is selected as a whole does not count. It returns on the
        /// first hit, so the cost depends on how early a selected point appears.
        /// </summary>
        public static bool AnyWaypointsSelected()
        {
            foreach (var item in GPXS)
            {
                lock (item.Waypoints)
                {
                    foreach (var waypoint in item.Waypoints)
                    {
                        if (waypoint.IsSelected) return true;
                    }
                }
                foreach (var route in item.Routes)
                {
                    lock (route.RoutePoints)
                    {
                        foreach (var rtePt in route.RoutePoints)
                        {
                            if (rtePt.IsSelected) return true;
                        }
                    }
                }
                foreach (var track in item.Tracks)
                {
                    foreach (var trkseg in track.trkseg)
                    {
                        lock (trkseg.TrackPoints)
                        {
                            foreach (var trackPoint in trkseg.TrackPoints)
                            {
                                if (trackPoint.IsSelected) return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Built on the full count, so for example two selected points give 2 and the result is
        /// false; zero also gives false.
        /// </summary>
        public static bool JustOneWaypointsSelected()
        {
            return CountWaypointsSelected() == 1;
        }
        /// <summary>
        /// Counts selected points of all three kinds across every GPX; selected routes, tracks,
        /// segments and GPX objects are not counted. Each collection is locked only while it is
        /// being enumerated.
        /// </summary>
        public static int CountWaypointsSelected()
        {
            int count = 0;
            foreach (var item in GPXS)
            {
                lock (item.Waypoints)
                {
                    foreach (var waypoint in item.Waypoints)
                    {
                        if (waypoint.IsSelected) count++;
                    }
                }
                foreach (var route in item.Routes)
                {
                    lock (route.RoutePoints)
                    {
                        foreach (var rtePt in route.RoutePoints)
                        {
                            if (rtePt.IsSelected) count++;
                        }
                    }
                }
                foreach (var track in item.Tracks)
                {
                    foreach (var trkseg in track.trkseg)
                    {
                        lock (trkseg.TrackPoints)
                        {
                            foreach (var trackPoint in trkseg.TrackPoints)
                            {
                                if (trackPoint.IsSelected) count++;
                            }
                        }
                    }
                }
            }
            return count;
        }
        
        /// <summary>
        /// Returns the first selected point found, searching each GPX in turn through file
        /// waypoints, then route points, then track points, so a selected waypoint in an earlier
        /// GPX wins over anything later. Returns null when no point is selected.
        /// </summary>
        public static Waypoint GetOneSelectedWaypoint()
        {
            foreach (var item in GPXS)
            {
                lock (item.Waypoints)
                {
                    foreach (var waypoint in item.Waypoints)
                    {
                        if (waypoint.IsSelected) return waypoint;
                    }
                }
                foreach (var route in item.Routes)
                {
                    lock (route.RoutePoints)
                    {
                        foreach (var rtePt in route.RoutePoints)
                        {
                            if (rtePt.IsSelected) return rtePt;
                        }
                    }
                }
                foreach (var track in item.Tracks)
                {
                    foreach (var trkseg in track.trkseg)
                    {
                        lock (trkseg.TrackPoints)
                        {
                            foreach (var trackPoint in trkseg.TrackPoints)
                            {
                                if (trackPoint.IsSelected) return trackPoint;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the target by the last selected ID. If that ID belongs to a point, only selected
        /// points are styled; otherwise (including a null ID, which IsIdaWaypoint rejects) the
        /// selected GPX, routes, tracks and segments are styled.
        /// </summary>
        public static void SetLineStyleOnSelectedObjects(string aStyle)
        {
            if (IsIdaWaypoint(_lastIdSelected)) SetLineStyleOnSelectedWaypoints(aStyle);
            else SetLineStyleOnSelectedObjectsCollection(aStyle);
        }

        /// <summary>
        /// Each level is checked on its own: a selected track gets the style but its segments only
        /// get it if they are selected too. Routes are visited sequentially, while tracks and their
        /// segments run in nested Parallel.ForEach loops. Parallel.ForEach blocks until every
        /// iteration finishes, so the repaint flag is set only after all styles are applied.
        /// </summary>
        public static void SetLineStyleOnSelectedObjectsCollection(string aStyle)
        {
            Parallel.ForEach(GPXS, (gpx) =>
            {
                if (gpx.IsSelected) gpx.SetLineStyle(aStyle);
                foreach (var route in gpx.Routes)
                {
                    if (route.IsSelected) route.SetLineStyle(aStyle);
                }
                Parallel.ForEach(gpx.Tracks, (track) =>
                {
                    if (track.IsSelected) track.SetLineStyle(aStyle);
                    Parallel.ForEach(track.trkseg, (trkseg) =>
                    {
                        if (trkseg.IsSelected) trkseg.SetLineStyle(aStyle);
                    });
                });
            });
            OMN2.Utils.StaticData.ForceRepaint = true;
        }
        /// <summary>
        /// The lock is taken on the calling thread and held until Parallel.ForEach returns, so the
        /// whole parallel styling pass over a collection happens inside it. The worker iterations
        /// themselves do not lock.
        /// </summary>
        public static void SetLineStyleOnSelectedWaypoints(string aStyle)
        {
            foreach (var item in GPXS)
            {
                lock (item.Waypoints)
                {
                    Parallel.ForEach(item.Waypoints, (waypoint) => 
                    {
                        if (waypoint.IsSelected) waypoint.SetLineStyle(aStyle);
                    });
                }
                foreach (var route in item.Routes)
                {
                    lock (route.RoutePoints)
                    {
                        Parallel.ForEach(route.RoutePoints, (rtePt) =>
                        {
                            if (rtePt.IsSelected) rtePt.SetLineStyle(aStyle);
                        });
                    }
                }
                foreach (var track in item.Tracks)
                {
                    foreach (var trkseg in track.trkseg)
                    {
                        lock (trkseg.TrackPoints)
                        {
                            Parallel.ForEach(trkseg.TrackPoints, (trackPoint) => {
                                if (trackPoint.IsSelected) trackPoint.SetLineStyle(aStyle);
                            });
                        }
                    }
                }
            }
            OMN2.Utils.StaticData.ForceRepaint = true;
        }

        /// <summary>
        /// Asks every GPX to clear its Melvatra styles, then requests a repaint so the map drops
        /// them.
        /// </summary>
        public static void ResetMelvatraStyles()
        {
            foreach (var item in GPXS)
            {
                item.CleanMelvatraStyles();
            }
            OMN2.Utils.StaticData.ForceRepaint = true;
        }
        /// <summary>
        /// Fills seven fresh lists with the selected GPX objects, file waypoints, routes, route
        /// points, tracks, segments and track points. Every out list is created before the scan, so
        /// callers get empty lists, never null, when nothing is selected. A container and its
        /// points are gathered independently, so a selected route appears in aRoutes even if none
        /// of its points are selected.
        /// </summary>
        private static bool GetSelectedItem(out List<GPX> aGpxs, out List<Waypoint> aWaypoints, out List<Route> aRoutes, out List<Waypoint> aRtePoints, out List<Track> aTracks, out List<trkseg> aTrkSegs, out List<Waypoint> aTrkPoints)
        {
            aGpxs = new List<GPX>();
            aWaypoints = new List<Waypoint>();
            aRoutes = new List<Route>();
            aRtePoints = new List<Waypoint>();
            aTracks = new List<Track>();
            aTrkSegs = new List<trkseg>();
            aTrkPoints = new List<Waypoint>();
            foreach (var gpx in GPXS)
            {
                if (gpx.IsSelected) aGpxs.Add(gpx);
                lock (gpx.Waypoints)
                {
                    foreach (var waypoint in gpx.Waypoints)
                    {
                        if (waypoint.IsSelected) aWaypoints.Add(waypoint);
                    }
                }
                foreach (var route in gpx.Routes)
                {
                    if (route.IsSelected) aRoutes.Add(route);
                    lock (route.RoutePoints)
                    {
                        foreach (var rtePt in route.RoutePoints)
                        {
                            if (rtePt.IsSelected) aRtePoints.Add(rtePt);
                        }
                    }
                }
                foreach (var track in gpx.Tracks)
                {
                    if (track.IsSelected) aTracks.Add(track);
                    foreach (var trkseg in track.trkseg)
                    {
                        if (trkseg.IsSelected) aTrkSegs.Add(trkseg);
                        lock (trkseg.TrackPoints)
                        {
                            foreach (var trackPoint in trkseg.TrackPoints)
                            {
                                if (trackPoint.IsSelected) aTrkPoints.Add(trackPoint);
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike AnyWaypointsSelected, this also counts routes, tracks and segments selected as a
        /// whole. GPX-level selection is not checked here; IsAnyGpxOrGpxObjectSelected adds that.
        /// </summary>
        public static bool IsAnythingSelected()
        {
            foreach (var gpx in GPXS)
            {
                lock (gpx.Waypoints)
                {
                    foreach (var waypoint in gpx.Waypoints)
                    {
                        if (waypoint.IsSelected) return true;
                    }
                }
                foreach (var route in gpx.Routes)
                {
                    if (route.IsSelected) return true;
                    lock (route.RoutePoints)
                    {
                        foreach (var rtePt in route.RoutePoints)
                        {
                            if (rtePt.IsSelected) return true;
                        }
                    }
                }
                foreach (var track in gpx.Tracks)
                {
                    if (track.IsSelected) return true;
                    foreach (var trkseg in track.trkseg)
                    {
                        if (trkseg.IsSelected) return true;
                        lock (trkseg.TrackPoints)
                        {
                            foreach (var trackPoint in trkseg.TrackPoints)
                            {
                                if (trackPoint.IsSelected) return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true when the ID names any point in any GPX, selected or not. A null ID returns
        /// false straight away, before any scan. Track points are searched by flattening all
        /// segments of a track with SelectMany.
        /// </summary>
        public static bool IsIdaWaypoint(ID aId)
        {
            if (aId == null) return false;
            foreach (var gpx in GPXS)
            {
                lock (gpx.Waypoints)
                {
                    if (gpx.Waypoints.Any(waypoint => waypoint.Id == aId)) return true;
                }
                foreach (var route in gpx.Routes)
                {
                    lock (route.RoutePoints)
                    {
                        if (route.RoutePoints.Any(rtePt => rtePt.Id == aId)) return true;
                    }
                }
                foreach (var track in gpx.Tracks)
                {
                    if (track.trkseg.SelectMany(trkseg => trkseg.TrackPoints).Any(trackPoint => trackPoint.Id == aId)) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The null check comes first, so a null ID gives false without scanning GPXS.
        /// </summary>
        public static bool IsIDaGpx(ID aId)
        {
            return aId != null && GPXS.Any(x => x.Id == aId);
        }
        /// <summary>
        /// True when GetRoute finds a route for the ID.
        /// </summary>
        public static bool IsIDaRoute(ID aId)
        {
            return GetRoute(aId) != null;
        }
        /// <summary>
        /// True when GetTrack finds a track for the ID.
        /// </summary>
        public static bool IsIDaTrack(ID aId)
        {
            return GetTrack(aId) != null;
        }
        /// <summary>
        /// True when GetTrackSeg finds a segment for the ID.
        /// </summary>
        public static bool IsIDaTrackSeg(ID aId)
        {
            return GetTrackSeg(aId) != null;
        }
        /// <summary>
        /// Checks the GPX-level flags first, then falls back to the object and point checks in
        /// IsAnythingSelected.
        /// </summary>
        public static bool IsAnyGpxOrGpxObjectSelected()
        {
            foreach (var gpx in GPXS)
            {
                if (gpx.IsSelected) return true;
            }
            return IsAnythingSelected();
        }
        /// <summary>
        /// Returns exactly what IsAnythingSelected returns, so GPX-level selection alone gives
        /// false here.
        /// </summary>
        public static bool IsAnyGpxObjectSelected()
        {
            return IsAnythingSelected();
        }
        /// <summary>
        /// Keeps only the selection inside the container whose ID is aId and clears point
        /// selections everywhere else.
        /// </summary>
        public static void UnSelectEverythingNotInMyCollection(ID aId)
        {
            foreach (var gpx in GPXS)
            {
                UnSelectWaypointsNotInMyCollection(gpx, aId);
            }
        }
        /// <summary>
        /// A GPX whose ID matches keeps its file waypoint selection. A matching route or segment
        /// keeps both its own flag and its points' flags. Every other route and segment is
        /// deselected together with its points. Track-level and GPX-level flags are not touched
        /// here.
        /// </summary>
        private static void UnSelectWaypointsNotInMyCollection(GPX aGpx, ID aId)
        {
            if (aGpx.Id != aId)
            {
                lock (aGpx.Waypoints)
                {
                    UnSelectWaypointIdCollection(aGpx.Waypoints);
                }
            }
            foreach (var route in aGpx.Routes)
            {
                if (route.Id != aId)
                {
                    route.IsSelected = false;
                    lock (route.RoutePoints)
                    {
                        UnSelectWaypointIdCollection(route.RoutePoints);
                    }
                }
            }
            foreach (var track in aGpx.Tracks)
            {
                foreach (var trkseg in track.trkseg)
                {
                    if (trkseg.Id != aId)
                    {
                        trkseg.IsSelected = false;
                        lock (trkseg.TrackPoints)
                        {
                            UnSelectWaypointIdCollection(trkseg.TrackPoints);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the GPX that owns aId, then clears point selections in every other GPX. Points
        /// inside the owning GPX keep their state.
        /// </summary>
        public static void UnSelectEverythingNotInMyGPX(ID aId)
        {
            GPX tGPX = GetGpxFromId(aId);
            foreach (var gpx in GPXS)
            {
                if (gpx.Id != tGPX.Id) UnSelectWaypoints(gpx);
            }
        }
        /// <summary>
        /// The selected GPX is captured before the loop and reselected at the end through
        /// SelectItemById, so clearing everything else does not lose it. The first WaypointsNode
        /// entry is null-checked because a GPX may have none. The two selected route arcs are
        /// cleared and a repaint is requested after the loop.
        /// </summary>
        public static void UnSelectAll()
        {
            GPX tGPX = GetSelectedGpx();
            foreach (var gpx in GPXS)
            {
                var lWaypoins = gpx.WaypointsNode.FirstOrDefault();
                if (lWaypoins != null) lWaypoins.IsSelected = false;
                UnSelectWaypoints(gpx);
                foreach (var route in gpx.Routes)
                {
                    route.IsSelected = false;
                    UnSelectWaypointIdCollection(route.RoutePoints);
                }
                foreach (var track in gpx.Tracks)
                {
                    track.IsSelected = false;
                    foreach (var trkseg in track.trkseg)
                    {
                        trkseg.IsSelected = false;
                        UnSelectWaypointIdCollection(trkseg.TrackPoints);
                    }
                }
            }
            OMN2.Utils.StaticData.SelectedRouteArc1 = null;
            OMN2.Utils.StaticData.SelectedRouteArc2 = null;            
            OMN2.Utils.StaticData.ForceRepaint = true;
            if (tGPX != null) SelectItemById(tGPX.Id);
        }

        /// <summary>
        /// GPX files are processed in parallel. Each one owns separate collections, and
        /// UnSelectWaypoints locks them one at a time.
        /// </summary>
        public static void UnSelectAllWaypoints()
        {
            Parallel.ForEach(GPXS, (gpx) =>
            {
                UnSelectWaypoints(gpx);
            });
        }
        /// <summary>
        /// Clears only point flags (file waypoints, route points, track points), locking each
        /// collection during its pass. Route, track, segment and GPX flags stay as they are.
        /// </summary>
        private static void UnSelectWaypoints(GPX aGpx)
        {
            lock (aGpx.Waypoints)
            {
                UnSelectWaypointIdCollection(aGpx.Waypoints);
            }
            foreach (var route in aGpx.Routes)
            {
                lock (route.RoutePoints)
                {
                    UnSelectWaypointIdCollection(route.RoutePoints);
                }
            }
            foreach (var track in aGpx.Tracks)
            {
                foreach (var trkseg in track.trkseg)
                {
                    lock (trkseg.TrackPoints)
                    {
                        UnSelectWaypointIdCollection(trkseg.TrackPoints);
                    }
                }
            }
        }

        /// <summary>
        /// A null collection is ignored. Otherwise every item is set unselected, with no check of
        /// its current state.
        /// </summary>
        private static void UnSelectWaypointIdCollection(DirtyCollection<Waypoint> aCollection)
        {
            if (aCollection == null) return;
            foreach (var item in aCollection)
            {
                item.IsSelected = false;
            }
        }
        /// <summary>
        /// Rebuilds the shared Waypoints list for the list view. A null ID returns before Clear, so
        /// the previous contents stay. For a non-null ID, each GPX contributes points by matching
        /// in several independent ways, checked in this order.
        /// </summary>
        public static void SelectWaypointsForListView(ID aId)
        {
            if (aId == null) return;
            Waypoints.Clear();
            foreach (var gpx in GPXS)
            {
                // A GPX whose ID matches contributes every point it holds: file waypoints, then
                // route points, then track points.
                if (gpx.Id == aId)
                {
                    lock (gpx.Waypoints)
                    {
                        foreach (var waypoint in gpx.Waypoints)
                        {
                            Waypoints.Add(waypoint);
                        }
                    }
                    foreach (var route in gpx.Routes)
                    {
                        lock (route.RoutePoints)
                        {
                            foreach (var rtePt in route.RoutePoints)
                            {
                                Waypoints.Add(rtePt);
                            }
                        }
                    }
                    foreach (var track in gpx.Tracks)
                    {
                        foreach (var trkseg in track.trkseg)
                        {
                            lock (trkseg.TrackPoints)
                            {
                                foreach (var trackPoint in trkseg.TrackPoints)
                                {
                                    Waypoints.Add(trackPoint);
                                }
                            }
                        }
                    }
                }
                // A GPX whose numeric Id equals the negation of aId's contributes only its file
                // waypoints. For example, aId.Id = 5 matches a GPX with Id.Id = -5.
                if (gpx.Id.Id == -aId.Id)
                {
                    lock (gpx.Waypoints)
                    {
                        foreach (var waypoint in gpx.Waypoints)
                        {
                            Waypoints.Add(waypoint);
                        }
                    }
                }
                foreach (var route in gpx.Routes)
                {
                    // A matching route contributes only its own points.
                    if (route.Id == aId)
                    {
                        lock (route.RoutePoints)
                        {
                            foreach (var rtePt in route.RoutePoints)
                            {
                                Waypoints.Add(rtePt);
                            }
                        }
                    }
                }
                foreach (var track in gpx.Tracks)
                {
                    // A matching track contributes the points of all its segments, in segment
                    // order.
                    if (track.Id == aId)
                    {
                        foreach (var trkseg in track.trkseg)
                        {
                            lock (trkseg.TrackPoints)
                            {
                                foreach (var trackPoint in trkseg.TrackPoints)
                                {
                                    Waypoints.Add(trackPoint);
                                }
                            }
                        }
                    }
                    // Segments are also matched one by one, so an ID that names a single segment
                    // lists only that segment's points.
                    foreach (var trkseg in track.trkseg)
                    {
                        if (trkseg.Id == aId)
                        {
                            lock (trkseg.TrackPoints)
                            {
                                foreach (var trackPoint in trkseg.TrackPoints)
                                {
                                    Waypoints.Add(trackPoint);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uses the tree view's selected item, or the first GPX when nothing is selected there.
        /// With no selection and no GPX loaded the ID stays null, and the overload returns without
        /// touching the list.
        /// </summary>
        public static void SelectWaypointsForListView()
        {
            ID tSelectedId = SelectedTreeViewItem()?.Id;
            if (tSelectedId == null && GPXS.Count > 0) tSelectedId = GPXS[0].Id;
            SelectWaypointsForListView(tSelectedId);
        }

        /// <summary>
        /// Marks only the first item whose ID matches and stops, returning true. Other items keep
        /// their current flags. It returns false for a null collection or when no item matches.
        /// </summary>
        private static bool SelectWaypointIdCollection(DirtyCollection<Waypoint> aCollection, ID aId)
        {
            if (aCollection == null) return false;
            foreach (var item in aCollection)
            {
                if (item.Id == aId)
                {
                    item.IsSelected = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Names are compared case-insensitively through ToLowerInvariant, so "Trip.gpx" and
        /// "trip.GPX" clash. A clash shows a message and leaves GPXS unchanged, returning false;
        /// otherwise the GPX is appended and true is returned.
        /// </summary>
        private static bool AddGpx(GPX aGpx)
        {
            if (GPXS.Any(gpx => string.Equals(gpx.name.ToLowerInvariant(), aGpx.name.ToLowerInvariant())))
            {
                MessageBoxShared.ShowNonAsync("The file was not opened as you already have a file open with the same name in GPX Editor.", "Error");
                return false;
            }
            else
            {
                GPXS.Add(aGpx);
                return true;
            }
        }

        /// <summary>
        /// Builds a GPX from compressed bytes and tags it with its database ID, folder and version,
        /// marking it as cloud-held. The file name is used only when the GPX carries no name,
        /// whether null or empty. The result is returned without being added to GPXS.
        /// </summary>
        public static GPX LoadGPXFileFromCompressedBytesPure(byte[] aBytes, string aFileName, string aFolder, string aId, string aVersion)
        {
            GPX tReturn = LoadGPXDataCompressedBytes(aBytes);
            tReturn.DatabaseID = aId;
            tReturn.Folder = aFolder;
            tReturn.Cloud = true;
            tReturn.DatabaseVersion = aVersion;
            if (string.IsNullOrEmpty(tReturn.name)) tReturn.name = aFileName;
            return tReturn;
        }
        /// <summary>
        /// The format version is detected before loading. The result is marked local and remembers
        /// its path, which also becomes the name when the file has none.
        /// </summary>
        public static GPX LoadGPXDataFromFile(string aFileName)
        {
            GPXVersions gPXVersion = GetGPXVersion(aFileName);
            GPX tReturn = null;
            switch (gPXVersion)
            {
                // GPX 1.0 data is converted to the 1.1 model and then round-tripped through
                // compressed bytes. The returned object therefore comes from
                // LoadFromCompressedBytes rather than being the converted instance itself.
                case GPXVersions.Version1_0:
                    tReturn = ConvertTo1_1Version(GPX1_0.Load(aFileName));
                    tReturn = LoadGPXDataCompressedBytes(tReturn.SaveToCompressedBytes());
                    break;
                case GPXVersions.Version1_1: 
                    tReturn = GPX.Load(aFileName, true);
                    break;
                default:
                    break;
            }
            tReturn.Cloud = false;
            tReturn.FileName = aFileName;
            if (string.IsNullOrEmpty(tReturn.name)) tReturn.name = aFileName;
            // Cleared after the property assignments above, so a freshly loaded file starts out
            // unmodified.
            tReturn.IsDirty = false;
            return tReturn;
        }
        /// <summary>
        /// Delegates directly to GPX.LoadFromCompressedBytes.
        /// </summary>
        public static GPX LoadGPXDataCompressedBytes(byte[] aBytes)
        {
            return GPX.LoadFromCompressedBytes(aBytes);
        }

    }
}
