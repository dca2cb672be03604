/*
 * Drives a floating find window with two modes: a place search that fills a table from
 * FindViewModel, and a go-to-coordinate form bound both ways to GoToGridReferenceViewModel.
 * Initialize creates both view models and subscribes to their change events, and WindowDidLoad
 * then wires each outlet so user edits are pushed into the view models. Each view-model change is
 * marshalled onto the UI thread and copied back into the matching control. The table reads rows
 * through the data-source exports, and a selection sets the chosen result before running the go-to
 * command. Window notifications move the window between floating and normal levels.
 */
using System;
using System.Collections.Generic;

using Foundation;
using AppKit;
using OMN2.Services;
using OMN2.Utils;
using OMN2.ViewModels;
using CoreGraphics;

namespace CALROREX.Mac
{
	[Register("FindPlaceWindowController")]
	public class FindPlaceWindowController : NSWindowController
	{
		/// <summary>
		/// Owns the search state, the table columns and rows, and the download progress that
		/// switches the search panel off.
		/// </summary>
		FindViewModel _FindViewModel;
		GoToGridReferenceViewModel gotoGridReferenceViewModel; 

		#region Outlets
		[Outlet]
		NSView GridView{ get; set;}
		#region Download
		[Outlet]
		NSView DownlaodView {get;set;}
		[Outlet]
		NSTextField TxtMessage {get;set;}
		[Outlet]
		NSProgressIndicator PrgDownlaod {get;set;}
		[Outlet]
		NSButton BtnCancel { get; set; }
		#endregion
		#region Search
		[Outlet]
		NSView SearchView {get;set;}
		[Outlet]
		NSTextField TxtSearch { get; set; }
		[Outlet]
		NSButton BtnSearch { get; set; }
		[Outlet]
		NSTableView TblPlaces { get; set; }
		[Outlet]
		NSMatrix searchOptions { get; set; }

		#region GoTo Grid ReferenceView

		#region National Grid
		[Outlet]
		NSTextField TxtNatGrid {get; set;}
		[Outlet]
		NSTextField TxtNatGridEasting {get; set;}
		[Outlet]
		NSTextField TxtNatGridNorthing {get; set;}
		[Outlet]
		NSTextField LblExample{get; set;}
		[Outlet]
		NSButton ChkPrefixLetters{get; set;}

		#endregion National Grid

		#region Lat Lon
		[Outlet]
		NSTextField TxtLatLon{get; set;}
		[Outlet]
		NSPopUpButton CmbDatum{get; set;}
		#endregion Lat Lon

		#region UTM
		[Outlet]
		NSTextField TxtUTMEasting{get; set;}
		[Outlet]
		NSTextField TxtUTMNorthing{get; set;}
		[Outlet]
		NSTextField TxtUTMZone{get; set;}
		[Outlet]
		NSButton ChkSouthern{get; set;}
		[Outlet]
		NSPopUpButton CmbNatGridPrecision{get; set;}
		[Outlet]
		NSPopUpButton CmbUTMPrecision{get; set;}
		[Outlet]
		NSTextField LblUTMExample{get; set;}

		#endregion UTM

