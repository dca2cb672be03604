/*
 * Renders GPX routes, tracks and waypoints into an XNA SpriteBatch, along with map overlays: grid
 * lines and numbers, print boxes, the logo and licence text, and the GPS and find-place markers.
 * DrawGPXData walks each GPX file that is shown on the map. It draws route and track polylines in
 * colours chosen by GetRouteColor and GetTrackColor, then distance markers, then the ordinary
 * points. Highlighted points are collected and drawn last through HighlightPoint. Map pixel points
 * become screen positions through ScreenPixelRect. Two pieces of static state carry between calls:
 * tTrackDistanceBreak carries marker spacing across a track's segments, and the cached font fields
 * let consecutive waypoints with the same style reuse one font.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OMN2Core.Grids;
using OMN2Core.Grids.GPs;
using OMN2Core.Utils;
using OMN2;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2.Map;
using OMN2.Services;
using OMN2.Utils;
using BRATAVIA.Shared.ViewModels;
using OMN2.CoreWindows;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace BRATAVIA.Shared
{
  public static class MapViewCommonUserData
  {
    /// <summary>
    /// Distance along the current track at which the next marker falls. DrawGPXData resets it to
    /// zero for each track, PlotMarkersOnTrack advances it, and it is reduced by each segment's
    /// distance when that segment ends. Example with spacing 1000 and a segment of 2500: markers
    /// fall at 1000 and 2000, the break reaches 3000, and subtracting 2500 leaves 500 for the next
    /// segment.
    /// </summary>
    static double tTrackDistanceBreak = 0;

    /// <summary>
    /// Last font loaded for waypoint labels, together with the size and name it was loaded for.
    /// DrawWaypoint reloads it only when a waypoint's style asks for a different font or size.
    /// </summary>
    private static SpriteFont _font;
    private static int _fontSize;
    private static string _fontName;

    /// <summary>
    /// Draws corner brackets around the point at half its scaled style size. When grab handles are
    /// on, the waypoint is selected and editing is allowed, it also draws a connector and a handle
    /// offset diagonally by three dot sizes. Each axis is flipped by its offset setting. Example
    /// with lDotSize 6 and no flips: the handle sits at pt+(18,18) and the connector runs from
    /// pt+(6,6) to pt+(12,12).
    /// </summary>
    static void HighlightWaypoint(GraphicsDevice aGraphicsDevice, SpriteBatch aSpriteBatch, PointF pt, Waypoint aWp, System.Drawing.Color aColour, double aZoom)
    {
      int lDotSize = aWp.WpStyle.ScaledSizeHalf(aZoom);

      MarkWaypoint(aGraphicsDevice, aSpriteBatch, pt, aColour, lDotSize);
      int lFlipX = StaticSettings.GrabHandleOffSetX ? -1 : 1;
      int lFlipY = StaticSettings.GrabHandleOffSetY ? -1 : 1;
      if (StaticSettings.GrabHandle && aWp.IsSelected && StaticData.AllowEdit)
      {
        PointF grabHandlePoint = new PointF(pt.X + (lDotSize * 3 * lFlipX), pt.Y + (lDotSize * 3 * lFlipY));
        XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 3, pt.X + (lDotSize * lFlipX), pt.Y + (lDotSize * lFlipY), grabHandlePoint.X - (lDotSize * lFlipX), grabHandlePoint.Y - (lDotSize * lFlipY), 0.1f);
        MarkWaypointHandle(aGraphicsDevice, aSpriteBatch, grabHandlePoint, aColour, lDotSize);
      }
    }

    /// <summary>
    /// Eight strokes form four L-shaped corners of a square with half-width w around pt. Each arm
    /// runs from ww to w pixels from the centre. w is raised to at least 5; with w=10, ww=5, so
    /// each arm covers 5 to 10 pixels. ww is computed in double, so w=7 gives 3.5.
    /// </summary>
    private static void MarkWaypoint(GraphicsDevice aGraphicsDevice, SpriteBatch aSpriteBatch, PointF pt, System.Drawing.Color aColour, int w)
    {
      w = Math.Max(w, 5);
      float ww = (float)(w - ((double)w / 2));

      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 3, pt.X - w, pt.Y + ww, pt.X - w, pt.Y + w, 0.1f);
      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 3, pt.X - w, pt.Y + w, pt.X - ww, pt.Y + w, 0.1f);
      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 3, pt.X + w, pt.Y + ww, pt.X + w, pt.Y + w, 0.1f);
      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 3, pt.X + w, pt.Y + w, pt.X + ww, pt.Y + w, 0.1f);

      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 3, pt.X - w, pt.Y - ww, pt.X - w, pt.Y - w, 0.1f);
      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 3, pt.X - w, pt.Y - w, pt.X - ww, pt.Y - w, 0.1f);
      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 3, pt.X + w, pt.Y - ww, pt.X + w, pt.Y - w, 0.1f);
      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 3, pt.X + w, pt.Y - w, pt.X + ww, pt.Y - w, 0.1f);
    }

    /// <summary>
    /// Draws four chevrons, each touching the centre lines at ww and reaching out to a diagonal
    /// corner at distance w, with 5-pixel-wide strokes. ww uses integer division, so w=8 gives 2
    /// and w=3 gives 0.
    /// </summary>
    private static void MarkWaypointHandle(GraphicsDevice aGraphicsDevice, SpriteBatch aSpriteBatch, PointF pt, System.Drawing.Color aColour, int w)
    {
      int ww = w / 4;

      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 5, pt.X - ww, pt.Y, pt.X - w, pt.Y + w, 0.1f);
      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 5, pt.X - w, pt.Y + w, pt.X, pt.Y + ww, 0.1f);
      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 5, pt.X + ww, pt.Y, pt.X + w, pt.Y + w, 0.1f);
      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 5, pt.X + w, pt.Y + w, pt.X, pt.Y + ww, 0.1f);

      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 5, pt.X - ww, pt.Y, pt.X - w, pt.Y - w, 0.1f);
      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 5, pt.X - w, pt.Y - w, pt.X, pt.Y - ww, 0.1f);
      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 5, pt.X + ww, pt.Y, pt.X + w, pt.Y - w, 0.1f);
      XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, aColour, 5, pt.X + w, pt.Y - w, pt.X, pt.Y - ww, 0.1f);
    }

    /// <summary>
    /// The colour of a route leg depends on its end point aWp2. A leg touching the moving waypoint
    /// uses the edit colour if that is enabled, otherwise the line colour. Legs of a route under
    /// the mouse follow the hover rules below. Any other leg is the selected colour when aWp2 is
    /// selected, otherwise its line colour.
    /// </summary>
    private static System.Drawing.Color GetRouteColor(Route aRoute, Waypoint aWp1, Waypoint aWp2)
    {
      if (aWp1 == StaticData.MovingWaypoint || aWp2 == StaticData.MovingWaypoint)
      {
        return StaticSettings.EditUse ? StaticSettings.EditColor : aWp2.LineStyle.LineColor();
      }

      if (aRoute.MouseOver)
      {
        if (aWp2 == StaticData.AboveRouteArc1)
        {
          // For the leg ending at AboveRouteArc1, the choice depends on whether a waypoint is
          // being added. With no waypoint to add: primary hover, then selected, then secondary
          // hover, then line colour. While a waypoint is being added: edit colour, then selected,
          // then line colour.
          return ((StaticData.WaypointToAdd == null) ? ((StaticSettings.PrimaryHoverUse) ? StaticSettings.PrimaryHoverColor : ((aWp2.IsSelected) ? StaticSettings.SelectedColor : ((StaticSettings.SecondaryHoverUse) ? StaticSettings.SecondaryHoverColor : aWp2.LineStyle.LineColor()))) : ((StaticSettings.EditUse) ? StaticSettings.EditColor : ((aWp2.IsSelected) ? StaticSettings.SelectedColor : aWp2.LineStyle.LineColor())));
        }
        // The other legs of a hovered route never use the primary hover colour: selected, then
        // secondary hover, then line colour.
        return ((aWp2.IsSelected) ? StaticSettings.SelectedColor : ((StaticSettings.SecondaryHoverUse) ? StaticSettings.SecondaryHoverColor : aWp2.LineStyle.LineColor()));
      }

      if (aWp2.IsSelected)
      {
        return StaticSettings.SelectedColor;
      }
      return aWp2.LineStyle.LineColor();
    }

    /// <summary>
    /// Uses the same priority as GetRouteColor. Here "hovered" means the segment itself is under
    /// the mouse, or this exact track object (by reference) is AboveTrack and that track is flagged
    /// as under the mouse.
    /// </summary>
    private static System.Drawing.Color GetTrackColor(Track aTrack, trkseg aTrkSeg, Waypoint aWp1, Waypoint aWp2)
    {
      if (aWp1 == StaticData.MovingWaypoint || aWp2 == StaticData.MovingWaypoint)
      {
        return StaticSettings.EditUse ? StaticSettings.EditColor : aWp2.LineStyle.LineColor();
      }
      if (aTrkSeg.MouseOver || (StaticData.AboveTrack != null && ReferenceEquals(StaticData.AboveTrack, aTrack) && StaticData.AboveTrack.MouseOver))
      {
        if (aWp2 == StaticData.AboveRouteArc1)
        {
          return ((StaticData.WaypointToAdd == null) ? ((StaticSettings.PrimaryHoverUse) ? StaticSettings.PrimaryHoverColor : ((aWp2.IsSelected) ? StaticSettings.SelectedColor : ((StaticSettings.SecondaryHoverUse) ? StaticSettings.SecondaryHoverColor : aWp2.LineStyle.LineColor()))) : ((StaticSettings.EditUse) ? StaticSettings.EditColor : ((aWp2.IsSelected) ? StaticSettings.SelectedColor : aWp2.LineStyle.LineColor())));
        }  
        return ((aWp2.IsSelected) ? StaticSettings.SelectedColor : ((StaticSettings.SecondaryHoverUse) ? StaticSettings.SecondaryHoverColor : aWp2.LineStyle.LineColor()));
      }

      if (aWp2.IsSelected)
      {
        return StaticSettings.SelectedColor;
      }
      return aWp2.LineStyle.LineColor();
    }

    /// <summary>
    /// Each pass draws, per shown GPX file, the route lines and markers, then track segments, then
    /// standalone waypoints. Points that need highlighting are drawn only at the end of that file,
    /// so their highlight comes after every other point of the same file.
    /// </summary>
    public static void DrawGPXData(GraphicsDevice aGraphicsDevice, ScreenPixelRect aScreenPixelRect, SpriteBatch aSpriteBatch, double aZoom)
    {
      if (GPXManager.GPXS == null)
      {
        return;
      }

      System.Drawing.Color lLineColor;

      foreach (GPX lGpx in GPXManager.GPXS)
      {
        if (lGpx.ShowOnMap)
        {
          // Collects the highlighted points of this GPX file only; it is rebuilt for each file.
          List<Waypoint> _selected = new List<Waypoint>();

          if (lGpx.Routes != null)
          {
            foreach (Route lRoute in lGpx.Routes)
            {
              // A route needs only one point. The first pass of the loop draws a zero-length line
              // from point 0 to itself, because lP1 starts at point 0 and the loop also begins
              // there.
              if (lRoute.RoutePoints != null && lRoute.RoutePoints.Count >= 1 && lRoute.ShowOnMap)
              {
                // The lock is held across the lines, the markers and the point icons, so code
                // locking the same collection cannot change it part-way through drawing.
                lock (lRoute.RoutePoints)
                {
                  PointF lP1 = aScreenPixelRect.PixelPointToPointF(lRoute.RoutePoints[0].PixelPoint(
                    aScreenPixelRect.pixelRect._MapTypeZoomID));
                  Waypoint lPrevRtpt = lRoute.RoutePoints[0];

                  foreach (Waypoint lRtpt in lRoute.RoutePoints)
                  {
                    PointF lP2 = aScreenPixelRect.PixelPointToPointF(lRtpt.PixelPoint(
                      aScreenPixelRect.pixelRect._MapTypeZoomID));
                    lLineColor = GetRouteColor(lRoute, lPrevRtpt, lRtpt);
                    // With ScaleDataOnMap the style width is multiplied by the zoom and truncated.
                    // Example: width 3 at zoom 1.5 gives 4.
                    int lLineWidth = StaticSettings.ScaleDataOnMap
                      ? (int) (lRtpt.LineStyle.LineWidth*aZoom)
                      : lRtpt.LineStyle.LineWidth;
                    XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, lLineColor, lLineWidth, lP1.X, lP1.Y, lP2.X, lP2.Y,
                      0.5f);
                    lP1 = lP2;
                    lPrevRtpt = lRtpt;
                  }

                  PlotMarkersOnRoute(aGraphicsDevice, lRoute, aScreenPixelRect, aSpriteBatch, aZoom);

                  foreach (Waypoint lRtpt in lRoute.RoutePoints)
                  {
                    if (ShouldHighlight(lRtpt))
                    {
                      _selected.Add(lRtpt);
                    }
                    else
                    {
                      // Only points that do not need highlighting are drawn here. The rest wait in
                      // _selected.
                      DrawWaypoint(aGraphicsDevice, aScreenPixelRect, aSpriteBatch, aZoom, lRtpt, StaticSettings.DefaultRtIcon);
                    }
                  }
                }
              }
            }
          }

          if (lGpx.Tracks != null)
          {
            foreach (Track lTrack in lGpx.Tracks)
            {
              // Resetting here makes marker spacing restart at each track but continue across that
              // track's segments.
              tTrackDistanceBreak = 0;

              if (lTrack.trkseg != null && lTrack.trkseg.Any() && lTrack.ShowOnMap)
              {
                foreach (trkseg lTrackSeg in lTrack.trkseg)
                {
                  // Unlike routes, a track segment needs at least two points to be drawn at all.
                  if (lTrackSeg.TrackPoints != null && lTrackSeg.TrackPoints.Count >= 2 && lTrackSeg.ShowOnMap)
                  {
                    {
                      PointF lP1 =
                        aScreenPixelRect.PixelPointToPointF(
                          lTrackSeg.TrackPoints[0].PixelPoint(aScreenPixelRect.pixelRect._MapTypeZoomID));
                      Waypoint lPrevTrkPt = lTrackSeg.TrackPoints[0];

                      lock (lTrackSeg.TrackPoints)
                      {
                        foreach (Waypoint lTrkpt in lTrackSeg.TrackPoints)
                        {
                          PointF lP2 =
                            aScreenPixelRect.PixelPointToPointF(lTrkpt.PixelPoint(
                              aScreenPixelRect.pixelRect._MapTypeZoomID));

                          lLineColor = GetTrackColor(lTrack, lTrackSeg, lPrevTrkPt, lTrkpt);
                          int lLineWidth = StaticSettings.ScaleDataOnMap
                            ? (int) (lTrkpt.LineStyle.LineWidth*aZoom)
                            : lTrkpt.LineStyle.LineWidth;
                          XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, lLineColor, lLineWidth, lP1.X, lP1.Y, lP2.X,
                            lP2.Y, 0.5f);

                          lP1 = lP2;
                          lPrevTrkPt = lTrkpt;
                        }

                        // Called once per segment while the lock is held. It reads and updates
                        // tTrackDistanceBreak, so segments must be processed in order.
                        PlotMarkersOnTrack(aGraphicsDevice, lTrack, lTrackSeg, aScreenPixelRect, aSpriteBatch, aZoom);

                        foreach (Waypoint lTrkpt in lTrackSeg.TrackPoints)
                        {
                          if (ShouldHighlight(lTrkpt))
                          {
                            _selected.Add(lTrkpt);
                          }
                          else
                          {
                            DrawWaypoint(aGraphicsDevice, aScreenPixelRect, aSpriteBatch, aZoom, lTrkpt, StaticSettings.DefaultTkIcon);
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }

          lock (lGpx.Waypoints)
          {
            // Standalone waypoints are shown only when the first WaypointsNode entry is marked
            // ShowOnMap.
            if (lGpx.Waypoints != null && lGpx.Waypoints.Any() && lGpx.WaypointsNode[0].ShowOnMap)
            {
              foreach (Waypoint lWp in lGpx.Waypoints)
              {
                if (ShouldHighlight(lWp))
                {
                  _selected.Add(lWp);
                }
                else
                {
                  DrawWaypoint(aGraphicsDevice, aScreenPixelRect, aSpriteBatch, aZoom, lWp, StaticSettings.DefaultWpIcon);
                }
              }
            }
          }

          // Deferred points are redrawn with the waypoint default icon whatever their origin, then
          // given their highlight.
          foreach (Waypoint wp in _selected)
          {
            PointF p = aScreenPixelRect.PixelPointToPointF(wp.PixelPoint(aScreenPixelRect.pixelRect._MapTypeZoomID));
            DrawWaypoint(aGraphicsDevice, aScreenPixelRect, aSpriteBatch, aZoom, wp, StaticSettings.DefaultWpIcon);

            HighlightPoint(aGraphicsDevice, aSpriteBatch, wp, p, aZoom);
          }
        }
      }
    }
    
    /// <summary>
    /// Places tick and/or arrow markers at fixed distances along a segment, working from each
    /// point's TotalDistance. The spacing carries over from earlier segments through
    /// tTrackDistanceBreak.
    /// </summary>
    private static void PlotMarkersOnTrack(GraphicsDevice aGraphicsDevice, Track aTrack, trkseg aSeg, ScreenPixelRect aScreenPixelRect, SpriteBatch aSpriteBatch, double aZoom)
    {
      //We want to: PlotMarkersAtDistanceIntervals
      DirtyCollection<Waypoint> trackPoints = aSeg.TrackPoints;

      if (trackPoints == null || trackPoints.Count < 1)
      {
        return;
      }

      // Spacing comes from the MarkersDistance setting converted by DisplayStrings.MiOrKminMetres.
      // In show-only-one mode the spacing becomes half the track's distance, so the first marker
      // falls at the track's midpoint.
      double lDistanceBetween = DisplayStrings.MiOrKminMetres(StaticSettings.MarkersDistance);
      if (StaticSettings.MarkersShowOnlyOne)
      {
        lDistanceBetween = aTrack.Distance / 2;
      }

      // A break near zero means this is the first segment after a reset, so the first marker is
      // placed one spacing in. A carried-over break is kept as it is.
      if (Math.Abs(tTrackDistanceBreak) < 0.01)
      {
        tTrackDistanceBreak += lDistanceBetween;
      }

      Waypoint wp1 = null;
      double fwdaz = 0;
      double finalBearing = 0;

      // Iterates a snapshot of the points. The while loop lets one long leg receive several
      // markers, and wp1 being null skips the first point, which has no leg before it.
      foreach (Waypoint wp2 in trackPoints.ToList())
      {
        //See if we have reached the next target marker point
        while (wp2.TotalDistance > tTrackDistanceBreak && wp1 != null)
        {
          //Plot the marker
          Waypoint lWp2 = wp2;
          System.Drawing.Color lLineColor = GetTrackColor(aTrack, aSeg, wp1, lWp2);
          int lLineWidth = StaticSettings.ScaleDataOnMap ? (int)(lWp2.LineStyle.LineWidth * aZoom) : lWp2.LineStyle.LineWidth;

          // distToGo is how far past wp1 the marker lies along this leg. Example: wp1 at 1800 m,
          // break at 2000 m gives 200 m.
          double distToGo = tTrackDistanceBreak - wp1.TotalDistance;

          // The final bearing returned for wp1 to wp2 is used as the heading from wp1 to project
          // the marker's geographic position distToGo metres along.
          Vincenty.vincentyFormula((double)wp1.lat, (double)wp1.lon, (double)lWp2.lat, (double)lWp2.lon, ref fwdaz, ref finalBearing);
          GP gp = Vincenty.destinationPointByVincenty((double)wp1.lat, (double)wp1.lon, finalBearing, distToGo);

          PointF pGP = aScreenPixelRect.GpToPointF(gp);
          PointF p1 = aScreenPixelRect.PixelPointToPointF(wp1.PixelPoint(aScreenPixelRect.pixelRect._MapTypeZoomID));
          PointF p2 = aScreenPixelRect.PixelPointToPointF(lWp2.PixelPoint(aScreenPixelRect.pixelRect._MapTypeZoomID));

          // The leg's direction on screen sets the marker's orientation. A zero-length leg on
          // screen makes lDist zero.
          double lX = p2.X - p1.X;
          double lY = p2.Y - p1.Y;
          double lDist = Math.Sqrt((lX * lX) + (lY * lY));

          // These values form a perpendicular offset of three line widths. Example: a horizontal
          // leg (lX=100, lY=0) with width 2 gives shiftX=0 and shiftY=6, so the tick runs
          // vertically from y+6 to y-6.
          double shiftX = (lY / lDist) * lLineWidth * 3;
          double shiftY = (lX / lDist) * lLineWidth * 3;

          if (lWp2.LineStyle.MarkersTick)
          {
            int x1 = (int)(pGP.X - shiftX);
            int y1 = (int)(pGP.Y + shiftY);
            int x2 = (int)(pGP.X + shiftX);
            int y2 = (int)(pGP.Y - shiftY);

            XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, lLineColor, lLineWidth, x1, y1, x2, y2, 0.5f);
          }

          if (lWp2.LineStyle.MarkersArrow)
          {
            // The arrow base is set back two offsets against the leg direction. With the same
            // horizontal example, both strokes end at x-12 (at y+6 and y-6), so the arrowhead
            // points towards wp2.
            double arrowFrom = pGP.X - shiftY * 2;
            double arrowTop = pGP.Y - shiftX * 2;

            int x1 = (int) (arrowFrom - shiftX);
            int y1 = (int) (arrowTop + shiftY);
            XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, lLineColor, lLineWidth, pGP.X, pGP.Y, x1, y1, 0.5f);

            x1 = (int)(arrowFrom + shiftX);
            y1 = (int)(arrowTop - shiftY);
            XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, lLineColor, lLineWidth, pGP.X, pGP.Y, x1, y1, 0.5f);
          }

          // Moving the break on by one spacing lets the while loop test whether another marker
          // still falls before wp2.
          tTrackDistanceBreak += lDistanceBetween;
        }
        wp1 = wp2;
      }

      //Set up the trackDistanceBreak for the next track section or track
      tTrackDistanceBreak -= aSeg.Distance;
    }

    /// <summary>
    /// Uses the same marker placement as PlotMarkersOnTrack, but the break is local and starts at
    /// one spacing on every call, so each route's markers are independent.
    /// </summary>
    private static void PlotMarkersOnRoute(GraphicsDevice aGraphicsDevice, Route aRoute, ScreenPixelRect aScreenPixelRect, SpriteBatch aSpriteBatch, double aZoom)
    {
      DirtyCollection<Waypoint> routePoints = aRoute.RoutePoints;

      if (routePoints == null || routePoints.Count < 1)
      {
        return;
      }

      double lDistanceBetween = DisplayStrings.MiOrKminMetres(StaticSettings.MarkersDistance);
      if (StaticSettings.MarkersShowOnlyOne)
      {
        lDistanceBetween = aRoute.Distance / 2;
      }

      double distanceBreak = lDistanceBetween;
      Waypoint wp1 = null;
      double fwdaz = 0;
      double finalBearing = 0;

      foreach (Waypoint wp2 in routePoints.ToList())
      {
        //See if we have reached the next target marker point
        while (wp2.TotalDistance > distanceBreak && wp1 != null)
        {
          //Plot the marker
          Waypoint lWp2 = wp2;
          System.Drawing.Color lLineColor = GetRouteColor(aRoute, wp1, lWp2);
          int lLineWidth = StaticSettings.ScaleDataOnMap ? (int)(lWp2.LineStyle.LineWidth * aZoom) : lWp2.LineStyle.LineWidth;

          double distToGo = distanceBreak - wp1.TotalDistance;

          Vincenty.vincentyFormula((double)wp1.lat, (double)wp1.lon, (double)lWp2.lat, (double)lWp2.lon, ref fwdaz, ref finalBearing);
          GP gp = Vincenty.destinationPointByVincenty((double)wp1.lat, (double)wp1.lon, finalBearing, distToGo);

          PointF pGP = aScreenPixelRect.GpToPointF(gp);
          PointF p1 = aScreenPixelRect.PixelPointToPointF(wp1.PixelPoint(aScreenPixelRect.pixelRect._MapTypeZoomID));
          PointF p2 = aScreenPixelRect.PixelPointToPointF(lWp2.PixelPoint(aScreenPixelRect.pixelRect._MapTypeZoomID));

          double lX = p2.X - p1.X;
          double lY = p2.Y - p1.Y;
          double lDist = Math.Sqrt((lX * lX) + (lY * lY));

          double shiftX = (lY / lDist) * lLineWidth * 3;
          double shiftY = (lX / lDist) * lLineWidth * 3;

          if (lWp2.LineStyle.MarkersTick)
          {
            int x1 = (int)(pGP.X - shiftX);
            int y1 = (int)(pGP.Y + shiftY);
            int x2 = (int)(pGP.X + shiftX);
            int y2 = (int)(pGP.Y - shiftY);

            XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, lLineColor, lLineWidth, x1, y1, x2, y2, 0.5f);
          }

          if (lWp2.LineStyle.MarkersArrow)
          {
            double arrowFrom = pGP.X - shiftY * 2;
            double arrowTop = pGP.Y - shiftX * 2;

            int x1 = (int)(arrowFrom - shiftX);
            int y1 = (int) (arrowTop + shiftY);
            XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, lLineColor, lLineWidth, pGP.X, pGP.Y, x1, y1, 0.5f);

            x1 = (int)(arrowFrom + shiftX);
            y1 = (int)(arrowTop - shiftY);
            XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, lLineColor, lLineWidth, pGP.X, pGP.Y, x1, y1, 0.5f);
          }

          distanceBreak += lDistanceBetween;
        }
        wp1 = wp2;
      }
    }
    
    /// <summary>
    /// Draws the point's icon centred in a square of its scaled size, then stacks its name, comment
    /// and description to the right of the icon. Any exception is swallowed, so a failed waypoint
    /// draws nothing further.
    /// </summary>
    private static void DrawWaypoint(GraphicsDevice aGraphicsDevice, ScreenPixelRect aScreenPixelRect, SpriteBatch aSpriteBatch, double aZoom, Waypoint wp, string aDefaultIcon)
    {
      try
      {
        PointF p = aScreenPixelRect.PixelPointToPointF(wp.PixelPoint(aScreenPixelRect.pixelRect._MapTypeZoomID));
        if (wp.WpStyle.ShowIcon)
        {
          int lIconSizeHalf = wp.WpStyle.ScaledSizeHalf(aZoom);
          int lDotsize = wp.WpStyle.ScaledSize(aZoom);

          Rectangle lR = new Rectangle((int)p.X - lIconSizeHalf, (int)p.Y -lIconSizeHalf, lDotsize, lDotsize);
          if (!string.IsNullOrEmpty(wp.sym))
          {
            // The symbol's texture is looked up with aDefaultIcon passed as the fallback. A null
            // result skips the icon but still allows labels to be drawn.
            Texture2D d = IconManager.GetIconTexture2D(aGraphicsDevice, wp.sym, aDefaultIcon);
            if (d != null)
            {
              Rectangle iconRectangle = new Rectangle(0, 0, d.Width, d.Height);
              // Selected icons get layer depth 0.1 instead of 0.2, so they can sort in front when
              // the batch sorts by depth.
              float z = wp.IsSelected ? 0.1f : 0.2f;
              aSpriteBatch.Draw(d, lR, iconRectangle, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, z);
            }
          }
        }

        if (!wp.WpStyle.ShowName && !wp.WpStyle.ShowComment && !wp.WpStyle.ShowDescription)
        {
          return;
        }

        // The cached font is reused while consecutive waypoints share a font name and size. If the
        // lookup returns null, no labels are drawn.
        if (_font == null || wp.WpStyle.FontSize != _fontSize || wp.WpStyle.Font != _fontName)
        {
          _font = StaticGraphics.GetFont(wp.WpStyle.Font, wp.WpStyle.FontSize);
          _fontSize = wp.WpStyle.FontSize;
          _fontName = wp.WpStyle.Font;
        }

        if (_font == null)
        {
          return;
        }

        //See if we need to apply scaling
        int lDotSizeHalf = wp.WpStyle.ScaledSizeHalf(aZoom);
        float lScaledRatio = StaticSettings.ScaleDataOnMap ? (float)aZoom : 1; // cast and store
        Vector2 lScale = new Vector2(lScaledRatio, lScaledRatio);
        float lFinalY = 0;

        // Labels stack downwards from the point's own y. Example: point (100,50), half size 8,
        // name height 14 at scale 1: name at (108,50), comment at (108,64), description below
        // that.
        if (wp.WpStyle.ShowName && !String.IsNullOrEmpty(wp.name))
        {
          Vector2 stringSizeName = _font.MeasureString(wp.name);
          //Scale the size if we need to
          stringSizeName.X = (int)(stringSizeName.X * lScale.X);
          stringSizeName.Y = (int)(stringSizeName.Y * lScale.Y);

          Vector2 p3Name = new Vector2(p.X + lDotSizeHalf, p.Y);
          lFinalY = p3Name.Y + stringSizeName.Y;

          // The background is the single-pixel texture drawn through a source rectangle the size
          // of the scaled text.
          if (wp.WpStyle.BackgroundUse)
          {
            aSpriteBatch.Draw(MapViewHelper.Pixel, p3Name, new Rectangle(0, 0, (int)stringSizeName.X, (int)stringSizeName.Y), wp.WpStyle.BackgroundColor());
          }

          aSpriteBatch.DrawString(_font, wp.name, p3Name, wp.WpStyle.TextColor(), 0.0f, Vector2.Zero, lScale, SpriteEffects.None, 0.0f);
        }

        if (wp.WpStyle.ShowComment && !String.IsNullOrEmpty(wp.cmt))
        {
          Vector2 stringSizeCmt = _font.MeasureString(wp.cmt);
          //Scale the size if we need to
          stringSizeCmt.X = (int)(stringSizeCmt.X * lScale.X);
          stringSizeCmt.Y = (int)(stringSizeCmt.Y * lScale.Y);

          // An lFinalY under 0.1 is read as "nothing drawn above yet", so this label starts at the
          // point's own y.
          lFinalY = Math.Abs(lFinalY) < 0.1 ? p.Y : lFinalY;

          Vector2 p3Cmt = new Vector2(p.X + lDotSizeHalf, lFinalY);
          lFinalY = p3Cmt.Y + stringSizeCmt.Y;

          if (wp.WpStyle.BackgroundUse)
          {
            aSpriteBatch.Draw(MapViewHelper.Pixel, p3Cmt, new Rectangle(0, 0, (int)stringSizeCmt.X, (int)stringSizeCmt.Y), wp.WpStyle.BackgroundColor());
          }

          aSpriteBatch.DrawString(_font, wp.cmt, p3Cmt, wp.WpStyle.TextColor(), 0.0f, Vector2.Zero, lScale, SpriteEffects.None, 0.0f);
        }

        if (wp.WpStyle.ShowDescription && !String.IsNullOrEmpty(wp.desc))
        {
          Vector2 stringSizeCmt = _font.MeasureString(wp.desc);
          //Scale the size if we need to
          stringSizeCmt.X = (int)(stringSizeCmt.X * lScale.X);
          stringSizeCmt.Y = (int)(stringSizeCmt.Y * lScale.Y);

          lFinalY = Math.Abs(lFinalY) < 0.1 ? p.Y : lFinalY;

          Vector2 p3Cmt = new Vector2(p.X + lDotSizeHalf, lFinalY);

          if (wp.WpStyle.BackgroundUse)
          {
            aSpriteBatch.Draw(MapViewHelper.Pixel, p3Cmt, new Rectangle(0, 0, (int)stringSizeCmt.X, (int)stringSizeCmt.Y), wp.WpStyle.BackgroundColor());
          }
          aSpriteBatch.DrawString(_font, wp.desc, p3Cmt, wp.WpStyle.TextColor(), 0.0f, Vector2.Zero, lScale, SpriteEffects.None, 0.0f);
        }
      }
      catch (Exception)
      {
        // we are in a thread so can not report back...
      }
    }
    
    /// <summary>
    /// True when this point's Id matches the moving waypoint while editing is allowed and the edit
    /// colour is enabled, or when the point is hovered or selected.
    /// </summary>
    private static bool ShouldHighlight(Waypoint wp)
    {
      if (((StaticData.AllowEdit) && (StaticData.MovingWaypoint != null)
        && (StaticData.MovingWaypoint.Id == wp.Id)) && StaticSettings.EditUse)
      {
        return true;
      }
      return (((wp.MouseOver)) || (wp.IsSelected));
    }

    /// <summary>
    /// Picks the highlight colour in this order: edit colour for the moving waypoint, then primary
    /// hover, then secondary hover, then selected for a hovered point, then selected. A point that
    /// is hovered but not selected, with both hover colours off, gets no highlight.
    /// </summary>
    private static void HighlightPoint(GraphicsDevice aGraphicsDevice, SpriteBatch aSpriteBatch, Waypoint wp, PointF tP1, double aZoom)
    {
      if (((StaticData.AllowEdit) && (StaticData.MovingWaypoint != null)
        && (StaticData.MovingWaypoint.Id == wp.Id)) && StaticSettings.EditUse)
      {
        HighlightWaypoint(aGraphicsDevice, aSpriteBatch, tP1, wp, StaticSettings.EditColor, aZoom);
      }
      else if (wp.MouseOver)
      {
        if (StaticSettings.PrimaryHoverUse)
        {
          HighlightWaypoint(aGraphicsDevice, aSpriteBatch, tP1, wp, StaticSettings.PrimaryHoverColor, aZoom);
        }
        else if (StaticSettings.SecondaryHoverUse)
        {
          HighlightWaypoint(aGraphicsDevice, aSpriteBatch, tP1, wp, StaticSettings.SecondaryHoverColor, aZoom);
        }
        else if (wp.IsSelected)
        {
          HighlightWaypoint(aGraphicsDevice, aSpriteBatch, tP1, wp, StaticSettings.SelectedColor, aZoom);
        }
      }
      else if (wp.IsSelected)
      {
        HighlightWaypoint(aGraphicsDevice, aSpriteBatch, tP1, wp, StaticSettings.SelectedColor, aZoom);
      }
    }

    /// <summary>
    /// Requests a 1 km grid for the visible pixel rectangle. Boundary points are used in pairs as
    /// line ends, and each number list must hold more than one entry to be drawn.
    /// </summary>
    public static void GridLinesNumbers(GraphicsDevice aGraphicsDevice, ScreenPixelRect aScreenPixelRect, SpriteBatch aSpriteBatch, SpriteFont aArialFont)
    {
      if (StaticSettings.GridNumbers || StaticSettings.GridLines)
      {
        List<PixelPoint> pixelBoundaryPoints;
        List<Tuple<PixelPoint, string>> pixelNumberPointText, pixelNumberPointText2;

        Grid.GetGrid(aScreenPixelRect.pixelRect, new GD(1, GDDistanceUnit.Km), out pixelBoundaryPoints,
          out pixelNumberPointText, out pixelNumberPointText2);

        if (StaticSettings.GridLines && pixelBoundaryPoints.Any() && pixelBoundaryPoints.Count > 1)
        {
          for (int i = 0; i < pixelBoundaryPoints.Count; i = i + 2)
          {
            PointF p1 = aScreenPixelRect.PixelPointToPointF(pixelBoundaryPoints[i]);
            PointF p2 = aScreenPixelRect.PixelPointToPointF(pixelBoundaryPoints[i + 1]);

            XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, System.Drawing.Color.DarkSlateGray, 3, p1.X, p1.Y, p2.X,
              p2.Y, 0.4f);
          }
        }

        // The text scale is Scale with 50 pixels and 0.35 multiplied by four. Outside licence-text
        // mode this is 0.4×4 = 1.6.
        Vector2 scale = Scale(aScreenPixelRect, 50, 0.35);
        scale.X = scale.X*4;
        scale.Y = scale.Y*4;

        if (StaticSettings.GridNumbers && pixelNumberPointText.Any() && pixelNumberPointText.Count > 1)
        {
          foreach (Tuple<PixelPoint, string> t in pixelNumberPointText)
          {
            PointF p = aScreenPixelRect.PixelPointToPointF(t.Item1);
            // Labels are measured with three padding characters appended, so they are offset
            // slightly more than their own width.
            Vector2 stringSizeResult = aArialFont.MeasureString(t.Item2 + "...");

            // Numbers in the first list are centred horizontally over their point and lifted one
            // and a half scaled text heights above it.
            Vector2 pResult = new Vector2(p.X - (scale.X/2*stringSizeResult.X), p.Y - (scale.Y*1.5f*stringSizeResult.Y));

            aSpriteBatch.DrawString(aArialFont, " " + t.Item2, pResult, Color.Black, 0.0f, Vector2.Zero, scale,
              SpriteEffects.None, 0.0f);
          }
        }

        if (StaticSettings.GridNumbers && pixelNumberPointText2.Any() && pixelNumberPointText2.Count > 1)
        {
          foreach (Tuple<PixelPoint, string> t in pixelNumberPointText2)
          {
            PointF p = aScreenPixelRect.PixelPointToPointF(t.Item1);
            Vector2 stringSizeResult2 = aArialFont.MeasureString(t.Item2 + "...");

            // Numbers in the second list sit one scaled text width to the left of their point and
            // are centred vertically on it.
            Vector2 pResult2 = new Vector2(p.X - (scale.X*stringSizeResult2.X), p.Y - (scale.Y/2*stringSizeResult2.Y));

            aSpriteBatch.DrawString(aArialFont, " " + t.Item2, pResult2, Color.Black, 0.0f, Vector2.Zero, scale,
              SpriteEffects.None, 0.0f);
          }
        }
      }
    }

    /// <summary>
    /// Returns a fixed 0.4 on both axes unless StaticData.LicenseText is set. In that case each
    /// axis is the screen size divided by the printable paper size, then by 100, then by pixels,
    /// times cm.
    /// </summary>
    public static Vector2 Scale(ScreenPixelRect aScreenPixelRect, int pixels = 50, double cm = 1)
    {
      //set the circle size to reference to paper size
      //Around a 1cm sized dot compared to the map
      double yScale = 0.4;
      double xScale = 0.4;

      if (StaticData.LicenseText)
      {
        yScale = ((aScreenPixelRect.Size.Height)/StaticData.PrintablePaperSizeH)/100/pixels*cm;
        xScale = ((aScreenPixelRect.Size.Width)/StaticData.PrintablePaperSizeW)/100/pixels*cm;
      }

      Vector2 scale = new Vector2((float) xScale, (float) yScale);
      return scale;
    }

    /// <summary>
    /// Builds an x by y texture filled entirely with white.
    /// </summary>
    private static Texture2D Rectangle(GraphicsDevice aGraphicsDevice, int x, int y)
    {
      Texture2D lTexture = new Texture2D(aGraphicsDevice, x, y);

      Color[] data = new Color[x * y];
      for (int pixel = 0; pixel < data.Length; pixel++)
      {
        data[pixel] = Color.White;
      }

      lTexture.SetData(data);
      return lTexture;
    }

    /// <summary>
    /// Outlines each print box by joining its four corners in order: bottom-left, bottom-right,
    /// top-right, top-left, then back to the start.
    /// </summary>
    public static void DrawPrintBoxes(GraphicsDevice aGraphicsDevice, bool aShowPrintBoxes, ScreenPixelRect aScreenPixelRect, SpriteBatch aSpriteBatch, SpriteFont aArialFont)
    {
      if (CorePrintWindow.Instantiated() && aShowPrintBoxes && CorePrintWindow.PrintBoxes() != null)
      {
        foreach (PixelRect t in CorePrintWindow.PrintBoxes())
        {
          PointF p1 = aScreenPixelRect.PixelPointToPointF(t.BL);
          PointF p2 = aScreenPixelRect.PixelPointToPointF(t.BR);
          PointF p3 = aScreenPixelRect.PixelPointToPointF(t.TL);
          PointF p4 = aScreenPixelRect.PixelPointToPointF(t.TR);

          XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, System.Drawing.Color.Black, 3, p1, p2, 0.1f);
          XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, System.Drawing.Color.Black, 3, p2, p4, 0.1f);
          XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, System.Drawing.Color.Black, 3, p4, p3, 0.1f);
          XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, System.Drawing.Color.Black, 3, p3, p1, 0.1f);
        }
      }
    }

    public static void AddLicenseText(GraphicsDevice aGraphicsDevice, SpriteBatch aSpriteBatch, ScreenPixelRect aScreenPixelRect)
    {
      // Zoom IDs below 1 skip the logo and all text.
      if (aScreenPixelRect.pixelRect._MapTypeZoomID < 1)
      {
        return; // skip this function
      }

      try
      {
        // The logo texture is built from the stored image bytes on every call. It is scaled by
        // Scale with the logo's own height as the pixel count and drawn flush against the
        // bottom-left corner.
        Texture2D tLogoTexture = Texture2D.FromStream(aGraphicsDevice, new System.IO.MemoryStream(StaticData.PrintLogo));
        Vector2 scaleLogo = Scale(aScreenPixelRect, tLogoTexture.Height, 0.75);

        int xScaledLogo = (int)(scaleLogo.X * tLogoTexture.Width);
        int yScaledLogo = (int)(scaleLogo.Y * tLogoTexture.Height);

        // define rectangle to receive draw
        Rectangle tLogoRectangle = new Rectangle(0, aScreenPixelRect.Size.Height - yScaledLogo, xScaledLogo, yScaledLogo);

        aSpriteBatch.Draw(tLogoTexture, tLogoRectangle, Color.White);

        //Add the license text
        System.Text.StringBuilder tStrBuilderLogo = new System.Text.StringBuilder(StaticData.PrintLogoText);
        Vector2 stringSizeLogo = StaticGraphics.ArialP12.MeasureString(StaticData.PrintLogoText + "."); // add some space

        // The logo text uses twice the logo scale. It sits to the right of the logo, against the
        // bottom edge, on a white background sized to the scaled text.
        scaleLogo.X = scaleLogo.X * 2;
        scaleLogo.Y = scaleLogo.Y * 2;

        //Scale the image size if we need to
        stringSizeLogo.X = (int) (stringSizeLogo.X*scaleLogo.X);
        stringSizeLogo.Y = (int) (stringSizeLogo.Y*scaleLogo.Y);

        Vector2 p3Logo = new Vector2(xScaledLogo, aScreenPixelRect.Size.Height - stringSizeLogo.Y);

        //Draw Background
        aSpriteBatch.Draw(MapViewHelper.Pixel, p3Logo, new Rectangle(0, 0, (int)stringSizeLogo.X, (int)stringSizeLogo.Y), Color.White);
        //Draw Text
        aSpriteBatch.DrawString(StaticGraphics.ArialP12, tStrBuilderLogo, p3Logo, Color.Black, 0.0f, Vector2.Zero, scaleLogo, SpriteEffects.None, 0.0f);

        // A header naming the grid of the visible area is drawn at the top-left on a white box, at
        // the same doubled scale. Failures anywhere in this method are swallowed.
        string grid = Grid.GetGridText(aScreenPixelRect.pixelRect);
        System.Text.StringBuilder tStrBuilder=new System.Text.StringBuilder("OMN - www.mapmaker.example " + grid);
        Vector2 stringSize = StaticGraphics.ArialP16.MeasureString(tStrBuilder + ".");

        //Scale the circle size if we need to
        stringSize.X = (int)(stringSize.X * scaleLogo.X);
        stringSize.Y = (int)(stringSize.Y * scaleLogo.Y);

        //Draw Background
        aSpriteBatch.Draw(MapViewHelper.Pixel, Vector2.Zero, new Rectangle(0, 0, (int)stringSize.X, (int)stringSize.Y), Color.White);

        //Draw Text
        aSpriteBatch.DrawString(StaticGraphics.ArialP16, tStrBuilder, Vector2.Zero, Color.Black, 0.0f, Vector2.Zero, scaleLogo, SpriteEffects.None, 0.0f);
      }
      catch (Exception)
      {
        // we are in a thread so can not report back...
      }
    }

    /// <summary>
    /// Builds the GPS marker texture from the icon settings on each call. It is centred on aPt
    /// using half the unscaled icon size.
    /// </summary>
    public static void DrawFilledCircle(SpriteBatch aSpriteBatch, PointF aPt)
    {
      Microsoft.Xna.Framework.Color lFill = XnaDrawer.MakeColor(StaticSettings.GpsIconC);   
      Microsoft.Xna.Framework.Color ring= XnaDrawer.MakeColor(StaticSettings.GpsIconR);

      Texture2D tRing = MapViewHelper.GpsMarker(StaticGraphics.GraphicsDevice,StaticSettings.GpsIconSize, StaticSettings.GpsIconRThickness, lFill, ring);
      int lDotSize = StaticSettings.GpsIconSize / 2;
      aSpriteBatch.Draw(tRing, new Vector2(aPt.X - lDotSize, aPt.Y - lDotSize));
    }

    /// <summary>
    /// Draws nothing without a find-place result. Otherwise the circle texture is drawn tinted red,
    /// with its top-left corner at the result's screen position.
    /// </summary>
    public static void DrawFindPlaceCircle(SpriteBatch aSpriteBatch, ScreenPixelRect aScreenPixelRect)
    {
      if (StaticData.FindPlaceResult == null)
      {
        return;
      }

      PointF p1=aScreenPixelRect.GpToPointF(StaticData.FindPlaceResult);

      aSpriteBatch.Draw(MapViewHelper.CircleTexture2D, new Vector2(p1.X, p1.Y), Color.Red);
    }
    
    /// <summary>
    /// Draws the last known GPS fix, or nothing when there is no fix or no grid point.
    /// </summary>
    public static void DrawGPSLocationCircle(GraphicsDevice aGraphicsDevice, SpriteBatch aSpriteBatch, ScreenPixelRect aScreenPixelRect, double aZoom)
    {
      if (StaticData.LastLocation == null || StaticData.LastLocation.GridPoint == null)
      {
        return;
      }

      try
      {

      int dotDia = StaticSettings.GpsIconSize; // use setting

      if (StaticData.LastLocation == null || StaticData.LastLocation.GridPoint == null)
      {
        return;
      }
      PointF p1 = aScreenPixelRect.GpToPointF(StaticData.LastLocation.GridPoint);

      // Example: size 20 with zoom 1.5 and scaling on gives 30, so lR is 30 pixels square starting
      // 15 pixels up and left of the fix.
      int ldotScaled = StaticSettings.ScaleDataOnMap ? (int) (dotDia*aZoom) : dotDia;
      int lDotSize = (int) (ldotScaled/2d);

      Rectangle lR = new Rectangle((int)p1.X - lDotSize, (int)p1.Y - lDotSize, ldotScaled, ldotScaled);
      // In icon mode the configured icon is looked up with no fallback name. If none is found, a
      // red filled circle is drawn with its top-left corner at the fix instead of being centred.
      if (StaticSettings.GpsUseIcon)
      {
        string dd = StaticSettings.GpsIcon;
        bool tDraw = false;
        Texture2D d = null;
        if (!string.IsNullOrEmpty(dd))
        {
          d = IconManager.GetIconTexture2D(aGraphicsDevice, dd, "");
          if (d != null)
          {
            tDraw = true;
          }
        }
        if (tDraw)
        {
          Rectangle iconRectangle = new Rectangle(0, 0, d.Width, d.Height);
          float z = 0.1f;
          aSpriteBatch.Draw(d, lR, iconRectangle, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, z);
        }
        else
        {
          aSpriteBatch.Draw(MapViewHelper.CircleFilledTexture2D, new Vector2(p1.X, p1.Y), Color.Red);
        }
      }
      else
      {
        Microsoft.Xna.Framework.Color lFill = XnaDrawer.MakeColor(StaticSettings.GpsIconC);
        Microsoft.Xna.Framework.Color ring = XnaDrawer.MakeColor(StaticSettings.GpsIconR);

        // The marker texture is built at the unscaled icon size and stretched into lR, so with
        // scaling on it grows with the zoom.
        Texture2D tRing = MapViewHelper.GpsMarker(StaticGraphics.GraphicsDevice, StaticSettings.GpsIconSize, StaticSettings.GpsIconRThickness, lFill, ring);
        Rectangle iconRectangle = new Rectangle(0, 0, tRing.Width, tRing.Height);
        float z = 0.1f;
        aSpriteBatch.Draw(tRing, lR, iconRectangle, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, z);
      }
      }
      catch (Exception e)
      {
        // Exceptions are written to the console instead of being rethrown.
        Console.WriteLine(e);
      }
    }
  }
}
