/*
 * What the mouse is over on the map, among the GPX items shown there: the nearest waypoint, route
 * point or track point within the pick distance, else the nearest route or track-segment arc
 * within it, else nothing. The answer goes into StaticData's hover state (Above, AboveWaypoint,
 * AboveRoute, AboveTrack, AboveTrkSeg, AboveRouteArc1, WaypointList), which the mouse-down and
 * mouse-up handlers act on, and the item is marked MouseOver. Distances are map pixels of the
 * mouse position's map. A selected point's grab handle, where the map draws it, stands for the point,
 * and GrabHandleSelected says whether the handle is what the mouse is over.
 */
using System;
using System.Collections.Generic;
using OMN2.Grids;
using OMN2.Map;
using OMN2.Utils;
using OMN2Core.Utils;

namespace OMN2Core.GPX
{
    public static class GPXSelection
    {
        public static void AboveObject(PixelPoint aPoint, double aDistance, double aDistance100, double aZoom)
        {
            int lMtzi = aPoint._MapTypeZoomID;
            double lBestPoint = aDistance, lBestArc = aDistance;
            Action lPoint = null, lArc = null;
            bool lHandle = false;

            foreach (var lGpx in GPXManager.GPXS)
            {
                if (!lGpx.ShowOnMap)
                    continue;
                var lGpxFound = lGpx;

                if (lGpx.WaypointsNode != null && lGpx.WaypointsNode.Count > 0 && lGpx.WaypointsNode[0].ShowOnMap)
                    foreach (var lWp in Points(lGpx.Waypoints))
                        if (Closer(aPoint, lWp, lMtzi, aDistance100, aZoom, ref lBestPoint, ref lHandle))
                            lPoint = () => StaticData.SetAboveWaypoint(lGpxFound, lWp);

                foreach (var lRoute in lGpx.Routes)
                {
                    if (!lRoute.ShowOnMap || lRoute.RoutePoints == null)
                        continue;
                    var lPoints = Points(lRoute.RoutePoints);
                    for (int i = 0; i < lPoints.Count; i++)
                    {
                        var lWp = lPoints[i];
                        if (Closer(aPoint, lWp, lMtzi, aDistance100, aZoom, ref lBestPoint, ref lHandle))
                            lPoint = () => AboveCollectionPoint(lGpxFound, lWp, StaticData.SetAbove.RouteWaypoint, lRoute.RoutePoints, () => StaticData.AboveRoute = lRoute);
                        if (i > 0 && Closer(Distance(aPoint, lPoints[i - 1].PixelPoint(lMtzi), lWp.PixelPoint(lMtzi)), ref lBestArc))
                        {
                            var lWp1 = lPoints[i - 1];
                            lArc = () => StaticData.SetAboveRouteArc(lGpxFound, lRoute, lWp1, lWp);
                        }
                    }
                }

                foreach (var lTrack in lGpx.Tracks)
                {
                    if (!lTrack.ShowOnMap || lTrack.trkseg == null)
                        continue;
                    foreach (var lSeg in lTrack.trkseg)
                    {
                        if (!lSeg.ShowOnMap || lSeg.TrackPoints == null)
                            continue;
                        var lPoints = Points(lSeg.TrackPoints);
                        for (int i = 0; i < lPoints.Count; i++)
                        {
                            var lWp = lPoints[i];
                            if (Closer(aPoint, lWp, lMtzi, aDistance100, aZoom, ref lBestPoint, ref lHandle))
                                lPoint = () => AboveCollectionPoint(lGpxFound, lWp, StaticData.SetAbove.TrkSegWaypoint, lSeg.TrackPoints, () => { StaticData.AboveTrack = lTrack; StaticData.AboveTrkSeg = lSeg; });
                            if (i > 0 && Closer(Distance(aPoint, lPoints[i - 1].PixelPoint(lMtzi), lWp.PixelPoint(lMtzi)), ref lBestArc))
                                lArc = () => AboveTrkSegArc(lTrack, lSeg, lWp);
                        }
                    }
                }
            }

            if (lPoint != null)
                lPoint();
            else if (lArc != null)
                lArc();
            else if (StaticData.Above != StaticData.SetAbove.Nothing || StaticData.AboveWaypoint != null || StaticData.AboveRoute != null || StaticData.AboveTrkSeg != null)
                StaticData.SetClear();
            StaticData.GrabHandleSelected = lHandle;
        }

