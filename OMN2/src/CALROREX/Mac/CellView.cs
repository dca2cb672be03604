/*
 * Provides macOS AppKit views and window controllers that keep controls and shared model objects
 * in step. Explorer cell views subscribe to the wrapped tree item's PropertyChanged, mirror
 * ShowOnMap and brush changes onto their button, layer and text color on the UI thread, and write
 * button clicks back. The two style windows bind their controls both ways to one SMViewModel
 * instance, rebuild style popups when the style collections change, and raise or lower their
 * window level on app and window notifications. Saving happens when a window closes. Utils
 * converts and resizes images, and HoverTableView tracks the row under the pointer and raises
 * RowChanged when it changes.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Foundation;

using OMN2.Services;
using OMN2.Utils;
using BRATAVIA.ViewModels;
using BRATAVIA.Shared.ViewModels;

namespace CALROREX.Mac
{
	/// <summary>
	/// Holds an arbitrary managed object in an NSObject so it can travel through AppKit APIs that
	/// take NSObject; DataExplorerCellView reads a TreeViewItemBase back out of Object.
	/// </summary>
	internal class NSObjectWrapper : NSObject {
		public NSObjectWrapper() {

		}

		/// <summary>
		/// Used when the runtime wraps an existing native instance.
		/// </summary>
		public NSObjectWrapper(IntPtr handle) : base(handle){

		}

		public object Object { get; set; }

	}

	/// <summary>
	/// The Register name is the class name the XIB refers to.
	/// </summary>
	[Register("WaypointCell")]
	public class WaypointCell : NSTextFieldCell
	{
		OMN2.Map.Waypoint _TableViewItem;

		public OMN2.Map.Waypoint TableViewItem
		{
			get
			{
				return _TableViewItem;
			}
			set
			{
				_TableViewItem = value;
				// Removing before adding keeps exactly one subscription even when the same item is
				// assigned twice.
				_TableViewItem.PropertyChanged -= ItemPropertyChanged;
				_TableViewItem.PropertyChanged += ItemPropertyChanged;
			}
		}

		public DEViewModel DeVM { get; set; }

		public WaypointCell(IntPtr handle) : base(handle)
		{
		}

        void ItemPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
		}
	}

	[Register("DataExplorerCellView")]
	public class DataExplorerCellView : NSTableCellView
	{
		/// <summary>
		/// Raised after the background color has been updated from BackgroundBrush, so listeners
		/// see the new color.
		/// </summary>
		public EventHandler OnMouseHover;
		public NSObject TreeViewItem
		{
			get
			{
				return _TreeViewItem;
			}
			set
			{
				// Detaches from the previously bound item first, so a reused cell no longer reacts
				// to the item it showed before.
				var oldObj = (_TreeViewItem as NSObjectWrapper)?.Object as OMN2Core.GPX.TreeViewItemBase;
				if (oldObj != null)
					oldObj.PropertyChanged -= ItemPropertyChanged;
				_TreeViewItem = value;
                // The setter expects an NSObjectWrapper whose Object is a TreeViewItemBase; any
                // other value fails the casts with InvalidCastException.
                var obj = (OMN2Core.GPX.TreeViewItemBase)((NSObjectWrapper)_TreeViewItem).Object;
				obj.PropertyChanged -= ItemPropertyChanged;
				obj.PropertyChanged += ItemPropertyChanged;
			}
		}

		NSObject _TreeViewItem;

		[Outlet]
		public NSImageView ImageView { get; set; }

		[Outlet]
		public NSTextField TextView { get; set; }

        NSButton _BtnShow;

		/// <summary>
		/// Hooks the click handler when the outlet is connected; the remove-then-add keeps a single
		/// subscription.
		/// </summary>
		[Outlet]
			public NSButton BtnShow {
				get {
					return _BtnShow;
				}
				set {
					_BtnShow = value;
					_BtnShow.Activated -= BtnShow_Click;
					_BtnShow.Activated += BtnShow_Click;
				}
			}

        
		/// <summary>
		/// Maps three model property names to view updates and ignores every other name. Each
		/// update re-reads the currently bound item inside the dispatched lambda rather than using
		/// a value captured at event time.
		/// </summary>
		void ItemPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals ("ShowOnMap")) 
			{
				// AppKit controls must be changed on the main thread, so the update goes through
				// the IDispatchOnUIThread service.
				ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke (() => {

                    var actWp = (OMN2Core.GPX.TreeViewItemBase)((NSObjectWrapper)_TreeViewItem).Object;

					// The lambda may run after the cell was rebound to another item, so the state
					// is only copied when the event's sender is still the bound item.
					if (actWp == sender){
						BtnShow.State = actWp.ShowOnMap ? NSCellStateValue.On : NSCellStateValue.Off;

						// Each branch sets the same State from ShowOnMap, read through the GPX or
						// Track type when the item is one, otherwise through the base type.
						if(actWp is OMN2.Map.GPX) 
						{
							OMN2.Map.GPX wp = (OMN2.Map.GPX)actWp;
							BtnShow.State = wp.ShowOnMap ? NSCellStateValue.On : NSCellStateValue.Off;
						}
						else if(actWp is OMN2.Map.Track) 
						{
							OMN2.Map.Track wp = (OMN2.Map.Track)actWp;
							BtnShow.State = wp.ShowOnMap ? NSCellStateValue.On : NSCellStateValue.Off;
						}
						else
						{
							var wpBase = actWp;
							BtnShow.State = wpBase.ShowOnMap ? NSCellStateValue.On : NSCellStateValue.Off;
						}

						
					}
				});
			}

			if (e.PropertyName.Equals ("BackgroundBrush")) 
			{	
				ServiceLocator.Instance.GetService<IDispatchOnUIThread> ().Invoke (() => {

					var wp = (OMN2Core.GPX.TreeViewItemBase)((NSObjectWrapper)_TreeViewItem).Object;

					// Layer is non-null because the constructor sets WantsLayer.
					this.Layer.BackgroundColor = wp.BackgroundBrush.CGColor;

					if(OnMouseHover != null){
						OnMouseHover(this, EventArgs.Empty);
					}
				});
			}


			if (e.PropertyName.Equals ("ForegroundBrush")) 
			{
				ServiceLocator.Instance.GetService<IDispatchOnUIThread> ().Invoke (() => {

					var wp = (OMN2Core.GPX.TreeViewItemBase)((NSObjectWrapper)_TreeViewItem).Object;
					// The brush is assigned straight to TextColor, so ForegroundBrush must be an
					// NSColor.
					TextView.TextColor = wp.ForegroundBrush;
				});
			}
		}

		/// <summary>
		/// Writes the button's new state to the bound item's ShowOnMap, using the same type
		/// branches as ItemPropertyChanged. For example, turning the button On sets ShowOnMap to
		/// true.
		/// </summary>
		void BtnShow_Click (object sender, EventArgs e)
		{
            var wp = (OMN2Core.GPX.TreeViewItemBase)((NSObjectWrapper)TreeViewItem).Object;

			if (wp is OMN2.Map.GPX) 
			{
				OMN2.Map.GPX waypoint = (OMN2.Map.GPX)wp;
				waypoint.ShowOnMap = BtnShow.State == NSCellStateValue.On;
			}
			else if (wp is OMN2.Map.Track) 
			{
				OMN2.Map.Track waypoint = (OMN2.Map.Track)wp;
				waypoint.ShowOnMap = BtnShow.State == NSCellStateValue.On;
			}
			else
			{
				wp.ShowOnMap = BtnShow.State == NSCellStateValue.On;
			}

		}

		public DataExplorerCellView (IntPtr handle) : base(handle)
		{
			// Backs the view with a layer so ItemPropertyChanged can paint Layer.BackgroundColor.
			WantsLayer = true;
		}
	}

	[Register ("WaypointStyleWindow")]
	public class WaypointStyleWindow : NSWindow
	{
		// Called when created from unmanaged code
		public WaypointStyleWindow (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public WaypointStyleWindow (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		// Shared initialization code
		void Initialize ()
		{
		}
	}


	[Register ("WaypointStyleWindowController")]
	public class WaypointStyleWindowController : NSWindowController {
		// Called when created from unmanaged code
		public WaypointStyleWindowController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public WaypointStyleWindowController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		// Call to load from the XIB/NIB file
		public WaypointStyleWindowController () : base ("WaypointStyleWindow")
		{
			Initialize ();
		}
		// Shared initialization code
		void Initialize ()
		{
		}

		/// <summary>
		/// Exposes the window with its concrete type; the cast assumes the XIB window is a
		/// WaypointStyleWindow.
		/// </summary>
		public new WaypointStyleWindow Window {
			get { return (WaypointStyleWindow)base.Window; }
		}

		[Outlet]
		AppKit.NSPopUpButton PopupWaypointStyles { get; set; }

		[Outlet]
		AppKit.NSButton ChkShowIcon { get; set; }

		[Outlet]
		AppKit.NSButton ChkShowName { get; set; }

		[Outlet]
		AppKit.NSButton ChkShowComments { get; set; }

		[Outlet]
		AppKit.NSButton ChkShowDescription { get; set; }

		[Outlet]
		AppKit.NSPopUpButton PopupFont { get; set; }

		[Outlet]
		AppKit.NSPopUpButton PopupFontSize { get; set; }

		[Outlet]
		AppKit.NSColorWell CwFontColor { get; set; }

		[Outlet]
		AppKit.NSButton ChkUseBackground { get; set; }

        [Outlet]
        AppKit.NSColorWell CwBackgroundColor { get; set; }

		[Outlet]
		AppKit.NSSlider SldSize { get; set; }

		[Outlet]
		AppKit.NSButton BtnNew { get; set; }

		[Outlet]
		AppKit.NSButton BtnDelete { get; set; }

        /// <summary>
        /// Captured once when the controller is built; every control handler below reads and writes
        /// this instance.
        /// </summary>
        readonly SMViewModel _smvm = StaticData.SMViewModel;

		/// <summary>
		/// Subscribes to model and collection changes, fills the three popups, then gives each
		/// control its initial value from the view model and attaches a handler that writes user
		/// changes back.
		/// </summary>
		public override void WindowDidLoad ()
		{
			base.WindowDidLoad ();


			_smvm.PropertyChanged += PropertyChanged;

			OMN2.Models.MelvatraStyleManager.WpStylesObs.CollectionChanged += WpStylesObs_CollectionChanged;
			// The popups are filled before any SelectItem call, since selecting by title needs the
			// items to exist.
			FillWPStyleList ();
			FillFontList ();
			FillFontSizeList ();


			// Selects by title, which works because FillWPStyleList uses style names as item
			// titles.
			PopupWaypointStyles.SelectItem (_smvm.CurrentWpStyle.Name);

			PopupWaypointStyles.Activated += (sender, e) => {
				var item = PopupWaypointStyles.SelectedItem;
				// Style names act as keys here: with duplicate names the first match wins, and
				// with no match null is assigned.
				var style = OMN2.Models.MelvatraStyleManager.WpStylesObs.FirstOrDefault(s => s.Name == item.Title);

                _smvm.CurrentWpStyle = style;
				// Each visual change sets ForceRepaint so the map is redrawn with the new
				// settings.
				StaticData.ForceRepaint = true;
			};


			// Each checkbox follows this pattern: initial state from the view model, then a
			// handler that stores On as true and Off as false.
			ChkShowIcon.State = _smvm.ShowIcon ? NSCellStateValue.On : NSCellStateValue.Off;
			ChkShowIcon.Activated += (sender, e) => {

                _smvm.ShowIcon = ChkShowIcon.State == NSCellStateValue.On;
			};

			ChkShowName.State = _smvm.ShowName ? NSCellStateValue.On : NSCellStateValue.Off;
			ChkShowName.Activated += (sender, e) => {
                _smvm.ShowName = ChkShowName.State == NSCellStateValue.On;
			};

			ChkShowComments.State = _smvm.ShowComment ? NSCellStateValue.On : NSCellStateValue.Off;
			ChkShowComments.Activated += (sender, e) => {
                _smvm.ShowComment = ChkShowComments.State == NSCellStateValue.On;
			};

			ChkShowDescription.State = _smvm.ShowDescription ? NSCellStateValue.On : NSCellStateValue.Off;
			ChkShowDescription.Activated += (sender, e) => {
                _smvm.ShowDescription = ChkShowDescription.State == NSCellStateValue.On;
			};


			PopupFont.SelectItem (_smvm.FontSelected);
			PopupFont.Activated += (sender, e) => {
				var item = PopupFont.SelectedItem;
				_smvm.FontSelected = item.Title;

				StaticData.ForceRepaint = true;
			};

			PopupFontSize.SelectItem (_smvm.FontSizeSelected);
			PopupFontSize.Activated += (sender, e) => {
				var item = PopupFontSize.SelectedItem;
				_smvm.FontSizeSelected = item.Title;

				StaticData.ForceRepaint = true;
			};

		    CwFontColor.Color = _smvm.TextColor;
			CwFontColor.Activated += (sender, e) => {
				_smvm.TextColor = CwFontColor.Color;

				StaticData.ForceRepaint = true;
			};


			// Size
			SldSize.IntValue = _smvm.WpSize;
			SldSize.Activated += (sender, e) => {
                _smvm.WpSize = SldSize.IntValue;

				StaticData.ForceRepaint = true;
			};


			ChkUseBackground.State = _smvm.UseBackground ? NSCellStateValue.On : NSCellStateValue.Off;
			ChkUseBackground.Activated += (sender, e) => {
				_smvm.UseBackground = (ChkUseBackground.State == NSCellStateValue.On);
				// The background color well is enabled only while UseBackground is on, both here
				// and at load time.
				CwBackgroundColor.Enabled = _smvm.UseBackground;
				StaticData.ForceRepaint = true;
			};

			CwBackgroundColor.Color = _smvm.BackgroundColor;
			CwBackgroundColor.Enabled = _smvm.UseBackground;
			CwBackgroundColor.Activated += (sender, e) => {
				_smvm.BackgroundColor = CwBackgroundColor.Color;

				StaticData.ForceRepaint = true;
			};


			BtnNew.Activated += (sender, e) => {
				_smvm.NewWpCommand.Execute(null);
			};

			BtnDelete.Activated += (sender, e) => {
				_smvm.DeleteWpCommand.Execute(null);
			};
				
		}

		/// <summary>
		/// Lets callers persist the waypoint style without closing the window.
		/// </summary>
		public async Task Save()
		{
            await _smvm.SaveWpStyle();
		}
			
		/// <summary>
		/// When the main window becomes active, this window drops to normal level and goes behind
		/// it, unless the WinStylesWpOsx setting keeps it floating; a miniaturized window is left
		/// alone.
		/// </summary>
		[Export ("MainWindowActiveNotification:")]
		void MainWindowActiveNotification (NSNotification obj)
		{
			if (!Window.IsMiniaturized && !StaticSettings.WinStylesWpOsx) {
				Window.Level = NSWindowLevel.Normal;
				Window.OrderBack (this);
			}
		}

		/// <summary>
		/// Floats while it is the key window.
		/// </summary>
		[Export ("windowDidBecomeKey:")]
		void WindowDidBecomeKey (NSNotification obj)
		{
			Window.Level = NSWindowLevel.Floating;
		}

		/// <summary>
		/// On app activation the window floats again only when the WinStylesWpOsx setting asks for
		/// it.
		/// </summary>
		[Export ("ActiveAppNotification:")]
		void ActiveAppNotification (NSNotification obj)
		{
			if (StaticSettings.WinStylesWpOsx) {
				Window.Level = NSWindowLevel.Floating;
			}
		}

		/// <summary>
		/// When the app resigns, the window stops floating and moves back so it does not cover
		/// other apps.
		/// </summary>
		[Export ("ResignAppNotification:")]
		void ResignAppNotification (NSNotification obj)
		{
			Window.Level = NSWindowLevel.Normal;
			Window.OrderBack (this);
		}

		[Export ("windowWillMiniaturize:")]
		void WillMiniaturize (NSObject sender)
		{
			Window.Level = NSWindowLevel.Normal;
		}

		[Export ("windowWillClose:")]
		public async void WindowWillClose (NSNotification notification)
		{
			NSColorPanel.SharedColorPanel.OrderOut (null);

			CwBackgroundColor.Deactivate();
			CwFontColor.Deactivate();

            await _smvm.SaveWpStyle();

            OMN2.CoreWindows.CoreSMWpWindow.Close();
		}

		/// <summary>
		/// Pushes view model changes into the controls. At most one property name matches, so each
		/// branch returns. Setting a control's value from code does not send its action, so these
		/// updates do not loop back into the Activated handlers.
		/// </summary>
		void PropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals ("ShowIcon")) {
				ChkShowIcon.State = _smvm.ShowIcon ? NSCellStateValue.On : NSCellStateValue.Off;
				return;
			}
			if (e.PropertyName.Equals ("ShowName")) {
				ChkShowName.State = _smvm.ShowName ? NSCellStateValue.On : NSCellStateValue.Off;
				return;
			}
			if (e.PropertyName.Equals ("ShowComment")) {
				ChkShowComments.State = _smvm.ShowComment ? NSCellStateValue.On : NSCellStateValue.Off;
				return;
			}
			if (e.PropertyName.Equals ("ShowDescription")) {
				ChkShowDescription.State = _smvm.ShowDescription ? NSCellStateValue.On : NSCellStateValue.Off;
				return;
			}
			if (e.PropertyName.Equals ("WpSize")) {
				SldSize.IntValue = _smvm.WpSize;
				return;
			}
			if (e.PropertyName.Equals ("CurrentWpStyle")) {
				PopupWaypointStyles.Title = _smvm.CurrentWpStyle.Name;
				return;
			}
			if (e.PropertyName.Equals ("FontSelected")) {
				PopupFont.Title = _smvm.FontSelected;
				return;
			}
			if (e.PropertyName.Equals ("FontSizeSelected")) {
				PopupFontSize.Title = _smvm.FontSizeSelected;
			}
		}

		/// <summary>
		/// Any add, remove or replace rebuilds the whole popup from the current collection.
		/// </summary>
		void WpStylesObs_CollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
		{
			FillWPStyleList ();
		}

		/// <summary>
		/// Item titles are the style names, which the Activated handler later uses to look styles
		/// up.
		/// </summary>
		void FillWPStyleList ()
		{
			PopupWaypointStyles.RemoveAllItems ();

			foreach (var s in OMN2.Models.MelvatraStyleManager.WpStylesObs) {
				var m = new NSMenuItem (s.Name);
				PopupWaypointStyles.Menu.AddItem (m);
			}
		}

		void FillFontList ()
		{
			PopupFont.RemoveAllItems ();

			foreach (var s in _smvm.Font) {
				var m = new NSMenuItem (s);
				PopupFont.Menu.AddItem (m);
			}
		}

		void FillFontSizeList ()
		{
			PopupFontSize.RemoveAllItems ();

			foreach (var s in _smvm.FontSize) {
				var m = new NSMenuItem (s);
				PopupFontSize.Menu.AddItem (m);
			}
		}

		public void Refresh()
		{
		}


	}

    [Register("LineStyleWindow")]
    public class LineStyleWindow : NSWindow
    {
        // Called when created from unmanaged code
        public LineStyleWindow(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public LineStyleWindow(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        // Shared initialization code
        void Initialize()
        {
        }
    }

    [Register("LineStyleWindowController")]
    public class LineStyleWindowController : NSWindowController
    {
        readonly SMViewModel _smvm = StaticData.SMViewModel;

        // Called when created from unmanaged code
        public LineStyleWindowController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public LineStyleWindowController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public LineStyleWindowController() : base("LineStyleWindow")
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        public new LineStyleWindow Window
        {
            get { return (LineStyleWindow)base.Window; }
        }

        [Outlet]
        NSPopUpButton PopupLineStyles { get; set; }

        [Outlet]
        NSColorWell CwColor { get; set; }

        [Outlet]
        NSStepper StpLineWidth { get; set; }

        [Outlet]
        NSTextField TxtLineWidth { get; set; }

        [Outlet]
        NSButton ChkShowTicks { get; set; }

        [Outlet]
        NSButton ChkShowArrows { get; set; }

        [Outlet]
        NSButton BtnNew { get; set; }

        [Outlet]
        NSButton BtnDelete { get; set; }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            // Lets colors with opacity be picked, so alpha from the color well reaches LineColor.
            NSColor.IgnoresAlpha = false;

            _smvm.PropertyChanged += PropertyChanged;

            OMN2.Models.MelvatraStyleManager.LineStylesObs.CollectionChanged += LineStylesObs_CollectionChanged;

            FillLineStyleList();

            // Shows the current style's name as the popup title.
            PopupLineStyles.Title = _smvm.CurrentLineStyle.Name;

            // After CurrentLineStyle is assigned, the color, width and marker controls re-read the
            // view model, so they show whatever it holds for the new style before
            // SelectChangedLineCommand runs.
            PopupLineStyles.Activated += (sender, e) => {
                var item = PopupLineStyles.SelectedItem;
                var style = OMN2.Models.MelvatraStyleManager.LineStylesObs.FirstOrDefault(s => s.Name == item.Title);

                _smvm.CurrentLineStyle = style;

                CwColor.Color = _smvm.LineColor;

                StpLineWidth.StringValue = _smvm.LineWidth.ToString();
                // The stepper is the source and the text field mirrors it.
                TxtLineWidth.StringValue = StpLineWidth.StringValue;

                ChkShowTicks.State = _smvm.MarkersTick ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkShowArrows.State = _smvm.MarkersArrow ? NSCellStateValue.On : NSCellStateValue.Off;

                _smvm.SelectChangedLineCommand();
            };

            CwColor.Color = _smvm.LineColor;
            CwColor.Activated += (sender, e) => {
                _smvm.LineColor = CwColor.Color;
            };

            StpLineWidth.StringValue = _smvm.LineWidth.ToString();
            TxtLineWidth.StringValue = StpLineWidth.StringValue;

            // The width flows stepper to text field to view model: stepping to 3 shows "3" and
            // sets LineWidth to 3.
            StpLineWidth.Activated += (sender, e) => {
                TxtLineWidth.StringValue = StpLineWidth.StringValue;

				_smvm.LineWidth = TxtLineWidth.IntValue;

			};

            ChkShowTicks.State = _smvm.MarkersTick ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkShowArrows.State = _smvm.MarkersArrow ? NSCellStateValue.On : NSCellStateValue.Off;

            ChkShowTicks.Activated += (sender, e) => {
                _smvm.MarkersTick = ChkShowTicks.State == NSCellStateValue.On;
            };

			ChkShowArrows.Activated += (sender, e) => {
                _smvm.MarkersArrow = ChkShowArrows.State == NSCellStateValue.On;
            };

            BtnNew.Activated += (sender, e) => {
                _smvm.NewLineCommand.Execute(null);
            };

            BtnDelete.Activated += (sender, e) => {
                _smvm.DeleteLineCommand.Execute(null);
            };

        }

        public async Task Save()
        {
            await _smvm.SaveLineStyle();
        }

        [Export("MainWindowActiveNotification:")]
        void MainWindowActiveNotification(NSNotification obj)
        {
            if (!Window.IsMiniaturized && !StaticSettings.WinStylesLinesOsx)
            {
                Window.Level = NSWindowLevel.Normal;
                Window.OrderBack(this);
            }
        }

        [Export("windowDidBecomeKey:")]
        void WindowDidBecomeKey(NSNotification obj)
        {
            Window.Level = NSWindowLevel.Floating;
        }

        [Export("ActiveAppNotification:")]
        void ActiveAppNotification(NSNotification obj)
        {
            if (StaticSettings.WinStylesLinesOsx)
            {
                Window.Level = NSWindowLevel.Floating;
            }
        }

        [Export("ResignAppNotification:")]
        void ResignAppNotification(NSNotification obj)
        {
            Window.Level = NSWindowLevel.Normal;
            Window.OrderBack(this);
        }

        [Export("windowWillMiniaturize:")]
        void WillMiniaturize(NSObject sender)
        {
            Window.Level = NSWindowLevel.Normal;
        }

        /// <summary>
        /// Hides the color panel, then waits for SaveLineStyle before closing CoreSMLineWindow.
        /// </summary>
        [Export("windowWillClose:")]
        public async void WindowWillClose(NSNotification notification)
        {
            NSColorPanel.SharedColorPanel.OrderOut(null);

			await _smvm.SaveLineStyle();

            OMN2.CoreWindows.CoreSMLineWindow.Close();
        }

        /// <summary>
        /// Both a style change and a color change reset the popup title to the current style's
        /// name; other property names are ignored.
        /// </summary>
        void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("CurrentLineStyle"))
            {
                PopupLineStyles.Title = _smvm.CurrentLineStyle.Name;
                return;
            }
            if (e.PropertyName.Equals("LineColor"))
            {
                PopupLineStyles.Title = _smvm.CurrentLineStyle.Name;
            }
        }

        void LineStylesObs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FillLineStyleList();
        }

        /// <summary>
        /// Like FillWPStyleList, titles are the style names and serve as lookup keys in the
        /// Activated handler.
        /// </summary>
        void FillLineStyleList()
        {
            PopupLineStyles.RemoveAllItems();

            foreach (var s in OMN2.Models.MelvatraStyleManager.LineStylesObs)
            {
                var m = new NSMenuItem(s.Name);
                PopupLineStyles.Menu.AddItem(m);
            }
        }

        public void Refresh()
        {
            _smvm.UpdateStyleLineUI();
        }
    }

    public class Utils
    {
        /// <summary>
        /// Returns null for null input. The image is encoded as PNG into memory and decoded as an
        /// NSImage.
        /// </summary>
        public static NSImage ToNSImage(System.Drawing.Image img)
        {
            if (img == null) return null;

            using (var stream = new System.IO.MemoryStream())
            {
                img.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                // Save leaves the position at the end of the data, so the stream is rewound before
                // reading.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                return NSImage.FromStream(stream);
            }
        }

        /// <summary>
        /// Draws the source into a new image of the target size with medium interpolation. For
        /// example, a 64×64 icon resized to 16×16 comes back as a 16×16 image. The passed image's
        /// Size is also set to the target size.
        /// </summary>
        public static NSImage ResizeImage(NSImage image, CoreGraphics.CGSize size)
        {
            var newImage = new NSImage(new CoreGraphics.CGSize(size));
            // Drawing goes into newImage only between LockFocus and UnlockFocus.
            newImage.LockFocus();

            image.Size = new CoreGraphics.CGSize(size);
            NSGraphicsContext.CurrentContext.ImageInterpolation = NSImageInterpolation.Medium;

            // The Copy operation at full opacity replaces the destination pixels with the source.
            image.Draw(new CoreGraphics.CGPoint(0, 0),
                       new CoreGraphics.CGRect(0, 0, size.Width, size.Height),
                       NSCompositingOperation.Copy, 1.0f);

            newImage.UnlockFocus();

            return newImage;
        }
    }

    [Register("HoverTableView")]
    public class HoverTableView : NSTableView
    {
        /// <summary>
        /// True between MouseEntered and MouseExited; move and scroll events only update the row
        /// while it is set.
        /// </summary>
        bool _mouseOverView;

        /// <summary>
        /// -1 means the pointer is over no row.
        /// </summary>
        public int MouseOverRow { get; set; }

        /// <summary>
        /// The row seen before the latest update, so RowChanged handlers can compare old and new.
        /// </summary>
        public int PreviousRow { get; set; }

        public EventHandler RowChanged;

        public HoverTableView()
        {

        }

        public HoverTableView(IntPtr handle) : base(handle)
        {

        }

        /// <summary>
        /// Mouse-moved events go to the first responder of a window that accepts them, so the table
        /// makes itself first responder. The tracking area only reports enter and exit, and
        /// InVisibleRect keeps it matched to the visible part as the table scrolls.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            Window.AcceptsMouseMovedEvents = true;
            Window.MakeFirstResponder(this);
            AddTrackingArea(new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null));
            MouseOverRow = -1;
        }

        public override bool AcceptsFirstResponder()
        {
            return true;
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            Console.WriteLine("MouseEntered");
            // Reclaims first responder so MouseMoved keeps arriving after focus moved elsewhere.
            Window.MakeFirstResponder(this);
            _mouseOverView = true;
        }

        public override void MouseMoved(NSEvent theEvent)
        {
            base.MouseMoved(theEvent);
            if (_mouseOverView)
            {
                // Converts the window location to table coordinates; GetRow gives -1 below the
                // last row.
                var p = this.ConvertPointFromView(theEvent.LocationInWindow, null);
                PreviousRow = MouseOverRow;
                MouseOverRow = (int)this.GetRow(p);
                // Raises RowChanged only on an actual change: moving from row 2 to 3 raises it,
                // while moving within row 3 does not.
                if (PreviousRow != MouseOverRow)
                {
                    RowChanged(this, EventArgs.Empty);
                }
            }
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            Console.WriteLine("MouseExited");
            _mouseOverView = false;
            MouseOverRow = -1;
            // Handlers see MouseOverRow as -1 while PreviousRow still holds the last hovered row;
            // PreviousRow is cleared afterwards.
            RowChanged(this, EventArgs.Empty);
            PreviousRow = -1;

        }

        /// <summary>
        /// Scrolling moves rows under a still pointer, so the hovered row is worked out again the
        /// same way as in MouseMoved.
        /// </summary>
        public override void ScrollWheel(NSEvent theEvent)
        {
            base.ScrollWheel(theEvent);
            Console.WriteLine("ScrollWheel");
            if (_mouseOverView)
            {
                var p = this.ConvertPointFromView(theEvent.LocationInWindow, null);
                PreviousRow = MouseOverRow;
                MouseOverRow = (int)this.GetRow(p);
                if (PreviousRow != MouseOverRow)
                {
                    RowChanged(this, EventArgs.Empty);
                }
            }
        }
    }

	[Register ("IconManagerWindow")]
	public class IconManagerWindow : NSWindow
	{
		// Called when created from unmanaged code
		public IconManagerWindow (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public IconManagerWindow (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		// Shared initialization code
		void Initialize ()
		{
		}
	}
}
