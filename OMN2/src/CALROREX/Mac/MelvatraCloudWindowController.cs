/*
 * Runs a floating window with a folders table and a files table, both fed from the app delegate's
 * OpenVM view model, with this controller acting as their data source and delegate through
 * exported selectors. Selections in the tables are written into the view model as indexes. The
 * view model's property change events come back through OnPropertyChanged, which reloads the
 * tables and enables toolbar items on the UI thread. A file can be dragged from the files table
 * onto a folder row, with its row indexes archived on the pasteboard. Toolbar actions pass open,
 * import, export, rename, delete and sync work to the view model.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;
using Newtonsoft.Json.Linq;
using OMN2;
using OMN2.CoreWindows;
using OMN2.Data.Entities;
using OMN2.Map;
using OMN2.Services;
using OMN2.Utils;
using OMN2.ViewModels;
using BRATAVIA;
using BRATAVIA.Shared;
using BRATAVIA.Shared.ViewModels;

namespace CALROREX.Mac
{
	[Register("MelvatraCloudWindowController")]
	public class MelvatraCloudWindowController : NSWindowController
	{
		/// <summary>
		/// Set in Initialize from the app delegate, so every constructor path has it before
		/// WindowDidLoad subscribes to its events.
		/// </summary>
		OpenViewModel _openViewModel;
		/// <summary>
		/// The file whose IsSelected flag this controller last set. It is cleared before each new
		/// selection, so this controller flags at most one file at a time.
		/// </summary>
		GpxFile _selectedFile;

		#region Constructors

		// Called when created from unmanaged code
		public MelvatraCloudWindowController(IntPtr handle) : base(handle)
		{
			Initialize();
		}
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public MelvatraCloudWindowController(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		// Call to load from the XIB/NIB file
		public MelvatraCloudWindowController() : base("MelvatraCloudWindow")
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
			// Initialize runs from all three constructors, and PopulateFromDb is called again in
			// WindowDidLoad.
			_openViewModel = ((AppDelegate)NSApplication.SharedApplication.Delegate).OpenVM;
			_openViewModel.PopulateFromDb();

		}
		#endregion

		//strongly typed window accessor
		public new MelvatraCloudWindow Window
		{
			get { return (MelvatraCloudWindow)base.Window; }
		}

		[Outlet]
		NSSplitView SplitView { get; set; }

		public override void WindowDidLoad()
		{
			base.WindowDidLoad();

			var minPos = SplitView.MinPositionOfDivider(0);
			var maxPos = SplitView.MaxPositionOfDivider(0);

			// The position is a third of the span between the two limits, measured from zero
			// rather than from minPos. For example, with min 0 and max 600 the divider goes to
			// 200, and with min 100 and max 700 it also goes to 200.
			SplitView.SetPositionOfDivider((maxPos - minPos) / 3, 0);

			Window.Level = NSWindowLevel.Floating;
			Window.SetExcludedFromWindowsMenu(true);

			// The handler is subscribed before repopulating, so any change events raised during
			// PopulateFromDb reach OnPropertyChanged.
			_openViewModel.PropertyChanged += OnPropertyChanged;
			_openViewModel.PopulateFromDb();

			// Initial button states are read directly here, because OnPropertyChanged only reports
			// later changes.
			TBtnOpen.Enabled = _openViewModel.SingleFileSelected;
			TBtnExport.Enabled = _openViewModel.SingleFileSelected;
			TBtnRename.Enabled = _openViewModel.RenameEnabled;
			TBtnDelete.Enabled = _openViewModel.DeleteEnabled;

			// Both tables register the string pasteboard type, which is the type WriteRows uses
			// for the archived index set.
			TblFiles.SetDraggingSourceOperationMask(NSDragOperation.Move, true);
			TblFiles.RegisterForDraggedTypes(new string[] { NSPasteboard.NSStringType });

			TblFolders.SetDraggingSourceOperationMask(NSDragOperation.Move, true);
			TblFolders.RegisterForDraggedTypes(new string[] { NSPasteboard.NSStringType });

			// The previous file flag is cleared before the ClickedRow check, so double-clicking
			// outside any row (ClickedRow -1) leaves no file selected and opens nothing.
			TblFiles.DoubleClick += (sender, e) =>
			{
				if (_selectedFile != null)
				{
					_selectedFile.IsSelected = false;
					_selectedFile = null;
				}

				if (TblFiles.ClickedRow == -1)
				{
					return;
				}
				_selectedFile = _openViewModel.GpxFiles[(int)TblFiles.ClickedRow];
				_selectedFile.IsSelected = true;
				_openViewModel.SelectedFileIndexValue = (int)TblFiles.ClickedRow;
				Open();
			};
		}

		/// <summary>
		/// AppKit asks this during toolbar validation. Returning the item's current Enabled value
		/// keeps the states this controller sets.
		/// </summary>
		[Export("validateToolbarItem:")]
		private bool ValidateToolbarItem(NSToolbarItem item)
		{
			return item.Enabled;
		}

		[Export("windowDidBecomeKey:")]
		private void WindowDidBecomeKey(NSNotification obj)
		{
			Window.Level = NSWindowLevel.Floating;
		}

		[Export("windowWillMiniaturize:")]
		private void WillMiniaturize(NSObject sender)
		{
			Window.Level = NSWindowLevel.Normal;
		}

		[Export("windowWillClose:")]
		public void WindowWillClose(NSNotification notification)
		{
			CoreOpenWindow.Close();
		}

		[Export("setFloating")]
		private void SetFloating()
		{
			Console.WriteLine("Making floating");
			Window.Level = NSWindowLevel.Floating;
		}

		[Export("setNormal")]
		private void SetNormal()
		{
			Console.WriteLine("Making normal");
			Window.Level = NSWindowLevel.Normal;
		}

		[Export("MainWindowActiveNotification:")]
		private void MainWindowActiveNotification(NSNotification obj)
		{
			// When the main window becomes active, this window drops to normal level and moves
			// behind, unless it is minimized or WinGmOsx is set.
			if (!Window.IsMiniaturized && !StaticSettings.WinGmOsx)
			{
				Window.Level = NSWindowLevel.Normal;
				Window.OrderBack(this);
			}
		}

		[Export("ActiveAppNotification:")]
		private void ActiveAppNotification(NSNotification obj)
		{
			if (StaticSettings.WinGmOsx)
			{

				Window.Level = NSWindowLevel.Floating;
			}
		}

		[Export("ResignAppNotification:")]
		private void ResignAppNotification(NSNotification obj)
		{
			Window.Level = NSWindowLevel.Normal;
			Window.OrderBack(this);
		}

		//DataSource Methods
		[Export("numberOfRowsInTableView:")]
		private int GetRowCount(NSTableView tableView)
		{
			// Any table other than TblFolders is treated as the files table. A null view model or
			// list gives zero rows.
			if (tableView == TblFolders)
			{
				return _openViewModel == null || _openViewModel.Folders == null ? 0 : _openViewModel.Folders.Count;
			}
			else
			{
				return _openViewModel == null || _openViewModel.GpxFiles == null ? 0 : _openViewModel.GpxFiles.Count;
			}
		}

		[Export("tableView:objectValueForTableColumn:row:")]
		private NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, int row)
		{
			if (tableView == TblFolders)
			{
				// This relies on row being below the count that GetRowCount returned for the same
				// table.
				return (NSString)(_openViewModel.Folders[row].Name);
			}
			else
			{
				return (NSString)(_openViewModel.GpxFiles[row].FileName);
			}
		}

		[Export("tableView:shouldEditTableColumn:row:")]
		public bool ShouldEditTableColumn(NSTableView tableView, NSTableColumn tableColumn, int row)
		{
			return false;
		}

		[Export("tableViewSelectionDidChange:")]
		private void SelectionDidChange(NSNotification notification)
		{
			if (_selectedFile != null)
			{
				_selectedFile.IsSelected = false;
				_selectedFile = null;
			}

			// Selecting a folder clears the file selection and stores the folder index before
			// reloading the files table. Selections with SelectedRow -1 change nothing beyond
			// clearing the flag above.
			if (notification.Object == TblFolders && TblFolders.SelectedRow > -1)
			{
				TblFiles.DeselectAll(this);
				_openViewModel.SelectedFolderIndexValue = (int)TblFolders.SelectedRow;
				TblFiles.ReloadData();
			}
			else if (notification.Object == TblFiles && TblFiles.SelectedRow > -1)
			{
				_selectedFile = _openViewModel.GpxFiles[(int)TblFiles.SelectedRow];
				_selectedFile.IsSelected = true;
				_openViewModel.SelectedFileIndexValue = (int)TblFiles.SelectedRow;
			}
		}

		[Export("tableView:writeRowsWithIndexes:toPasteboard:")]
		public bool WriteRows(NSTableView tableView, NSIndexSet rowIndexes, NSPasteboard pboard)
		{
			// Only the files table can start a drag. Returning false for the folders table cancels
			// it.
			if (tableView == TblFiles)
			{
				var data = NSKeyedArchiver.ArchivedDataWithRootObject(rowIndexes);
				pboard.DeclareTypes(new string[] { NSPasteboard.NSStringType }, this);
				pboard.SetDataForType(data, NSPasteboard.NSStringType);
			}

			return tableView == TblFiles;
		}

		[Export("tableView:validateDrop:proposedRow:proposedDropOperation:")]
		public NSDragOperation ValidateDrop(NSTableView tableView, NSDraggingInfo info, int row, NSTableViewDropOperation dropOperation)
		{
			// Only drops between rows, coming from the files table, are allowed. A drop onto the
			// files table itself still validates but is refused in AcceptDrop.
			if (dropOperation == NSTableViewDropOperation.On)
			{
				return NSDragOperation.None;
			}

			if (info.DraggingSource != TblFiles)
			{
				return NSDragOperation.None;
			}

			return NSDragOperation.Every;
		}

		[Export("tableView:acceptDrop:row:dropOperation:")]
		public bool AcceptDrop(NSTableView tableView, NSDraggingInfo info, int row, NSTableViewDropOperation dropOperation)
		{
			if (tableView == TblFiles)
			{
				return false;
			}

			// A drop below the last folder gives a row equal to Folders.Count. For example, with 3
			// folders, row 3 is refused.
			if (dropOperation == NSTableViewDropOperation.On || row >= _openViewModel.Folders.Count)
			{
				return false;
			}

			var rowIndexes = (NSIndexSet)NSKeyedUnarchiver.UnarchiveObject(info.DraggingPasteboard.GetDataForType(NSPasteboard.NSStringType));
			// Only the first archived index is used, so a multi-row drag moves just the first
			// file.
			var fileRow = (int)rowIndexes.FirstIndex;
			var file = _openViewModel.GpxFiles[fileRow];
			var folderName = _openViewModel.Folders[row].Name;

			var appDelegate = (AppDelegate)(NSApplication.SharedApplication.Delegate);
			var openVm = appDelegate.OpenVM;
			
			_openViewModel.MoveGpxFolderInDb(file, folderName, openVm);

			return true;
		}

		void OnPropertyChanged(object obj, PropertyChangedEventArgs args)
		{
			// Handlers run through the IDispatchOnUIThread service, so tables and toolbar items
			// are touched on the UI thread whichever thread raised the event.
			OMN2.Services.ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke(() =>
			 {
				 if (args.PropertyName.Equals("Folders"))
				 {
					 TblFolders.ReloadData();
				 }
				 else if (args.PropertyName.Equals("GpxFiles"))
				 {
					 TblFiles.ReloadData();
				 }
				 else if (args.PropertyName.Equals("SingleFileSelected"))
				 {
					 TBtnOpen.Enabled = _openViewModel.SingleFileSelected;
					 TBtnExport.Enabled = _openViewModel.SingleFileSelected;
				 }
				 else if (args.PropertyName.Equals("RenameEnabled"))
				 {
					 TBtnRename.Enabled = _openViewModel.RenameEnabled;
					 // After a rename state change, the view model's folder index is selected
					 // again without extending the selection.
					 TblFolders.SelectRow(_openViewModel.SelectedFolderIndexValue, false);
				 }
				 else if (args.PropertyName.Equals("DeleteEnabled"))
				 {
					 TBtnDelete.Enabled = _openViewModel.DeleteEnabled;
				 }
			 });
		}

		[Outlet]
		NSTableView TblFolders { get; set; }

		[Outlet]
		NSTableView TblFiles { get; set; }

		[Outlet]
		NSToolbarItem TBtnOpen { get; set; }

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
		NSProgressIndicator ActivityIndicator { get; set; }

		void Open()
		{
			// The returned task is discarded, so Open returns before loading finishes.
			var _ = _openViewModel.OpenGpxFromDb();

		}

		[Action("OpenAction:")]
		private void BtnOpenClick(NSObject sender)
		{
			Open();

		}

		[Action("ImportAction:")]
		private async void BtnImportClick(NSObject sender)
		{
			NSOpenPanel openPanel = NSOpenPanel.OpenPanel;
			openPanel.CanChooseFiles = true;
			openPanel.CanChooseDirectories = false;
			openPanel.AllowsMultipleSelection = true;

			// RunModal returns 1 when the user confirms the panel.
			var actualResult = ((NSSavePanel)openPanel).RunModal((string)null, (string)null);

			if (actualResult == 1)
			{
				string fId = string.Empty;
				// Files are imported one after another. fId keeps only the id returned by the last
				// import.
				foreach (string path in openPanel.Filenames)
				{
					fId = await _openViewModel.ImportGPXFile(path);
				}

				// if only one file imported then open and re-center on it
				if (openPanel.Filenames.Length == 1 && !string.IsNullOrEmpty(fId))
				{
					GPX gpx = await GPXManager.OpenGpxFromDb(fId);
					StaticData.FocusedMap.CentreOnGpx(gpx);
				}
			}
		}

		[Action("ExportAction:")]
		private void BtnExportGPXFileClick(NSObject sender)
		{
			var gpx = _openViewModel.GetGpxFromDb();
			NSSavePanel saveFileDialog = NSSavePanel.SavePanel;
			// The dialog is prefilled with the GPX name, and RequiredFileType makes the saved file
			// take the gpx extension.
			saveFileDialog.NameFieldStringValue = gpx.name;
			saveFileDialog.RequiredFileType = "gpx";
			if (saveFileDialog.RunModal() == 1)
			{
				gpx.Save(saveFileDialog.Url.Path);
			}
		}

		[Action("NewFolderAction:")]
		private void BtnNewFolderClick(NSObject sender)
		{
			_openViewModel.NewFolder();

		}

		[Action("RenameAction:")]
		private async void BtnRenameClick(NSObject sender)
		{
			var appDelegate = (AppDelegate)(NSApplication.SharedApplication.Delegate);
			var openVm = appDelegate.OpenVM;
			await _openViewModel.Rename(openVm);
		}

		[Action("DeleteAction:")]
		private void BtnDeleteClick(NSObject sender)
		{
			_openViewModel.Delete();
		}

		[Action("SyncAction:")]
		private async void BtnSyncClick(NSObject sender)
		{
			// The button stays disabled and the spinner runs while the sync is awaited, so this
			// button cannot start a second sync meanwhile.
			TBtnSync.Enabled = false;
			ActivityIndicator.StartAnimation(this);
			await _openViewModel.Sync();
			ActivityIndicator.StopAnimation(this);
			TBtnSync.Enabled = true;
		}

		public void Refresh()
		{
			// The tables refresh through OnPropertyChanged rather than directly here.
			_openViewModel.PopulateFromDb();
		}
	}
}
