/*
 * Shows products and their maps as a two-level outline. The controller itself answers the outline
 * view's data-source and delegate selectors, and one shared instance is reached through Instance.
 * When the window loads, MapManagerViewModel is initialized and the buttons and double-click are
 * wired to its commands. Collection and property change events are routed through the
 * IDispatchOnUIThread service and end in RefreshTree, which reloads the outline and reselects the
 * previous row index. Clicks set IsSelected on the clicked item, while selection changes, expands
 * and collapses clear it on the previously selected row. Window level switches between floating
 * and normal in response to key, minimize and application notifications.
 */
using System;
using Foundation;
using AppKit;
using OMN2.ViewModels.MyMaps;
using OMN2.Services;
using OMN2.Utils;
using System.ComponentModel;

namespace CALROREX.Mac
{
    [Register("MyMapsWindow")]
    public class MyMapsWindow : NSWindow
    {
        public MyMapsWindow(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        [Export("initWithCoder:")]
        public MyMapsWindow(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        void Initialize()
        {
        }

        void ReleaseDesignerOutlets()
        {
        }
    }

    [Register("MyMapsWindowController")]
    public class  MyMapsWindowController : NSWindowController
	{
		/// <summary>
		/// Created with the controller, but Init is only called in WindowDidLoad, so Products
		/// should not be read before the window loads.
		/// </summary>
		private MapManagerViewModel _MapManagerViewModel = new MapManagerViewModel();
		/// <summary>
		/// Holds the Products collection that already has a CollectionChanged handler.
		/// OnPropertyChanged compares it by reference, so a replaced collection gets exactly one
		/// new handler.
		/// </summary>
		private object _ObservedProducts;
        /// <summary>
        /// Backing field for Instance; nothing shown clears it, so later calls return the same
        /// controller and view model.
        /// </summary>
        private static MyMapsWindowController _MyMapsWindowController;
		public static event Action<MapViewModel> OnViewMap;

		[Outlet]
		NSButton BtnDownload { get; set; }

		[Outlet]
		NSButton BtnSync { get; set; }

		[Outlet]
		NSButton BtnCancelAll { get; set; }

		[Outlet]
		NSButton BtnViewMap { get; set; }

		[Outlet]
		NSButton BtnRemove { get; set; }

		[Outlet]
		NSButton BtnVerify { get; set; }

		[Outlet]
		NSOutlineView OutlineView { get; set; }

		[Outlet]
		NSScrollView Scrollview { get; set; }

		[Outlet]
		NSProgressIndicator Progressbar { get; set; }

		[Outlet]
		NSTextField LblMessage { get; set; }

		[Outlet]
		NSView ProgressView { get; set; }

		/// <summary>
		/// Disposes and clears BtnDownload, BtnViewMap and OutlineView; the null checks let it run
		/// more than once without error.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (BtnDownload != null)
			{
				BtnDownload.Dispose();
				BtnDownload = null;
			}

			if (BtnViewMap != null)
			{
				BtnViewMap.Dispose();
				BtnViewMap = null;
			}

			if (OutlineView != null)
			{
				OutlineView.Dispose();
				OutlineView = null;
			}
		}


		public MyMapsWindowController(IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		[Export("initWithCoder:")]
		public MyMapsWindowController(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		/// <summary>
		/// Loads the nib named MyMapsWindow; it is private so callers go through Instance.
		/// </summary>
		MyMapsWindowController() : base("MyMapsWindow")
		{
			Initialize();
		}

        void Initialize()
		{

		}

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static MyMapsWindowController Instance
        {
            get
            {
                if (_MyMapsWindowController == null)
                {
                    _MyMapsWindowController = new MyMapsWindowController();
                }
                return _MyMapsWindowController;
            }
        }

		public new MyMapsWindow Window
		{
			get { return (MyMapsWindow)base.Window; }
		}



        public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
		/// <summary>
		/// Init runs first because Products is used right after it. _ObservedProducts is set only
		/// after the handler is attached, so OnPropertyChanged sees the same collection and does
		/// not attach a second handler.
		/// </summary>
		public override void WindowDidLoad()
		{
			base.WindowDidLoad();
            // Keeps this window out of the application's Windows menu.
            Window.SetExcludedFromWindowsMenu(true);
            _MapManagerViewModel.Init();
			_MapManagerViewModel.Products.CollectionChanged += (sender, e) => {
				ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke(() =>
				                                                                 {
					RefreshTree();
                			
				});
			};
		
			_ObservedProducts = _MapManagerViewModel.Products;
			// Activated fires on a single click and marks the clicked item selected, while a
			// double click opens the map just as BtnViewMap does.
			OutlineView.Activated += OutlineViewClicked;

			OutlineView.DoubleClick += (sender, e) =>
			{
				_MapManagerViewModel.ViewMap ();

			};

			// Initial enabled states; OnPropertyChanged recomputes all five on every notification
			// afterwards.
			BtnDownload.Enabled = _MapManagerViewModel.CanExecuteAction;
            BtnViewMap.Enabled = _MapManagerViewModel.CanExecuteView;
            BtnRemove.Enabled = _MapManagerViewModel.CanExecuteVerifyOrRemove;
            BtnVerify.Enabled = _MapManagerViewModel.CanExecuteVerifyOrRemove;
            BtnCancelAll.Enabled = _MapManagerViewModel.CanExecuteCancelAll;
            

			BtnViewMap.Activated += (sender, e) => {
				_MapManagerViewModel.ViewMap();
			};

			// RefreshTree runs only after the awaited Sync finishes, so the outline reloads with
			// the synced data.
			BtnSync.Activated += async (sender, e) => {
				await _MapManagerViewModel.Sync();
				RefreshTree();
			};
			

			BtnCancelAll.Activated += async (sender, e) => {
				await _MapManagerViewModel.PauseAll();
			};

			BtnDownload.Activated += (sender, e) => {

				_MapManagerViewModel.DoAction ();

			};

			BtnVerify.Activated += (sender, e) => {

				_MapManagerViewModel.Verify ();

			};

			BtnRemove.Activated += (sender, e) => {

				_MapManagerViewModel.Remove ();

			};

			

			// Subscribed after all the wiring, followed by one RefreshTree to fill the outline for
			// the first time.
			_MapManagerViewModel.PropertyChanged += OnPropertyChanged;
            RefreshTree ();
		}


		/// <summary>
		/// ClickedRow is -1 when the click lands outside any row, so nothing is marked. Any item
		/// that is not a ProductViewModel is cast to MapViewModel. The flag set here is cleared by
		/// SelectionShouldChange, ShouldExpandItem and ShouldCollapseItem.
		/// </summary>
		void OutlineViewClicked (object sender, EventArgs e)
		{
			if (OutlineView.ClickedRow >= 0) 
			{

				if (OutlineView.ItemAtRow (OutlineView.ClickedRow) is ProductViewModel) {
					((ProductViewModel)OutlineView.ItemAtRow (OutlineView.ClickedRow)).IsSelected = true;
				} else {
					((MapViewModel)OutlineView.ItemAtRow (OutlineView.ClickedRow)).IsSelected = true;
				}

			}
		}

        /// <summary>
        /// Floats above other windows while this window is key.
        /// </summary>
        [Export("windowDidBecomeKey:")]
        void WindowBecameKey(NSNotification notification)
        {

            Window.Level = NSWindowLevel.Floating;
        }
        /// <summary>
        /// Drops back to normal level before minimizing so the window no longer floats.
        /// </summary>
        [Export("windowWillMiniaturize:")]
        void WillMiniaturize(NSObject sender)
        {
            Window.Level = NSWindowLevel.Normal;
        }
        [Export("windowWillClose:")]
        public void WindowWillClose(NSNotification notification)
        {
            OMN2.CoreWindows.CoreMyMapsWindow.Close();
        }
        /// <summary>
        /// When the main window becomes active, this window goes to normal level and behind other
        /// windows. This is skipped when it is minimized or StaticSettings.WinMyMapsOsx is true.
        /// </summary>
        [Export("MainWindowActiveNotification:")]
        void MainWindowActiveNotification(NSNotification obj)
        {
            if (!Window.IsMiniaturized && !StaticSettings.WinMyMapsOsx)
            {
                Window.Level = NSWindowLevel.Normal;
                Window.OrderBack(this);
            }
        }

        /// <summary>
        /// Only floats when WinMyMapsOsx is set; otherwise the level stays unchanged.
        /// </summary>
        [Export("ActiveAppNotification:")]
        void ActiveAppNotification(NSNotification obj)
        {
            if (StaticSettings.WinMyMapsOsx)
            {
                Window.Level = NSWindowLevel.Floating;
            }
        }

        /// <summary>
        /// Unlike MainWindowActiveNotification, this ignores WinMyMapsOsx and always lowers the
        /// window and sends it back.
        /// </summary>
        [Export("ResignAppNotification:")]
        void ResignAppNotification(NSNotification obj)
        {
            Window.Level = NSWindowLevel.Normal;
            Window.OrderBack(this);
        }


		/// <summary>
		/// All updates run inside the dispatcher call. ProgressValue, CommandTitle and
		/// IsSyncRunning act only on their own names. The message and the five enabled states are
		/// refreshed on every notification, and a null Message leaves the previous label text. The
		/// tree reloads only when IsSyncRunning changes to false.
		/// </summary>
		void OnPropertyChanged(object obj, PropertyChangedEventArgs args)
		{
			var dispatcher = ServiceLocator.Instance.GetService<IDispatchOnUIThread>();
			dispatcher.Invoke(() =>
				{
					if (args.PropertyName.Equals("ProgressValue"))
					{
						Progressbar.DoubleValue = _MapManagerViewModel.ProgressValue;
					}
					if (args.PropertyName.Equals("CommandTitle"))
					{
						BtnDownload.Title = _MapManagerViewModel.CommandTitle;
					}

					if (_MapManagerViewModel.Message != null) 
					{
						LblMessage.StringValue = _MapManagerViewModel.Message;

					}

					BtnDownload.Enabled = _MapManagerViewModel.CanExecuteAction;
					BtnViewMap.Enabled = _MapManagerViewModel.CanExecuteView;
					BtnVerify.Enabled = _MapManagerViewModel.CanExecuteVerifyOrRemove;
					BtnRemove.Enabled = _MapManagerViewModel.CanExecuteVerifyOrRemove;
					BtnCancelAll.Enabled = _MapManagerViewModel.CanExecuteCancelAll;

					if (args.PropertyName.Equals ("IsSyncRunning") && !_MapManagerViewModel.IsSyncRunning)
					{
						RefreshTree ();
					}
                		
					// Example: if Products is replaced by a new collection, isNewProducts is true
					// and a handler is attached to it. The old collection keeps its handler. If
					// Products becomes null, _ObservedProducts becomes null too, and the next
					// non-null collection counts as new.
					var isNewProducts = !ReferenceEquals(_MapManagerViewModel.Products, _ObservedProducts);
					_ObservedProducts = _MapManagerViewModel.Products;
					if (_MapManagerViewModel.Products != null && isNewProducts)
						_MapManagerViewModel.Products.CollectionChanged += (sender, e) => {
							dispatcher.Invoke(() =>
							                  {
								RefreshTree();
                			
							});
						};
				});
		}

		/// <summary>
		/// Only asks the view model to refresh; the outline updates through the change events wired
		/// in WindowDidLoad.
		/// </summary>
		public void Refresh()
		{
			_MapManagerViewModel.Refresh ();

		}


		void RefreshTree ()
		{
			RestoreItemsStatus ();
		}

		/// <summary>
		/// SelectedRow is read before ReloadData because the reload can change it. The row is
		/// reselected by index, not by item. For example, if row 3 was selected and a product is
		/// inserted above it, row 3 now shows a different item. Passing true extends the current
		/// selection instead of replacing it.
		/// </summary>
		void RestoreItemsStatus ()
		{
			var selectedIndex = OutlineView.SelectedRow;
			Console.WriteLine ("Index is {0}", selectedIndex);
			OutlineView.ReloadData ();
			if (selectedIndex == -1) {
				return;
			}
			if (selectedIndex >= 0) {
				OutlineView.SelectRow (selectedIndex, true);

			}


		}

		/// <summary>
		/// Attached in GetChild to both product and map view models. Only a DisplayInformation
		/// change reloads that one item, and the sender must be an NSObject for the cast.
		/// </summary>
		void MapViewModel_PropertyChanged (object sender, PropertyChangedEventArgs args)
		{
			ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke(() =>
				{
					if (args.PropertyName.Equals("DisplayInformation"))
					{ 
						OutlineView.ReloadItem ((NSObject)sender);
					};
				});
		}

		#region NSOutlineViewDataSource

		/// <summary>
		/// A null item is the root, which returns the product count or 0 while Products is null.
		/// Any other item is cast to ProductViewModel, and ItemExpandable allows only products to
		/// expand.
		/// </summary>
		[Export ("outlineView:numberOfChildrenOfItem:")]
		public int GetChildrenCount (NSOutlineView outlineView, NSObject item)
		{
			if (item == null)
			{
				if(_MapManagerViewModel.Products == null)
				{
					return 0;
				}
				return _MapManagerViewModel.Products.Count;
			}
				
			return ((ProductViewModel)item).MapViewModels.Count;
		}



		/// <summary>
		/// The handler is removed before it is added; removing an absent delegate does nothing.
		/// Because GetChild runs again on every reload, this leaves exactly one subscription per
		/// view model.
		/// </summary>
		[Export ("outlineView:child:ofItem:")]
		public NSObject GetChild (NSOutlineView outlineView, int childIndex, NSObject item)
		{
		
			if (item == null)
			{

				ProductViewModel gridData = _MapManagerViewModel.Products [childIndex];
				gridData.PropertyChanged -=  MapViewModel_PropertyChanged;

				gridData.PropertyChanged +=  MapViewModel_PropertyChanged;

				return gridData;
			}
		
			MapViewModel mapViewModel = ((ProductViewModel)item).MapViewModels [childIndex];
			mapViewModel.PropertyChanged -=  MapViewModel_PropertyChanged;
			mapViewModel.PropertyChanged +=  MapViewModel_PropertyChanged;
			return mapViewModel;
		}

		[Export ("outlineView:isItemExpandable:")]
		public bool ItemExpandable (NSOutlineView outlineView, NSObject item)
		{
			
			return (item is ProductViewModel);
		}

		/// <summary>
		/// Returns the view model itself; the text comes from GetView.
		/// </summary>
		[Export ("outlineView:objectValueForTableColumn:byItem:")]
		public NSObject GetObjectValue (NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			
			return item;
		}

		/// <summary>
		/// Reuses or creates a view with the MyMapCellView identifier and sets its text once. Later
		/// DisplayInformation changes reach it through ReloadItem in MapViewModel_PropertyChanged.
		/// Any item that is not a ProductViewModel is cast to MapViewModel.
		/// </summary>
		[Export ("outlineView:viewForTableColumn:item:")]
		public NSView GetView (NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			
			var cell = (NSTableCellView)outlineView.MakeView ("MyMapCellView", this);


			if (item is ProductViewModel)
			{
				ProductViewModel gridData = (ProductViewModel)item;
				cell.TextField.StringValue = gridData.DisplayInformation;


			}
			else
			{
				MapViewModel gridData = (MapViewModel)item;
				cell.TextField.StringValue = gridData.DisplayInformation;

			}
			return cell;

		}

		#endregion



		#region NSOutlineViewDelegate

		/// <summary>
		/// Clears IsSelected on the item being left before the selection moves, and always allows
		/// the change.
		/// </summary>
		[Export ("selectionShouldChangeInOutlineView:")]
		public bool SelectionShouldChange (NSOutlineView outlineView)
		{
			if (this.OutlineView.SelectedRow >= 0) 
			{
				NSObject item = OutlineView.ItemAtRow (OutlineView.SelectedRow);
				if (item is ProductViewModel) {
					((ProductViewModel)item).IsSelected = false;
				} else {
					((MapViewModel)item).IsSelected = false;
				}
			}
			return true;
		}

		/// <summary>
		/// Only logs the new row; selection flags are handled in SelectionShouldChange and
		/// OutlineViewClicked.
		/// </summary>
		[Export ("outlineViewSelectionDidChange:")]
		public void SelectionDidChange (NSNotification notification)
		{
			Console.WriteLine ("SelectionDidChange - {0}", OutlineView.SelectedRow);

		}

		/// <summary>
		/// Clears the selected item's flag the same way SelectionShouldChange does, then always
		/// allows the expand.
		/// </summary>
		[Export ("outlineView:shouldExpandItem:")]
		public bool ShouldExpandItem (NSOutlineView outlineView, NSObject item)
		{
			if (this.OutlineView.SelectedRow >= 0) 
			{
				if (OutlineView.ItemAtRow (OutlineView.SelectedRow) is ProductViewModel) {
					((ProductViewModel)OutlineView.ItemAtRow (OutlineView.SelectedRow)).IsSelected = false;
				} else {
					((MapViewModel)OutlineView.ItemAtRow (OutlineView.SelectedRow)).IsSelected = false;
				}
			}
			return true;
				
		}

		/// <summary>
		/// Reloads the outline after an expand and reselects the previous row index.
		/// </summary>
		[Export ("outlineViewItemDidExpand:")]
		public void ItemDidExpand (NSNotification notification)
		{
			RefreshTree ();

		}

		/// <summary>
		/// Same flag clearing as ShouldExpandItem, and always allows the collapse.
		/// </summary>
		[Export ("outlineView:shouldCollapseItem:")]
		public bool ShouldCollapseItem (NSOutlineView outlineView, NSObject item)
		{

			if (this.OutlineView.SelectedRow >= 0) 
			{
				if (OutlineView.ItemAtRow (OutlineView.SelectedRow) is ProductViewModel) {
					((ProductViewModel)OutlineView.ItemAtRow (OutlineView.SelectedRow)).IsSelected = false;
				} else {
					((MapViewModel)OutlineView.ItemAtRow (OutlineView.SelectedRow)).IsSelected = false;
				}
			}
			return true;
		}


		#endregion




	}
}
