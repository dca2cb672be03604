/*
 * Window controller for an icon manager with a folders table and an icons table, both fed from the
 * IconManagerViewModel held by the AppDelegate. It acts as data source and delegate for both
 * tables and tells them apart by reference. Icons are looked up by row in a fresh array built from
 * the view model's Icons on each access. Toolbar items follow each command's CanExecute, and
 * toolbar and menu actions run the commands and then reload the tables. Icons dragged from the
 * icons table onto a folder row are moved into that folder. Window level follows
 * StaticSettings.WinIconManagerOsx.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using Foundation;
using OMN2;
using BRATAVIA.Shared.ViewModels;
using OMN2.Services;
using OMN2.Utils;

namespace CALROREX.Mac
{
    [Register ("IconManagerWindowController")]
    public class IconManagerWindowController : NSWindowController
    {
        /// <summary>
        /// Every constructor takes this from the AppDelegate, so it is set before WindowDidLoad or
        /// any data-source callback runs.
        /// </summary>
        private IconManagerViewModel _iconVM;

        #region Constructors
        public IconManagerWindowController (IntPtr handle) : base (handle)
        {
            Initialize();
        }
        [Export ("initWithCoder:")]
        public IconManagerWindowController (NSCoder coder) : base (coder)
        {
            Initialize();
        }
        public IconManagerWindowController () : base ("IconManagerWindow")
        {
            Initialize();
        }        
        void Initialize ()
        {
            AppDelegate app = (AppDelegate)NSApplication.SharedApplication.Delegate;
            _iconVM = app.IconVM;
        }
        #endregion
        
        //strongly typed window accessor
        public new IconManagerWindow Window {
            get {
                return (IconManagerWindow)base.Window;
            }
        }

        public override void WindowDidLoad ()
        {   
            base.WindowDidLoad ();

            // Both tables register the string pasteboard type. WriteRows stores an archived row
            // index set under that type rather than text.
            TblIcons.SetDraggingSourceOperationMask(NSDragOperation.Move, true);            
            TblIcons.RegisterForDraggedTypes(new string[] {NSPasteboard.NSStringType});
            
            TblFolders.SetDraggingSourceOperationMask(NSDragOperation.Move, true);            
            TblFolders.RegisterForDraggedTypes(new string[] {NSPasteboard.NSStringType});

            // These are the context menus. MenuWillOpen selects the clicked row before either one
            // is shown.
            TblIcons.Menu = IconMenu;
            TblFolders.Menu = FolderMenu;

            //Command bindings
            TBtnSelect.Enabled = _iconVM.SelectCommand.CanExecute (null);
            // Each toolbar item starts from the command's current CanExecute and is updated
            // whenever that changes. ValidateVisibleItems makes the toolbar call
            // ValidateToolbarItem again, which returns the item's Enabled flag.
            _iconVM.SelectCommand.CanExecuteChanged += (sender, e) => {
                TBtnSelect.Enabled = _iconVM.SelectCommand.CanExecute (null); Window.Toolbar.ValidateVisibleItems();};

            TBtnFavourite.Enabled = _iconVM.FavouriteCommand.CanExecute (null);
            _iconVM.FavouriteCommand.CanExecuteChanged += (sender, e) => {
                TBtnFavourite.Enabled = _iconVM.FavouriteCommand.CanExecute (null); Window.Toolbar.ValidateVisibleItems();};

            TBtnImport.Enabled = _iconVM.ImportCommand.CanExecute (null);
            _iconVM.ImportCommand.CanExecuteChanged += (sender, e) => {
                TBtnImport.Enabled = _iconVM.ImportCommand.CanExecute (null); Window.Toolbar.ValidateVisibleItems();};

            TBtnExport.Enabled = _iconVM.ExportCommand.CanExecute (null);
            _iconVM.ExportCommand.CanExecuteChanged += (sender, e) => {
                TBtnExport.Enabled = _iconVM.ExportCommand.CanExecute (null); Window.Toolbar.ValidateVisibleItems();};

            TBtnNewFolder.Enabled = _iconVM.NewFolderCommand.CanExecute (null);
            _iconVM.NewFolderCommand.CanExecuteChanged += (sender, e) => {
                TBtnNewFolder.Enabled = _iconVM.NewFolderCommand.CanExecute (null); Window.Toolbar.ValidateVisibleItems();};

            TBtnRename.Enabled = _iconVM.RenameCommand.CanExecute (null);
            _iconVM.RenameCommand.CanExecuteChanged += (sender, e) => {
                TBtnRename.Enabled = _iconVM.RenameCommand.CanExecute (null); Window.Toolbar.ValidateVisibleItems();};

            TBtnDelete.Enabled = _iconVM.DeleteCommand.CanExecute (null);
            _iconVM.DeleteCommand.CanExecuteChanged += (sender, e) => {
                TBtnDelete.Enabled = _iconVM.DeleteCommand.CanExecute (null); Window.Toolbar.ValidateVisibleItems();};

            TBtnSync.Enabled = _iconVM.SyncCommand.CanExecute (null);
            _iconVM.SyncCommand.CanExecuteChanged += (sender, e) => {
                TBtnSync.Enabled = _iconVM.SyncCommand.CanExecute (null); Window.Toolbar.ValidateVisibleItems();};

            // A double-click passes the selected icon's IconName to SelectCommand. With nothing
            // selected, SelectedRow is -1 and nothing runs.
            TblIcons.DoubleClick += (sender, e) =>
            {
                if (TblIcons.SelectedRow > -1)
                {
                    _iconVM.SelectCommand.Execute(_iconVM.Icons.ToArray()[(int)TblIcons.SelectedRow].IconName);
                }
            };

        }

        #region Public
        /// <summary>
        /// Reads and writes the view model's SelectedCommandChoice directly; the controller keeps
        /// no copy.
        /// </summary>
        public new IconManagerViewModel.SelectCommandEnum SelectedCommandChoice 
        { 
            get => _iconVM.SelectedCommandChoice;
            set => _iconVM.SelectedCommandChoice = value; 
        }
        #endregion

        #region Private
        [Export ("windowWillMiniaturize:")]
        void WillMiniaturize(NSObject sender)
        {
            Window.Level = NSWindowLevel.Normal;
        }
        [Export ("windowDidBecomeKey:")]
        void WindowDidBecomeKey (NSNotification obj)
        {
            Window.Level = NSWindowLevel.Floating;
        }
        [Export ("MainWindowActiveNotification:")]
        private void MainWindowActiveNotification (NSNotification obj)
        {
            // Activation of the main window pushes this window behind it only when the window is
            // not minimised and WinIconManagerOsx is off.
            if (!Window.IsMiniaturized && !StaticSettings.WinIconManagerOsx)
            {
                Window.Level = NSWindowLevel.Normal;
                Window.OrderBack(this);
            }
        }
        [Export ("ActiveAppNotification:")]
        private void ActiveAppNotification (NSNotification obj)
        {
            if (StaticSettings.WinIconManagerOsx)
            {
                Window.Level = NSWindowLevel.Floating;
            }
        }
        [Export ("ResignAppNotification:")]
        private void ResignAppNotification(NSNotification obj)
        {
            Window.Level = NSWindowLevel.Normal;
            Window.OrderBack(this);
        }

        /// <summary>
        /// Selects the right-clicked row without extending the selection, so the menu's commands
        /// act on that row. Any menu other than IconMenu is treated as the folder menu.
        /// </summary>
        [Export("menuWillOpen:")]
        public void MenuWillOpen(NSMenu menu)
        {
            if (menu == IconMenu)
            {
                TblIcons.SelectRow(TblIcons.ClickedRow, false);
            }
            else
            {
                TblFolders.SelectRow(TblFolders.ClickedRow, false);
            }
        }

        /// <summary>
        /// Shared by both tables. A null collection reports zero rows, so the table shows empty
        /// instead of failing.
        /// </summary>
        [Export ("numberOfRowsInTableView:")]
        int GetRowCount (NSTableView tableView)
        {
            if (tableView == TblFolders)
            {
                return _iconVM.Folders == null ? 0 : _iconVM.Folders.Count;
            }
            else
            {
                return _iconVM.Icons == null ? 0 : _iconVM.Icons.ToArray().Length;
            }
        }

        /// <summary>
        /// Returns the folder name or the icon's DisplayName for the row; the column is not used.
        /// </summary>
        [Export ("tableView:objectValueForTableColumn:row:")]
        NSObject GetObjectValue (NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            if (tableView == TblFolders)
            {
                return (NSString)_iconVM.Folders[row].FolderName;
            }
            else
            {
                return (NSString)_iconVM.Icons.ToArray() [row].DisplayName;
            }
        }

        /// <summary>
        /// Icon rows use the IconCellView prototype with the display name, a bitmap converted
        /// through IconManager.IconToBitmap and Utils.ToNSImage, and the favourite badge hidden
        /// unless Favourite is set. A folder row selects itself when its index equals
        /// SelectedFolderIndexValue, which restores the view model's folder selection after a
        /// reload.
        /// </summary>
        [Export ("tableView:viewForTableColumn:row:")]
        NSView GetView (NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            if (tableView == TblIcons)
            {
                var cellView = (IconCellView)tableView.MakeView("IconTableCellView", this);
                var icon = _iconVM.Icons.ToArray()[row];
                cellView.TextField.StringValue = _iconVM.Icons.ToArray()[row].DisplayName;
                NSImage _imageBmp = Utils.ToNSImage(IconManager.IconToBitmap(_iconVM.Icons.ToArray()[row].Icon));
                cellView.ImageView.Image = _imageBmp;
                cellView.FavouriteImageView.Hidden = !_iconVM.Icons.ToArray()[row].Favourite;

                return cellView;
            }
            else
            {
                var cellView = (NSTableCellView)tableView.MakeView("FolderCellView", this);
                cellView.TextField.StringValue = _iconVM.Folders[row].FolderName;

                if (_iconVM.SelectedFolderIndexValue == row)
                {
                    tableView.SelectRow(row, false);
                }

                return cellView;
            }

        }

        /// <summary>
        /// Before the icon selection changes, IsSelected is cleared on every currently selected
        /// icon. SelectionDidChange then sets it on the new selection, so the flags match the
        /// table.
        /// </summary>
        [Export ("selectionShouldChangeInTableView:")]
        bool SelectionShouldChange (NSTableView tableView)
        {
            if (tableView == TblIcons)
            {
                foreach (nuint rowi in tableView.SelectedRows)
                {
                    _iconVM.Icons.ToArray()[(int)rowi].IsSelected = false;
                }
            }
            return true;
        }

        [Export ("tableViewSelectionDidChange:")]
        void SelectionDidChange (NSNotification notification)
        {
            NSTableView list = (NSTableView)notification.Object;

            // A new folder selection stores its index, lets the view model refresh for that
            // folder, reloads the icons table and clears its selection. A deselection leaves
            // SelectedRow at -1 and changes nothing.
            if (list == TblFolders)
            {
                if (list.SelectedRow > -1)
                {
                    _iconVM.SelectedFolderIndexValue = (int)list.SelectedRow;
                    _iconVM.OnFolderSelectionChanged();
                    TblIcons.ReloadData();
                    TblIcons.DeselectAll(null);
                }

            }
            else
            {
                // Marks each selected icon, for example rows 1 and 4 set IsSelected on the icons
                // at those positions, then notifies the view model.
                foreach (nuint rowi in list.SelectedRows)
                {
                    _iconVM.Icons.ToArray()[(int)rowi].IsSelected = true;
                }
                _iconVM.OnListSelectionChanged();
            }
        }

        /// <summary>
        /// Only the icons table can start a drag. Its row indexes are archived with NSKeyedArchiver
        /// onto the pasteboard, and returning false refuses a drag from the folders table.
        /// </summary>
        [Export ("tableView:writeRowsWithIndexes:toPasteboard:")]
        public bool WriteRows (NSTableView tableView, NSIndexSet rowIndexes, NSPasteboard pboard)
        {
            if (tableView == TblIcons)
            {
                NSData data = NSKeyedArchiver.ArchivedDataWithRootObject(rowIndexes);
                pboard.DeclareTypes (new string[] {NSPasteboard.NSStringType}, this);
                pboard.SetDataForType(data, NSPasteboard.NSStringType);
            }
            return tableView == TblIcons;
        }

        /// <summary>
        /// A drop is allowed only onto a row, not between rows, and only when the drag started in
        /// the icons table.
        /// </summary>
        [Export ("tableView:validateDrop:proposedRow:proposedDropOperation:")]
        public NSDragOperation ValidateDrop (NSTableView tableView, NSDraggingInfo info, int row, NSTableViewDropOperation dropOperation)
        {
            if (dropOperation == NSTableViewDropOperation.Above)
            {
                 return NSDragOperation.None;
            }

            if ((object)info.DraggingSource != TblIcons)
            {
                return NSDragOperation.None;
            }

            return NSDragOperation.All;
        }

        /// <summary>
        /// Only drops on the folders table are taken; drops on the icons table or between rows are
        /// refused. The row index set stored by WriteRows is unarchived, and all the icons are
        /// resolved into a list before any is moved, so every index refers to the Icons order at
        /// drop time. Each icon is then moved into the target row's folder, and the icons table is
        /// reloaded.
        /// </summary>
        [Export ("tableView:acceptDrop:row:dropOperation:")]
        public bool AcceptDrop (NSTableView tableView, NSDraggingInfo info, int row, NSTableViewDropOperation dropOperation)
        {
            if (tableView == TblIcons)
            {
                return false;
            }

            if (dropOperation == NSTableViewDropOperation.Above)
            {
                return false;
            }

            NSIndexSet rowIndexes = (NSIndexSet)NSKeyedUnarchiver.UnarchiveObject (info.DraggingPasteboard.GetDataForType(NSPasteboard.NSStringType));
            var folderName = _iconVM.Folders[row].FolderName;
            List<MelvatraIcon> iconList = new List<MelvatraIcon>();
            foreach (nuint rowi in rowIndexes)
            {
                MelvatraIcon icon = _iconVM.Icons.ToArray()[(int)rowi];
                iconList.Add(icon);
            }
            foreach(MelvatraIcon icon in iconList)
            {
                _iconVM.MoveFolder(icon, folderName);
            }
            TblIcons.ReloadData();
            return true;
        }

        [Export("validateToolbarItem:")]
        bool ValidateToolbarItem (NSToolbarItem item)
        {
            return item.Enabled;
        }
        [Action ("SelectAction:")]
        void BtnSelectClick (NSObject sender)
        {
            if (TblIcons.SelectedRow > -1)
            {
                _iconVM.SelectCommand.Execute(_iconVM.Icons.ToArray()[(int)TblIcons.SelectedRow].IconName);
            }
        }
        /// <summary>
        /// The selected row set is saved before the command and restored after the reload that
        /// refreshes the favourite badges.
        /// </summary>
        [Action ("Favouritection:")]
        void FavouriteClick (NSObject sender)
        {
            NSIndexSet sel = TblIcons.SelectedRows;
            _iconVM.FavouriteCommand.Execute (null);
            TblIcons.ReloadData();
            TblIcons.SelectRows(sel, false);
        }
        [Action ("ImportAction:")]
        void ImportClick (NSObject sender)
        {
            _iconVM.ImportCommand.Execute (null);

            TblIcons.ReloadData();
        }
        [Action ("ExportAction:")]
        void ExportClick (NSObject sender)
        {
            _iconVM.ExportCommand.Execute (null);
        }
        [Action ("NewFolderAction:")]
        void NewFolderClick (NSObject sender)
        {
            _iconVM.NewFolderCommand.Execute (null);
            TblFolders.ReloadData();
            TblIcons.ReloadData();
        }
        [Action ("RenameAction:")]
        void RenameClick (NSObject sender)
        {
            // Passes the selected icon's IconName, or null when SelectedRow is -1. Both tables are
            // reloaded afterwards, since a rename can affect either one.
            var icon = TblIcons.SelectedRow == -1 ? null : _iconVM.Icons.ToArray()[(int)TblIcons.SelectedRow].IconName;
            _iconVM.RenameCommand.Execute (icon);
            TblFolders.ReloadData();
            TblIcons.ReloadData();
        }
        [Action ("DeleteAction:")]
        void DeleteClick (NSObject sender)
        {
            _iconVM.DeleteCommand.Execute (null);
            TblFolders.ReloadData();
            TblIcons.ReloadData();
        }
        [Action ("SyncAction:")]
        void SyncClick (NSObject sender)
        {
            _iconVM.SyncCommand.Execute (null);
        }
        
        /// <summary>
        /// Finds the icon's position in Icons and selects or deselects the matching table row to
        /// follow its IsSelected flag.
        /// </summary>
        private void IconPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var icon = (MelvatraIcon)sender;
            var index = _iconVM.Icons.ToList().IndexOf(icon);

            if (icon.IsSelected)
            {
                TblIcons.SelectRow(index, false);
            }
            else
            {
                TblIcons.DeselectRow(index);
            }
        }

        // strongly typed view accessor
        [Outlet]
        NSSplitView SplitView {
            get;
            set;
        }

        [Outlet]
        NSTableView TblFolders { get; set; }

        [Outlet]
        NSTableView TblIcons { get; set; }

        [Outlet]
        NSToolbarItem TBtnSelect { get; set; }

        [Outlet]
        NSToolbarItem TBtnFavourite { get; set; }

        [Outlet]
        NSToolbarItem TBtnImport { get; set; }

        [Outlet]
        NSToolbarItem TBtnExport { get; set; }

        [Outlet]
        NSToolbarItem TBtnNewFolder { get; set; }

        [Outlet]
        NSToolbarItem TBtnRename { get; set; }

        [Outlet]
        NSToolbarItem TBtnDelete { get; set; }

        [Outlet]
        NSToolbarItem TBtnSync { get; set; }

        [Outlet]
        NSMenu FolderMenu { get; set; }

        [Outlet]
        NSMenuItem FolderDeleteMenuItem { get; set; }

        [Outlet]
        NSMenuItem FolderRenameMenuItem { get; set; }

        [Outlet]
        NSMenu IconMenu { get; set; }

        [Outlet]
        NSMenuItem IconFavouriteMenuItem { get; set; }

        [Outlet]
        NSMenuItem IconRenameMenuItem { get; set; }

        [Outlet]
        NSMenuItem IconExportMenuItem { get; set; }

        [Outlet]
        NSMenuItem IconDeleteMenuItem { get; set; }
        #endregion
    }
}