        private static List<Waypoint> Points(OMN2Core.Utils.DirtyCollection<Waypoint> aPoints)
        {
            lock (aPoints)
                return new List<Waypoint>(aPoints);
        }

        private static bool Closer(double aDistance, ref double aBest)
        {
            if (aDistance > aBest)
                return false;
            aBest = aDistance;
            return true;
        }

        // Whether the point, or its grab handle where the map draws one (beside a selected point while editing with
        // the handle: ScaledSizeHalf points times 3 away, on the sides the settings choose; the map's y runs up, the
        // screen's down), is nearer than the best so far; aOnHandle tells whether the nearest is a handle.
        private static bool Closer(PixelPoint aPoint, Waypoint aWp, int aMtzi, double aDistance100, double aZoom, ref double aBest, ref bool aOnHandle)
        {
            PixelPoint lAt = aWp.PixelPoint(aMtzi);
            bool lCloser = Closer(Distance(aPoint, lAt), ref aBest);
            if (lCloser)
                aOnHandle = false;
            if (!StaticSettings.GrabHandle || !StaticData.AllowEdit || !aWp.IsSelected)
                return lCloser;
            double lOffset = aWp.WpStyle.ScaledSizeHalf(aZoom) * 3 / 100.0 * aDistance100;
            var lHandle = new PixelPoint(lAt.x + lOffset * (StaticSettings.GrabHandleOffSetX ? -1 : 1), lAt.y - lOffset * (StaticSettings.GrabHandleOffSetY ? -1 : 1), aMtzi);
            if (!Closer(Distance(aPoint, lHandle), ref aBest))
                return lCloser;
            return aOnHandle = true;
        }

        private static void AboveCollectionPoint(OMN2.Map.GPX aGpx, Waypoint aWaypoint, StaticData.SetAbove aAbove, OMN2Core.Utils.DirtyCollection<Waypoint> aList, Action aSetParent)
        {
            StaticData.SetAboveWaypoint(aGpx, aWaypoint);
            StaticData.Above = aAbove;
            StaticData.WaypointList = aList;
            aSetParent();
        }

        private static void AboveTrkSegArc(Track aTrack, trkseg aSeg, Waypoint aWaypoint2)
        {
            StaticData.SetClear();
            StaticData.Above = StaticData.SetAbove.TrkSegArc;
            StaticData.AboveTrack = aTrack;
            StaticData.AboveTrkSeg = aSeg;
            StaticData.AboveWaypoint = aWaypoint2;
            StaticData.AboveRouteArc1 = aWaypoint2;
            StaticData.WaypointList = aSeg.TrackPoints;
            aSeg.MouseOver = true;
        }

        private static double Distance(PixelPoint aPoint, PixelPoint aOther)
        {
            return Math.Sqrt((aPoint.x - aOther.x) * (aPoint.x - aOther.x) + (aPoint.y - aOther.y) * (aPoint.y - aOther.y));
        }

        // Distance from the point to the segment between two others.
        private static double Distance(PixelPoint aPoint, PixelPoint aFrom, PixelPoint aTo)
        {
            double lDx = aTo.x - aFrom.x, lDy = aTo.y - aFrom.y;
            double lLength2 = lDx * lDx + lDy * lDy;
            double lT = lLength2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((aPoint.x - aFrom.x) * lDx + (aPoint.y - aFrom.y) * lDy) / lLength2));
            return Distance(aPoint, new PixelPoint(aFrom.x + lT * lDx, aFrom.y + lT * lDy, aPoint._MapTypeZoomID));
        }
    }
}
