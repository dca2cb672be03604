/*
 * Draws an elevation profile of the hovered or last selected route, track or track segment in a
 * panel along the bottom of the map view. Draw picks the item each frame. When the item's id
 * changes, or its length moves by more than a metre with at least a second since the last start,
 * Draw copies the item's points, distance and peak height into the _Calc fields and starts a
 * BackgroundWorker. bw_DoWork turns these into one screen Y per pixel column, and
 * bw_RunWorkerCompleted copies the results into the display fields that DrawProfile reads.
 * Initialize must run before Draw to create the fill texture and attach the worker handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OMN2;
using OMN2.Map;
using OMN2.Utils;
using OMN2.Grids.Height;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2Core.GPX;
using OMN2Core.Grids;
using BRATAVIA.Shared.ViewModels;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;


namespace BRATAVIA.Shared
{
    public class RouteProfile
    {
        public RouteProfile()
            : base() { }

        /// <summary>
        /// One-pixel white texture created in Initialize and stretched over the whole panel as its
        /// background.
        /// </summary>
        private Texture2D _whiteRectangle;
        private BackgroundWorker tBackgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Set only when a calculation completes with route data; until then, and after a
        /// completion with no data, DrawProfile draws nothing.
        /// </summary>
        private bool _canDraw;
        /// <summary>
        /// True from the start of a worker run until its completion handler; meanwhile Draw neither
        /// starts another run nor draws the profile.
        /// </summary>
        private bool _calculating;
        /// <summary>
        /// The _Calc fields are filled on the main thread before RunWorkerAsync and read or written
        /// by bw_DoWork; they reach the display fields below only in bw_RunWorkerCompleted.
        /// _CalcHeights holds one screen Y per column of the plotting area.
        /// </summary>
        private int[] _CalcHeights;
        private double _CalcSampleX = 1;
        private double _CalcScaleY = 1; //metres per pixel for the height
        private double _CalcScaleX = 1; //metres per pixel for the length
        private double _CalcDistance;
        private double _CalcMaxHeight;

        /// <summary>
        /// Display copies read by DrawProfile. _Heights starts with one entry, so DrawProfile's
        /// length check skips drawing until the first calculation completes.
        /// </summary>
        private int[] _Heights = new int[1];
        private double _ScaleY = 1; //metres per pixel for the height
        private double _ScaleX = 1; //metres per pixel for the length
        private double _Distance;
        private double _MaxHeight;
        /// <summary>
        /// Set at the start of DrawProfile for ProfileY and FullRectY; they hold the top and height
        /// of the plotting area and of the whole panel.
        /// </summary>
        private int _yProfileCorrection;
        private int _yProfileHeightCorrection;
        private int _yFullRectCorrection;
        private int _yFullRectHeightCorrection;

        /// <summary>
        /// _id is the item chosen in the current Draw; _tLastId is the item of the last started
        /// calculation. Their different starting values make the first Draw recalculate, and Draw
        /// resets _tLastId to -1 when the panel rectangle changes.
        /// </summary>
        private int _id = -2;
        private int _tLastId = -1;
        /// <summary>
        /// Distance of the last completed calculation, compared in Draw to notice an item whose
        /// length has changed.
        /// </summary>
        private double _tLastDistance=-1;
        /// <summary>
        /// UTC time of the last started calculation, used to allow length-change recalculations at
        /// most once per second.
        /// </summary>
        private DateTime _lastUpdate;
        /// <summary>
        /// _ProfileRect is the plotting area used for drawing; _CalcProfileRect is the one the
        /// worker computes against.
        /// </summary>
        private Microsoft.Xna.Framework.Rectangle _ProfileRect;
        private Microsoft.Xna.Framework.Rectangle _CalcProfileRect;

        /// <summary>
        /// Source points of the current profile: a route or single track segment uses _Waypoints
        /// with _trksegs null, a whole track uses _trksegs with _Waypoints null.
        /// </summary>
        private OMN2Core.Utils.DirtyCollection<OMN2.Map.Waypoint> _Waypoints;
        private OMN2Core.Utils.DirtyCollection<OMN2.Map.trkseg> _trksegs;
        
        /// <summary>
        /// Pixel margins between the panel edge and the plotting area, also used to place the axis
        /// labels.
        /// </summary>
        private const int spacing = 50;
        private const int padding=10;

        public void Initialize()
        {
            _whiteRectangle = new Texture2D(StaticGraphics.GraphicsDevice, 1, 1);
            _whiteRectangle.SetData(new Color[] { Color.White });
            tBackgroundWorker.DoWork += new DoWorkEventHandler(bw_DoWork);
            tBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
        }

        /// <summary>
        /// Publishes a finished calculation. With no route data or a distance under a millimetre it
        /// clears _canDraw and _calculating and keeps the old display values. Otherwise it clones
        /// the heights into _Heights, copies the rectangle, scales, distance and peak, records the
        /// distance for Draw's change test, and requests a repaint.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _canDraw = false;
            if ((_Waypoints == null && _trksegs==null) || _CalcDistance<0.001)
            {
                _calculating = false;
                return;
            }
            if (_CalcHeights != null)
            {
                _Heights = (int[])_CalcHeights.Clone();
            }
            _ProfileRect = new Rectangle(_CalcProfileRect.X, _CalcProfileRect.Y, _CalcProfileRect.Width, _CalcProfileRect.Height);
            _ScaleY = _CalcScaleY;
            _ScaleX = _CalcScaleX;
            _Distance = _CalcDistance;
            _MaxHeight = _CalcMaxHeight;
            _tLastDistance = _CalcDistance;
            _canDraw = true;
            _calculating = false;
            StaticData.ForceRepaint = true;
        }

        /// <summary>
        /// Runs on the worker thread and converts the selected item into one screen Y per pixel
        /// column of _CalcProfileRect; it returns without touching the arrays when there is nothing
        /// to sample.
        /// </summary>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            if ((_Waypoints == null && _trksegs==null ) || _CalcDistance < 0.001)
            {
                return;
            }
            // So a route whose peak is 40 m is drawn against a 101 m full height.
            _CalcMaxHeight = Math.Max(101, _CalcMaxHeight); //avoid the rare chance of a division by zero when the height is zero
            // Metres per pixel column, used both for sampling and as the horizontal scale.
            // Example: 6,000 m over a 600-pixel-wide area gives 10 m per column, so column 37
            // samples the point 370 m along the route.
            _CalcSampleX = _CalcDistance / _CalcProfileRect.Width;
            _CalcScaleY = _CalcMaxHeight / _CalcProfileRect.Height;
            _CalcScaleX = _CalcDistance / _CalcProfileRect.Width;
            _CalcHeights = new int[_CalcProfileRect.Width];
            for (int i = 0; i < _CalcProfileRect.Width; i++)
            {

                double tDistanceAlongRoute = _CalcSampleX * i;
                OMN2.Map.Waypoint tWaypoint;
                // Routes and single track segments are sampled directly; a whole track is walked
                // segment by segment.
                if (_Waypoints != null)
                {
                    tWaypoint = PointAlongRoute(_Waypoints, tDistanceAlongRoute);
                }
                else
                {
                    tWaypoint = PointAlongTrack(_trksegs, tDistanceAlongRoute);
                }
                // No point at this distance (before the first waypoint, past the end, or a leg
                // rejected by PointAlongRoute): the first column drops to the bottom edge and
                // later columns repeat the previous Y, keeping the line continuous.
                if (tWaypoint == null)
                {
                    if (i == 0)
                    {
                        _CalcHeights[0] = _CalcProfileRect.Top + _CalcProfileRect.Height;
                    }
                    else
                    {
                        _CalcHeights[i] = _CalcHeights[i - 1];
                    }
                }
                else
                {
                    // Elevation is truncated to whole metres, then mapped to screen Y with higher
                    // ground nearer the top. Example: Top 525, Height 140 and a 700 m peak give 5
                    // m per pixel, so 350 m becomes 525 + (140 − 70) = 595.
                    _CalcHeights[i] = (int)tWaypoint.ele;
                    _CalcHeights[i] = _CalcProfileRect.Top + (_CalcProfileRect.Height - (int)(_CalcHeights[i] / _CalcScaleY));
                }
            }
        }


        ~RouteProfile()
        {
            if (_whiteRectangle != null)
            {
                _whiteRectangle.Dispose();
            }
        }

        public static void SetMargin(int tMargin)
        {
        }

        /// <summary>
        /// Called each frame. It clamps the panel height, fills the panel background and picks the
        /// item to profile. It starts a background recalculation when needed and draws the last
        /// finished profile only when no calculation is running.
        /// </summary>
        public void Draw(SpriteBatch aSpriteBatch, GraphicsDevice aGraphicsDevice, ScreenPixelRect aScreenPixelRect, double aZoom)
        {

            // Keeps the stored panel height between 10% and 90% of the view height; in a 700-pixel
            // view it is held within 70 to 630.
            if (StaticSettings.RouteProfileHeight > aScreenPixelRect.Size.Height * 0.9)
            {
                StaticSettings.RouteProfileHeight = (int)(aScreenPixelRect.Size.Height * 0.9);
            }
            if (StaticSettings.RouteProfileHeight < aScreenPixelRect.Size.Height * 0.1)
            {
                StaticSettings.RouteProfileHeight = (int)(aScreenPixelRect.Size.Height * 0.1);
            }
            Rectangle tFullRect = new Rectangle(0, aScreenPixelRect.Size.Height - StaticSettings.RouteProfileHeight, aScreenPixelRect.Size.Width, StaticSettings.RouteProfileHeight);
            SetMargin(tFullRect.Height);

            // A moved or resized panel makes the cached column heights stale, so forcing _tLastId
            // to -1 makes this Draw recalculate.
            if (tFullRect.X != StaticData.ProfileRect.X || tFullRect.Y != StaticData.ProfileRect.Y || tFullRect.Width != StaticData.ProfileRect.Width || tFullRect.Height != StaticData.ProfileRect.Height)
            {
                _tLastId = -1;
            }
            StaticData.ProfileRect = tFullRect;

            aSpriteBatch.Draw(_whiteRectangle, tFullRect, Color.White);
            double tDistance = 0;
            OMN2.Map.Route tRoute = null;
            OMN2.Map.Track tTrack = null;
            OMN2.Map.trkseg tTrkSeg = null;
            // Hovered items come first, then the last selected route, track or track segment, then
            // the parent of the last selected waypoint; with none of these the profile is hidden
            // and nothing more is drawn.
            if (StaticData.AboveRoute != null)
            {
                _id = StaticData.AboveRoute.Id.Id;
                tDistance = StaticData.AboveRoute.Distance;
            }
            else if (StaticData.AboveTrack != null)
            {
                _id = StaticData.AboveTrack.Id.Id;
                tDistance = StaticData.AboveTrack.Distance;
            }
            else if (StaticData.AboveTrkSeg != null)
            {
                _id = StaticData.AboveTrkSeg.Id.Id;
                tDistance = StaticData.AboveTrkSeg.Distance;
            }
            else
            {
                tRoute = OMN2.Map.GPXManager.LastSelectionWasARoute();
                if (tRoute != null)
                {
                    _id = tRoute.Id.Id;
                    tDistance = tRoute.Distance;
                }
                else
                {
                    tTrack = OMN2.Map.GPXManager.LastSelectionWasATrack();
                    if (tTrack != null)
                    {
                        _id = tTrack.Id.Id;
                        tDistance = tTrack.Distance;
                    }
                    else
                    {
                        tTrkSeg = OMN2.Map.GPXManager.LastSelectionWasATrkSeg();
                        if (tTrkSeg != null)
                        {
                            _id = tTrkSeg.Id.Id;
                            tDistance = tTrkSeg.Distance;
                        }
                        else
                        {
                            OMN2.Map.Waypoint tWaypoint = OMN2.Map.GPXManager.LastSelectionWasAWaypoint();
                            if (tWaypoint != null)
                            {
                                // A waypoint inside a track profiles the whole track, found
                                // through its segment; one inside a track segment profiles only
                                // that segment.
                                switch (tWaypoint.ParentType)
                                {
                                    case TreeNodeType.Route:
                                        tRoute = OMN2.Map.GPXManager.GetRouteContainsWaypointId(tWaypoint.Id);
                                        _id = tRoute.Id.Id;
                                        tDistance = tRoute.Distance;
                                        break;
                                    case TreeNodeType.Track:
                                        OMN2.Map.trkseg tTrkSegTemp = OMN2.Map.GPXManager.GetTrackSegContainsWaypointID(tWaypoint.Id);
                                        tTrack = OMN2.Map.GPXManager.GetTrackFromTrackSeg(tTrkSegTemp.Id);
                                        _id = tTrack.Id.Id;
                                        tDistance = tTrack.Distance;
                                        break;
                                    case TreeNodeType.TrackSeg:
                                        tTrkSeg = OMN2.Map.GPXManager.GetTrackSegContainsWaypointID(tWaypoint.Id);
                                        _id = tTrkSeg.Id.Id;
                                        tDistance = tTrkSeg.Distance;
                                        break;
                                }
                            }
                            else
                            {
                                StaticData.ShowProfile = false;
                                return;
                            }
                        }
                    }
                }
            }
            bool tDrawProfile = _tLastId != _id;
            // && binds tighter than ||, so a new item always recalculates, while a length change
            // of more than a metre does so only once a second has passed since the last start.
            bool tReCalculate = tDrawProfile || Math.Abs(tDistance - _tLastDistance) > 1 && DateTime.UtcNow > _lastUpdate.AddMilliseconds(1000);
            // If a run is still going the request is dropped; since _tLastId is set only when a
            // run starts, a new item is picked up by a later Draw.
            if (tReCalculate && !_calculating)
            {
                //stuff that is updated on the main thread for the background worker to do its thing
                _calculating = true;

                _tLastId = _id;
                // Same priority order as the selection above, so the copied data belongs to _id.
                if (StaticData.AboveRoute != null)
                {
                    _CalcDistance = StaticData.AboveRoute.Distance;
                    _CalcMaxHeight = StaticData.AboveRoute.MaxHeight;
                    _Waypoints = StaticData.AboveRoute.RoutePoints;
                    _trksegs = null;

                }
                else if (StaticData.AboveTrack != null)
                {
                    _CalcDistance = StaticData.AboveTrack.Distance;
                    _CalcMaxHeight = StaticData.AboveTrack.MaxHeight;
                    _Waypoints = null;
                    _trksegs = StaticData.AboveTrack.trkseg;
                }
                else if (StaticData.AboveTrkSeg != null)
                {
                    _CalcDistance = StaticData.AboveTrkSeg.Distance;
                    _CalcMaxHeight = StaticData.AboveTrkSeg.MaxHeight;
                    _Waypoints = StaticData.AboveTrkSeg.TrackPoints;
                    _trksegs = null;
                }
                else if (tRoute != null)
                {
                    _CalcDistance = tRoute.Distance;
                    _CalcMaxHeight = tRoute.MaxHeight;
                    _Waypoints = tRoute.RoutePoints;
                    _trksegs = null;
                }
                else if (tTrack != null)
                {
                    _CalcDistance = tTrack.Distance;
                    _CalcMaxHeight = tTrack.MaxHeight;
                    _Waypoints = null;
                    _trksegs = tTrack.trkseg;
                }
                else if (tTrkSeg != null)
                {
                    _CalcDistance = tTrkSeg.Distance;
                    _CalcMaxHeight = tTrkSeg.MaxHeight;
                    _Waypoints = tTrkSeg.TrackPoints;
                    _trksegs = null;
                }
                // Plotting area: 50 px in from left and right, 25 px below the panel top and 35 px
                // above its bottom. Example: a 1000x200 panel at y 500 gives x 50, y 525, 900 wide
                // and 140 high.
                _CalcProfileRect = new Rectangle(tFullRect.X + spacing, tFullRect.Y + 25, tFullRect.Width - 100, tFullRect.Height - spacing-padding);
                _lastUpdate = DateTime.UtcNow;
                tBackgroundWorker.RunWorkerAsync();
            }

            // While a calculation runs the panel shows only its white background.
            if (_calculating == false) DrawProfile(aSpriteBatch, aGraphicsDevice, aScreenPixelRect, aZoom, _Distance, _MaxHeight, tFullRect, _ScaleX, _ScaleY);
        }

        /// <summary>
        /// Draws the grid, axis labels, profile and hover marker from the display fields, and only
        /// after a completed calculation with at least two columns.
        /// </summary>
        void DrawProfile(SpriteBatch aSpriteBatch, GraphicsDevice aGraphicsDevice, ScreenPixelRect aScreenPixelRect, double aZoom, double tDistance, double tMaxHeight, Rectangle tFullRect, double aScaleX, double aScaleY)
        {

            if (!_canDraw || _Heights.Length < 2) return;


            // These must be set before any ProfileY or FullRectY call below.
            _yFullRectCorrection = tFullRect.Top;
            _yFullRectHeightCorrection = tFullRect.Height;
            _yProfileCorrection = _ProfileRect.Top;
            _yProfileHeightCorrection = _ProfileRect.Height;


            double tMetresPerDistanceSetting = OMN2Core.Utils.DisplayStrings.MetresPerDistanceSetting();

            // Distance grid: aims for a line about every 200 pixels, rounded down to whole display
            // units and at least one unit. Example: 12,000 m across 600 px gives 4,000 m; with a
            // 1,000 m unit that stays 4,000 m, and at 20 m per pixel the lines are 200 columns
            // apart.
            double tHorDistanceBetweenBars = tDistance / (_ProfileRect.Width / 200.0);
            tHorDistanceBetweenBars = (int)(tHorDistanceBetweenBars - tHorDistanceBetweenBars % tMetresPerDistanceSetting);
            if (tHorDistanceBetweenBars < tMetresPerDistanceSetting) tHorDistanceBetweenBars = tMetresPerDistanceSetting;
            int tWidthBetweenBars = (int)(tHorDistanceBetweenBars / aScaleX);
            // Each step draws column i−1 (PreviousPoint) while reading column i, so grid lines and
            // labels land one column left of the multiple that triggered them.
            PointF PreviousPoint = new PointF(_ProfileRect.X, _Heights[0]);
            PointF tPoint = PreviousPoint;
            Vector2 tMeasureString = StaticGraphics.Arial8.MeasureString("0.");
            aSpriteBatch.DrawString(StaticGraphics.Arial8, "0", new Vector2(PreviousPoint.X - tMeasureString.X / 2, FullRectY((int)tMeasureString.Y + padding)), Color.Black);
            int tDistanceMarkerIndex = 1;
            for (int i = 1; i < _ProfileRect.Width; i++)
            {
                tPoint.X = _ProfileRect.X + i;
                tPoint.Y = _Heights[i];
                // Every tWidthBetweenBars-th column gets a black grid line and a label, the rest a
                // light cyan line down to the baseline, which shades the area under the profile.
                if (i % tWidthBetweenBars == 0)
                {
                    XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, System.Drawing.Color.Black, 1, PreviousPoint.X, PreviousPoint.Y, PreviousPoint.X, ProfileY(0), 0.5f); //draw distance vertical line
                    //draw distance text
                    int tDistance2Display = (int)(tDistanceMarkerIndex * tHorDistanceBetweenBars / tMetresPerDistanceSetting);
                    // The label counts markers times the spacing in display units; with 4,000 m
                    // lines and a 1,000 m unit the labels read 4, 8, 12.
                    tMeasureString = StaticGraphics.Arial8.MeasureString(tDistance2Display.ToString());
                    aSpriteBatch.DrawString(StaticGraphics.Arial8, tDistance2Display.ToString() + " ", new Vector2(PreviousPoint.X - tMeasureString.X / 2, FullRectY((int)tMeasureString.Y + padding)), Color.Black);
                    tDistanceMarkerIndex++;
                }
                else
                {
                    XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, System.Drawing.Color.LightCyan, 1, PreviousPoint.X, PreviousPoint.Y, PreviousPoint.X, ProfileY(0), 0.5f); //draw distance vertical line
                }
                // The profile itself is a short black tick at each column's height rather than a
                // connected line.
                XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, System.Drawing.Color.Black, 2, PreviousPoint.X, PreviousPoint.Y, PreviousPoint.X, PreviousPoint.Y - 3, 0.5f); //draw profile
                PreviousPoint = tPoint;
            }
            // ProfileY(0) is the bottom of the plotting area and ProfileY(Height) its top.
            XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, System.Drawing.Color.Black, 1, _ProfileRect.X, ProfileY(0), _ProfileRect.X, ProfileY(_ProfileRect.Height), 0.5f); //draw Y axis

            double tMetresPerHeightSetting = OMN2Core.Utils.DisplayStrings.MetresPerHeightSetting();

            // Height grid: aims for a line about every 50 pixels, rounded down to whole height
            // units and at least one unit, then converted to pixels with the vertical scale.
            double tVertHeightBetweenBars = tMaxHeight / (_ProfileRect.Height / 50.0);
            tVertHeightBetweenBars = (int)(tVertHeightBetweenBars - tVertHeightBetweenBars % tMetresPerHeightSetting);
            if (tVertHeightBetweenBars < tMetresPerHeightSetting) tVertHeightBetweenBars = tMetresPerHeightSetting;
            int tHeightBetweenBars = (int)(tVertHeightBetweenBars / aScaleY);
            int tHeightMarkerIndex = 0;
            for (int i = 0; i < _ProfileRect.Height; i += tHeightBetweenBars)
            {
                XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, System.Drawing.Color.Black, 1, _ProfileRect.X, ProfileY(i), _ProfileRect.Right, ProfileY(i), 0.5f); //draw height horizontal line
                //draw height text
                int tHeight2Display = (int)(tHeightMarkerIndex * tVertHeightBetweenBars / tMetresPerHeightSetting * 100);
                // The label is the marker index times the spacing in height units, scaled by 100
                // and truncated to a multiple of 100.
                tHeight2Display = tHeight2Display - tHeight2Display % 100;
                tMeasureString = StaticGraphics.Arial8.MeasureString(tHeight2Display.ToString());
                aSpriteBatch.DrawString(StaticGraphics.Arial8, tHeight2Display.ToString() + " ", new Vector2(tFullRect.X + padding, ProfileY(i) - tMeasureString.Y / 2), Color.Black);
                tHeightMarkerIndex++;
            }


            StringBuilder distString = new StringBuilder(OMN2Core.Utils.DisplayStrings.DistanceString());
            // tMeasureString here holds the size of the last height label measured in the loop
            // above.
            aSpriteBatch.DrawString(StaticGraphics.Arial8, distString, new Vector2(tFullRect.Width - 25, FullRectY((int)tMeasureString.Y + padding)), Color.Black);
            StringBuilder heightString = new StringBuilder(OMN2Core.Utils.DisplayStrings.HeightString());
            // FullRectY(Height − 5) places the height caption 5 px below the panel top.
            aSpriteBatch.DrawString(StaticGraphics.Arial8, heightString, new Vector2(tFullRect.X + padding, FullRectY(tFullRect.Height - 5)), Color.Black);


            // Hover marker: maps the mouse column back to a distance with the scale of the
            // completed calculation, finds that point on the route and marks it in red.
            if (StaticData.ProfileMouseLocationX > 0)
            {
                int tXCoord = StaticData.ProfileMouseLocationX - _ProfileRect.X;
                if (tXCoord > 0 && tXCoord < _ProfileRect.Width)
                {
                    double tDistanceFromStart = tXCoord * _ScaleX;
                    OMN2.Map.Waypoint tWaypoint;
                    if (_Waypoints != null)
                    {
                        tWaypoint = PointAlongRoute(_Waypoints, tDistanceFromStart);
                    }
                    else
                    {
                        tWaypoint = PointAlongTrack(_trksegs, tDistanceFromStart);
                    }
                    if (tWaypoint != null)
                    {
                        PointF tPixelPoint = aScreenPixelRect.PixelPointToPointF(tWaypoint.PixelPoint(aScreenPixelRect.pixelRect._MapTypeZoomID));
                        StaticData.LeftMap.PointFToPixelPoint(tPixelPoint);
                        double tCircleImageWidth;
                        double tCircleImageRadius;
                        // The map marker is drawn only when the point lies above the panel, in the
                        // map area; it scales with zoom but is never smaller than 8 px.
                        if (tPixelPoint.Y < tFullRect.Top)
                        {
                            tCircleImageWidth = MapViewHelper.CircleFilledTexture2D.Width * aZoom / 2;
                            if (tCircleImageWidth < 8) tCircleImageWidth = 8;
                            tCircleImageRadius = tCircleImageWidth / 2;
                            Microsoft.Xna.Framework.Rectangle tDest = new Microsoft.Xna.Framework.Rectangle((int)(tPixelPoint.X - tCircleImageRadius), (int)(tPixelPoint.Y - tCircleImageRadius), (int)tCircleImageWidth, (int)tCircleImageWidth);
                            Microsoft.Xna.Framework.Rectangle tSourceRect = new Microsoft.Xna.Framework.Rectangle(0, 0, MapViewHelper.CircleFilledTexture2D.Width, MapViewHelper.CircleFilledTexture2D.Height);
                            aSpriteBatch.Draw(MapViewHelper.CircleFilledTexture2D, tDest, tSourceRect, Microsoft.Xna.Framework.Color.Red);
                        }

                        // The marker on the profile has a fixed size and sits on
                        // _Heights[tXCoord], which is in range because tXCoord < Width and both
                        // come from the same completed calculation.
                        tCircleImageWidth = MapViewHelper.CircleFilledTexture2D.Width / 2.0;
                        if (tCircleImageWidth < 8) tCircleImageWidth = 8;
                        tCircleImageRadius = tCircleImageWidth / 2;
                        Microsoft.Xna.Framework.Rectangle _Dest = new Microsoft.Xna.Framework.Rectangle((int)(tXCoord + _ProfileRect.X - tCircleImageRadius), (int)(_Heights[tXCoord] - tCircleImageRadius), (int)tCircleImageWidth, (int)tCircleImageWidth);
                        Microsoft.Xna.Framework.Rectangle _SourceRect = new Microsoft.Xna.Framework.Rectangle(0, 0, MapViewHelper.CircleFilledTexture2D.Width, MapViewHelper.CircleFilledTexture2D.Height);
                        aSpriteBatch.Draw(MapViewHelper.CircleFilledTexture2D, _Dest, _SourceRect, Microsoft.Xna.Framework.Color.Red);

                        XnaDrawer.DrawLine(aSpriteBatch, aGraphicsDevice, System.Drawing.Color.Red, 2, tXCoord + _ProfileRect.X, _Heights[tXCoord], tXCoord + _ProfileRect.X, ProfileY(0), 0.5f); //draw line to x axis
                    }
                }
            }
        }

        /// <summary>
        /// Finds the segment holding aDistance by summing segment lengths, then samples it with the
        /// distance relative to that segment's start. Example: segments of 500 m and 300 m with
        /// aDistance 650 sample the second at 150 m. At or beyond the total it returns null.
        /// </summary>
        private OMN2.Map.Waypoint PointAlongTrack(OMN2Core.Utils.DirtyCollection<OMN2.Map.trkseg> aTrkSegs, double aDistance)
        {
            double tDistance = 0;
            foreach (OMN2.Map.trkseg tTrkSeg in aTrkSegs)
            {
                if (aDistance < tDistance + tTrkSeg.Distance)
                {
                    return PointAlongRoute(tTrkSeg.TrackPoints, aDistance - tDistance);
                }
                tDistance += tTrkSeg.Distance;
            }
            return null;
        }
        /// <summary>
        /// Finds the leg around aDistance: Start is the last waypoint whose TotalDistance is at
        /// most aDistance, End the first one beyond it. Returns null before the first waypoint,
        /// past the last, or when End's Distance or TotalDistance is below 1 m.
        /// </summary>
        private OMN2.Map.Waypoint PointAlongRoute(OMN2Core.Utils.DirtyCollection<OMN2.Map.Waypoint> aWaypoints, double aDistance)
        {
            if (aWaypoints == null || aWaypoints.Count < 1) return null;
            OMN2.Map.Waypoint StartWaypoint = null;
            OMN2.Map.Waypoint EndWaypoint = null;
            // Iterates a ToList snapshot, so the loop walks a fixed set of waypoints.
            foreach (OMN2.Map.Waypoint tWaypoint in aWaypoints.ToList())
            {
                if (tWaypoint.TotalDistance > aDistance)
                {
                    EndWaypoint = tWaypoint;
                    break;
                }
                else
                {
                    StartWaypoint = tWaypoint;
                }
            }
            if (StartWaypoint == null || EndWaypoint == null || EndWaypoint.Distance < 1 || EndWaypoint.TotalDistance < 1)
            {
                return null;
            }
            double tDistanceFromStart = aDistance - StartWaypoint.TotalDistance;
            double tFinalBearing = 0;
            double tReverseAzimuth = 0;
            // The inverse formula fills tReverseAzimuth, which is then passed as the bearing to
            // the direct formula that steps tDistanceFromStart metres from Start.
            Vincenty.vincentyFormula((double)StartWaypoint.lat, (double)StartWaypoint.lon, (double)EndWaypoint.lat, (double)EndWaypoint.lon, ref tFinalBearing, ref tReverseAzimuth);
            GP tGP = Vincenty.destinationPointByVincenty((double)StartWaypoint.lat, (double)StartWaypoint.lon, tReverseAzimuth, tDistanceFromStart);
            tGP.heightValue = (tDistanceFromStart < 1 ||StartWaypoint.Distance <1) ? (double)StartWaypoint.ele : (double)(StartWaypoint.ele + (decimal)((tDistanceFromStart / StartWaypoint.Distance)) * (EndWaypoint.ele - StartWaypoint.ele));
            OMN2.Map.Waypoint tWP = new OMN2.Map.Waypoint(null, "", tGP.yValue, tGP.xValue);
            // The returned waypoint's elevation comes from this height lookup at its position, or
            // 0 when the lookup returns null.
            double? tHeight = HeightsAccesor.GetHeight(tWP);
            tWP.ele = tHeight==null ? 0 : (decimal)tHeight;
            return tWP;
        }

        /// <summary>
        /// ProfileY and FullRectY turn an upward offset from the bottom of the plotting area or
        /// panel into a screen Y; with top 525 and height 140, ProfileY(0) is 665 and ProfileY(140)
        /// is 525.
        /// </summary>
        private int ProfileY(int aInput) { return _yProfileCorrection + (_yProfileHeightCorrection - aInput); }
        private int FullRectY(int aInput) { return _yFullRectCorrection + (_yFullRectHeightCorrection - aInput); }
    }
}
