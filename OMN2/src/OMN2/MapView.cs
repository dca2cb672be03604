using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using OMN2.CoreWindows;
using OMN2.Grids;
using OMN2.Map;
using OMN2.Services;
using OMN2.Utils;
using OMN2.ViewModels;
using BRATAVIA.Shared;
using BRATAVIA.Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using Timer = System.Timers.Timer;

namespace OMN2
{
    // MonoGame MapView part
    public class MapView : Game, IDisposable
    {
        private GraphicsDeviceManager graphics;
        private int _drawcount = 2;
        private bool _redraw = false;
        private Timer _timer = new Timer();
        private ScreenPixelRect _screenPixelRect = null;
        private OMN2.ViewModels.MyMaps.MapViewModel _SelectedMap = null;
        private TextureArray _textureArray = null;
        private BRATAVIA.Shared.RouteProfile _routeProfile = new BRATAVIA.Shared.RouteProfile();

        public MapView()
        {
            IsFixedTimeStep = false;
            TargetElapsedTime = TimeSpan.FromSeconds(1.0f / 60);
            graphics = new GraphicsDeviceManager(this);
            IsMouseVisible = true;
            ConstructorCommon();
        }

        /// Method to allow adjustments to the windows setup before it is built in Initialize.
        /// For example, to set the window title.
        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // These next lines  are required for initializing the GraphicsDevice object - even when we re not using MonoGame (Don't delete)
            GraphicsDevice localGraphicsDevice = graphics.GraphicsDevice;
            BRATAVIA.Shared.StaticGraphics.GraphicsDevice = localGraphicsDevice;
            BRATAVIA.Shared.StaticGraphics.Content = Content;
            BRATAVIA.Shared.StaticGraphics.SpriteBatch = new SpriteBatch(localGraphicsDevice);
            MapViewHelper.Init(GraphicsDevice);
            LoadContentCommon(BRATAVIA.Shared.StaticGraphics.GraphicsDevice);
        }

        // An immediate redraw if we are in slow draw mode.  Used where we need a quick response to a user interaction
        public void ResumeDrawingNow()
        {
            ResumeDrawingGame();
        }

        /// Allows the game world to update itself.  Called automatically by framework
        protected override void Update(GameTime gameTime)
        {
            if (!StaticData.ForceRepaint)
                return;
            base.Update(gameTime);
        }

