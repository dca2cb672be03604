/*
 * Hosts the map view inside the main AppKit window and turns window, mouse, keyboard, toolbar and
 * menu events into calls on that view and on the shared StaticData, StaticSettings and GPXManager
 * state. All three constructors run Initialize, which wires the main and statistics view models
 * and the static map-selection event. WindowDidLoad must run before most handlers do anything,
 * because it creates the MapView, sizes its graphics viewport, makes it the content view and
 * chains its responder back to this controller so that the mouse and key overrides receive events.
 * The context menu is rebuilt from the menu view model, which is fetched lazily from the app
 * delegate on the first right-click. Property-change notifications from the view models are
 * marshalled to the UI thread before they touch controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using AppKit;
using Foundation;
using System.Runtime.InteropServices;
using ObjCRuntime;
using OMN2;
using OMN2.CoreWindows;
using OMN2.Grids;
using OMN2.Map;
using OMN2.Services;
using OMN2.Utils;
using OMN2.ViewModels;
using OMN2.ViewModels.MyMaps;
using BRATAVIA.ViewModels;

namespace CALROREX.Mac
{
    [Register("MainWindowController")]
    public class MainWindowController : NSWindowController
    {
        /// <summary>
        /// Null until WindowDidLoad creates it, so handlers that can run earlier check it first.
        /// </summary>
        private MapView _mapView;

        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
        private extern static IntPtr void_objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector, IntPtr obj);

        [Outlet]
        NSPopUpButton GotoMapPopup { get; set; }

        [Outlet]
        NSButton BtnZoomIn { get; set; }
        [Outlet]
        NSButton BtnZoomOut { get; set; }
        [Outlet]
        NSMenu ContextMenu { get; set; }
        [Outlet]
        NSMenuItem StylesMenuItem { get; set; }
        [Outlet]
        NSMenuItem CloseProfileMenuItem { get; set; }
        [Outlet]
        NSMenuItem AddWaypointMenuItem { get; set; }
        [Outlet]
        NSMenuItem EditWaypointMenuItem { get; set; }
        [Outlet]
        NSMenuItem StartRouteMenuItem { get; set; }
        [Outlet]
        NSMenuItem EndRouteMenuItem { get; set; }
        [Outlet]
        NSMenuItem ShowProfileMenuItem { get; set; }
        [Outlet]
        NSMenuItem ContinueRouteMenuItem { get; set; }
        [Outlet]
        NSMenuItem DeleteMenuItem { get; set; }
        [Outlet]
        NSMenuItem DeleteRouteMenuItem { get; set; }
        [Outlet]
        NSMenuItem WaypointIconsMenuItem { get; set; }
        [Outlet]
        NSMenuItem WaypointStyleMenuItem { get; set; }
        [Outlet]
        NSMenuItem WaypointIconsOnRouteMenuItem { get; set; }
        [Outlet]
        NSMenuItem WaypointStyleOnRouteMenuItem { get; set; }
        [Outlet]
        NSMenuItem LineStyleMenuItem { get; set; }
        [Outlet]
        NSMenuItem SegmentStyleMenuItem { get; set; }

        [Outlet]
        NSTextField LblGridRef { get; set; }

        /// <summary>
        /// Distance passed to MapView.Move for one arrow-key press.
        /// </summary>
        private const int _mapPointsToMove = 50;
        /// <summary>
        /// Scales trackpad gesture deltas before panning, so a DeltaX of 3 moves the map by 12.
        /// </summary>
        private const double _scrollMultiplier = 4;

        /// <summary>
        /// Each click lowers the zoom by a fixed 0.05 and does nothing before the map view exists.
        /// </summary>
        [Export("zoomOutAction:")]
        private void ZoomOutAction(NSButton obj)
        {
            if (_mapView != null)
            {
                _mapView.Zoom -= 0.05;
            }
        }

        /// <summary>
        /// Each click raises the zoom by the same 0.05 step that ZoomOutAction subtracts.
        /// </summary>
        [Export("zoomInAction:")]
        private void ZoomInAction(NSButton obj)
        {
            if (_mapView != null)
            {
                _mapView.Zoom += 0.05;
            }
        }

        private void ReleaseDesignerOutlets()
        {
        }

        /// <summary>
        /// Lazily builds one controller with the private constructor that loads the "MainWindow"
        /// nib, and returns that same instance on every later call.
        /// </summary>
        public static MainWindowController SharedController
        {
            get
            {
                if (_SharedController == null)
                {
                    _SharedController = new MainWindowController();
                }
                return _SharedController;
            }
        }

        #region Constructors

        // Called when created from unmanaged code
        public MainWindowController(IntPtr handle) : base(handle)
        {
            // Every constructor path ends in Initialize, so the view-model wiring exists however
            // the controller is created.
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public MainWindowController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        private MainWindowController() : base("MainWindow")
        {
            Initialize();
        }

        /// <summary>
        /// Raises PropertyChanged for centre, related-map and mouse-position changes, which
        /// OnPropertyChanged maps to control updates.
        /// </summary>
        private MainViewModel _mainViewModel;
        /// <summary>
        /// MapManagerViewModel.OnViewMap is a static event, so from this point it holds a reference
        /// to this controller and calls ShowMap whenever a map is chosen elsewhere.
        /// </summary>
        private void Initialize()
        {
            _mainViewModel = new MainViewModel();
            _mainViewModel.PropertyChanged += OnPropertyChanged;

            MapManagerViewModel.OnViewMap += ShowMap;

            // Comes from the service locator, so BuySubscription and ItemStatsString are shared
            // with other users of the same service.
            _statisticsViewModel = ServiceLocator.Instance.GetService<StatisticsViewModel>();
            _statisticsViewModel.PropertyChanged += StatisticsViewModel_PropertyChanged;
        }

        /// <summary>
        /// Reads return null and writes are dropped until WindowDidLoad has created the map view.
        /// </summary>
        public PixelPoint Center
        {
            get
            {
                if (_mapView == null)
                {
                    return null;
                }

                return _mapView.Centre;
            }
            set
            {
                if (_mapView != null)
                {
                    _mapView.Centre = value;
                }
            }
        }

        /// <summary>
        /// Returns 0 before the map view exists, otherwise the map view's current map type zoom ID.
        /// </summary>
        public int GetMapTypeZoomID()
        {
            if (_mapView == null)
            {
                return 0;
            }

            return _mapView.MapTypeZoomID;
        }

        #endregion

        //strongly typed window accessor
        public new MainWindow Window
        {
            get
            {
                return (MainWindow)base.Window;
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        /// <summary>
        /// Backing field for SharedController; it is only filled through that getter.
        /// </summary>
        static MainWindowController _SharedController;
        /// <summary>
        /// The last item of the application's Windows menu as it stands during WindowDidLoad; its
        /// check mark is set in MenuWillOpen from this window's key status.
        /// </summary>
        private NSMenuItem _MainWindowMenuItem;

        /// <summary>
        /// Makes this controller the delegate of the Windows menu, so menuNeedsUpdate:
        /// (MenuWillOpen) is called before that menu opens.
        /// </summary>
        private void SetWindowMenuDelegate()
        {
            Selector sel = new Selector("setDelegate:");

            NSApplication.SharedApplication.WindowsMenu.WeakDelegate = this;
        }

        public override bool AcceptsFirstResponder()
        {
            return true;
        }

        /// <summary>
        /// The steps run in order: observers and menus are wired first, then the map view is
        /// created and sized, and only after it replaces the content view are the toolbar, size and
        /// map list refreshed, because those steps read Window.ContentView or _mapView.
        /// </summary>
        public override void WindowDidLoad()
        {
            // Set window title
            Window.Title = "Outdoor Map Navigator";

            // Both observers pass a null object, so they fire for every window in the app;
            // BecameKeyNotification filters by IsKeyWindow.
            NSNotificationCenter.DefaultCenter.AddObserver(this, new Selector("ResignKeyNotification:"), NSWindow.DidResignKeyNotification, null);
            NSNotificationCenter.DefaultCenter.AddObserver(this, new Selector("BecameKeyNotification:"), NSWindow.DidBecomeKeyNotification, null);

            SetWindowMenuDelegate();

            // Taken after SetWindowMenuDelegate, as the item that was last in the Windows menu at
            // that moment.
            _MainWindowMenuItem = NSApplication.SharedApplication.WindowsMenu.ItemAt(NSApplication.SharedApplication.WindowsMenu.Count - 1);
            _MainWindowMenuItem.Activated += (sender, e) => Window.MakeKeyWindow();

            // Starts the shared GPX collection empty for this window session.
            GPXManager.GPXS = new OMN2Core.Utils.DirtyCollection<OMN2.Map.GPX>();

            // The popup is given as the notification object, so PopUpWillShow runs only for this
            // popup's own menu.
            NSNotificationCenter.DefaultCenter.AddObserver(this, new Selector("PopUpWillShow:"), (NSString)"NSPopUpButtonWillPopUpNotification", GotoMapPopup);

            // Activate goto map changes
            GotoMapPopup.RemoveAllItems();
            // Choosing "My Maps" opens that window instead of changing map, and the blank first
            // item (see UpdateGotoMapPopUp) is ignored; any other title is kept as the popup's
            // title and passed to LoadRelated.
            GotoMapPopup.Activated += (sender, e) =>
            {
                var control = (NSPopUpButton)sender;
                if (control.TitleOfSelectedItem.Equals("My Maps"))
                {
                    CoreMyMapsWindow.Show();
                }
                else if (!control.TitleOfSelectedItem.Equals(""))
                {
                    string s = control.TitleOfSelectedItem;
                    control.Title = s;
                    LoadRelated(s);
                }
            };

            //Setup context menu
            ContextMenu.AutoEnablesItems = false;
            // These handlers dereference _mapView without a check; they can only fire after the
            // map view below has been created, because the context menu is shown only from mouse
            // handlers.
            AddWaypointMenuItem.Activated += (sender, e) => _mapView.AddWaypoint();
            EditWaypointMenuItem.Activated += (sender, e) => CoreEditWaypoint.Show();
            StartRouteMenuItem.Activated += (sender, e) => _mapView.StartRoute();
            EndRouteMenuItem.Activated += (sender, e) => _mapView.EndRoute(_mapView.Zoom);
            ContinueRouteMenuItem.Activated += (sender, e) => _mapView.ContinueRoute();
            DeleteRouteMenuItem.Activated += (sender, e) => GPXManager.DeleteCollection();
            DeleteMenuItem.Activated += (sender, e) => GPXManager.DeleteSelections();
            CloseProfileMenuItem.Activated += (sender, e) => StaticData.ShowProfile = false;
            ShowProfileMenuItem.Activated += (sender, e) => StaticData.ShowProfile = !StaticData.ShowProfile;

            //Initialize MapView
            _mapView = new MapView();
            // Restores the centre and zoom saved in StaticSettings before the view starts running.
            _mapView.Centre = StaticSettings.LeftMapCenterPoint;
            _mapView.Zoom = StaticSettings.Zoom;

            _mapView.Run();
            // Published as the left map so that other code reaching it through StaticData works on
            // this same instance.
            OMN2.Utils.StaticData.LeftMap = _mapView;

            CoreGraphics.CGRect bounds = _mapView.Window.Frame;
            CoreGraphics.CGRect r = Window.ContentView.Frame;

            // The back buffer and viewport are set from the content view frame so the first
            // rendered frame matches the window; later sizes go through WindowDidResize.
            _mapView.GraphicsDevice.PresentationParameters.BackBufferWidth = (int)r.Width;
            _mapView.GraphicsDevice.PresentationParameters.BackBufferHeight = (int)r.Height;

            var viewport = new Microsoft.Xna.Framework.Graphics.Viewport();
            viewport.X = (int)r.X;
            viewport.Y = (int)r.Y;
            viewport.Width = (int)r.Width;
            viewport.Height = (int)r.Height;
            _mapView.GraphicsDevice.Viewport = viewport;

            // The map view's own view replaces the window content, and its NextResponder is set to
            // this controller so mouse, scroll and key events it passes on arrive at the overrides
            // below.
            Window.ContentView = _mapView.Window;
            _mapView.Window.NextResponder = this;

            Window.MakeFirstResponder(Window.ContentView);

            ShowHideSubscribe();
            // Called with null, because the handler uses only the current content frame and not
            // the notification.
            WindowDidResize(null);
            UpdateGotoMapList();
        }

        [Export("print:")]
        void Print(NSObject menuItem)
        {
            Console.WriteLine("Print called");
        }

        // Called by 'Subscribe' toolbar item
        [Action("subscribe:")]
        void Subscribe_OnClick(NSObject sender)
        {
            // Goes through the static MainViewModel.SubscribeButton rather than the _mainViewModel
            // instance.
            MainViewModel.SubscribeButton();
        }

        // Called by 'Demo' toolbar item
        [Action("viewDemo:")]
        void ViewDemoMap_OnClick(NSObject sender)
        {
            // After the demo map is shown, the toolbar is rebuilt, because ShowHideSubscribe picks
            // "ViewDemo" or "Return" from StaticData.LastPosition.
            _mainViewModel.ViewDemoMap();
            ShowHideSubscribe();
        }

        /// <summary>
        /// View-model events may arrive off the UI thread, so all control updates are dispatched
        /// through IDispatchOnUIThread.
        /// </summary>
        private void OnPropertyChanged(object obj, PropertyChangedEventArgs args)
        {
            ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke(() =>
            {
                //Already on the UI thread...
                if (args.PropertyName.Equals("Centre"))
                {
                    // For "Centre" the sender object itself is cast to a PixelPoint and applied to
                    // the map view.
                    _mapView.Centre = (PixelPoint)obj;
                }
                else if (args.PropertyName.Equals("RelatedMaps"))
                {
                    UpdateGotoMapPopUp();
                }
                else if (args.PropertyName.Equals("RelatedMapsSelected"))
                {
                    GotoMapPopup.Title = _mainViewModel.RelatedMapsSelected;
                }
                else if (args.PropertyName.Equals("MousePositionText"))
                {
                    UpdateGridInfo();
                }
            });
        }


        /// <summary>
        /// Works on toolbar slots 4 and 5: it first strips any Subscribe, ViewDemo or Return item
        /// found at index 4, so the toolbar needs at least five items each time index 4 is read. It
        /// then inserts Subscribe at 4, followed by ViewDemo at 5 when there is no LastPosition or
        /// Return at 5 when there is one, and this happens only while BuySubscription is true.
        /// </summary>
        void ShowHideSubscribe()
        {
            // The three checks run in this order, so a Subscribe, ViewDemo, Return sequence left
            // by an earlier call shifts into slot 4 and is removed one by one.
            if (Window.Toolbar.Items[4].Identifier == "Subscribe")
            {
                Window.Toolbar.RemoveItem(4);
            }

            if (Window.Toolbar.Items[4].Identifier == "ViewDemo")
            {
                Window.Toolbar.RemoveItem(4);
            }

            if (Window.Toolbar.Items[4].Identifier == "Return")
            {
                Window.Toolbar.RemoveItem(4);
            }

            if (_statisticsViewModel.BuySubscription)
            {
                if (Window.Toolbar.Items[4].Identifier != "Subscribe")
                {
                    Window.Toolbar.InsertItem("Subscribe", 4);
                }

                if (StaticData.LastPosition == null)
                {
                    if (Window.Toolbar.Items[5].Identifier != "ViewDemo")
                    {
                        Window.Toolbar.InsertItem("ViewDemo", 5);
                    }
                }
                else
                {
                    if (Window.Toolbar.Items[5].Identifier != "Return")
                    {
                        Window.Toolbar.InsertItem("Return", 5);
                    }
                }
            }
        }

	    /// <summary>
	    /// Any statistics change refreshes the grid label, because that label also shows
	    /// ItemStatsString; only BuySubscription changes also rebuild the toolbar.
	    /// </summary>
	    private void StatisticsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
	    {
		    if (e.PropertyName == "BuySubscription")
		    {
			    ShowHideSubscribe();
		    }
            UpdateGridInfo();
	    }

        /// <summary>
        /// Fetched from the AppDelegate on the first right-click, and subscribed only once because
        /// later clicks find it non-null.
        /// </summary>
        MenuViewModel _MenuViewModel;
        /// <summary>
        /// Keeps four context-menu items in step with visibility changes raised while the menu is
        /// in use; the rest are refreshed only in UpdateContextMenuStatus.
        /// </summary>
        void MenuViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("StylesMenuVisible"))
            {
                StylesMenuItem.Hidden = !_MenuViewModel.StylesMenuVisible;
            }
            else if (e.PropertyName.Equals("AddWaypoint"))
            {
                AddWaypointMenuItem.Hidden = !_MenuViewModel.AddWaypoint;
            }
            else if (e.PropertyName.Equals("StartRoute"))
            {
                StartRouteMenuItem.Hidden = !_MenuViewModel.StartRoute;
            }
            else if (e.PropertyName.Equals("EndRoute"))
            {
                EndRouteMenuItem.Hidden = !_MenuViewModel.EndRoute;
            }
        }
        /// <summary>
        /// True within 5 points of the profile panel's top edge while the profile is shown; with
        /// Top at 400 any Y from 395 to 405 counts, as long as X lies inside the panel.
        /// </summary>
        private bool AboveProfileDivider(PointF aPointF)
        {
            if (StaticData.ShowProfile &&
                aPointF.X >= StaticData.ProfileRect.Left && aPointF.X <= StaticData.ProfileRect.Right &&
                aPointF.Y <= StaticData.ProfileRect.Top + 5 && aPointF.Y >= StaticData.ProfileRect.Top - 5)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Checks the whole profile panel rectangle in the flipped, top-left-origin coordinates
        /// built by the mouse handlers.
        /// </summary>
        private bool AboveProfile(PointF aPointF)
        {
            if (StaticData.ShowProfile &&
                aPointF.X >= StaticData.ProfileRect.Left && aPointF.X <= StaticData.ProfileRect.Right &&
                aPointF.Y <= StaticData.ProfileRect.Bottom && aPointF.Y >= StaticData.ProfileRect.Top)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Last Y seen during a divider drag; MouseDragged changes RouteProfileHeight by the
        /// difference from it.
        /// </summary>
        private int _resizingY;
        /// <summary>
        /// Set when a press lands on the divider and cleared in MouseUp, so drags until then resize
        /// the profile instead of moving the map.
        /// </summary>
        private bool _resizingProfile = false;
        public override void MouseDown(NSEvent theEvent)
        {
            // Tells listeners that the main window is active before the click is handled.
            NSNotificationCenter.DefaultCenter.PostNotificationName("MainWindowActiveNotification", this);

            _mapView.MenuOpen = false;
            //Don't use NSEvent.CurrentMouseLocation view is interpolated by 2 for zoom amount, use AppKit controller location in window
            CoreGraphics.CGPoint mouseLoc = theEvent.LocationInWindow;
            // AppKit window coordinates start at the bottom left, and the map uses a top-left
            // origin, so Y is flipped: with a 600-point content height, a click at Y 100 becomes
            // 500.
            mouseLoc.Y = Window.ContentView.Frame.Height - mouseLoc.Y;
            PointF aPointF = new PointF((float)mouseLoc.X, (float)mouseLoc.Y);

            // A press on the divider only starts a resize and returns before any map selection or
            // menu handling.
            if (AboveProfileDivider(aPointF))
            {
                _resizingProfile = true;
                _resizingY = (int)aPointF.Y;
                return;
            }

            StaticData.MouseDownOverProfile = AboveProfile(aPointF);
            // Keeps only the device-independent modifier bits, so the equality test below passes
            // for Control alone; Control plus Shift is treated as a plain click.
            uint modifier = ((uint)theEvent.ModifierFlags & 0xFFFF0000U);
            NSEventModifierMask eventFlags = (NSEventModifierMask)Enum.ToObject(typeof(NSEventModifierMask), modifier);
            if (eventFlags == NSEventModifierMask.ControlKeyMask) //Right mouse
            {
                // If the app delegate has no menu view model yet, the click is dropped without
                // showing the context menu.
                if (_MenuViewModel == null)
                {
                    var del = (AppDelegate)NSApplication.SharedApplication.Delegate;
                    _MenuViewModel = del.MenuVM;
                    if (_MenuViewModel == null)
                    {
                        return;
                    }
                    _MenuViewModel.PropertyChanged += MenuViewModel_PropertyChanged;
                }

                StaticData.RightMouseDown = true;

                if (StaticData.MouseDownOverProfile)
                {
                    _MenuViewModel.Update();
                    _mapView.prevPointRight = aPointF;
                    NSMenu.PopUpContextMenu(ContextMenu, theEvent, Window.ContentView);
                }
                else
                {
                    // A control-click on an unselected item first simulates a full left click so
                    // that the item becomes the selection the menu acts on; this is skipped while
                    // Ctrl is tracked as down, while several items are selected, or while a route
                    // is being plotted.
                    if (!StaticData.CtrlKeyDown && !GPXManager.MoreThanOneItemSelected() && !StaticData.PlottingRoute) //No others selected so right mouse click make this only selected
                    {
                        _mapView.OnMouseMove(aPointF, false, _mapView.Zoom);
                        _mapView.OnLeftMouseDown(aPointF);
                        _mapView.OnLeftMouseUp();
                        _MenuViewModel.Update();
                    }

                    // Records where the menu was opened so that the map view can place actions
                    // such as AddWaypoint there.
                    _mapView.prevPointRight = aPointF;
                    NSMenu.PopUpContextMenu(ContextMenu, theEvent, Window.ContentView);
                }
            }
            else if (AboveProfile(aPointF))
            {
                return;
            }
            else
            {
                StaticData.RightMouseDown = false;
                // The move is sent before the press so the map view has the current hover position
                // when it handles the press.
                _mapView.OnMouseMove(aPointF, false, _mapView.Zoom);
                _mapView.OnLeftMouseDown(aPointF);
            }
        }
        /// <summary>
        /// Same flow as the control-click branch of MouseDown, but RightMouseDown is set to true
        /// only when the click lands on the profile panel.
        /// </summary>
        public override void RightMouseDown(NSEvent theEvent)
        {
            CoreGraphics.CGPoint mouseLoc = theEvent.LocationInWindow;
            mouseLoc.Y = Window.ContentView.Frame.Height - mouseLoc.Y;
            PointF aPointF = new PointF((float)mouseLoc.X, (float)mouseLoc.Y);
            StaticData.MouseDownOverProfile = AboveProfile(aPointF);
            StaticData.RightMouseDown = false;

            if (_MenuViewModel == null)
            {
                var del = (AppDelegate)NSApplication.SharedApplication.Delegate;
                _MenuViewModel = del.MenuVM;
                if (_MenuViewModel == null)
                {
                    return;
                }
                _MenuViewModel.PropertyChanged += MenuViewModel_PropertyChanged;
            }

            if (StaticData.MouseDownOverProfile)
            {
                StaticData.RightMouseDown = true;

                _MenuViewModel.Update();
                _mapView.prevPointRight = aPointF;
                NSMenu.PopUpContextMenu(ContextMenu, theEvent, Window.ContentView);
            }
            else
            {
                if (!StaticData.CtrlKeyDown && !GPXManager.MoreThanOneItemSelected() && !StaticData.PlottingRoute) //No others selected so right mouse click make this only selected
                {
                    _mapView.OnMouseMove(aPointF, false, _mapView.Zoom);
                    _mapView.OnLeftMouseDown(aPointF);
                    _mapView.OnLeftMouseUp();
                    _MenuViewModel.Update();
                }

                _mapView.prevPointRight = aPointF;
                NSMenu.PopUpContextMenu(ContextMenu, theEvent, Window.ContentView);
            }
        }

        /// <summary>
        /// Switches to the up-down cursor over the divider and the arrow cursor elsewhere.
        /// </summary>
        public override void MouseMoved(NSEvent theEvent)
        {
            CoreGraphics.CGPoint mouseLoc = theEvent.LocationInWindow;
            mouseLoc.Y = Window.ContentView.Frame.Height - mouseLoc.Y;
            PointF aPointF = new PointF((float)mouseLoc.X, (float)mouseLoc.Y);
            if (AboveProfileDivider(aPointF))
            {
                NSCursor.ResizeUpDownCursor.Set();
            }
            else
            {
                NSCursor.ArrowCursor.Set();
            }

            if (AboveProfile(aPointF))
            {
                // Over the profile only the hover X is recorded, and a repaint is forced; the map
                // itself gets no move.
                StaticData.ProfileMouseLocationX = (int)aPointF.X;
                StaticData.ForceRepaint = true;
            }
            else
            {
                // -1 marks that the mouse is outside the profile.
                StaticData.ProfileMouseLocationX = -1;

                // A set DisableMouse swallows exactly one move before map tracking resumes.
                if (StaticData.DisableMouse)
                {
                    StaticData.DisableMouse = false;
                }
                else
                {
                    _mapView.OnMouseMove(aPointF, false, _mapView.Zoom);
                    // Sends the position in map pixel coordinates to the view model, whose
                    // MousePositionText change updates the grid label through OnPropertyChanged.
                    _mainViewModel.MousePositionChanged(_mapView.PointFToPixelPoint(aPointF));
                }
            }
        }

        public override void MouseDragged(NSEvent theEvent)
        {
            if (_mapView == null)
            {
                return;
            }

            CoreGraphics.CGPoint mouseLoc = theEvent.LocationInWindow;
            mouseLoc.Y = Window.ContentView.Frame.Height - mouseLoc.Y;
            // Drags whose flipped Y lies above or below the content area are ignored.
            if (mouseLoc.Y < 0 || mouseLoc.Y > Window.ContentView.Frame.Height)
            {
                return;
            }
            PointF aPointF = new PointF((float)mouseLoc.X, (float)mouseLoc.Y);
            if (_resizingProfile)
            {
                // The height shrinks by the downward drag distance: from _resizingY 400 to a drag
                // at 390 the profile grows by 10 points, and the new Y becomes the reference for
                // the next event.
                StaticSettings.RouteProfileHeight -= ((int)mouseLoc.Y - _resizingY);
                _resizingY = (int)mouseLoc.Y;
                StaticData.ForceRepaint = true;
            }
            else
            {
                _mapView.OnMouseMove(aPointF, true, _mapView.Zoom);
            }
        }

        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);
            _resizingProfile = false;
            // Null resets the three-state right-button flag, which is neither right nor left
            // between presses.
            StaticData.RightMouseDown = null;
            _mapView.OnLeftMouseUp();
        }

        public override void MagnifyWithEvent(NSEvent theEvent)
        {
            if (_mapView != null)
            {
                // The pinch magnification is added to the zoom as is, without the 0.05 step used
                // for buttons and wheels.
                _mapView.Zoom += theEvent.Magnification;
            }
        }

        public override void ScrollWheel(NSEvent theEvent)
        {
            base.ScrollWheel(theEvent);
            if (_mapView == null)
            {
                return;
            }

            // With Shift, wheel up zooms out and wheel down zooms in, the reverse of the plain
            // mouse wheel branch below.
            if ((theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) != 0)
            {
                //Shift Key is pressed
                if (theEvent.DeltaY > 0)
                {
                    _mapView.Zoom -= 0.05;
                }
                else if (theEvent.DeltaY < 0)
                {
                    _mapView.Zoom += 0.05;
                }
            }
            else
            {
                // A set Phase or MomentumPhase marks a trackpad gesture, whose deltas pan the map;
                // events with neither are handled as wheel clicks.
                if (theEvent.MomentumPhase != NSEventPhase.None || theEvent.Phase != NSEventPhase.None)
                {
                    // use delta x and y to move map (Phase indicates gesture)
                    _mapView.Move(theEvent.DeltaX * _scrollMultiplier, theEvent.DeltaY * _scrollMultiplier);
                }
                else
                {
                    //Ordinary mouse
                    if (theEvent.DeltaY > 0)
                    {
                        _mapView.Zoom += 0.05;
                    }
                    else if (theEvent.DeltaY < 0)
                    {
                        _mapView.Zoom -= 0.05;
                    }
                }
            }
        }

        public override void KeyDown(NSEvent theEvent)
        {
            if (_mapView == null)
            {
                return;
            }

            switch (theEvent.KeyCode)
            {
                case 126: //up arrow
                    // Arrow keys move the map by a fixed 50 points, with the sign opposite to the
                    // arrow on the horizontal axis.
                    _mapView.Move(0, _mapPointsToMove);
                    break;
                case 125: // down arrow
                    _mapView.Move(0, -_mapPointsToMove);
                    break;
                case 124: //right arrow
                    _mapView.Move(-_mapPointsToMove, 0);
                    break;
                case 123: //left arrow
                    _mapView.Move(_mapPointsToMove, 0);
                    break;
                case 51:  //Delete key
                    // Passes the current zoom so the map view can handle deletion at that zoom.
                    _mapView.DeleteKey(_mapView.Zoom);
                    break;
                default:
                    break;
            }
        }

        public override void FlagsChanged(NSEvent theEvent)
        {
            base.FlagsChanged(theEvent);

            // Masks to the device-independent modifier bits, as in MouseDown, before testing
            // Shift.
            uint modifier = ((uint)theEvent.ModifierFlags & 0xFFFF0000U);
            NSEventModifierMask eventFlags = (NSEventModifierMask)Enum.ToObject(typeof(NSEventModifierMask), modifier);

            // Every Shift change forces a repaint so the map can redraw with the new ShiftDown
            // state.
            if ((eventFlags & NSEventModifierMask.ShiftKeyMask) == 0) //Shift not held
            {
                StaticData.ShiftDown = false;
                StaticData.ForceRepaint = true;
            }
            else
            {
                if ((eventFlags & NSEventModifierMask.ShiftKeyMask) != 0)
                {
                    StaticData.ShiftDown = true;
                    StaticData.ForceRepaint = true;
                }
            }
        }

        StatisticsViewModel _statisticsViewModel;

        /// <summary>
        /// The grid label shows two lines, the mouse position text and then the item statistics;
        /// Copy takes that combined text.
        /// </summary>
        private void UpdateGridInfo()
        {
            string text = string.Format("{0}\n{1}", _mainViewModel.MousePositionText, _statisticsViewModel.ItemStatsString);
            LblGridRef.StringValue = text;
        }

        /// <summary>
        /// After switching map the view is reloaded and sized to the current content frame, then
        /// the goto list is refreshed for the new map.
        /// </summary>
        private void ShowMap(MapViewModel selectedMap)
        {
            _mapView.SelectedMap = selectedMap;
            _mapView.Reload();
            var newScreenSize = new System.Drawing.Size((int)Window.ContentView.Frame.Size.Width, (int)Window.ContentView.Frame.Size.Height);
            _mapView.OnSizeChanged(newScreenSize);
            UpdateGotoMapList();
        }

        /// <summary>
        /// Update the related maps menu background to show the related maps and then update the goto maps list
        /// </summary>
        private void UpdateGotoMapPopUp()
        {
            // Nothing changes while RelatedMaps is null, so the popup keeps its old items.
            if (_mainViewModel.RelatedMaps != null)
            {
                GotoMapPopup.RemoveAllItems();
                // A blank first item shifts every related map down one place; selecting it does
                // nothing in the Activated handler.
                GotoMapPopup.AddItem("");

                foreach (var map in _mainViewModel.RelatedMaps)
                {
                    // Empty strings in the list become separators, which still occupy a menu
                    // index, so positions stay aligned with RelatedMaps.
                    if (map.Equals(""))
                    {
                        GotoMapPopup.Menu.AddItem(NSMenuItem.SeparatorItem);
                    }
                    else
                    {
                        GotoMapPopup.AddItem(map);
                    }
                }

                if (_mainViewModel.RelatedMapsSelected != null)
                {
                    int iSelectedItem = _mainViewModel.RelatedMaps.IndexOf(_mainViewModel.RelatedMapsSelected);
                    // The +1 skips the blank first item: for RelatedMaps ["A", "", "B"] with "B"
                    // selected, IndexOf gives 2 and item 3 is selected; a name missing from the
                    // list gives -1 and selects the blank item.
                    GotoMapPopup.SelectItem(iSelectedItem + 1);
                }
            }
        }

        public void LoadRelated(string longMapTypeZoomName)
        {
            // Turns the long map name from the popup into a map type zoom ID, which the map view
            // then switches to.
            int mapTypeID = MapTypes.MapTypeZoomID(longMapTypeZoomName, 1f, true);
            _mapView.ChangeMap(mapTypeID);
        }

        /// <summary>
        /// Update the list of maps for Goto Show
        /// </summary>
        private void UpdateGotoMapList()
        {
            if (_mapView == null)
            {
                return;
            }

            // Does nothing until the map view exists; otherwise it asks the view model to rebuild
            // RelatedMaps, whose change notification repopulates the popup.
            _mainViewModel.MapsDropDownOpenedCommand.Execute(null);
        }

        /// <summary>
        /// Update the visibility and labels for the various menu options
        /// </summary>
        private void UpdateContextMenuStatus()
        {
            ContinueRouteMenuItem.Title = _MenuViewModel.ContinueRouteHeader;
            DeleteMenuItem.Title = _MenuViewModel.DeleteWaypointHeader;
            DeleteRouteMenuItem.Title = _MenuViewModel.DeleteRouteTrackHeader;
            LineStyleMenuItem.Title = _MenuViewModel.LineMenuHeader;
            WaypointIconsOnRouteMenuItem.Title = _MenuViewModel.RouteWaypointIcons;
            WaypointStyleOnRouteMenuItem.Title = _MenuViewModel.RouteWaypointStyles;
            ShowProfileMenuItem.Title = _MenuViewModel.ShowRouteProfileHeader;

            //Update the list of alternative icons for selected icon
            _MenuViewModel.UpdateWpIconSubItems();

            //Update the list of alternative styles for selected style
            _MenuViewModel.UpdateWpStyleSubItems();

            _MenuViewModel.UpdateLineStyleSubItems();
            _MenuViewModel.UpdateSegmentStyleSubItems();
            _MenuViewModel.UpdateRouteWaypointIconsSubItems();
            _MenuViewModel.UpdateRouteWaypointStylesSubItems();

            StylesMenuItem.Hidden = !_MenuViewModel.StylesMenuVisible;
            
            AddWaypointMenuItem.Hidden = !_MenuViewModel.AddWaypoint;
            StartRouteMenuItem.Hidden = !_MenuViewModel.StartRoute;
            EndRouteMenuItem.Hidden = !_MenuViewModel.EndRoute;
            ContinueRouteMenuItem.Hidden = !_MenuViewModel.CanContinueRoute;
            DeleteRouteMenuItem.Hidden = !_MenuViewModel.DeleteRouteTrackEnabled;
            DeleteMenuItem.Hidden = !_MenuViewModel.DeleteEnabled;
            // The Edit item follows DeleteEnabled and the Show Profile item follows
            // DeleteRouteTrackEnabled, so they appear and disappear together with those delete
            // items.
            EditWaypointMenuItem.Hidden = !_MenuViewModel.DeleteEnabled;
            ShowProfileMenuItem.Hidden = !_MenuViewModel.DeleteRouteTrackEnabled;
            ShowProfileMenuItem.State = (_MenuViewModel.ProfileVisible ? NSCellStateValue.On : NSCellStateValue.Off);
            CloseProfileMenuItem.Hidden = !_MenuViewModel.MouseDownOverProfile;

            // Each submenu is cleared and refilled from the view model's current items every time
            // the context menu opens.
            WaypointIconsMenuItem.Submenu.RemoveAllItems();
            foreach (var item in _MenuViewModel.WaypointIconMenuItems)
            {
                WaypointIconsMenuItem.Submenu.AddItem(item);
            }

            WaypointStyleMenuItem.Submenu.RemoveAllItems();
            foreach(var item in _MenuViewModel.WaypointStyleMenuItems)
            {
                WaypointStyleMenuItem.Submenu.AddItem(item);
            }

            LineStyleMenuItem.Submenu.RemoveAllItems();
            foreach (var item in _MenuViewModel.LineStyleMenuItems)
            {
                LineStyleMenuItem.Submenu.AddItem(item);
            }

            SegmentStyleMenuItem.Submenu.RemoveAllItems();
            foreach (var item in _MenuViewModel.SegmentStyleMenuItems)
            {
                SegmentStyleMenuItem.Submenu.AddItem(item);
            }

            WaypointIconsOnRouteMenuItem.Submenu.RemoveAllItems();
            foreach (var item in _MenuViewModel.RouteWaypointIconMenuItems)
            {
                WaypointIconsOnRouteMenuItem.Submenu.AddItem(item);
            }

            WaypointStyleOnRouteMenuItem.Submenu.RemoveAllItems();
            foreach (var item in _MenuViewModel.RouteWaypointStyleMenuItems)
            {
                WaypointStyleOnRouteMenuItem.Submenu.AddItem(item);
            }

            // Waypoint, route-waypoint, line and segment submenus are hidden by their visibility
            // flags only after being filled.
            WaypointIconsMenuItem.Hidden = !_MenuViewModel.WaypointMenuVisible;
            WaypointStyleMenuItem.Hidden = !_MenuViewModel.WaypointMenuVisible;
            WaypointIconsOnRouteMenuItem.Hidden = !_MenuViewModel.LineMenuVisible;
            WaypointStyleOnRouteMenuItem.Hidden = !_MenuViewModel.LineMenuVisible;
            LineStyleMenuItem.Hidden = !_MenuViewModel.LineMenuVisible;
            SegmentStyleMenuItem.Hidden = !_MenuViewModel.SegmentMenuVisible;
        }

        [Export("PopUpWillShow:")]
        private void PopUpWillShow(Foundation.NSNotification obj)
        {
            // Becoming the popup menu's delegate lets MenuWillOpen set the popup title when this
            // menu opens.
            GotoMapPopup.Menu.WeakDelegate = this;
            UpdateGotoMapList();
            NSNotificationCenter.DefaultCenter.PostNotificationName("MainWindowActiveNotification", this);
        }

        [Export("BecameKeyNotification:")]
        private void BecameKeyNotification(Foundation.NSNotification obj)
        {
            Console.WriteLine("Main became key");
            // The observer sees every window that becomes key, so the notification is posted only
            // when it is this window.
            if (Window.IsKeyWindow)
            {
                NSNotificationCenter.DefaultCenter.PostNotificationName("MainWindowActiveNotification", this);
            }
        }

        [Export("ResignKeyNotification:")]
        private void ResignKeyNotification(Foundation.NSNotification obj)
        {
            Console.WriteLine("Resigning key main");
        }

        /// <summary>
        /// Exported as the menuNeedsUpdate: delegate method, so it runs before any menu whose
        /// delegate is this controller is shown; the last branch covers the Windows menu, ticking
        /// the main window item only while this window is key.
        /// </summary>
        [Export("menuNeedsUpdate:")]
        public void MenuWillOpen(NSMenu menu)
        {
            if (menu == ContextMenu)
            {
                // Mouse-over state is cleared before the menu is rebuilt.
                StaticData.SetClearMouseOver();
                UpdateContextMenuStatus();
            }
            else if (menu == GotoMapPopup.Menu)
            {
                GotoMapPopup.Title = _mainViewModel.RelatedMapsSelected;
            }
            else if (Window.IsKeyWindow)
            {
                _MainWindowMenuItem.State = NSCellStateValue.On;
            }
            else
            {
                _MainWindowMenuItem.State = NSCellStateValue.Off;
            }
        }

        [Export("menuDidClose:")]
        public void MenuDidClose(NSMenu menu)
        {
        }

        [Export("windowShouldClose:")]
        public bool WindowShouldClose(Foundation.NSNotification notification)
        {
	        // Waits synchronously on the task's Result, so the window stays blocked until the user
	        // answers the unsaved-edits prompt; a false answer keeps the window open.
	        bool valid = GPXManager.AllowExit("You have unsaved edits. Save now?", "Unsaved changes").Result;

			if (valid)
			{
				CoreMainWindow.Close();
			}
			return valid;
        }

        [Export("windowWillClose:")]
        public void WindowWillClose(Foundation.NSNotification notification)
        {
            // Closing the main window ends the whole application.
            NSApplication.SharedApplication.Terminate(this);
        }

        [Export("windowDidResize:")]
        public void WindowDidResize(Foundation.NSNotification notification)
        {
            // Ignored before the map view exists; otherwise the map view is told the new
            // whole-point content size.
            if (_mapView != null)
            {
                var newScreenSize = new System.Drawing.Size((int)Window.ContentView.Frame.Size.Width, (int)Window.ContentView.Frame.Size.Height);
                _mapView.OnSizeChanged(newScreenSize);
            }
        }

        [Export("copy:")]
        void Copy(NSObject sender)
        {
            var pasteBoard = NSPasteboard.GeneralPasteboard;
            // Declares the plain string type before writing, and the written text is the grid
            // label's two lines.
            pasteBoard.DeclareTypes(new[] { (string)NSPasteboard.NSStringType }, this);
            pasteBoard.SetStringForType(LblGridRef.StringValue, NSPasteboard.NSStringType);
        }
    }
}
