/*
 * Runs a macOS window that shows loaded GPX data in three views: a tree of files, routes, tracks
 * and segments, a table of the waypoints for the selected tree item, and a table of statistics.
 * The controller serves as data source and delegate for all three views, reading from the static
 * GPXManager collections and from a StatisticsViewModel fetched from the service locator. Clicks,
 * hovers, expansion and drag-and-drop in the views are written into GPXManager and StaticData.
 * Property-change events from tree items, waypoints, settings and the window's view model come
 * back to reload views, reapply expansion and selection, and enable toolbar buttons. None of this
 * wiring exists until WindowDidLoad has run, and the toolbar button references are looked up again
 * each time the toolbar is swapped.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using OMN2.Map;
using AppKit;
using OMN2Core.GPX;
using Foundation;
using OMN2.Utils;
using CoreGraphics;
using OMN2.Services;
using BRATAVIA.ViewModels;
using OMN2.ViewModels;
using System.ComponentModel;
using System.Threading.Tasks;
using OMN2.CoreWindows;

namespace CALROREX.Mac
{
    /// <summary>
    /// The Register name is the one the Objective-C runtime and the nib use to create and refer to
    /// this controller.
    /// </summary>
    [Register("DEWindowController")]
    public class DEWindowController : NSWindowController
    {
        /// <summary>
        /// Filled from the service locator in Initialize. OpenGPXFile uses it to show the
        /// statistics of a newly loaded file.
        /// </summary>
        OMN2.ViewModels.StatisticsViewModel StatsViewModel;
        /// <summary>
        /// The window's own view model. Its flags decide which toolbar buttons and context-menu
        /// items are enabled or hidden, and its PropertyChanged is subscribed in WindowDidLoad.
        /// </summary>
        DEViewModel _DEViewModel = new DEViewModel();
        StatisticsViewModel _statsVM = new StatisticsViewModel();
        /// <summary>
        /// Taken from the AppDelegate in WindowDidLoad and null before that, which is why the click
        /// handlers call it through the null-conditional operator.
        /// </summary>
        MenuViewModel _MenuViewModel;
        /// <summary>
        /// The settings instance whose PropertyChanged picks the toolbar. Flags such as WinDeOsx
        /// and ColVisible are read through the type itself, not through this field.
        /// </summary>
        StaticSettings _StaticSettings;
        /// <summary>
        /// Wrapper of the tree item being dragged inside the outline view. It is set only for
        /// non-GPX items and cleared after every drop. While it is null, ValidateDrop refuses drops
        /// that start in the outline.
        /// </summary>
        NSObjectWrapper _DragSource;
        /// <summary>
        /// Column identifiers in the same positions as the flags in StaticSettings.ColVisible.
        /// UpdateColumns and SaveVisibleColumns both match by index, so inserting or reordering
        /// entries moves saved visibility to other columns.
        /// </summary>
        string[] _AllColumns;

        /// <summary>
        /// Every constructor ends in Initialize, so the fields are ready whichever way the native
        /// object was created.
        /// </summary>
        public DEWindowController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        /// <summary>
        /// Used when the controller is unarchived from a nib or storyboard.
        /// </summary>
        [Export("initWithCoder:")]
        public DEWindowController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the nib named DEWindow. Outlets stay unset until that window loads.
        /// </summary>
        public DEWindowController() : base("DEWindow")
        {
            Initialize();
        }

        /// <summary>
        /// Only fills plain fields. Outlets and views are not used here, so all view setup waits
        /// for WindowDidLoad.
        /// </summary>
        void Initialize()
        {
            StatsViewModel = ServiceLocator.Instance.GetService<StatisticsViewModel>();
            // Index i in this array pairs with ColVisible[i]. For example, entry 3 "Distance" is
            // shown or hidden by ColVisible[3].
            _AllColumns = new[] {
                "name",
                "wgs84",
                "GridPosition",
                "Distance",
                "CumulativeDistance",
                "HiddenDistanceFormatted",
                "CumulativeHiddenDistanceFormatted",
                "Bearing",
                "AdjustedTime",
                "EleFormatted",
                "MinHeightFormatted",
                "MaxHeightFormatted",
                "AscentFormatted",
                "DescentFormatted",
                "TotalAscentFormatted",
                "TotalDescentFormatted",
                "EstimatedTimeFormatted",
                "TotalEstimatedTimeFormatted",
                "magvar",
                "cmt",
                "dsc",
                "src",
                "sym",
                "type",
                "wpstyle",
                "linestyle"
            };
        }

        /// <summary>
        /// Hides the base Window property to return the typed DEWindow. The cast throws if the
        /// nib's window is of another class.
        /// </summary>
        new public DEWindow Window
        {
            get { return (DEWindow)base.Window; }
        }

        /// <summary>
        /// Runs once the nib's outlets are connected. It sets layout, applies column visibility,
        /// subscribes to view-model, settings and collection events, configures both views for
        /// dragging, picks the toolbar, and finally reapplies the stored tree state.
        /// </summary>
        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            // Keeps this window out of the application's Window menu.
            Window.SetExcludedFromWindowsMenu(true);

            // Puts the first divider at a third of the span between its limits. With min 0 and max
            // 600 it lands at 200; min is not added back, so min 100 and max 700 also give 200.
            nfloat min = SplitView.MinPositionOfDivider(0);
            nfloat max = SplitView.MaxPositionOfDivider(0);
            SplitView.SetPositionOfDivider((max - min) / 3, 0);

            // Puts the vertical divider at half its span. With min 0 and max 400 it sits at 200.
            min = VerticalSplitView.MinPositionOfDivider(0);
            max = VerticalSplitView.MaxPositionOfDivider(0);
            VerticalSplitView.SetPositionOfDivider((max - min) / 2, 0);

            // Applies saved column visibility before the table first draws.
            UpdateColumns();

            // Any change on the window's view model sends the toolbar enable states through
            // UpdateToolbarButtonsStatus.
            _DEViewModel.PropertyChanged += DEViewModel_PropertyChanged;

            // Mouse events the outline view does not handle travel up to this controller, where
            // MouseDown, RightMouseDown and FlagsChanged are overridden.
            OutlineView.NextResponder = this;
            // The outline draws no selection highlight of its own. Row appearance comes from the
            // cell views that GetView builds.
            OutlineView.SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.None;
            // Drags out of the outline are moves. Registering the string pasteboard type lets the
            // outline accept both its own drags and waypoint rows dragged from the table.
            OutlineView.SetDraggingSourceOperationMask(NSDragOperation.Move, true);
            OutlineView.RegisterForDraggedTypes(new string[] { NSPasteboard.NSStringType });
            OutlineView.SetDraggingSourceOperationMask(NSDragOperation.Move, true);
            // Double-click centres the map on the first listed waypoint. A single click
            // (Activated) selects the item and loads its waypoints.
            OutlineView.DoubleClick += OutlineView_DoubleClick;
            OutlineView.Activated += OutlineView_Click;

            // Zero spacing lets the per-cell background colours set in WillDisplayCell meet
            // without gaps.
            TableView.IntercellSpacing = new CGSize(0, 0);
            TableView.SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.None;
            TableView.SetDraggingSourceOperationMask(NSDragOperation.Move, true);
            TableView.RegisterForDraggedTypes(new string[] { NSPasteboard.NSStringType });
            TableView.SetDraggingSourceOperationMask(NSDragOperation.Move, true);
            TableView.RegisterForDraggedTypes(new string[] { NSPasteboard.NSStringType });
            // This menu's items are filled each time it opens, in MenuWillOpen.
            TableView.Menu = TableViewMenu;
            TableView.DoubleClick += TableView_DoubleClick;
            TableView.Activated += TableView_Click;
            // When the hovered row changes, any highlight from the previous row is cleared. Then
            // the waypoint now under the pointer is reported to StaticData, or the highlight is
            // cleared when the pointer is over no row (-1). The row is used directly as an index
            // into GPXManager.Waypoints, the same list GetRowCount counts.
            TableView.RowChanged += (object sender, EventArgs e) =>
            {
                if(TableView.PreviousRow != -1)
                {
                    OMN2.Utils.StaticData.SetClear();
                }
                if(TableView.MouseOverRow != -1)
                {
                    var waypoint = OMN2.Map.GPXManager.Waypoints[TableView.MouseOverRow];
                    OMN2.Utils.StaticData.MouseOverWaypoint(waypoint);
                }
                else
                {
                    OMN2.Utils.StaticData.SetClear();
                }
            };

            // Flips the shared profile flag. MenuWillOpen sets the item's check state from
            // _MenuViewModel.ProfileVisible the next time the menu opens.
            ShowProfileMenuItem.Activated += (object sender, EventArgs e) =>
            {
                OMN2.Utils.StaticData.ShowProfile = !OMN2.Utils.StaticData.ShowProfile;
            };

            // Both casts assume the application delegate is AppDelegate; any other delegate throws
            // here.
            var appD = (AppDelegate)NSApplication.SharedApplication.Delegate;
            _MenuViewModel = appD.MenuVM;

            _StaticSettings = ((AppDelegate)NSApplication.SharedApplication.Delegate).AppStaticSettings;
            // Only the CloudFileManagement and LocalFileManagement properties have any effect (see
            // StaticSettings_PropertyChanged).
            _StaticSettings.PropertyChanged += StaticSettings_PropertyChanged;

            // Adding or removing a GPX file reloads the tree.
            OMN2.Map.GPXManager.GPXS.CollectionChanged += GPXS_CollectionChanged;

            // Subscribes to the waypoints in the current list. SelectionDidChange repeats this
            // because selecting another tree item swaps the list's contents.
            RegisterWaypointsPropertyChanged();
            // UpdateToolbar installs a toolbar and looks up its button references. The status
            // update it triggers dereferences those references, so this must come before any other
            // status update.
            UpdateToolbar();
            UpdateToolbarButtons();

            // Reapplies the IsExpanded and IsSelected flags held by the model items to the freshly
            // loaded outline.
            RestoreTreeItemsStatus();
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // Brings Auto Layout up to date once the nib's objects have been awakened.
            Window.UpdateConstraintsIfNeeded();
        }

        /// <summary>
        /// Declines to become first responder, so the controller only sees events passed up the
        /// responder chain, such as those from OutlineView through NextResponder.
        /// </summary>
        public override bool AcceptsFirstResponder()
        {
            return false;
        }

        /// <summary>
        /// Reached through the responder chain. A press inside the outline's frame selects the
        /// hovered row's item in GPXManager, loads its waypoints, and forces a repaint.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);

            if (OutlineView.Frame.Contains(theEvent.LocationInWindow))
            {
                // The outline must be a HoverOutlineView. MouseOverRow is -1 when the pointer is
                // over no row, and then selection is left alone.
                var view = (HoverOutlineView)OutlineView;
                if (view.MouseOverRow > -1)
                {
                    // Same steps as OutlineView_Click, except the table is not reloaded here.
                    var obj = ((NSObjectWrapper)view.ItemAtRow(view.MouseOverRow)).Object as TreeViewItemBase;
                    GPXManager.SelectItemById(obj.Id);
                    GPXManager.SelectWaypointsForListView(obj.Id);
                    OMN2.Utils.StaticData.ForceRepaint = true;
                    _MenuViewModel?.Update();
                }

                // Clearing the low 16 bits keeps only the device-independent modifier flags. The
                // test then needs Control alone: Control gives 0x40000 and matches, while
                // Control+Shift does not.
                NSEventModifierMask flags = (NSEventModifierMask)(uint)(((int)theEvent.ModifierFlags) & 0xFFFF0000);

                if ((NSEventModifierMask)Enum.ToObject(typeof(NSEventModifierMask), flags) == NSEventModifierMask.ControlKeyMask)
                {
                    // Control-click opens the same tree context menu as a right click.
                    NSMenu.PopUpContextMenu(OutlineViewMenu, theEvent, OutlineView);
                }
            }
        }

        /// <summary>
        /// A right click inside the outline's scroll container selects the hovered item like
        /// MouseDown and then always pops the tree menu, even when no row is hovered.
        /// </summary>
        public override void RightMouseDown(NSEvent theEvent)
        {
            base.RightMouseDown(theEvent);

            System.Console.WriteLine($"Location is window {theEvent.LocationInWindow}");

            // Flips Y against the content view height before the frame test. With a height of 600,
            // an event at Y 450 becomes 150.
            CGPoint localPoint = new CGPoint((theEvent.LocationInWindow.X), ((Window.ContentView.Frame.Height) - (theEvent.LocationInWindow.Y)));

            if (OutlineViewContainer.Frame.Contains(localPoint))
            {
                var view = (HoverOutlineView)OutlineView;
                if (view.MouseOverRow > -1)
                {
                    var obj = ((NSObjectWrapper)view.ItemAtRow(view.MouseOverRow)).Object as TreeViewItemBase;
                    GPXManager.SelectItemById(obj.Id);
                    GPXManager.SelectWaypointsForListView(obj.Id);
                    OMN2.Utils.StaticData.ForceRepaint = true;
                    _MenuViewModel?.Update();
                }
                NSMenu.PopUpContextMenu(OutlineViewMenu, theEvent, OutlineView);
            }
        }

        /// <summary>
        /// When this window becomes key it floats above normal windows. The notifications further
        /// down lower it again.
        /// </summary>
        [Export("windowDidBecomeKey:")]
        void windowDidBecomeKey(NSNotification obj)
        {
            System.Console.WriteLine("DE became key ordering front");
            // Reset to Normal by MainWindowActiveNotification, ResignAppNotification and
            // WillMiniaturize.
            Window.Level = NSWindowLevel.Floating;
        }

        /// <summary>
        /// Exported as menuNeedsUpdate:, so it runs just before any menu that has this controller
        /// as its delegate is shown. Both context menus are rebuilt here from the current
        /// view-model state.
        /// </summary>
        [Export("menuNeedsUpdate:")]
        public void MenuWillOpen(NSMenu menu)
        {
            if (menu == OutlineViewMenu)
            {
                // The submenu lists are recomputed from the current selection before they are read
                // below.
                _MenuViewModel.UpdateWpIconSubItems();
                _MenuViewModel.UpdateWpStyleSubItems();
                _MenuViewModel.UpdateLineStyleSubItems();
                _MenuViewModel.UpdateSegmentStyleSubItems();

                TreeViewLineStyleMenuItem.Title = _MenuViewModel.LineMenuHeaderTrv;

                // Hidden tracks the view-model flags, so items that cannot apply to the selection
                // are removed from view rather than greyed out.
                TreeViewDeleteMenuItem.Hidden = !_DEViewModel.DeleteEnabled;
                TreeViewRenameMenuItem.Hidden = !_DEViewModel.RenameEnabled;

                TreeViewWPIconMenuItem.Hidden = !_MenuViewModel.WaypointMenuGEVisible;
                TreeViewWPStyleMenuItem.Hidden = !_MenuViewModel.WaypointMenuGEVisible;
                TreeViewLineStyleMenuItem.Hidden = !_MenuViewModel.LineMenuTrvVisible;

                ShowProfileMenuItem.Hidden = !_DEViewModel.ProfileEnabled;
                // Mirrors the profile toggle that ShowProfileMenuItem.Activated flips.
                ShowProfileMenuItem.State = _MenuViewModel.ProfileVisible ? NSCellStateValue.On : NSCellStateValue.Off;

                // The tree menu gets brand-new submenus each time it opens, each filled from the
                // view model's current item lists.
                NSMenu popupMenuIcon = new NSMenu();
                foreach (var mi in _MenuViewModel.WaypointIconMenuItems)
                {
                    popupMenuIcon.AddItem(mi);
                }

                NSMenu popupMenuWPSyle = new NSMenu();
                foreach (var mi in _MenuViewModel.WaypointStyleMenuItems)
                {
                    popupMenuWPSyle.AddItem(mi);
                }
                NSMenu popupMenuLineStyle = new NSMenu();
                foreach (var mi in _MenuViewModel.LineStyleMenuItems)
                {
                    popupMenuLineStyle.AddItem(mi);
                }
                TreeViewWPIconMenuItem.Submenu = popupMenuIcon;
                TreeViewWPStyleMenuItem.Submenu = popupMenuWPSyle;
                TreeViewLineStyleMenuItem.Submenu = popupMenuLineStyle;
            }
            else if (menu == TableViewMenu)
            {
                // Only a right click on an actual row fills the table menu. If nothing was
                // selected, the clicked row is selected and pushed into the waypoints' IsSelected
                // flags, so the menu commands act on that row.
                if (TableView.ClickedRow > -1)
                {
                    if (TableView.SelectedRowCount == 0)
                    {
                        TableView.SelectRow(TableView.ClickedRow, false);
                        SelectWaypoints();
                    }

                    _MenuViewModel.UpdateWpIconSubItems();
                    _MenuViewModel.UpdateWpStyleSubItems();
                    _MenuViewModel.UpdateLineStyleSubItems();
                    _MenuViewModel.UpdateSegmentStyleSubItems();

                    TableViewDeleteMenuItem.Hidden = !_DEViewModel.DeleteEnabled;

                    TableViewWPIconMenuItem.Hidden = !_MenuViewModel.WaypointMenuGEVisible;
                    TableViewWPStyleMenuItem.Hidden = !_MenuViewModel.WaypointMenuGEVisible;
                    TableViewSegmentStyleMenuItem.Hidden = !_MenuViewModel.SegmentMenuVisible;

                    // The table menu reuses its nib submenus. Clearing them first stops items from
                    // building up each time the menu opens.
                    TableViewWPIconMenuItem.Submenu.RemoveAllItems();
                    foreach (var mi in _MenuViewModel.WaypointIconMenuItems)
                    {
                        TableViewWPIconMenuItem.Submenu.AddItem(mi);
                    }

                    TableViewWPStyleMenuItem.Submenu.RemoveAllItems();
                    foreach (var mi in _MenuViewModel.WaypointStyleMenuItems)
                    {
                        TableViewWPStyleMenuItem.Submenu.AddItem(mi);
                    }

                    TableViewSegmentStyleMenuItem.Submenu.RemoveAllItems();
                    foreach (var mi in _MenuViewModel.SegmentStyleMenuItems)
                    {
                        TableViewSegmentStyleMenuItem.Submenu.AddItem(mi);
                    }
                }
            }
        }

        [Export("menuDidClose:")]
        public void MenuDidClose(NSMenu menu)
        {
        }

        [Export("windowWillClose:")]
        public void WindowWillClose(NSNotification notification)
        {
            // Closing this window also calls CoreDEWindow.Close.
            CoreDEWindow.Close();
        }

        /// <summary>
        /// Returns the item's own Enabled flag, so the states set in UpdateToolbarButtonsStatus
        /// decide validation.
        /// </summary>
        [Export("validateToolbarItem:")]
        bool ValidateToolbarItem(NSToolbarItem item)
        {
            return item.Enabled;
        }


        #region button actions

        /// <summary>
        /// The selector names must match the actions wired in the nib.
        /// </summary>
        [Action("btnNewAction:")]
        void btnNewGPX_Click(Foundation.NSObject sender)
        {
            _DEViewModel.NewGpx();
        }

        [Action("btnRenameAction:")]
        void btnRename_Click(Foundation.NSObject sender)
        {
            // The tree is reloaded so the new name shows.
            _DEViewModel.Rename();

            RefreshTree();
        }

        [Action("btnDeleteAction:")]
        void btnDelete_Click(Foundation.NSObject sender)
        {
            // The table selection is cleared before the reload so no selected index points past
            // the now shorter waypoint list.
            _DEViewModel.Delete();
            TableView.DeselectAll(null);
            TableView.ReloadData();
        }

        [Action("btnEditAction:")]
        void btnEdit_Click(Foundation.NSObject sender)
        {
            // Opens the waypoint editor on the current selection.
            CoreEditWaypoint.Show();
        }

        /// <summary>
        /// An async void handler: OpenGPXFile catches its own exceptions, and the tree is refreshed
        /// afterwards even when the dialog was cancelled.
        /// </summary>
        [Action("btnOpenGPXFileAction:")]
        async void btnOpenLocalGPXFile_Click(Foundation.NSObject sender)
        {
            await OpenGPXFile();
            RefreshTree();
        }

        [Action("btnCloseGPXFileAction:")]
        async void btnCloseGPXFile_Click(Foundation.NSObject sender)
        {
            // Both tables are reloaded because they may still show the closed file's waypoints and
            // statistics. The tree is not reloaded here; GPXS_CollectionChanged does that when the
            // GPXS collection changes.
            await _DEViewModel.CloseFile();

            StatsTableView.ReloadData();
            TableView.ReloadData();
        }

        [Action("btnCloseAllGPXFilesAction:")]
        async void btnCloseAllGPXFiles_Click(Foundation.NSObject sender)
        {
            await _DEViewModel.CloseAll();

            StatsTableView.ReloadData();
            TableView.ReloadData();
        }

        [Action("btnSaveAction:")]
        async void btnSave_Click(Foundation.NSObject sender)
        {
            await _DEViewModel.Save();
        }

        [Action("btnSaveAllAction:")]
        async void btnSaveAll_Click(Foundation.NSObject sender)
        {
            await _DEViewModel.SaveAll();
        }


        [Action("btnCloudSaveAsAction:")]
        async void btnCloudSaveAs_Click(Foundation.NSObject sender)
        {
            // After the cloud save, the open window and the tree are refreshed, since the file's
            // name or location may have changed.
            await GPXManager.SaveAsToCloud();
            CoreOpenWindow.Refresh();
            RefreshTree();
        }

        [Action("btnFileSaveAsAction:")]
        void btnFileSaveAs_Click(Foundation.NSObject sender)
        {
            // Runs synchronously, unlike the cloud save above.
            GPXManager.SaveAsToFile();

            RefreshTree();
        }

        /// <summary>
        /// Three alternative toolbars from the nib. UpdateToolbar installs one of them according to
        /// the file-management settings.
        /// </summary>
        [Outlet]
        NSToolbar ToolBarCloud { get; set; }
        [Outlet]
        NSToolbar ToolBarLocal { get; set; }
        [Outlet]
        NSToolbar ToolBarBoth { get; set; }

        /// <summary>
        /// A HoverTableView is required because RowChanged, MouseOverRow and PreviousRow are used.
        /// </summary>
        [Outlet]
        HoverTableView TableView { get; set; }

        [Outlet]
        NSScrollView OutlineViewContainer { get; set; }

        [Outlet]
        NSOutlineView OutlineView { get; set; }

        [Outlet]
        NSTableView StatsTableView { get; set; }

        /// <summary>
        /// These references start from the nib and are replaced in UpdateToolbarButtonsRef by
        /// identifier lookups in whichever toolbar is installed. Where the current toolbar lacks an
        /// identifier, the reference becomes null.
        /// </summary>
        [Outlet]
        NSToolbarItem ToolbarBtnNew { get; set; }
        [Outlet]
        NSToolbarItem ToolbarBtnOpen { get; set; }
        [Outlet]
        NSToolbarItem ToolbarBtnClose { get; set; }
        [Outlet]
        NSToolbarItem ToolbarBtnCloseAll { get; set; }
        [Outlet]
        NSToolbarItem ToolbarBtnSave { get; set; }
        [Outlet]
        NSToolbarItem ToolbarBtnSaveAll { get; set; }
        [Outlet]
        NSToolbarItem ToolbarBtnSaveAsCloud { get; set; }
        [Outlet]
        NSToolbarItem ToolbarBtnSaveAsLocal { get; set; }
        [Outlet]
        NSToolbarItem ToolbarBtnRename { get; set; }
        [Outlet]
        NSToolbarItem ToolbarBtnDelete { get; set; }

        /// <summary>
        /// Popped on right click and Control-click over the outline.
        /// </summary>
        [Outlet]
        NSMenu OutlineViewMenu { get; set; }
        [Outlet]
        NSMenuItem TreeViewDeleteMenuItem { get; set; }
        [Outlet]
        NSMenuItem TreeViewRenameMenuItem { get; set; }
        [Outlet]
        NSMenuItem TreeViewWPIconMenuItem { get; set; }
        [Outlet]
        NSMenuItem TreeViewWPStyleMenuItem { get; set; }
        [Outlet]
        NSMenuItem TreeViewLineStyleMenuItem { get; set; }

        /// <summary>
        /// Attached to TableView in WindowDidLoad and filled in MenuWillOpen.
        /// </summary>
        [Outlet]
        NSMenu TableViewMenu { get; set; }
        [Outlet]
        NSMenuItem TableViewDeleteMenuItem { get; set; }
        [Outlet]
        NSMenuItem TableViewWPIconMenuItem { get; set; }
        [Outlet]
        NSMenuItem TableViewWPStyleMenuItem { get; set; }
        [Outlet]
        NSMenuItem TableViewSegmentStyleMenuItem { get; set; }
        [Outlet]
        NSMenuItem ShowProfileMenuItem { get; set; }

        /// <summary>
        /// Dividers set in WindowDidLoad to a third and a half of their ranges.
        /// </summary>
        [Outlet]
        NSSplitView SplitView { get; set; }

        [Outlet]
        NSSplitView VerticalSplitView { get; set; }
        #endregion

        #region notifications

        /// <summary>
        /// The property name is ignored; every change recomputes all button states.
        /// </summary>
        void DEViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //save, saveall, rename, delete, close, closeall toolbar buttons
            UpdateToolbarButtonsStatus();
        }

        void StaticSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Either file-management switch can change which toolbar fits, so the toolbar is
            // swapped and the button references looked up again. Other properties are ignored.
            if (e.PropertyName.Equals("CloudFileManagement"))
            {
                UpdateToolbarButtons();
                UpdateToolbar();
            }
            else if (e.PropertyName.Equals("LocalFileManagement"))
            {
                UpdateToolbarButtons();
                UpdateToolbar();
            }
        }

        /// <summary>
        /// Subscribed in GetChild for every item handed to the outline view. It handles hover,
        /// child-list changes, selection and expansion raised by the model items.
        /// </summary>
        void TreeViewItemBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("MouseOver"))
            {
                var treeItem = (TreeViewItemBase)sender;
                if (treeItem.MouseOver)
                {
                    // The MouseOver event counts only if its item is the one on the row the
                    // outline currently reports as hovered. With no hovered row, ItemAtRow yields
                    // no item, the ?. gives null, and the handler returns.
                    var v = (HoverOutlineView)OutlineView;
                    var treeviewItem = (TreeViewItemBase)((NSObjectWrapper)v.ItemAtRow(v.MouseOverRow))?.Object;
                    if (treeviewItem == null)
                        return;

                    if (treeItem.Id != treeviewItem.Id)
                        return;

                    // Statistics are set from the hovered item by its type: routes, segments and
                    // tracks directly, the Waypoints node through the selected GPX with flag true,
                    // and a GPX with flag false. These are separate if blocks, so an object
                    // matching several types calls Set for each match in turn.
                    StatisticsViewModel _VM = ServiceLocator.Instance.GetService<StatisticsViewModel>();
                    if (treeItem is Route)
                    {
                        Console.WriteLine("MouseOver Route");
                        _VM.Set((Route)treeItem);
                    }
                    if (treeItem is trkseg)
                    {
                        Console.WriteLine("MouseOver trkseg");
                        _VM.Set((trkseg)treeItem);
                    }
                    if (treeItem is Track)
                    {
                        Console.WriteLine("MouseOver Track");
                        _VM.Set((Track)treeItem);
                    }
                    if (treeItem is Waypoints)
                    {
                        Console.WriteLine("MouseOver Waypoints");

                        GPX gpx = GPXManager.GetSelectedGpx();

                        _VM.Set(gpx, true);
                    }
                    if (treeItem is GPX)
                    {
                        Console.WriteLine("MouseOver GPX");
                        _VM.Set((GPX)treeItem, false);
                    }
                    // The statistics reload is dispatched to the UI thread because the property
                    // change may be raised on another thread.
                    ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke(() =>
                    {
                        StatsTableView.ReloadData();
                    });
                }
            }
            else if (e.PropertyName.Equals("Children"))
            {
                // A changed child list reloads the whole tree and reapplies expansion and
                // selection.
                RefreshTree();
            }
            else if (e.PropertyName.Equals("IsSelected"))
            {
                var treeItem = (TreeViewItemBase)sender;
                // Only a change to selected is mirrored. SelectItem deselects every other visible
                // row, so deselection needs no separate step.
                if (treeItem.IsSelected)
                {
                    SelectItem(treeItem);

                }
            }
            else if (e.PropertyName.Equals("IsExpanded"))
            {
                var treeItem = (TreeViewItemBase)sender;
                // Only expansion is mirrored. A collapse arrives through ShouldCollapseItem, which
                // sets the flag itself.
                if (treeItem.IsExpanded)
                {
                    ExpandItem(treeItem);
                }
            }
        }

        /// <summary>
        /// Subscribed in RegisterWaypointsPropertyChanged for each waypoint in the current list.
        /// </summary>
        void Waypoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsSelected"))
            {
                // Runs only while this window is not key, which means the selection changed
                // somewhere else, for example on the map. The table selection is rebuilt from
                // every waypoint's IsSelected flag, and the changed waypoint is scrolled into
                // view.
                if (!Window.IsKeyWindow)
                {
                    NSMutableIndexSet rows = new NSMutableIndexSet();
                    for (int i = 0; i < (GPXManager.Waypoints.Count); i++)
                    {
                        if (GPXManager.Waypoints[i].IsSelected)
                            rows.Add((nuint)i);
                    }

                    TableView.SelectRows(rows, false);

                    var index = GPXManager.Waypoints.IndexOf((Waypoint)sender);
                    if (index >= 0)
                        TableView.ScrollRowToVisible(index);
                }
            }
            else if (e.PropertyName.Equals("MouseOver"))
            {
                // For hover changes the whole table is reloaded so WillDisplayCell can recolour
                // the rows as the hover moves.
                NSMutableIndexSet rows = new NSMutableIndexSet();
                var wp = (Waypoint)sender;
                var index = GPXManager.Waypoints.IndexOf(wp);
                if (index >= 0)
                    rows.Add((nuint)index);

                NSMutableIndexSet columns = new NSMutableIndexSet();
                for (nint i = 0; i < TableView.ColumnCount; i++)
                {
                    columns.Add((nuint)i);
                }
                TableView.ReloadData();
            }
            else
            {
                // Any other waypoint property change reloads the table so edited values show.
                TableView.ReloadData();
            }
        }

        #endregion

        #region events for toolbar buttons

        /// <summary>
        /// Both switches on gives ToolBarBoth, cloud only gives ToolBarCloud, and every other case,
        /// including both off, gives ToolBarLocal.
        /// </summary>
        void UpdateToolbar()
        {
            if (_StaticSettings.CloudFileManagement && _StaticSettings.LocalFileManagement)
            {
                Window.Toolbar = ToolBarBoth;
            }
            else if (_StaticSettings.CloudFileManagement)
            {
                Window.Toolbar = ToolBarCloud;
            }
            else
            {
                Window.Toolbar = ToolBarLocal;
            }
            UpdateToolbarButtonsRef();
        }

        /// <summary>
        /// Each button is found by its identifier in the installed toolbar, and FirstOrDefault
        /// gives null for a missing one. The status update null-checks only the three save-as and
        /// open buttons, so every toolbar variant needs the other seven identifiers.
        /// </summary>
        void UpdateToolbarButtonsRef()
        {
            ToolbarBtnNew = Window.Toolbar.Items.FirstOrDefault(b => b.Identifier == "New");
            ToolbarBtnOpen = Window.Toolbar.Items.FirstOrDefault(b => b.Identifier == "Open");
            ToolbarBtnClose = Window.Toolbar.Items.FirstOrDefault(b => b.Identifier == "Close");
            ToolbarBtnCloseAll = Window.Toolbar.Items.FirstOrDefault(b => b.Identifier == "Close All");
            ToolbarBtnSave = Window.Toolbar.Items.FirstOrDefault(b => b.Identifier == "Save");
            ToolbarBtnSaveAll = Window.Toolbar.Items.FirstOrDefault(b => b.Identifier == "Save All");
            ToolbarBtnRename = Window.Toolbar.Items.FirstOrDefault(b => b.Identifier == "Rename");
            ToolbarBtnDelete = Window.Toolbar.Items.FirstOrDefault(b => b.Identifier == "Delete");
            ToolbarBtnSaveAsCloud = Window.Toolbar.Items.FirstOrDefault(b => b.Identifier == "Save as");
            ToolbarBtnSaveAsLocal = Window.Toolbar.Items.FirstOrDefault(b => b.Identifier == "Save as GPX");
            UpdateToolbarButtonsStatus();
        }

        void UpdateToolbarButtonsStatus()
        {
            Console.WriteLine("UpdateToolbarButtonsStatus");
            // Dispatched to the UI thread because view-model changes may arrive from background
            // work.
            ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke(() =>
            {
                Console.WriteLine("UpdateToolbarButtonsStatus 2");
                ToolbarBtnClose.Enabled = _DEViewModel.GPXSelected;
                ToolbarBtnCloseAll.Enabled = _DEViewModel.GpxFileOpen;
                // Save and Save All follow the same dirty flag.
                ToolbarBtnSave.Enabled = _DEViewModel.IsDirty;
                ToolbarBtnSaveAll.Enabled = _DEViewModel.IsDirty;
                ToolbarBtnDelete.Enabled = _DEViewModel.DeleteEnabled;
                ToolbarBtnRename.Enabled = _DEViewModel.RenameEnabled;
                // The save-as and open buttons also depend on the file-management settings, and
                // save-as additionally needs a selected GPX.
                if (ToolbarBtnSaveAsCloud != null)
                    ToolbarBtnSaveAsCloud.Enabled = _StaticSettings.CloudFileManagement && _DEViewModel.GPXSelected;
                if (ToolbarBtnOpen != null)
                    ToolbarBtnOpen.Enabled = _StaticSettings.LocalFileManagement;
                if (ToolbarBtnSaveAsLocal != null)
                    ToolbarBtnSaveAsLocal.Enabled = _StaticSettings.LocalFileManagement && _DEViewModel.GPXSelected;
            });
        }

        void UpdateToolbarButtons()
        {
        }
        #endregion
        int ToolbarItemLocation(NSToolbarItem item)
        {
            // Gives the item's position in the current toolbar, or -1 when it is not there.
            var location = Window.Toolbar.Items.ToList().IndexOf(item);
            Console.WriteLine("index is {0}", location);
            return location;
        }

        /// <summary>
        /// Removing before adding leaves exactly one subscription per waypoint, even when this runs
        /// again after each selection change. Only waypoints in the list at call time are covered.
        /// </summary>
        void RegisterWaypointsPropertyChanged()
        {
            foreach(var wp in GPXManager.Waypoints)
            {
                wp.PropertyChanged -= Waypoint_PropertyChanged;
                wp.PropertyChanged += Waypoint_PropertyChanged;
            }
        }
        /// <summary>
        /// Any add, remove or reset in the GPX collection reloads the tree.
        /// </summary>
        void GPXS_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshTree();
        }

        /// <summary>
        /// Unless the window is minimised or the WinDeOsx setting is on, activating the main window
        /// drops this window to normal level behind it.
        /// </summary>
        [Export("MainWindowActiveNotification:")]
        void MainWindowActiveNotification(NSNotification obj)
        {
            //send window to back
            Console.WriteLine("MainWindowActiveNotification");
            if(!Window.IsMiniaturized && !StaticSettings.WinDeOsx)
            {
                Window.Level = NSWindowLevel.Normal;
                Window.OrderBack(this);
            }
        }

        /// <summary>
        /// With WinDeOsx on, this window floats again when the application becomes active.
        /// </summary>
        [Export("ActiveAppNotification:")]
        void ActiveAppNotification(NSNotification obj)
        {
            if(StaticSettings.WinDeOsx)
            {
                Window.Level = NSWindowLevel.Floating;
            }
        }

        /// <summary>
        /// When the application deactivates, a visible window drops to normal level and moves
        /// behind other windows.
        /// </summary>
        [Export("ResignAppNotification:")]
        void ResignAppNotification(NSNotification obj)
        {
            if(!Window.IsMiniaturized)
            {
                Window.Level = NSWindowLevel.Normal;
                Window.OrderBack(this);
            }
        }

        /// <summary>
        /// The floating level is dropped before the window is minimised.
        /// </summary>
        [Export("windowWillMiniaturize:")]
        void WillMiniaturize(NSObject sender)
        {
            Window.Level = NSWindowLevel.Normal;
        }

        /// <summary>
        /// The outline's data source. A null item is the root, whose children are the open GPX
        /// files; any other item reports the length of its model item's Children list.
        /// </summary>
        [Export("outlineView:numberOfChildrenOfItem:")]
        public int GetChildrenCount(NSOutlineView outlineView, NSObject item)
        {
            if (item == null)
                return GPXManager.GPXS.Count;

            return ((TreeViewItemBase)((NSObjectWrapper)item).Object).Children.Count;
        }

        /// <summary>
        /// Every call wraps the model item in a new NSObjectWrapper. The handler is removed and
        /// added again because the outline asks for children on every reload and expansion, and
        /// this keeps one subscription per item.
        /// </summary>
        [Export("outlineView:child:ofItem:")]
        public NSObject GetChild(NSOutlineView outlineView, int childIndex, NSObject item)
        {
            if (item == null)
            {
                var gpx = GPXManager.GPXS[childIndex];
                gpx.PropertyChanged -= TreeViewItemBase_PropertyChanged;
                gpx.PropertyChanged += TreeViewItemBase_PropertyChanged;
                return new NSObjectWrapper { Object = gpx };
            }
            else
            {
                var item1 = ((TreeViewItemBase)((NSObjectWrapper)item).Object).Children[childIndex];
                item1.PropertyChanged -= TreeViewItemBase_PropertyChanged;
                item1.PropertyChanged += TreeViewItemBase_PropertyChanged;
                return new NSObjectWrapper { Object = item1 };
            }
        }


        /// <summary>
        /// An item is expandable only when its child list exists and has at least one entry.
        /// </summary>
        [Export("outlineView:isItemExpandable:")]
        public bool ItemExpandable(NSOutlineView outlineView, NSObject item)
        {
            var x = (TreeViewItemBase)((NSObjectWrapper)item).Object;

            if (x.Children == null)
                return false;

            return x.Children.Count > 0;
        }

        /// <summary>
        /// The wrapper itself is the row value; GetView reads the model item out of it.
        /// </summary>
        [Export("outlineView:objectValueForTableColumn:byItem:")]
        public NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            return item;
        }

        /// <summary>
        /// Builds the view-based cell for a row: the show-on-map checkbox state, a white
        /// background, the hover report to StaticData, the name and the icon.
        /// </summary>
        [Export("outlineView:viewForTableColumn:item:")]
        public NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            var v = (HoverOutlineView)outlineView;
            // Requires a view with identifier DataExplorerCellView in the outline's nib, of class
            // DataExplorerCellView.
            var cell = (DataExplorerCellView)outlineView.MakeView("DataExplorerCellView", this);
            cell.TreeViewItem = item;

            if(item is NSObjectWrapper)
            {
                var x = (NSObjectWrapper)item;
                TreeViewItemBase gpxofTreeViewItem;

                if (x.Object is GPX)
                {
                    gpxofTreeViewItem = (GPX)x.Object;
                    cell.BtnShow.State = ((GPX)gpxofTreeViewItem).ShowOnMap ? NSCellStateValue.On : NSCellStateValue.Off;
                }
                else if (x.Object is Track)
                {
                    gpxofTreeViewItem = (Track)x.Object;
                    cell.BtnShow.State = ((Track)gpxofTreeViewItem).ShowOnMap ? NSCellStateValue.On : NSCellStateValue.Off;
                }
                else
                {
                    gpxofTreeViewItem = (TreeViewItemBase)x.Object;
                    cell.BtnShow.State = gpxofTreeViewItem.ShowOnMap ? NSCellStateValue.On : NSCellStateValue.Off;
                }

                // The background is reset on every call because the outline reuses cell views
                // between rows.
                cell.Layer.BackgroundColor = NSColor.White.CGColor;
                // When this row is the hovered row, its item id goes to StaticData. When no row is
                // hovered, the hover is cleared. Other rows leave the hover state alone.
                if (OutlineView.RowForItem(item) == (v.MouseOverRow))
                {
                    OMN2.Utils.StaticData.MouseOver(gpxofTreeViewItem.Id);
                }
                else if (v.MouseOverRow < 0)
                {
                    OMN2.Utils.StaticData.SetClear();
                }

                // A null name shows as an empty label.
                cell.TextView.StringValue = gpxofTreeViewItem.name == null ? "" : gpxofTreeViewItem.name;

                NSImage image = new NSImage(gpxofTreeViewItem.DisplayedImage);
                cell.ImageView.Image = image;
            }

            return cell;
        }

        /// <summary>
        /// For the hovered row, a GPX item is passed to StaticData.SetAboveGPX, and the statistics
        /// table is reloaded for any hovered row.
        /// </summary>
        [Export("outlineView:willDisplayCell:forTableColumn:item:")]
        public void OutlineViewWillDisplayCell(NSOutlineView outlineView, NSObject cell, NSTableColumn tableColumn, NSObject item)
        {
            var cellView = (DataExplorerCellView)cell;
            var v = (HoverOutlineView)outlineView;
            var obj = (NSObjectWrapper)item;
            var rowIndex = v.RowForItem(item);
            if (v.MouseOverRow == rowIndex)
            {
                if (obj.Object is GPX)
                    StaticData.SetAboveGPX((GPX)obj.Object);
                StatsTableView.ReloadData();
            }
        }

        /// <summary>
        /// The currently selected item's IsSelected flag is cleared before the outline changes
        /// selection, and the change is always allowed. SelectionDidChange then acts on the new
        /// row.
        /// </summary>
        [Export("selectionShouldChangeInOutlineView:")]
        public bool SelectionShouldChange(NSOutlineView outlineView)
        {
            if(OutlineView.SelectedRow > -1)
                ((TreeViewItemBase)((NSObjectWrapper)(OutlineView.ItemAtRow(OutlineView.SelectedRow))).Object).IsSelected = false;
            return true;
        }

        /// <summary>
        /// For a selected row, the matching waypoints are loaded into the list. Their handlers are
        /// re-registered because the list contents changed, and the table is reloaded. The view
        /// model updates even when nothing is selected.
        /// </summary>
        [Export("outlineViewSelectionDidChange:")]
        public void SelectionDidChange(NSNotification notification)
        {
            if (OutlineView.SelectedRow >= 0)
            {
                GPXManager.SelectWaypointsForListView(((TreeViewItemBase)((NSObjectWrapper)(OutlineView.ItemAtRow(OutlineView.SelectedRow))).Object).Id);
                OMN2.Utils.StaticData.ForceRepaint = true;
                RegisterWaypointsPropertyChanged();
                _MenuViewModel?.Update();
                TableView.ReloadData();
            }
            _DEViewModel?.Update();
        }

        /// <summary>
        /// Expansion is written into the model so RestoreTreeItemsStatus can reapply it after a
        /// reload.
        /// </summary>
        [Export("outlineView:shouldExpandItem:")]
        public bool ShouldExpandItem(NSOutlineView outlineView, NSObject item)
        {
            ((TreeViewItemBase)((NSObjectWrapper)item).Object).IsExpanded = true;
            return true;
        }

        /// <summary>
        /// Collapse is written into the model for the same reason.
        /// </summary>
        [Export("outlineView:shouldCollapseItem:")]
        public bool ShouldCollapseItem(NSOutlineView outlineView, NSObject item)
        {
            ((TreeViewItemBase)((NSObjectWrapper)item).Object).IsExpanded = false;
            return true;
        }

        /// <summary>
        /// Only the first dragged item counts, and a GPX file is never recorded as the drag source.
        /// The pasteboard type is still declared, so the drag starts, but ValidateDrop refuses it
        /// while _DragSource is null.
        /// </summary>
        [Export("outlineView:writeItems:toPasteboard:")]
        public bool OutlineViewwriteItemstoPasteboard(NSOutlineView outlineView, NSArray items, NSPasteboard pboard)
        {
            if (!(items.GetItem<NSObjectWrapper>(0).Object is GPX))
            {
                _DragSource = items.GetItem<NSObjectWrapper>(0);
            }

            pboard.DeclareTypes(new string[] { NSPasteboard.NSStringType }, this);
            return true;
        }

        /// <summary>
        /// Waypoint rows from the table may drop anywhere. A drag inside the outline needs a
        /// recorded source and a target item; a drop on the root (null item) is refused.
        /// </summary>
        [Export("outlineView:validateDrop:proposedItem:proposedChildIndex:")]
        public NSDragOperation ValidateDrop(NSOutlineView outlineView, NSDraggingInfo info, NSObject item, int index)
        {
            if (info.DraggingSource == TableView)
                return NSDragOperation.Every;

            if (_DragSource == null)
                return NSDragOperation.None;

            if (item == null)
                return NSDragOperation.None;
            
            return NSDragOperation.Every;
        }

        /// <summary>
        /// A drop from the table moves the selected waypoints into the target item. A drop inside
        /// the outline moves the dragged node according to its node type.
        /// </summary>
        [Export("outlineView:acceptDrop:item:childIndex:")]
        public virtual bool AcceptDrop(NSOutlineView outlineView, NSDraggingInfo info, NSObject item, int index)
        {
            if (info.DraggingSource == TableView)
            {
                // Any exception from the move is swallowed, including the one caused by a null
                // target item, and the waypoint list and repaint are still refreshed.
                try
                { 
                    GPXManager.MoveSelectedWaypoints(((TreeViewItemBase)((NSObjectWrapper)item).Object).Id);
                }
                catch(Exception) { }
                GPXManager.SelectWaypointsForListView();
                OMN2.Utils.StaticData.ForceRepaint = true;
            }
            else
            {
                var z = (TreeViewItemBase)_DragSource.Object;
                var x = ((NSObjectWrapper)item);
                var y = (TreeViewItemBase)(x.Object);

                // nextRow is true when the source row is below the target. For example, dragging
                // from row 5 onto row 2 gives true, which the move call receives as its last
                // argument.
                var fromIndex = OutlineView.RowForItem(_DragSource);
                var toIndex = OutlineView.RowForItem(x);

                var nextRow = (fromIndex > toIndex);

                // Only Waypoints, Route, Track and TrackSeg nodes move. Any other node type drops
                // without effect.
                switch (z.NodeType)
                {
                    case TreeNodeType.Waypoints:
                        GPXManager.MoveWaypoints(z.Id, y.Id);
                        break;
                    case TreeNodeType.Route:
                        GPXManager.MoveRoute(z.Id, y.Id, nextRow);
                        break;
                    case TreeNodeType.Track:
                        GPXManager.MoveTrack(z.Id, y.Id, nextRow);
                        break;
                    case TreeNodeType.TrackSeg:
                        GPXManager.MoveTrackSeg(z.Id, y.Id, nextRow);
                        break;
                }
            }
            // Cleared on every accepted drop so a later drag cannot reuse an old source.
            _DragSource = null;
            return true;
        }

        /// <summary>
        /// Both tables share this data source. The waypoint table counts GPXManager.Waypoints (0
        /// when the list is null), and every other table counts the statistics rows.
        /// </summary>
        [Export("numberOfRowsInTableView:")]
        int GetRowCount(NSTableView tableView)
        {
            StatisticsViewModel _VM = ServiceLocator.Instance.GetService<StatisticsViewModel>();
            if (tableView == TableView)
            {
                if (GPXManager.Waypoints == null)
                    return 0;
                return GPXManager.Waypoints.Count;
            }
            else
            {
                return _VM.StatsCols.Count;
            }
        }

        /// <summary>
        /// Returns a string; the NSString casts convert back through implicit conversions. Column
        /// identifiers are those in _AllColumns, and null fields show as empty text.
        /// </summary>
        [Export("tableView:objectValueForTableColumn:row:")]
        string GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            if(tableView == TableView)
            {
                if (tableColumn.Identifier == null)
                    return (NSString)"";

                var wp = GPXManager.Waypoints[row];

                if (tableColumn.Identifier.Equals("name"))
                {
                    return (wp.name == null) ? (NSString)"" : (NSString)wp.name;
                }
                else if (tableColumn.Identifier.Equals("wgs84"))
                {
                    return (wp.wgs84 == null) ? (NSString)"" : (NSString)wp.wgs84.ToString();
                }
                else if (tableColumn.Identifier.Equals("GridPosition"))
                {
                    return (wp.GridPosition == null) ? (NSString)"" : (NSString)wp.GridPosition;
                }
                else if (tableColumn.Identifier.Equals("Distance"))
                {
                    return (wp.DistanceFormatted == null) ? (NSString)"" : (NSString)wp.DistanceFormatted;
                }
                else if (tableColumn.Identifier.Equals("HiddenDistanceFormatted"))
                {
                    // Both hidden-distance columns show empty text when DistanceFormatted is null,
                    // whatever their own property holds.
                    return (wp.DistanceFormatted == null) ? (NSString)"" : (NSString)wp.HiddenDistanceFormatted;
                }
                else if (tableColumn.Identifier.Equals("CumulativeHiddenDistanceFormatted"))
                {
                    return (wp.DistanceFormatted == null) ? (NSString)"" : (NSString)wp.CumulativeHiddenDistanceFormatted;
                }
                else if (tableColumn.Identifier.Equals("CumulativeDistance"))
                {
                    return (wp.CumulativeDistanceFormatted == null) ? (NSString)"" : (NSString)wp.CumulativeDistanceFormatted;
                }
                else if (tableColumn.Identifier.Equals("Bearing"))
                {
                    return (wp.BearingFormatted == null) ? (NSString)"" : (NSString)wp.BearingFormatted;
                }
                else if (tableColumn.Identifier.Equals("AdjustedTime"))
                {
                    // Has no null guard and is formatted with the "G" pattern.
                    var t = wp.AdjustedTime;
                    return t.ToString("G");
                }
                else if (tableColumn.Identifier.Equals("EleFormatted"))
                {
                    return (wp.EleFormatted == null) ? (NSString)"" : (NSString)wp.EleFormatted;
                }
                else if (tableColumn.Identifier.Equals("MinHeightFormatted"))
                {
                    // The height, ascent, descent and estimated-time columns below all show empty
                    // text when EleFormatted is null.
                    return (wp.EleFormatted == null) ? (NSString)"" : (NSString)wp.MinHeightFormatted;
                }
                else if (tableColumn.Identifier.Equals("MaxHeightFormatted"))
                {
                    return (wp.EleFormatted == null) ? (NSString)"" : (NSString)wp.MaxHeightFormatted;
                }
                else if (tableColumn.Identifier.Equals("AscentFormatted"))
                {
                    return (wp.EleFormatted == null) ? (NSString)"" : (NSString)wp.AscentFormatted;
                }
                else if (tableColumn.Identifier.Equals("DescentFormatted"))
                {
                    return (wp.EleFormatted == null) ? (NSString)"" : (NSString)wp.DescentFormatted;
                }
                else if (tableColumn.Identifier.Equals("TotalAscentFormatted"))
                {
                    return (wp.EleFormatted == null) ? (NSString)"" : (NSString)wp.TotalAscentFormatted;
                }
                else if (tableColumn.Identifier.Equals("TotalDescentFormatted"))
                {
                    return (wp.EleFormatted == null) ? (NSString)"" : (NSString)wp.TotalDescentFormatted;
                }
                else if (tableColumn.Identifier.Equals("EstimatedTimeFormatted"))
                {
                    return (wp.EleFormatted == null) ? (NSString)"" : (NSString)wp.EstimatedTimeFormatted;
                }
                else if (tableColumn.Identifier.Equals("TotalEstimatedTimeFormatted"))
                {
                    return (wp.EleFormatted == null) ? (NSString)"" : (NSString)wp.TotalEstimatedTimeFormatted;
                }
                else if (tableColumn.Identifier.Equals("magvar"))
                {
                    // Converted with ToString and has no empty-text fallback.
                    var magvar = wp.magvar;
                    return (NSString)magvar.ToString();
                }
                else if (tableColumn.Identifier.Equals("src"))
                {
                    return (wp.src == null) ? (NSString)"" : (NSString)wp.src;
                }
                else if (tableColumn.Identifier.Equals("sym"))
                {
                    return (wp.sym == null) ? (NSString)"" : (NSString)wp.sym;
                }
                else if (tableColumn.Identifier.Equals("type"))
                {
                    return (wp.type == null) ? (NSString)"" : (NSString)wp.type;
                }
                else if (tableColumn.Identifier.Equals("cmt"))
                {
                    return (wp.cmt == null) ? (NSString)"" : (NSString)wp.cmt;
                }
                else if (tableColumn.Identifier.Equals("dsc"))
                {
                    // The "dsc" column reads the desc field.
                    return (wp.desc == null) ? (NSString)"" : (NSString)wp.desc;
                }
                else if (tableColumn.Identifier.Equals("wpstyle"))
                {
                    return (wp.WpStyleName == null) ? (NSString)"" : (NSString)wp.WpStyleName;
                }
                else if (tableColumn.Identifier.Equals("linestyle"))
                {
                    return (wp.LineStyleName == null) ? (NSString)"" : (NSString)wp.LineStyleName;
                }
                else
                {
                    return (NSString)"";
                }
            }
            else
            {
                StatisticsViewModel _VM = ServiceLocator.Instance.GetService<StatisticsViewModel>();

                // Rows past the end of StatsCols give empty text, which covers the list shrinking
                // between the count and this fetch.
                if (row >= _VM.StatsCols.Count)
                    return (NSString)"";

                // The column with identifier "heading" shows the label; every other column shows
                // the value.
                if (tableColumn.Identifier == "heading")
                    return (NSString)_VM.StatsCols[row].StatHeading;
                else
                    return (NSString)_VM.StatsCols[row].StatValue;
            }
        }

        /// <summary>
        /// For the waypoint table, the cell receives its waypoint and the view model and is reset
        /// to white. A hovered row gets the hover brush only when PrimaryHoverUse is on; otherwise
        /// a selected row gets the selection brush. So a row that is both hovered and selected
        /// stays white when PrimaryHoverUse is off.
        /// </summary>
        [Export("tableView:willDisplayCell:forTableColumn:row:")]
        void WillDisplayCell(NSTableView tableView, NSObject cell, NSTableColumn tableColumn, uint row)
        {
            if (tableView == TableView)
            {
                var wpCell = (WaypointCell)cell;
                wpCell.DrawsBackground = true;
                wpCell.TableViewItem = GPXManager.Waypoints[(int)row];
                wpCell.DeVM = _DEViewModel;

                wpCell.BackgroundColor = NSColor.White;
                if(GPXManager.Waypoints[(int)row].MouseOver)
                {
                    if (StaticSettings.PrimaryHoverUse)
                    {
                        wpCell.BackgroundColor = _DEViewModel.PrimaryHoverBrush;
                        System.Console.WriteLine("WillDisplayCell - wp.MouseOver");
                    }

                }
                else if (TableView.SelectedRows.Contains(row))
                {
                    wpCell.BackgroundColor = _DEViewModel.SelectedBrush;
                }

            }
        }

        /// <summary>
        /// The dragged row indexes are archived onto the pasteboard under the string type, where
        /// AcceptDrop reads them back. The rows are also selected in the table.
        /// </summary>
        [Export("tableView:writeRowsWithIndexes:toPasteboard:")]
        public bool WriteRows(NSTableView tableView, NSIndexSet rowIndexes, NSPasteboard pboard)
        {
            if(tableView == TableView)
            {
                NSData data = NSKeyedArchiver.ArchivedDataWithRootObject(rowIndexes);
                pboard.DeclareTypes(new string[] { NSPasteboard.NSStringType }, this);
                pboard.SetDataForType(data, NSPasteboard.NSStringType);
                TableView.SelectRows(rowIndexes, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only drags that start in the waypoint table may land there, and only between rows, never
        /// onto one.
        /// </summary>
        [Export("tableView:validateDrop:proposedRow:proposedDropOperation:")]
        public NSDragOperation ValidateDrop(NSTableView tableView, NSDraggingInfo info, int row,
            NSTableViewDropOperation dropOperation)
        {
            if (tableView == TableView)
            {
                if (info.DraggingSource != TableView)
                    return NSDragOperation.None;

                if (dropOperation == NSTableViewDropOperation.On)
                    return NSDragOperation.None; // don't allow dropping onto a row

                return NSDragOperation.Every;
            }
            return NSDragOperation.None;
        }

        [Export("tableView:acceptDrop:row:dropOperation:")]
        public bool AcceptDrop(NSTableView tableView, NSDraggingInfo info, int row,
            NSTableViewDropOperation dropOperation)
        {
            // Only the first dragged index is used, and only to work out the move direction.
            var dragIndexes =
                (NSIndexSet)
                NSKeyedUnarchiver.UnarchiveObject(info.DraggingPasteboard.GetDataForType(NSPasteboard.NSStringType));

            var fromRow = (int)dragIndexes.FirstIndex;

            // The target row is clamped to the list. With 10 waypoints, a drop below the last row
            // (row 10) becomes 9; a -1 becomes 0.
            if (row >= GPXManager.Waypoints.Count)
                row = GPXManager.Waypoints.Count - 1;

            if (row == -1)
                row = 0;

            var to = GPXManager.Waypoints[row];

            // Moving up sets nextRow. For example, dragging from row 7 to row 2 gives true, and
            // ReorderWaypoints receives it with the target waypoint.
            bool nextRow = fromRow > row;

            GPXManager.ReorderWaypoints(to, nextRow);
            GPXManager.SelectWaypointsForListView();
            OMN2.Utils.StaticData.ForceRepaint = true;
            return true;
        }

        #region key handling
        /// <summary>
        /// Tracks Control and Shift for the map. The low 16 device-dependent bits and Caps Lock are
        /// masked out, so Caps Lock does not stop a match.
        /// </summary>
        public override void FlagsChanged(NSEvent theEvent)
        {
            base.FlagsChanged(theEvent);
            System.UInt32 res;
            res = (uint)((int)theEvent.ModifierFlags) & 0xFFFF0000 & ~(uint)NSEventModifierMask.AlphaShiftKeyMask;
            var result = (NSEventModifierMask)(System.Enum.ToObject(typeof(NSEventModifierMask), res));


            // Only Control alone or Shift alone changes the flags. A combination, or releasing
            // every key (0), leaves ShiftDown and CtrlKeyDown as they were.
            if (result == NSEventModifierMask.ControlKeyMask)
            {
                OMN2.Utils.StaticData.ShiftDown = false;
                OMN2.Utils.StaticData.CtrlKeyDown = true;
                OMN2.Utils.StaticData.ForceRepaint = true;
            }
            else if (result == NSEventModifierMask.ShiftKeyMask)
            {
                OMN2.Utils.StaticData.ShiftDown = true;
                OMN2.Utils.StaticData.CtrlKeyDown = false;
                OMN2.Utils.StaticData.ForceRepaint = true;
            }
        }
        #endregion

        /// <summary>
        /// Reloads the outline on the UI thread, then reapplies expansion and selection from the
        /// model flags. GetChild returns new wrapper objects after a reload, so the outline's own
        /// state does not carry over.
        /// </summary>
        void RefreshTree()
        {
            ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke(() =>
            {
                OutlineView.ReloadData();
                RestoreTreeItemsStatus();
            });
        }

        /// <summary>
        /// RowCount grows as items expand during the loop, so children of an expanded item come
        /// into view and are visited in the same pass. For example, expanding a GPX at row 0 puts
        /// its children at rows 1 onwards. Each SelectRow replaces the selection, so when several
        /// items are flagged the last one wins.
        /// </summary>
        void RestoreTreeItemsStatus()
        {
            for (int i = 0; i < OutlineView.RowCount; i++)
            {
                var xx = (NSObjectWrapper)OutlineView.ItemAtRow(i);

                var x = (TreeViewItemBase)xx.Object;
                if (x.IsExpanded)
                {
                    OutlineView.ExpandItem(xx);
                }

                if (x.IsSelected)
                {
                    OutlineView.SelectRow(i, false);
                }

            }
        }

        /// <summary>
        /// Walks only the visible rows. The matching row is added to the selection and every other
        /// visible row is deselected.
        /// </summary>
        void SelectItem(TreeViewItemBase treeItem)
        {
            for (int i = 0; i < OutlineView.RowCount; i++)
            {
                var xx = (TreeViewItemBase)((NSObjectWrapper)OutlineView.ItemAtRow(i)).Object;
                if(xx != null)
                {
                    if (xx.Equals(treeItem))
                    {
                        System.Console.WriteLine("Row selected {0}", i);
                        OutlineView.SelectRow(i, true);
                    }
                    else
                    {
                        OutlineView.DeselectRow(i);
                    }
                }
            }
        }

        /// <summary>
        /// Passing true also expands the matched item's descendants.
        /// </summary>
        void ExpandItem(TreeViewItemBase treeItem)
        {
            for (int i = 0; i < OutlineView.RowCount; i++)
            {
                var xx = (NSObjectWrapper)OutlineView.ItemAtRow(i);
                var x = (TreeViewItemBase)xx.Object;
                if (x != null)
                    if (x.Equals(treeItem))
                        OutlineView.ExpandItem(xx, true);
            }
        }

        /// <summary>
        /// Refreshes the view model and its colours. A repaint is forced only when a tree item is
        /// selected.
        /// </summary>
        public void Refresh()
        {
            _DEViewModel?.Update();
            _DEViewModel?.UpdateColours();

            if (OMN2.Map.GPXManager.SelectedTreeViewItem() == null)
                return;

            OMN2.Utils.StaticData.ForceRepaint = true;
        }

        /// <summary>
        /// Shows the open dialog and returns quietly on cancel or when the load gives null. A
        /// loaded file gets its statistics shown and is selected, and the left map is centred on
        /// its start when that map has focus. Any exception shows an error box. DisableMouse is set
        /// before loading and is not reset in this method.
        /// </summary>
        async Task OpenGPXFile()
        {
            try { 
                if (!MessageBoxShared.OpenFileDialog(out string filename))
                    return;

                StaticData.DisableMouse = true;

                GPX gpx = await GPXManager.LoadGPXFile(filename);
                if (gpx == null)
                    return;

                StatsViewModel.Set(gpx, false);

                GPXManager.SelectItemById(gpx.Id);

                var wp = gpx.Start();
                if (StaticData.LeftMapFocused)
                {
                    OMN2.Utils.StaticData.FocusedMap.CentreWP = wp;
                }
                OMN2.Utils.StaticData.ForceRepaint = true;
            }
            catch(Exception)
            {
                MessageBoxShared.ShowNonAsync("File failed to load.", "Error");
            }
        }

        #region table view events
        /// <summary>
        /// A click copies the table selection onto the waypoints' IsSelected flags.
        /// </summary>
        void TableView_Click(object sender, EventArgs e)
        {
            SelectWaypoints();
        }

        /// <summary>
        /// A double-clicked row is selected and becomes the focused map's centre.
        /// </summary>
        void TableView_DoubleClick(object sender, EventArgs e)
        {
            if(TableView.ClickedRow > -1)
            {
                var wp = GPXManager.Waypoints[(int)TableView.ClickedRow];

                wp.IsSelected = true;
                OMN2.Utils.StaticData.FocusedMap.CentreWP = wp;
                OMN2.Utils.StaticData.ForceRepaint = true;
            }
        }

        /// <summary>
        /// Selects the clicked item, loads its waypoints and reloads the table; the same path
        /// MouseDown takes for the hovered row.
        /// </summary>
        void OutlineView_Click(object sender, EventArgs e)
        {
            if(OutlineView.ClickedRow >= 0)
            {
                var a = ((TreeViewItemBase)((NSObjectWrapper)(OutlineView.ItemAtRow(OutlineView.ClickedRow))).Object);
                GPXManager.SelectItemById(a.Id);
                GPXManager.SelectWaypointsForListView(a.Id);
                OMN2.Utils.StaticData.ForceRepaint = true;
                _MenuViewModel?.Update();
                TableView.ReloadData();
            }
        }

        /// <summary>
        /// Centres the focused map on the first waypoint of the current list when there is one, and
        /// repaints either way.
        /// </summary>
        void OutlineView_DoubleClick(object sender, EventArgs e)
        {
            if (GPXManager.Waypoints != null && GPXManager.Waypoints.Count > 0)
            {
                    OMN2.Utils.StaticData.FocusedMap.CentreWP = GPXManager.Waypoints[0];
            }

            OMN2.Utils.StaticData.ForceRepaint = true;
        }
        #endregion

        #region table view styles
        /// <summary>
        /// Applies ColVisible pairwise up to the shorter of the two arrays. With 20 saved flags,
        /// only the first 20 columns are set and the last 6 keep their nib visibility. A null array
        /// changes nothing, and identifiers missing from the table are skipped.
        /// </summary>
        void UpdateColumns(bool aVisOnly = false)
        {
            int len = (StaticSettings.ColVisible != null) ? StaticSettings.ColVisible.Length : 0;
            for(int i=0, l=Math.Min( _AllColumns.Length, len );i< l;i++)
            {
                string columnName = _AllColumns[i];
                nint index = TableView.FindColumn((NSString)columnName);
                if (index > -1)
                {
                    TableView.TableColumns()[(nint)index].Hidden = !StaticSettings.ColVisible[i];
                }
            }
        }
        #endregion

        /// <summary>
        /// Copies the table selection onto every waypoint's IsSelected flag and calls
        /// SelectItemById for each selected one. With no rows selected, nothing changes and earlier
        /// flags remain.
        /// </summary>
        void SelectWaypoints()
        {
            if(TableView.SelectedRows.Count > 0)
            {
                for(int i=0; i < GPXManager.Waypoints.Count; i++)
                {
                    var wp = GPXManager.Waypoints[i];
                    if(TableView.SelectedRows.Contains((uint)i))
                    {
                        GPXManager.SelectItemById(wp.Id);
                        wp.IsSelected = true;
                    }
                    else
                    {
                        wp.IsSelected = false;
                    }
                }
                OMN2.Utils.StaticData.ForceRepaint = true;
            }
        }

        public void RefreshColumns()
        {
            // Reapplies column visibility, then refreshes the view model.
            UpdateColumns(true);
            Refresh();
        }

        /// <summary>
        /// Writes one flag per entry in _AllColumns. A column that cannot be found in the table
        /// stays false, so it is saved as hidden.
        /// </summary>
        public void SaveVisibleColumns()
        {
            bool[] result = new bool[_AllColumns.Length];
            for (int i = 0; i < _AllColumns.Length; i++)
            {
                string columnName = _AllColumns[i];
                nint index = TableView.FindColumn((NSString)columnName);
                if (index > -1)
                {
                    result[i] = !TableView.TableColumns()[(nint)index].Hidden;
                }
            }
            StaticSettings.ColVisible = result;
        }
    }
}