        protected override bool BeginDraw()
        {
            if (StaticData.ForceRepaint)
            {
                _drawcount = 2;
                StaticData.ForceRepaint = false;
            }
            return _drawcount > 0;
        }
        protected override void Draw(GameTime gameTime)
        {
            StaticData.ForceRepaint = false;
            base.Draw(gameTime);
            DrawCommon();
        }
        protected override void EndDraw()
        {
            _drawcount--;
            base.EndDraw();
        }
        protected override void OnActivated(object sender, EventArgs args)
        {
            base.OnActivated(sender, args);
        }
        public int TilesToComplete
        {
            get
            {
                return _textureArray.TilesToComplete;
            }
        }
        public Texture2D GetImage(GraphicsDevice aGraphicsDevice, OMN2.Grids.PixelRect aRect, bool aGridLines, bool aGridNumbers, double aZoom, CancellationToken token)
        {
            // for a MapView print image, we want to override the MapView background and the screen background and print the image at the resolution
            // of the screen.  

            // Resolution is size/pixels last time we checked.  The new image will be bigger by the zoom
            int UploadWidth = (int)(aRect.Width * aZoom);
            int UploadHeight = (int)(aRect.Height * aZoom);

            //for safety, ensure the bounds are between 2000 and 5000
            if (UploadHeight > UploadWidth)  // a portrait map
            {
                if (UploadWidth < 2000)
                    aZoom = 2000.0 / aRect.Width;
                if (UploadWidth > 5000)
                    aZoom = 5000.0 / aRect.Width;

            }
            else
            {
                if (UploadHeight < 2000)
                    aZoom = 2000.0 / aRect.Height;
                if (UploadHeight > 5000)
                    aZoom = 5000.0 / aRect.Height;
            }

            // recalculate dimensions in case any changes in zoom
            UploadWidth = (int)(aRect.Width * aZoom);
            UploadHeight = (int)(aRect.Height * aZoom);

            RenderTarget2D MyRenderTarget = new RenderTarget2D(aGraphicsDevice, UploadWidth, UploadHeight);

            System.Drawing.Size oldSize = size;
            double oldZoom = Zoom;
            OMN2.Grids.PixelPoint oldCentre = Centre;

            _ShowPrintBoxes = false;
            bool oldGridLines = OMN2.Utils.StaticSettings.GridLines;
            bool oldGridNumbers = OMN2.Utils.StaticSettings.GridNumbers;
            StaticSettings.GridLines = aGridLines;
            StaticSettings.GridNumbers = aGridNumbers;
            StaticData.LicenseText = true;

            //Hide profile
            bool oldShowProfile = StaticData.ShowProfile;
            StaticData.ShowProfile = false;

            Texture2D returnValue = null;
            try
            {
                IDispatchOnUIThread idt = ServiceLocator.Instance.GetService<IDispatchOnUIThread>();

                idt.Invoke(() =>
                {
                    aGraphicsDevice.SetRenderTarget(MyRenderTarget);
                });

                Zoom = aZoom;
                Centre = aRect.Centre();
                size = new System.Drawing.Size(UploadWidth,UploadHeight);

                idt.Invoke(() =>
                {
                    DrawCommon();
                });

                Thread.Sleep(500); // give a chance for the tiles to be loaded...

                while (TilesToComplete > 0)
                {
                    idt.Invoke(() =>
                    {
                        DrawCommon();
                    });
                    Thread.Sleep(500);
                    if (token.IsCancellationRequested)
                        break;
                }

                returnValue = MyRenderTarget;

                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }

            }
            catch (Exception)
            {
                returnValue?.Dispose();
                throw;
            }
            finally
            {
                ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke(() =>
                {
                    aGraphicsDevice.SetRenderTarget(null);
                });

                size = oldSize;
                Centre = oldCentre;
                Zoom = oldZoom;
                _ShowPrintBoxes = true;
                OMN2.Utils.StaticSettings.GridLines = oldGridLines;
                OMN2.Utils.StaticSettings.GridNumbers = oldGridNumbers;
                StaticData.LicenseText = false;
                StaticData.ShowProfile = oldShowProfile;
                StaticData.ForceRepaint = true; // force redraw at end of print image
            }
            return returnValue;
        }
        public PixelRect PixelRect
        {
            get
            {
                return _screenPixelRect.pixelRect;
            }
        }
        #region Common (and some iOS/Android) MapView Code
        private void ConstructorCommon()
        {
            _textureArray = new TextureArray();

            _screenPixelRect = new ScreenPixelRect() { TextureArray = _textureArray }; // NB we use DI e.g. decouple.....
            IsFixedTimeStep = true;

            _timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            _timer.Interval = 2000;
            _timer.Enabled = true;
            _timer.AutoReset = false;
        }

        // Code for LoadContent which is common to ioS and Android implementations.  May need some modifications if we use Windows platform.
        private void LoadContentCommon(GraphicsDevice aGraphicsDevice)
        {
            _screenPixelRect.Size = new System.Drawing.Size(aGraphicsDevice.PresentationParameters.BackBufferWidth, aGraphicsDevice.PresentationParameters.BackBufferHeight);
            _textureArray.LoadContentCommon();
            _routeProfile.Initialize();
            if (SelectedMap != null)
            {
                Reload();
            }
        }
        #endregion

        #region BRATAVIA Code (both ios and android)
        /// Dispose of child resources (such as the MapView's texture list)
        public void Dispose()
        {
            base.Dispose();
            _textureArray.Dispose();
        }
        /// (auto) Draw the maps slowly to minimise battery drain.  OBVIOUSLY this is only done if we are not already in the middle of a screen interaction e.g. panning or editing a waypoint.
        public void SlowRender()
        {
            try
            {
                TargetElapsedTime = TimeSpan.FromTicks(1600000);    // Update at about 6 fps
                if (_timer != null)
                    _timer.Stop();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        // % This is where we do the actions when the timer expires
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            SlowRender();
        }
        /// Interuption (e.g. panning or editing a waypoint) so draw fast to keep screen responsiveness
        public void SpeedRender()
        {
            try
            {
                TargetElapsedTime = TimeSpan.FromTicks(160000);   // Update at 62 fps
                if (_timer != null)
                    _timer.Stop();
                if (_timer != null)
                    _timer.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        public double Zoom
        {
            get
            {
                return _screenPixelRect.Zoom;
            }
            set
            {
                _screenPixelRect.Zoom = value; // causes the screen pixel rect to recalculate
                DrawMapView();
            }
        }
        public Size size
        {
            get { return _screenPixelRect.Size; }
            set { _screenPixelRect.Size = value; }
        }
        public OMN2.Grids.PixelPoint Centre
        {
            get
            {
                return _screenPixelRect.Centre;
            }
            set
            {
                _screenPixelRect.Centre = value; // causes the screen pixel rect to recalculate
                DrawMapView();
            }
        }
        public OMN2.Grids.GPs.GP CentreGP
        {
            get
            {
                OMN2.Grids.PixelPoint pp = _screenPixelRect.Centre;
                return new OMN2.Grids.GPs.GP(pp);

            }
            set
            {
                try
                {
                    OMN2.Grids.PixelPoint pp = new OMN2.Grids.PixelPoint(value, _screenPixelRect.Centre._MapTypeZoomID);
                    _screenPixelRect.Centre = pp; // causes the screen pixel rect to recalculate                
                    DrawMapView();
                }
                catch (Exception)
                {
                }
            }
        }

        public OMN2.Map.Waypoint CentreWP
        {
            set
            {
                OMN2.Grids.PixelPoint pp = value.PixelPoint(_screenPixelRect.Centre._MapTypeZoomID);
                _screenPixelRect.Centre = pp; // causes the screen pixel rect to recalculate                
                DrawMapView();
            }
        }

        public void CentreOnGpx(OMN2.Map.GPX aGpx)
        {
            if (aGpx == null)
                return;
            try
            {
                OMN2.Map.Waypoint wp = aGpx.Start();
                if (wp != null)
                {
                    if (StaticData.LeftMapFocused)
                        StaticData.FocusedMap.CentreWP = wp;
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            StaticData.ForceRepaint = true;
        }
        public int MapTypeZoomID
        {
            get
            {
                return _screenPixelRect.pixelRect._MapTypeZoomID;
            }
        }
        public OMN2.ViewModels.MyMaps.MapViewModel SelectedMap
        {
            get
            {
                return _SelectedMap;
            }
            set
            {
                _SelectedMap = value;
            }
        }
        public RouteProfile RouteProfile
        {
            get
            {
                return _routeProfile;
            }
            set
            {
                _routeProfile = value;
            }
        }
        // This method redefines the screen pixel rect, centres on the top left of the current map and causes MapView to redefine the texture list
        public void ChangeMap(int aMTZI)
        {
            Console.WriteLine("**** ChangeMap {0}", aMTZI);
            _screenPixelRect.Zoom = 1;
            _screenPixelRect.MTZI(aMTZI);
            DrawMapView();
        }
        public void DrawMapView()
        {
            StaticData.ForceRepaint = true;
        }

        public void Move(double delX, double delY)
        {
            _screenPixelRect.Move(delX, delY);
            // If the document edit window is open, the coords will need changing....
            if (CorePrintWindow.Instantiated())
                CorePrintWindow.Refresh();

            DrawMapView();
        }
        // This method causes the screen pixel rect to be redefined and a new texture list allocated.
        public void OnSizeChanged(System.Drawing.Size aSize)
        {
            _screenPixelRect.Size = aSize;
            DrawMapView();
        }

        #region Pixel rect methods
        public OMN2.Grids.PixelPoint PointFToPixelPoint(System.Drawing.PointF aPoint)
        {
            return _screenPixelRect.PointFToPixelPoint(aPoint);
        }
        public float PixelDistToPointDist(double aDist)
        {
            return _screenPixelRect.PixelDistToPointDist(aDist);
        }
        public double PointDistToPixelDist(float aDist)
        {
            return _screenPixelRect.PointDistToPixelDist(aDist);
        }
        #endregion

        // Request a redraw of the current map screen
        public void Reload()
        {
            Centre = SelectedMap.Map.GetMapStartPoint();
        }
        // Common Draw method for ios and android
        public void DrawCommon()
        {
            BRATAVIA.Shared.StaticGraphics.GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.White);
            BRATAVIA.Shared.StaticGraphics.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            _screenPixelRect.CalculatePixelRect();
            _textureArray.Draw(BRATAVIA.Shared.StaticGraphics.SpriteBatch, BRATAVIA.Shared.StaticGraphics.GraphicsDevice, _screenPixelRect, _screenPixelRect.Size);


            try
            {
                MapViewCommonUserData.DrawGPXData(BRATAVIA.Shared.StaticGraphics.GraphicsDevice, _screenPixelRect, BRATAVIA.Shared.StaticGraphics.SpriteBatch, Zoom);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            MapViewCommonUserData.GridLinesNumbers(BRATAVIA.Shared.StaticGraphics.GraphicsDevice, _screenPixelRect, BRATAVIA.Shared.StaticGraphics.SpriteBatch, BRATAVIA.Shared.StaticGraphics.Arial20);

            MapViewCommonUserData.DrawPrintBoxes(BRATAVIA.Shared.StaticGraphics.GraphicsDevice, _ShowPrintBoxes, _screenPixelRect, BRATAVIA.Shared.StaticGraphics.SpriteBatch, BRATAVIA.Shared.StaticGraphics.Arial20);

            try
            {
                MapViewCommonUserData.DrawGPSLocationCircle(BRATAVIA.Shared.StaticGraphics.GraphicsDevice, BRATAVIA.Shared.StaticGraphics.SpriteBatch, _screenPixelRect, Zoom);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            if (StaticData.ShowProfile)
            {
                RouteProfile.Draw(BRATAVIA.Shared.StaticGraphics.SpriteBatch, BRATAVIA.Shared.StaticGraphics.GraphicsDevice, _screenPixelRect, Zoom);
            }

            BRATAVIA.Shared.StaticGraphics.SpriteBatch.End();

            if (StaticData.LicenseText)
            {
                // To write the license text
                BRATAVIA.Shared.StaticGraphics.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                MapViewCommonUserData.AddLicenseText(BRATAVIA.Shared.StaticGraphics.GraphicsDevice, BRATAVIA.Shared.StaticGraphics.SpriteBatch, _screenPixelRect);
                BRATAVIA.Shared.StaticGraphics.SpriteBatch.End();
            }
        }

        /// Android/ios specific method returning a list of MapView tiles which are currently in use (used for selective memory deallocation on android)
        public List<string> TilesInUse()
        {
            return _textureArray.TilesInUse();
        }
        #region GUI support
        public delegate void DoAfter();

        public DoAfter delDoAfter;

        private bool _ShowPrintBoxes = true;

        private static StatisticsViewModel _statisticsViewModel =
            ServiceLocator.Instance.GetService<StatisticsViewModel>();

        public System.Drawing.PointF CurrentMouse;
        public System.Drawing.PointF prevPointRight;
        public System.Drawing.PointF prevPointLeft;
        private TouchLocation prevLoc;
        public bool MenuOpen;
        public System.Drawing.PointF LeftMouseDown;

        private GPX tGPX;
        private Route tRoute;

        public void OnLeftMouseDown(PointF aPoint)
        {
            LeftMouseDown = aPoint;
            // Find out where the mouse was pressed - in a waypoint, a route, or not in anything, then act accordingly
            OMN2.Grids.PixelPoint pp = PointFToPixelPoint(LeftMouseDown);

            _move = aPoint;
            _moveSet = true;

            if (StaticData.PlottingRoute)
            {
                lock (tRoute.RoutePoints)
                {
                    // Add a waypoint to the selected route at the cursor
                    Waypoint wp = new Waypoint(tRoute.RoutePoints, pp, StaticSettings.DefaultRtIcon);
                    wp.name = StaticData.GetNextWaypointName();
                    tRoute.AddWaypoint(wp);
                    GPXManager.SelectWaypointsForListView();
                    StaticData.SelectedRouteArc1 = tRoute.RoutePoints[tRoute.RoutePoints.Count - 2];
                }
            }
            else
            {
                if (StaticData.Above == StaticData.SetAbove.RouteArc || StaticData.Above == StaticData.SetAbove.TrkSegArc)
                {   // Cases when above an arc
                    GPXManager.SelectItemById(StaticData.AboveWaypoint.Id);
                    if ((StaticData.AllowEdit && !StaticSettings.GrabHandleEditOnly) || StaticData.GrabHandleSelected)
                    {
                        // Add a new waypoint just above the route, but it may get deleted if the tap didn't update it......
                        StaticData.WaypointToAdd = new Waypoint(StaticData.WaypointList, pp,
                            (StaticData.AboveRoute != null) ? StaticSettings.DefaultRtIcon : StaticSettings.DefaultTkIcon);

                    }
                }
                else if (StaticData.Above == StaticData.SetAbove.Waypoint || StaticData.Above == StaticData.SetAbove.RouteWaypoint || StaticData.Above == StaticData.SetAbove.TrkSegWaypoint)
                {   // An existing waypoint - set up so we can move it...
                    GPXManager.SelectItemById(StaticData.AboveWaypoint.Id);

                    if ((StaticData.AllowEdit && !StaticSettings.GrabHandleEditOnly) || StaticData.GrabHandleSelected)
                    {
                        StaticData.MovingWaypoint = StaticData.AboveWaypoint;
                    }

                }
            }
            StaticData.ForceRepaint = true;
        }
        public void OnLeftMouseUp()
        {
            _moveSet = false; //stop panning with the mouse
            // Check the mouse hasn't moved while we were pressing the mouse down - this would mean that we weren't simply tapping the location 
            // but attempting a long press or a swipe -  in which case we do nothing here.
            if ((Math.Abs(CurrentMouse.X - LeftMouseDown.X) < 2) && (Math.Abs(CurrentMouse.Y - LeftMouseDown.Y) < 2))
            {   // Must be a tap...
                if (StaticData.AboveWaypoint != null)
                {
                    StaticData.SelectedRouteArc2 = null;
                    StaticData.SelectedRouteArc1 = null;
                }
                else if (StaticData.AboveRoute != null && !StaticData.AboveRoute.IsSelected)
                {   // Select route only if not already selected
                    GPXManager.SelectItemById(StaticData.AboveRoute.Id);
                    StaticData.SelectedRouteArc2 = null;
                    StaticData.SelectedRouteArc1 = null;
                }
                else if (StaticData.SelectedRouteArc1 != null && StaticData.AboveRouteArc1 != null && StaticData.SelectedRouteArc1.Id != StaticData.AboveRouteArc1.Id)
                {
                    if (StaticData.AboveRoute != null)
                        GPXManager.SelectItemById(StaticData.AboveRoute.Id);
                    StaticData.SelectedRouteArc2 = null;
                    StaticData.SelectedRouteArc1 = null;
                }
                else if (StaticData.AboveRouteArc1 != null)
                {
                    bool hadSelectedWaypoints = StaticData.AboveRoute != null && StaticData.AboveRoute.HasOneOrMoreSelectedWps;
                    if (StaticData.AboveRoute != null)
                        GPXManager.SelectItemById(StaticData.AboveRoute.Id);
                    if (!hadSelectedWaypoints)
                        StaticData.SelectedRouteArc1 = StaticData.AboveRouteArc1; //let us edit this arc....
                }
                else if (StaticData.AboveTrkSeg != null)
                {   // a track segment
                    GPXManager.SelectItemById(StaticData.AboveTrkSeg.Id);
                }
                else if (!StaticData.PlottingRoute) // deselect anything that was selected
                {   // Has to be above nothing...
                    GPXManager.UnSelectAll();
                }
            }
            else
            {   // Allow a tap on the screen without editing the waypoint
                if (StaticData.MovingWaypoint != null)
                {
                    StaticData.MovingWaypoint.IsSelected = false;
                    StaticData.MovingWaypoint = null; // stop moving...
                    StaticData.SelectedRouteArc2 = null;
                    StaticData.SelectedRouteArc1 = null;
                    StaticData.ForceRepaint = true;
                    return;
                }
            }
            StaticData.WaypointToAdd = null;
            StaticData.MovingWaypoint = null; // stop moving...

            StaticData.ForceRepaint = true;
        }
        /// Method to handle mouse movement when the left mouse button is pressed
        /// Iff aZoom is >0 then use it as the zoom, otherwise use the Zoom property
        public bool OnMouseMove(System.Drawing.PointF aPoint, bool aLeftMouseButtonPressed, double aZoom)
        {

            CurrentMouse = aPoint;
            if (aLeftMouseButtonPressed && StaticData.MovingWaypoint == null && StaticData.WaypointToAdd == null && !StaticData.PlottingRoute && !MenuOpen)
            {   // No point unless we are panning the map.
                if (_moveSet)
                {
                    float delX, delY;
                    delX = aPoint.X - _move.X;
                    delY = aPoint.Y - _move.Y;
                    if (delX > 1 || delY > 1 || delX < -1 || delY < -1)
                    {
                        Move(delX, delY);
                        _move = aPoint;
                    }
                }
                else
                {
                    _move = aPoint;
                    _moveSet = true;
                }
                return true;
            }

            // Update the coordinates (e.g. when a pick has been made - see updateRouteSelection) if there is a waypoint
            OMN2.Grids.PixelPoint pp = PointFToPixelPoint(aPoint);
            double Distance = PointDistToPixelDist((int)Math.Max(20 * aZoom, 5)); // 20 - some say 30?
            double Distance100 = PointDistToPixelDist(100); // use for speed, proximity to begin/end of route etc

            if (StaticData.PlottingRoute && !MenuOpen)
            {
                lock (tRoute.RoutePoints)
                {
                    tRoute.RoutePoints.Last().Update(pp, StaticData.GrabHandleSelected, Distance, Distance100, aZoom); // Don't want to save changes for this waypoint as it is still not done
                    StaticData.SetAboveRouteArc(tGPX, tRoute, tRoute.RoutePoints.Last().WaypointBefore, tRoute.RoutePoints.Last());
                }
                _statisticsViewModel.Refresh(false);
                StaticData.ForceRepaint = true;
            }
            else if (StaticData.MovingWaypoint != null || StaticData.WaypointToAdd != null)
            {
                if (_moveSet)
                {
                    float delX, delY;
                    delX = aPoint.X - _move.X;
                    delY = aPoint.Y - _move.Y;
                    if (delX > 2 || delY > 2 || delX < -2 || delY < -2) //2 pixel rule - jitter...
                    {
                        if (StaticData.WaypointToAdd != null && StaticData.AboveRouteArc1 != null)
                        {   // Copy markers attached to a routearc1 to the new waypoint
                            GPXManager.SelectItemById(GPXManager.GetGpxFromId(StaticData.AboveRouteArc1.Id).Id);
                            int pos = StaticData.WaypointList.IndexOf(StaticData.AboveRouteArc1);
                            StaticData.WaypointToAdd.WpStyle = StaticData.AboveRouteArc1.WpStyle;
                            StaticData.WaypointToAdd.LineStyle = StaticData.AboveRouteArc1.LineStyle;
                            StaticData.WaypointList.Insert(pos, StaticData.WaypointToAdd);
                            GPXManager.SelectWaypointsForListView();
                            StaticData.AboveRouteArc1 = null;

                            // the (added as we are about to move the waypoint) waypoint is the AboveRouteArc1
                            // which causes coordinate selection to take place which meant we couldn't drag the waypoint to the desired location.
                            if (StaticData.AboveRoute != null)
                            {
                                lock (StaticData.AboveRoute.RoutePoints)
                                {
                                    StaticData.SelectedRouteArc1 = StaticData.AboveRoute.RoutePoints[pos];
                                    StaticData.SelectedRouteArc2 = StaticData.AboveRoute.RoutePoints[pos + 1];
                                }
                            }
                            else if (StaticData.AboveTrkSeg != null)
                            {
                                lock (StaticData.AboveTrkSeg.TrackPoints)
                                {
                                    StaticData.SelectedRouteArc1 = StaticData.AboveTrkSeg.TrackPoints[pos];
                                    StaticData.SelectedRouteArc2 = StaticData.AboveTrkSeg.TrackPoints[pos + 1];
                                }
                            }
                            StaticData.AboveWaypoint = StaticData.WaypointToAdd;
                            GPXManager.SelectItemById(StaticData.WaypointToAdd.Id);
                            StaticData.AboveWaypoint.Update(pp, StaticData.GrabHandleSelected, Distance, Distance100, aZoom); // move the new waypoint to the required location
                            StaticData.MovingWaypoint = StaticData.WaypointToAdd;
                            StaticData.WaypointToAdd = null;
                            StaticData.ForceRepaint = true;
                        }
                    }
                    if (StaticData.MovingWaypoint != null && (delX > 1 || delY > 1 || delX < -1 || delY < -1))
                    {
                        if (StaticData.AboveWaypoint != null)
                        {
                            StaticData.AboveWaypoint.Update(pp, StaticData.GrabHandleSelected, Distance, Distance100, aZoom);
                            // update statistics

                            _statisticsViewModel.Refresh(false);
                        }
                        _move = aPoint;
                        StaticData.ForceRepaint = true;
                    }
                }
            }
            else
                OMN2Core.GPX.GPXSelection.AboveObject(pp, Distance, Distance100, aZoom);

            return false;
        }
        /// Menu command handler/short cut handler
        public async Task DeleteKey(double aZoom)
        {
            if (StaticData.PlottingRoute)
            {
                if (tRoute.RoutePoints.Count < 3) // nothing to delete
                    return;
                lock (tRoute.RoutePoints)
                {
                    Waypoint wp = tRoute.RoutePoints[tRoute.RoutePoints.Count - 1];
                    GPXManager.RemoveWaypoint(wp.Id);

                    StaticData.SelectedRouteArc1 = tRoute.RoutePoints[tRoute.RoutePoints.Count - 2];

                    // Reposition the marker to the cursor
                    wp = tRoute.RoutePoints[tRoute.RoutePoints.Count - 1];
                    double Distance = PointDistToPixelDist(wp.WpStyle.ScaledSizeHalf(aZoom));
                    double Distance100 = PointDistToPixelDist(100);
                    wp.Update(PointFToPixelPoint(CurrentMouse), StaticData.GrabHandleSelected, Distance, Distance100, aZoom); // Don't want to save changes for this waypoint as it is still not done
                    StaticData.ForceRepaint = true;
                }
            }
            else
            {
                await GPXManager.DeleteSelections();
            }
            return;
        }
        public void StartRoute()
        {
            tGPX = GPXManager.GetSelectedOrNewGPX();
            tRoute = tGPX.CreateNewRoute(string.Format("New Route {0}", DateTime.Now.ToShortTimeString()));

            _statisticsViewModel.Set(tRoute);

            StaticData.PlottingRoute = true;
            MenuOpen = false;
            lock (tRoute.RoutePoints)
            {
                Waypoint wp = new Waypoint(tRoute.RoutePoints, PointFToPixelPoint(this.prevPointRight), StaticSettings.DefaultRtIcon);
                wp.name = StaticData.GetNextWaypointName(true); // The first waypoint in a new route is called Start
                tRoute.AddWaypoint(wp);

                wp = new Waypoint(tRoute.RoutePoints, PointFToPixelPoint(CurrentMouse), StaticSettings.DefaultRtIcon);
                wp.name = StaticData.GetNextWaypointName(false); // The second waypoint in a new route is the next one.
                tRoute.AddWaypoint(wp);

                GPXManager.SelectItemById(tRoute.Id);
                StaticData.SelectedRouteArc1 = tRoute.RoutePoints[tRoute.RoutePoints.Count - 2];
            }

            GPXManager.SelectWaypointsForListView();
        }
        public void EndRoute(double aZoom)
        {
            _statisticsViewModel.Set();
            StaticData.PlottingRoute = false;
            StaticData.SelectedRouteArc1 = null;
            StaticData.ForceRepaint = true;
        }
        public void ContinueRoute()
        {
            if (!GPXManager.JustOneWaypointsSelected())
                return;

            Waypoint wp = GPXManager.GetOneSelectedWaypoint();

            if (wp == null)
                return;

            Route r = GPXManager.GetRouteContainsWaypointId(wp.Id);

            if (r == null)
                return;

            tRoute = r;
            _statisticsViewModel.Set(tRoute);

            //force draw
            tRoute.ShowOnMap = false;
            tRoute.ShowOnMap = true;

            StaticData.PlottingRoute = true;
            MenuOpen = false;
            tRoute.RoutePoints.Last().IsSelected = false;

            wp = new Waypoint(tRoute.RoutePoints, PointFToPixelPoint(CurrentMouse), StaticSettings.DefaultRtIcon);
            tRoute.AddWaypoint(wp);

            if (tRoute.RoutePoints.Count < 2)
            {
                Waypoint wp2 = new Waypoint(tRoute.RoutePoints, PointFToPixelPoint(CurrentMouse), StaticSettings.DefaultRtIcon);
                tRoute.RoutePoints.Add(wp2);
            }

            StaticData.SelectedRouteArc1 = tRoute.RoutePoints[tRoute.RoutePoints.Count - 2];
            StaticData.ForceRepaint = true;

            GPXManager.SelectWaypointsForListView();
        }
        public void AddWaypoint()
        {
            OMN2.Grids.PixelPoint pp = PointFToPixelPoint(this.prevPointRight);
            AddWaypoint(pp);
            return;
        }
        public void AddWaypoint(OMN2.Grids.PixelPoint aPixelPoint)
        {
            tGPX = GPXManager.GetSelectedOrNewGPX();
            lock (tGPX.Waypoints)
            {
                Waypoint wp = new Waypoint(tGPX.Waypoints, aPixelPoint, StaticSettings.DefaultWpIcon);
                tGPX.AddWaypoint(wp);
                GPXManager.SelectItemById(wp.Id);
                StaticData.SetAboveWaypoint(tGPX, wp);
            }
            GPXManager.SelectWaypointsForListView();
            CoreDEWindow.Refresh();
        }
        public void UnSelectAll()
        {
            GPXManager.UnSelectAll();
        }
        #endregion
        #region Touch panel

        private System.Drawing.PointF _move;
        private bool _moveSet;
        #endregion
        #endregion
    }
}