		#region GoTO Button
		[Outlet]
		NSButton BtnGo {get; set;}
		[Outlet]
		NSButton BtnClear {get; set;}
		#endregion 
		#endregion
		#endregion
		[Outlet]
		NSTabView TabView{get; set;}
		#endregion
		/// <summary>
		/// All three constructors run Initialize, so both view models exist before any outlet or
		/// notification handler uses them.
		/// </summary>
		public FindPlaceWindowController(IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public FindPlaceWindowController(NSCoder coder) : base(coder)
		{
			Initialize ();
		}

		/// <summary>
		/// Loads the window from the nib named FindPlaceWindow.
		/// </summary>
		public FindPlaceWindowController() : base ("FindPlaceWindow")
		{
			Initialize ();
		}

		public override void EncodeTo (NSCoder coder)
		{
			base.EncodeTo (coder);
		}

		/// <summary>
		/// Subscribes before any control is wired, so changes raised while WindowDidLoad runs still
		/// reach the handlers.
		/// </summary>
		void Initialize(){
			_FindViewModel = new FindViewModel ();
			_FindViewModel.PropertyChanged += OnPropertyChanged;
			gotoGridReferenceViewModel = new GoToGridReferenceViewModel ();
			gotoGridReferenceViewModel.PropertyChanged += Grid_OnPropertyChanged;

		}

		/// <summary>
		/// Casts the base window, so it throws if the nib's window is not a FindPlaceWindow.
		/// </summary>
		public new FindPlaceWindow Window {
			get { return (FindPlaceWindow)base.Window; }
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		/// <summary>
		/// Needs the outlets to be connected, so it sets everything up here and not in the
		/// constructors.
		/// </summary>
		public override void WindowDidLoad ()
		{  
			base.WindowDidLoad ();

			// The download panel and the search panel are exclusive: exactly one of them is shown.
			DownlaodView.Hidden = !_FindViewModel.Download;
			SearchView.Hidden = _FindViewModel.Download;
			BtnCancel.Activated += ((sender, e) => {
				_FindViewModel.CancelDownload ();
			});
			// A carriage-return key equivalent lets the Return key press this button.
			BtnSearch.KeyEquivalent = "\r";
			BtnSearch.Activated += ((sender, e) => {
				// Clears the selection first, so the new results do not start with a stale row
				// selected.
				TblPlaces.DeselectAll (null);
				_FindViewModel.SearchCommand.Execute (null);
			});

			TxtSearch.Changed += ((sender, e) => {
				_FindViewModel.SearchText = TxtSearch.StringValue;
			});

			searchOptions.Activated += ((sender, e) => {
				// The selected column index is cast straight to FindPlaceFilter, so the matrix
				// columns must follow that enum's order. Column 3 swaps in the grid-reference
				// view: for example, column 3 shows GridView and hides SearchView, and column 0
				// does the reverse.
				int i = (int)searchOptions.SelectedColumn;
				_FindViewModel.CurrentOption = (FindPlaceFilter)i;
				GridView.Hidden = searchOptions.SelectedColumn == 3 ? false : true;
				SearchView.Hidden = searchOptions.SelectedColumn == 3 ? true : false;
			});

			gotoGridReferenceViewModel.GoCommand.CanExecuteChanged += ((sender, e) => {
				BtnGo.Enabled = gotoGridReferenceViewModel.GoCommand.CanExecute(null);
			});

			#region Gooto Grid Reference
			#region National Grid
			TxtNatGrid.Changed += (sender, e) => {
				gotoGridReferenceViewModel.OSPositionAdvanced=TxtNatGrid.StringValue;
			};
			TxtNatGridEasting.Changed += (sender, e) => {
				gotoGridReferenceViewModel.EastingOSPosition = TxtNatGridEasting.StringValue;
			};
			TxtNatGridNorthing.Changed += (sender, e) => {
				gotoGridReferenceViewModel.NorthingOSPosition = TxtNatGridNorthing.StringValue;
			};
			// Initial visibility reads the GridNatUk properties, while later updates in
			// Grid_OnPropertyChanged react to the GridUKNat names.
			TxtNatGrid.Hidden = !gotoGridReferenceViewModel.GridNatUk1Boolean;
			TxtNatGridEasting.Hidden = !gotoGridReferenceViewModel.GridNatUk2Boolean;
			TxtNatGridNorthing.Hidden = !gotoGridReferenceViewModel.GridNatUk2Boolean;

			LblExample.StringValue = gotoGridReferenceViewModel.OSPrecisionExample;
			if (gotoGridReferenceViewModel.OSUsePrefixLettersBoxCheckBox)
				ChkPrefixLetters.State = NSCellStateValue.On;
			else
				ChkPrefixLetters.State = NSCellStateValue.Off;

			ChkPrefixLetters.Activated += (sender, e) => {
				if (ChkPrefixLetters.State == NSCellStateValue.On)
					gotoGridReferenceViewModel.OSUsePrefixLettersBoxCheckBox = true;
				else
					gotoGridReferenceViewModel.OSUsePrefixLettersBoxCheckBox = false;
			};

			#endregion National Grid
			#region Lat Lon
			TxtLatLon.Changed += (sender, e) => {
				gotoGridReferenceViewModel.vf1 = TxtLatLon.StringValue;
			};

			// The list is rebuilt from the view model and item 1 is preselected, which needs at
			// least two datum entries; the view model only learns the choice when the user
			// activates the menu.
			CmbDatum.RemoveAllItems ();
			CmbDatum.AddItems (gotoGridReferenceViewModel.MapDatumValuesList.ToArray ());
			CmbDatum.SelectItem (CmbDatum.ItemAtIndex (1));
			CmbDatum.Activated += (sender, e) => {
                gotoGridReferenceViewModel.MapDatumSelectedValue = CmbDatum.Title;

			};
			#endregion Lat Lon

			#region UTM
			TxtUTMEasting.Changed += (sender, e) => {
				gotoGridReferenceViewModel.UtmX = TxtUTMEasting.StringValue;
			};
			TxtUTMNorthing.Changed += (sender, e) => {
				gotoGridReferenceViewModel.UtmY = TxtUTMNorthing.StringValue;
			};
			TxtUTMZone.Changed += (sender, e) => {
				gotoGridReferenceViewModel.Zone = TxtUTMZone.StringValue;
			};

			if (gotoGridReferenceViewModel.IsSouth)
				ChkSouthern.State = NSCellStateValue.On;
			else
				ChkSouthern.State = NSCellStateValue.Off;
			ChkSouthern.Activated += (sender, e) => {
				gotoGridReferenceViewModel.IsSouth = ChkSouthern.State == NSCellStateValue.On;
			};

			LblUTMExample.StringValue = gotoGridReferenceViewModel.SampleUtm;
			CmbUTMPrecision.RemoveAllItems ();
			CmbUTMPrecision.AddItems (gotoGridReferenceViewModel.MeterKilometerList.ToArray ());
			// Preselects item 3, which needs at least four precision entries; the view model is
			// not told until the user picks an item.
			CmbUTMPrecision.SelectItem (CmbUTMPrecision.ItemAtIndex (3));
			CmbUTMPrecision.Activated += (sender, e) => {
                gotoGridReferenceViewModel.UtmPrecisionSelectedItem = CmbUTMPrecision.Title;
			};
			#endregion UTM

			#region goto button
			// Also given Return as its key equivalent, like the search button.
			BtnGo.KeyEquivalent = "\r";
			BtnGo.Activated += ((sender, e) => {
				gotoGridReferenceViewModel.GoCommand.Execute (null);
			});
			BtnClear.Activated += ((sender, e) =>
			{
				gotoGridReferenceViewModel.ClearCommand.Execute (null);
			});

			// Initial state only; later changes arrive through CanExecuteChanged or the
			// IsGoEnabled notification.
			BtnGo.Enabled = gotoGridReferenceViewModel.IsGoEnabled;
			BtnClear.Enabled = gotoGridReferenceViewModel.ClearCommand.CanExecute (null);
			#endregion
			#endregion Gooto Grid Reference
		}

		[Export ("windowDidBecomeKey:")]
		void WindowDidBecomeKey(NSNotification obj){
			TxtSearch.BecomeFirstResponder ();
			// Keeps the window above other windows while it is the key window.
			Window.Level = NSWindowLevel.Floating;
		}

		[Export ("windowDidResignKey:")]
		void WindowDidResignKey(NSNotification obj){
			// Clears the selection so that picking the same row again raises a selection change.
			TblPlaces.DeselectAll (null);
		}

		[Export("windowWillMiniaturize:")]
		void WillMiniaturize(NSObject sender)
		{
			Window.Level = NSWindowLevel.Normal;
		}

		[Export ("windowWillClose:")]
		public void WindowWillClose (NSNotification notification) {
			OMN2.CoreWindows.CoreFindWindow.Close ();

		}

		[Export ("MainWindowActiveNotification:")]
		void MainWindowActiveNotification(NSNotification obj){
			// A minimised window is left alone.
			if (Window.IsMiniaturized)
				return;
			// When WinFindOsx is off, activating the main window sends this window behind it at
			// normal level.
			if (!StaticSettings.WinFindOsx) {
				Window.Level = NSWindowLevel.Normal;
				Window.OrderBack (this);
			}
		}

		[Export ("ActiveAppNotification:")]
		void ActiveAppNotification(NSNotification obj)
		{
			// Floats again on app activation only when WinFindOsx is set.
			if (StaticSettings.WinFindOsx)
				Window.Level = NSWindowLevel.Floating;
		}

		[Export ("ResignAppNotification:")]
		void ResignAppNotification(NSNotification obj)
		{
			Window.Level = NSWindowLevel.Normal;
			Window.OrderBack (this);
		}

		[Export("tabView:didSelectTabViewItem:")]
		void TabViewItemSelected(NSTabView tabView, NSTabViewItem item)
		{
			// Sends the tab index, so the view model's tab order must match the nib's tab order.
			int TabPositionEditSelectedIndex = (int)TabView.IndexOf (item);
			gotoGridReferenceViewModel.TabPositionEditSelectedIndex = TabPositionEditSelectedIndex;
		}
		/// <summary>
		/// Runs the UI updates through the dispatcher because the view model may raise changes off
		/// the main thread. Property names it does not list are ignored.
		/// </summary>
		void OnPropertyChanged(object obj, System.ComponentModel.PropertyChangedEventArgs args){
			var dispatcher = ServiceLocator.Instance.GetService<IDispatchOnUIThread> ();
			dispatcher.Invoke (() => {
				if (args.PropertyName.Equals ("ColumnConfig")) {
					// Every existing column is dropped and rebuilt, with one column per configured
					// column. The header identifier holds DataField, which GetObjectValue uses as
					// the row dictionary key.
					RemoveTableHeader ();
					foreach (var col in _FindViewModel.ColumnConfig.Columns) {
						var column = new NSTableColumn ("Column");
						column.HeaderCell.Identifier = col.DataField;
						column.HeaderCell.Title = col.Header;
						column.Editable = false;
						TblPlaces.AddColumn (column);
					}
				} else if (args.PropertyName.Equals ("Download")) {
					DownlaodView.Hidden = !_FindViewModel.Download;
					SearchView.Hidden = _FindViewModel.Download;
                }else if (args.PropertyName.Equals("ProgressValue")){
					PrgDownlaod.DoubleValue = _FindViewModel.ProgressValue;
				}else if (args.PropertyName.Equals("Progress")){
					TxtMessage.StringValue = _FindViewModel.Progress;
				}else if(args.PropertyName.Equals("Rows")){
					TblPlaces.ReloadData ();
				}
			});
		}

		/// <summary>
		/// Copies view-model values back into the controls. Text fields are written even when the
		/// change came from that field's own edit.
		/// </summary>
		void Grid_OnPropertyChanged(object obj, System.ComponentModel.PropertyChangedEventArgs args){
			var dispatcher = ServiceLocator.Instance.GetService<IDispatchOnUIThread> ();
			dispatcher.Invoke (() => {
				if (args.PropertyName.Equals ("GridUKNat1Boolean")) {
					TxtNatGrid.Hidden = !gotoGridReferenceViewModel.GridUKNat1Boolean;
				} else if (args.PropertyName.Equals ("GridUKNat2Boolean")) {
					TxtNatGridEasting.Hidden = !gotoGridReferenceViewModel.GridUKNat2Boolean;
					TxtNatGridNorthing.Hidden = !gotoGridReferenceViewModel.GridUKNat2Boolean;
				}else if (args.PropertyName.Equals ("OSUsePrefixLettersBoxCheckBox")) {
					if (gotoGridReferenceViewModel.OSUsePrefixLettersBoxCheckBox)
						ChkPrefixLetters.State = NSCellStateValue.On;
					else
						ChkPrefixLetters.State = NSCellStateValue.Off;

				} else if (args.PropertyName.Equals ("OSPrecisionExample")) {
					LblExample.StringValue = gotoGridReferenceViewModel.OSPrecisionExample;
				} else if (args.PropertyName.Equals ("OSPositionAdvanced")) {
					TxtNatGrid.StringValue = gotoGridReferenceViewModel.OSPositionAdvanced;
				} else if (args.PropertyName.Equals ("EastingOSPosition")) {
					TxtNatGridEasting.StringValue = gotoGridReferenceViewModel.EastingOSPosition;
				} else if (args.PropertyName.Equals ("NorthingOSPosition")) {
					TxtNatGridNorthing.StringValue = gotoGridReferenceViewModel.NorthingOSPosition;
				}
                else if (args.PropertyName.Equals("vf1"))
                {
                    TxtLatLon.StringValue = gotoGridReferenceViewModel.vf1;
                }
				else if (args.PropertyName.Equals("UtmX"))
				{
					TxtUTMEasting.StringValue = gotoGridReferenceViewModel.UtmX;
				}
				else if (args.PropertyName.Equals("UtmY"))
				{
					TxtUTMNorthing.StringValue = gotoGridReferenceViewModel.UtmY;
				}
				else if (args.PropertyName.Equals("Zone"))
				{
					TxtUTMZone.StringValue = gotoGridReferenceViewModel.Zone;
				}
				else if (args.PropertyName.Equals("IsSouth"))
				{
					if (gotoGridReferenceViewModel.IsSouth)
						ChkSouthern.State = NSCellStateValue.On;
					else
						ChkSouthern.State = NSCellStateValue.Off;
				}
				else if (args.PropertyName.Equals("SampleUtm"))
				{
					LblUTMExample.StringValue = gotoGridReferenceViewModel.SampleUtm;
				}
                else if (args.PropertyName.Equals("UtmPrecisionSelectedItem")) {
                    CmbUTMPrecision.Title = gotoGridReferenceViewModel.UtmPrecisionSelectedItem;
                }
				else if (args.PropertyName.Equals("IsGoEnabled"))
				{
					BtnGo.Enabled = gotoGridReferenceViewModel.IsGoEnabled;
				}
			});
		}

		void RemoveTableHeader(){
			foreach(var column in TblPlaces.TableColumns()){
				TblPlaces.RemoveColumn (column);
			}
		}
		[Export ("numberOfRowsInTableView:")]
		int GetRowCount(NSTableView tableView){
			// Null rows count as an empty table.
			if (_FindViewModel.Rows == null)
				return 0;
			else
				return _FindViewModel.Rows.Count;
		}

		[Export ("tableView:objectValueForTableColumn:row:")]
		NSObject GetObjectValue(NSTableView tableView, 
			NSTableColumn tableColumn, int row){
			// A column without an identifier, or a row without that key, shows an empty cell. Each
			// row must be an IDictionary<string, object> or the cast throws.
			if (tableColumn.HeaderCell.Identifier == null)
				return (NSString)"";

			string id = tableColumn.HeaderCell.Identifier;
			var val = (IDictionary<string, object>)_FindViewModel.Rows [row];
			if (val.ContainsKey (id)) {
				
				// Non-null values are shown using ToString.
				return new NSString (val[id].ToString ());
			} else
				return (NSString)"";
		}

		[Export("tableViewSelectionDidChange:")]
		void SelectionDidChange(NSNotification notification)
		{
			// SelectedRow is -1 when nothing is selected. SearchResultSelectedItem must be set
			// before GotoCommand runs, because the command acts on that item.
			if (TblPlaces.SelectedRow > -1) {
				_FindViewModel.SearchResultSelectedItem = _FindViewModel.Rows [(int)TblPlaces.SelectedRow];
				_FindViewModel.GotoCommand.Execute (null);
            }

        }

		public void Refresh(){
			_FindViewModel.Refresh ();
		}
	}
}
