/*
 * Binds the go-to-position window's controls to a GoToGridReferenceViewModel in both directions.
 * Each constructor creates the view model and subscribes to its PropertyChanged event.
 * WindowDidLoad then fills the controls from the view model's current values. It also wires
 * control events so that text edits, checkbox changes and popup choices flow into view model
 * properties, and the Go and Clear buttons run its commands. Changes raised by the view model come
 * back through OnPropertyChanged, which is queued onto the UI dispatcher and copies the named
 * property into its control. Tab switches reach the view model as an index through a tab view
 * delegate selector.
 */
using System;
using Foundation;
using AppKit;
using System.ComponentModel;
using OMN2.ViewModels;
using OMN2.Services;
using OMN2.Utils;

namespace CALROREX.Mac
{
	[Register("GotoGridWindowController")]
	public class GotoGridWindowController : NSWindowController
	{
		/// <summary>
		/// Created in Initialize by every constructor, so it exists before the nib's outlets are
		/// connected and before WindowDidLoad reads it.
		/// </summary>
		private GoToGridReferenceViewModel gotoGridReferenceViewModel;

		[Outlet]
		private NSTextField TxtNatGrid { get; set; }

		[Outlet]
		private NSTextField TxtNatGridEasting { get; set; }

		[Outlet]
		private NSTextField TxtNatGridNorthing { get; set; }

		[Outlet]
		private NSTextField LblExample { get; set; }

		[Outlet]
		private NSButton ChkPrefixLetters { get; set; }

		[Outlet]
		private NSTextField TxtLatLon { get; set; }

		[Outlet]
		private NSPopUpButton CmbDatum { get; set; }

		[Outlet]
		private NSTextField TxtUTMEasting { get; set; }

		[Outlet]
		private NSTextField TxtUTMNorthing { get; set; }

		[Outlet]
		private NSTextField TxtUTMZone { get; set; }

		[Outlet]
		private NSButton ChkSouthern { get; set; }

		[Outlet]
		private NSPopUpButton CmbPrecision { get; set; }

		[Outlet]
		private NSTextField LblUTMExample { get; set; }

		[Outlet]
		private NSButton BtnGo { get; set; }

		[Outlet]
		private NSButton BtnClear { get; set; }

		[Outlet]
		private NSTabView TabView { get; set; }

		/// <summary>
		/// All three constructors end in Initialize, whether the controller comes from a native
		/// handle, from nib decoding, or from the parameterless form that loads the GotoGridWindow
		/// nib by name.
		/// </summary>
		public GotoGridWindowController (IntPtr handle) : base(handle)
		{
			Initialize();
		}
		
		[Export("initWithCoder:")]
		public GotoGridWindowController (NSCoder coder) : base(coder)
		{
			Initialize();
		}
		
		public GotoGridWindowController () : base("GotoGridWindow")
		{
			Initialize();
		}
		void Initialize()
		{
			gotoGridReferenceViewModel = new GoToGridReferenceViewModel();
			gotoGridReferenceViewModel.PropertyChanged += OnPropertyChanged;
		}


		// Strongly typed window accessor
		public new GotoGridWindow Window {
			get {
				// Throws InvalidCastException if the loaded window is not a GotoGridWindow.
				return (GotoGridWindow)base.Window;
			}
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		public override void WindowDidLoad()
		{
			base.WindowDidLoad();

			// Keeps this utility window out of the Window menu's list.
			Window.SetExcludedFromWindowsMenu(true);

			// Go's enabled state has two sources that write the same button: this handler asks
			// GoCommand.CanExecute again whenever the command reports a change, and
			// OnPropertyChanged copies IsGoEnabled.
			this.gotoGridReferenceViewModel.GoCommand.CanExecuteChanged += delegate(object sender, EventArgs e) {
				this.BtnGo.Enabled = gotoGridReferenceViewModel.GoCommand.CanExecute(null);
			};

			// Changed fires on each edit, so the view model sees every keystroke rather than only
			// the finished text.
			this.TxtNatGrid.Changed += delegate(object sender, EventArgs e) { 
				gotoGridReferenceViewModel.OSPositionAdvanced = TxtNatGrid.StringValue;
			};

			this.TxtNatGridEasting.Changed += delegate(object sender, EventArgs e) { 
				gotoGridReferenceViewModel.EastingOSPosition = TxtNatGridEasting.StringValue;
			};

			this.TxtNatGridNorthing.Changed += delegate(object sender, EventArgs e) { 
				gotoGridReferenceViewModel.NorthingOSPosition = TxtNatGridNorthing.StringValue;
			};

			// Initial visibility of the single-field reference and of the separate
			// easting/northing pair comes from the view model; later toggles arrive through
			// OnPropertyChanged.
			this.TxtNatGrid.Hidden = !gotoGridReferenceViewModel.GridNatUk1Boolean;
			this.TxtNatGridEasting.Hidden = !gotoGridReferenceViewModel.GridNatUk2Boolean;
			this.TxtNatGridNorthing.Hidden = !gotoGridReferenceViewModel.GridNatUk2Boolean;

			this.LblExample.StringValue = gotoGridReferenceViewModel.OSPrecisionExample;

			if(gotoGridReferenceViewModel.OSUsePrefixLettersBoxCheckBox)
			{
				ChkPrefixLetters.State = NSCellStateValue.On;
			}
			else
			{
				ChkPrefixLetters.State = NSCellStateValue.Off;
			}

			// Activated fires after AppKit has already flipped the checkbox, so reading State here
			// gives the new value.
			this.ChkPrefixLetters.Activated += delegate(object sender, EventArgs e) {
				if(ChkPrefixLetters.State == NSCellStateValue.On)
				{
					gotoGridReferenceViewModel.OSUsePrefixLettersBoxCheckBox = true;
				}
				else
				{
					gotoGridReferenceViewModel.OSUsePrefixLettersBoxCheckBox = false;
				}
			};

			this.TxtLatLon.Changed += delegate(object sender, EventArgs e) { 
				gotoGridReferenceViewModel.vf1 = TxtLatLon.StringValue;
			};

			// Items are replaced with the view model's list and the entry at index 1 is
			// preselected. Preselecting only changes the popup: MapDatumSelectedValue is written
			// from the popup's title only when the user activates it.
			CmbDatum.RemoveAllItems();
			CmbDatum.AddItems(gotoGridReferenceViewModel.MapDatumValuesList.ToArray());

			CmbDatum.SelectItem(CmbDatum.ItemAtIndex(1));

			this.CmbDatum.Activated += delegate(object sender, EventArgs e) {
				gotoGridReferenceViewModel.MapDatumSelectedValue = CmbDatum.Title;
			};

			this.TxtUTMEasting.Changed += delegate(object sender, EventArgs e) { 
				gotoGridReferenceViewModel.UtmX = TxtUTMEasting.StringValue;
			};

			this.TxtUTMNorthing.Changed += delegate(object sender, EventArgs e) { 
				gotoGridReferenceViewModel.UtmY = TxtUTMNorthing.StringValue;
			};

			this.TxtUTMZone.Changed += delegate(object sender, EventArgs e) { 
				gotoGridReferenceViewModel.Zone = TxtUTMZone.StringValue;
			};

			if(gotoGridReferenceViewModel.IsSouth)
			{
				ChkSouthern.State = NSCellStateValue.On;
			}
			else
			{
				ChkSouthern.State = NSCellStateValue.Off;
			}

			this.ChkSouthern.Activated += delegate(object sender, EventArgs e) {
				gotoGridReferenceViewModel.IsSouth = ChkSouthern.State == NSCellStateValue.On;
			};

			this.LblUTMExample.StringValue = gotoGridReferenceViewModel.SampleUtm;

			// Same pattern as the datum popup: index 3, the fourth entry, is preselected, and
			// UtmPrecisionSelectedItem is set from the title only on activation.
			CmbPrecision.RemoveAllItems();
			CmbPrecision.AddItems(gotoGridReferenceViewModel.MeterKilometerList.ToArray());

			CmbPrecision.SelectItem(CmbPrecision.ItemAtIndex(3));

			this.CmbPrecision.Activated += delegate(object sender, EventArgs e) {
				gotoGridReferenceViewModel.UtmPrecisionSelectedItem = CmbPrecision.Title;
			};


			// Pressing Return clicks Go, which runs GoCommand with a null parameter.
			this.BtnGo.KeyEquivalent = "\r";

			this.BtnGo.Activated += delegate(object sender, EventArgs e) {
				gotoGridReferenceViewModel.GoCommand.Execute(null);
			};

			this.BtnClear.Activated += delegate(object sender, EventArgs e) {
				gotoGridReferenceViewModel.ClearCommand.Execute(null);
			};

			// Go's starting state is read from IsGoEnabled, while later CanExecuteChanged events
			// use GoCommand.CanExecute instead.
			this.BtnGo.Enabled = gotoGridReferenceViewModel.IsGoEnabled;
			this.BtnClear.Enabled = gotoGridReferenceViewModel.ClearCommand.CanExecute(null);
		}

		/// <summary>
		/// Tab view delegate selector, which runs only when this controller is the tab view's
		/// delegate. It stores the chosen tab's zero-based position; for example, selecting the
		/// third tab sets TabPositionEditSelectedIndex to 2.
		/// </summary>
		[Export ("tabView:didSelectTabViewItem:")]
		void TabViewItemSelected (NSTabView tabView, NSTabViewItem item)
		{
			int index = (int)TabView.IndexOf (item);	
			gotoGridReferenceViewModel.TabPositionEditSelectedIndex = index;
		}
		/// <summary>
		/// Handles every property change raised by the view model. The work is queued through the
		/// IDispatchOnUIThread service, so controls are updated on the dispatcher that service
		/// provides. Names not matched below are ignored. Each branch reads the current view model
		/// value rather than anything carried in args.
		/// </summary>
		private void OnPropertyChanged (object obj, PropertyChangedEventArgs args)
		{
			ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke(() => { 

				if (args.PropertyName.Equals("GridUKNat1Boolean"))
				{
					TxtNatGrid.Hidden = !gotoGridReferenceViewModel.GridUKNat1Boolean;
				}
				else if (args.PropertyName.Equals("GridUKNat2Boolean"))
				{
					TxtNatGridEasting.Hidden = !gotoGridReferenceViewModel.GridUKNat2Boolean;
					TxtNatGridNorthing.Hidden = !gotoGridReferenceViewModel.GridUKNat2Boolean;
				}
				else if (args.PropertyName.Equals("OSUsePrefixLettersBoxCheckBox"))
				{
					// Maps the boolean onto the checkbox's On and Off states; the mixed state is
					// never set.
					if(gotoGridReferenceViewModel.OSUsePrefixLettersBoxCheckBox)
					{
						ChkPrefixLetters.State = NSCellStateValue.On;
					}
					else
					{
						ChkPrefixLetters.State = NSCellStateValue.Off;
					}
				}
				else if (args.PropertyName.Equals("OSPrecisionExample"))
				{
					LblExample.StringValue = gotoGridReferenceViewModel.OSPrecisionExample;
				}
				else if (args.PropertyName.Equals("OSPositionAdvanced"))
				{
					TxtNatGrid.StringValue = gotoGridReferenceViewModel.OSPositionAdvanced;
				}
				else if (args.PropertyName.Equals("EastingOSPosition"))
				{
					TxtNatGridEasting.StringValue = gotoGridReferenceViewModel.EastingOSPosition;
				}
				else if (args.PropertyName.Equals("NorthingOSPosition"))
				{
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
					if(gotoGridReferenceViewModel.IsSouth)
					{
						ChkSouthern.State = NSCellStateValue.On;
					}
					else
					{
						ChkSouthern.State = NSCellStateValue.Off;
					}
				}
				else if (args.PropertyName.Equals("SampleUtm"))
				{
					LblUTMExample.StringValue = gotoGridReferenceViewModel.SampleUtm;
				}
				else if (args.PropertyName.Equals("UtmPrecisionSelectedItem"))
				{
					CmbPrecision.Title = gotoGridReferenceViewModel.UtmPrecisionSelectedItem;
				}
				else if (args.PropertyName.Equals("IsGoEnabled"))
				{
					this.BtnGo.Enabled = gotoGridReferenceViewModel.IsGoEnabled;
				}
			} );
		}
	}
}
