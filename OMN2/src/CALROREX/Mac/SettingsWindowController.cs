/*
 * Binds a macOS settings window's controls to three sources: a SettingsViewModel created per load,
 * the app delegate's shared AppStaticSettings and ReIndexViewModel instances, and static
 * StaticSettings members. WindowDidLoad does all the wiring. For each section it first copies
 * current values into the controls, then attaches Activated or Changed handlers that write control
 * values back. Changes coming from the models return through the PropertyChanged handlers, which
 * update only the controls whose property name matches. Window-level notifications switch the
 * window between floating and normal levels, partly driven by StaticSettings.WinSettingsOsx.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using OMN2.Models;
using OMN2.ViewModels;
using OMN2.Services;
using System;
using System.Drawing;
using System.Linq;
using OMN2.Utils;

#region AUTO_FILES

#region SettingwWndCode

using OMN2.CoreWindows;
using System.ComponentModel;
using BRATAVIA.Shared.ViewModels;
using System.Collections.Specialized;
using OMN2Core.DataObject;

#endregion

#endregion

namespace CALROREX.Mac
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name, so a nib or selector
    /// lookup that names it can create it.
    /// </summary>
    [Register("SettingsWindowController")]
    public class SettingsWindowController : NSWindowController
    {
        #region Member variables.

        /// <summary>
        /// Created in WindowDidLoad, so it is null before the window loads. Refresh, the
        /// subscription action and the table data source methods all dereference it and therefore
        /// need the window to have loaded first.
        /// </summary>
        SettingsViewModel _settingsViewModel;
        /// <summary>
        /// The app delegate's AppStaticSettings instance. Local and cloud file management are read
        /// and written here, while most other settings go through static StaticSettings members.
        /// </summary>
        StaticSettings _staticSettings;
        /// <summary>
        /// Shared from the app delegate rather than created here. This controller only forwards the
        /// two button clicks to it and mirrors its text, progress and enabled flags.
        /// </summary>
        ReIndexViewModel _ReIndexViewModel;

        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public SettingsWindowController(IntPtr handle) : base(handle)
        {
            // Every construction path calls Initialize, so setup that must happen for any creation
            // route belongs there. Outlets are not yet connected at this point, which is why
            // control setup lives in WindowDidLoad.
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SettingsWindowController(NSCoder coder) : base(coder)
        {
            // Used when the runtime decodes the controller from an archive; the Export makes this
            // constructor answer the initWithCoder: selector.
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public SettingsWindowController() : base("SettingsWindow")
        {
            // Passes the nib name to the base class, which loads the window from the nib called
            // SettingsWindow when the window is first needed.
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
		}

        #endregion

        //strongly typed window accessor
        public new SettingsWindow Window
        {
            get
            {
                // A direct cast, so it throws InvalidCastException if the loaded window is not a
                // SettingsWindow, and returns null while no window exists.
                return (SettingsWindow)base.Window;
            }
        }

        #region Override Methods

        public override void WindowDidLoad()
        {
            // The base implementation runs first; every outlet used below is connected by the time
            // this method is called.
            base.WindowDidLoad();

            #region AUTO_FILES

            #region SettingwWndCode

            #region Fields
            // A new view model is created for each loaded window, so its state is not shared with
            // other controllers the way the re-index view model is.
            _settingsViewModel = new SettingsViewModel();
            // Subscribing before any values are read means changes raised while the controls are
            // being filled below already reach the handler.
            _settingsViewModel.PropertyChanged += SettingsViewModel_PropertyChanged;

            // The cast throws if the application delegate is not an AppDelegate. Both shared
            // objects come from it, so this controller and other windows see the same instances.
            var appdelegate = (AppDelegate)NSApplication.SharedApplication.Delegate;
            _staticSettings = appdelegate.AppStaticSettings;
            // This handler keeps only the local and cloud checkboxes in step with the shared
            // settings instance.
            _staticSettings.PropertyChanged += PropertyChanged;
            _ReIndexViewModel = appdelegate.ReIndexVM;
            _ReIndexViewModel.PropertyChanged += ReIndexViewModel_PropertyChanged;

            // Each unit matrix has two cells in one row: column 0 stands for the inverted flag
            // being true and column 1 for false. For example, UnitsDistanceImperialInverted = true
            // selects cell (0, 0).
            if (StaticSettings.UnitsDistanceImperialInverted)
                DistanceOptions.SelectCell(0, 0);
            else
                DistanceOptions.SelectCell(0, 1);

            if (StaticSettings.UnitsHeightImperialInverted)
                HeightOptions.SelectCell(0, 0);
            else
                HeightOptions.SelectCell(0, 1);

            // Picking column 0 sets UnitsDistanceImperialInverted to true; any other column sets
            // UnitsDistanceImperial to true. Neither branch assigns false, and the initial
            // selection above reads only the inverted property.
            DistanceOptions.Activated += (sender, e) =>
            {
                if (DistanceOptions.SelectedColumn == 0)
                    StaticSettings.UnitsDistanceImperialInverted = true;
                else
                    StaticSettings.UnitsDistanceImperial = true;
            };

            // Same two-flag pattern as the distance matrix, applied to the height settings.
            HeightOptions.Activated += (sender, e) =>
            {
                if (HeightOptions.SelectedColumn == 0)
                    StaticSettings.UnitsHeightImperialInverted = true;
                else
                    StaticSettings.UnitsHeightImperial = true;
            };

            ChkLocal.Activated += (sender, e) =>
            {
                // A click sets the local checkbox straight back to Off and writes no setting. Its
                // state otherwise comes only from LocalFileManagement, at load and in
                // PropertyChanged.
                ChkLocal.State = NSCellStateValue.Off;
            };

            ChkCloud.Activated += (sender, e) =>
            {
                // Writes to the shared settings instance rather than a static member, so anything
                // else holding that instance sees the new value.
                _staticSettings.CloudFileManagement = ChkCloud.State == NSCellStateValue.On;
            };

            BtnReIndex.Activated += (sender, e) =>
            {
                // The re-index buttons only forward clicks. Their Enabled state follows
                // CanExecuteReIndex and CanExecuteCancel through ReIndexViewModel_PropertyChanged.
                _ReIndexViewModel.BtnReIndex_Click();
            };

            BtnCancelReIndex.Activated += (sender, e) =>
            {
                _ReIndexViewModel.BtnCancel_Click();
            };

            #endregion

            #region Display Units

            // The initial state is copied from the static AutoSave setting; the handler attached
            // further down writes it back on each click.
            if (StaticSettings.AutoSave)
                ChkAutoSave.State = NSCellStateValue.On;
            else
                ChkAutoSave.State = NSCellStateValue.Off;


            // Mirrors the same mapping that PropertyChanged applies later, so the checkbox matches
            // the shared instance from the start.
            if (_staticSettings.LocalFileManagement)
                ChkLocal.State = NSCellStateValue.On;
            else
                ChkLocal.State = NSCellStateValue.Off;

            if (_staticSettings.CloudFileManagement)
                ChkCloud.State = NSCellStateValue.On;
            else
                ChkCloud.State = NSCellStateValue.Off;

            ChkAutoSave.Activated += (sender, e) =>
            {
                StaticSettings.AutoSave = ChkAutoSave.State == NSCellStateValue.On;
            };
            #endregion
            #region Grid Settings

            // Activated is the control's target-action event, raised by user interaction. The
            // programmatic item filling and title setting below therefore do not run these
            // handlers.
            PopupCoordinates.Activated += PopupCoordinates_Activated;

            PopupOSGBPrecision.Activated += PopupOSGBPrecision_Activated;

            PopupIngPrecision.Activated += PopupIngPrecision_Activated;

            PopupUTMPrecision.Activated += PopupUTMPrecision_Activated;

            PopupLam93Precision.Activated += PopupLam93Precision_Activated;

            ChkNatGridUsePrefixLetters.Activated += ChkNatGridUsePrefixLetters_Activated;
            ChkIngUsePrefixLetters.Activated += ChkIngUsePrefixLetters_Activated;
            ChkOSGBSpaces.Activated += ChkOSGBSpaces_Activated;
            ChkIngSpaces.Activated += ChkIngSpaces_Activated;

            // The items are identified by name only. PopupCoordinates_Activated maps the chosen
            // title back with FirstOrDefault, so when two options share a name the first one wins.
            PopupCoordinates.RemoveAllItems();
            foreach (var item in _settingsViewModel.CoordinateCombo)
            {
                PopupCoordinates.AddItem(item.Name);
            }

            PopupOSGBPrecision.RemoveAllItems();
            PopupIngPrecision.RemoveAllItems();
            PopupUTMPrecision.RemoveAllItems();
            PopupLam93Precision.RemoveAllItems();

            // One Precision list feeds all four precision pop-ups, so they offer identical names.
            // Each pop-up still writes its choice to its own view model property.
            foreach (var item in _settingsViewModel.Precision)
            {
                PopupOSGBPrecision.AddItem(item.Name);
                PopupIngPrecision.AddItem(item.Name);
                PopupUTMPrecision.AddItem(item.Name);
                PopupLam93Precision.AddItem(item.Name);
            }

            // Setting Title on a pop-up button selects the item with that title. AppKit adds a new
            // item when no item has that title, so a view model name missing from the list shows
            // up as an extra entry.
            PopupCoordinates.Title = _settingsViewModel.SelectedCoordinateCombo.Name;
            PopupOSGBPrecision.Title = _settingsViewModel.OsgbPrecision.Name;
            PopupUTMPrecision.Title = _settingsViewModel.UtmPrecision.Name;
            PopupIngPrecision.Title = _settingsViewModel.IngPrecision.Name;
            PopupLam93Precision.Title = _settingsViewModel.Lambert93Precision.Name;

            // Only the panels for visible grid systems are shown.
            // SettingsViewModel_PropertyChanged repeats this mapping whenever one of the
            // visibility flags changes.
            NatGridView.Hidden = !_settingsViewModel.NationGridGreatBritainVisible;
            IrishGridView.Hidden = !_settingsViewModel.NationGridIrelandVisible;
            UtmView.Hidden = !_settingsViewModel.UtmVisible;
            Lam93View.Hidden = !_settingsViewModel.Lambert93FranceVisible;
            // The example label starts with the view model's formatted sample. Changes to it
            // arrive through the DisplayExample property change.
            LblExample.StringValue = _settingsViewModel.DisplayExample;

            // The checkbox states are copied from the view model here; the Activated handlers
            // attached above write them back.
            ChkNatGridUsePrefixLetters.State = _settingsViewModel.OsgbUsePrefixLetters ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkIngUsePrefixLetters.State = _settingsViewModel.IngUsePrefixLetter ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkOSGBSpaces.State = _settingsViewModel.OsgbUseSpaces ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkIngSpaces.State = _settingsViewModel.IngUseSpaces ? NSCellStateValue.On : NSCellStateValue.Off;

            #endregion
            #region Editing

            // Editing options come from the view model, unlike the colour options below, which use
            // static StaticSettings members.
            ChkEditProtected.State = _settingsViewModel.ProtectedEdit ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkEditGradHandle.State = _settingsViewModel.GrabHandle ? NSCellStateValue.On : NSCellStateValue.Off;

            ChkEditProtected.Activated += (sender, e) =>
            {
                _settingsViewModel.ProtectedEdit = ChkEditProtected.State == NSCellStateValue.On;
            };

            ChkEditGradHandle.Activated += (sender, e) =>
            {
                _settingsViewModel.GrabHandle = ChkEditGradHandle.State == NSCellStateValue.On;
            };

            #endregion
            #region Colour settings

            // Each "use" checkbox writes its flag and also enables or disables the matching colour
            // well. A disabled well therefore always means that colour is switched off.
            ChkPrimaryColor.State = StaticSettings.PrimaryHoverUse ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkPrimaryColor.Activated += (sender, e) =>
            {
                StaticSettings.PrimaryHoverUse = ChkPrimaryColor.State == NSCellStateValue.On;
                CwPrimary.Enabled = StaticSettings.PrimaryHoverUse;
            };
            ChkScandaryColor.State = StaticSettings.SecondaryHoverUse ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkScandaryColor.Activated += (sender, e) =>
            {
                StaticSettings.SecondaryHoverUse = ChkScandaryColor.State == NSCellStateValue.On;
                CwScandary.Enabled = StaticSettings.SecondaryHoverUse;
            };
            ChkEditColor.State = StaticSettings.EditUse ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkEditColor.Activated += (sender, e) =>
            {
                StaticSettings.EditUse = ChkEditColor.State == NSCellStateValue.On;
                CwEdit.Enabled = StaticSettings.EditUse;
            };

            // The selected colour has no "use" checkbox, so its well is never disabled in this
            // file.
            CwSelected.Color = ToNSColor(StaticSettings.SelectedColor);
            CwSelected.Activated += (sender, e) =>
            {
                // The colour well's action writes the picked colour back through FromNSColor,
                // which truncates each channel to an integer from 0 to 255.
                StaticSettings.SelectedColor = FromNSColor(CwSelected.Color);
            };

            CwPrimary.Color = ToNSColor(StaticSettings.PrimaryHoverColor);
            // Enabled is set from the same flag the checkbox handler writes, so the well and its
            // checkbox agree when the window opens.
            CwPrimary.Enabled = StaticSettings.PrimaryHoverUse;
            CwPrimary.Activated += (sender, e) =>
            {
                StaticSettings.PrimaryHoverColor = FromNSColor(CwPrimary.Color);
            };

            CwScandary.Color = ToNSColor(StaticSettings.SecondaryHoverColor);
            CwScandary.Enabled = StaticSettings.SecondaryHoverUse;
            CwScandary.Activated += (sender, e) =>
            {
                StaticSettings.SecondaryHoverColor = FromNSColor(CwScandary.Color);
            };

            CwEdit.Color = ToNSColor(StaticSettings.EditColor);
            CwEdit.Enabled = StaticSettings.EditUse;
            CwEdit.Activated += (sender, e) =>
            {
                StaticSettings.EditColor = FromNSColor(CwEdit.Color);
            };

            BtnResetColors.Activated += (sender, e) =>
            {
                // The command changes the underlying settings, and nothing else here refreshes
                // these controls. The lines after it therefore reload every well, its Enabled
                // state and each checkbox from StaticSettings.
                _settingsViewModel.DefaultColourSettings.Execute(null);

                CwSelected.Color = ToNSColor(StaticSettings.SelectedColor);

                CwPrimary.Color = ToNSColor(StaticSettings.PrimaryHoverColor);
                CwScandary.Color = ToNSColor(StaticSettings.SecondaryHoverColor);
                CwEdit.Color = ToNSColor(StaticSettings.EditColor);

                CwPrimary.Enabled = StaticSettings.PrimaryHoverUse;
                CwScandary.Enabled = StaticSettings.SecondaryHoverUse;
                CwEdit.Enabled = StaticSettings.EditUse;

                ChkPrimaryColor.State = StaticSettings.PrimaryHoverUse ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkScandaryColor.State = StaticSettings.SecondaryHoverUse ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkEditColor.State = StaticSettings.EditUse ? NSCellStateValue.On : NSCellStateValue.Off;

            };

            #endregion
            #region Icons & Styles

            ((INotifyCollectionChanged)MelvatraStyleManager.WpStylesObs).CollectionChanged += WpStylesObs_CollectionChanged;
            ((INotifyCollectionChanged)MelvatraStyleManager.LineStylesObs).CollectionChanged += LIneStylesObs_CollectionChanged;

            // IconToBitmap can return null. In that case the image view keeps whatever image it
            // already has instead of being cleared.
            var iconBitmap = IconManager.IconToBitmap(_settingsViewModel.DefaultWpIcon.Icon);
            if (iconBitmap != null)
            {
                var image = iconBitmap.ToNSImage();
                DefaultWPIcon.Image = image;
            }

            // The label falls back to an empty string when no default waypoint icon is set.
            LblDefaultWPIcon.StringValue = _settingsViewModel.DefaultWpIcon == null ? "" : _settingsViewModel.DefaultWpIcon.DisplayName;

            BtnWPChangeIcon.Activated += (sender, e) =>
            {
                // The command's result reaches the window only through the DefaultWpIcon,
                // DefaultWpIconDisplayName and DefaultWpIconImage property changes.
                _settingsViewModel.SetDefaultWpIcon.Execute(null);
            };

            // The list is built from the style manager's observable collection and is rebuilt by
            // WpStylesObs_CollectionChanged when that collection changes.
            FillPointStyleDropDown(PopupWpStyle);
            PopupWpStyle.Title = _settingsViewModel.DefaultWpIconStyle.Name;
            PopupWpStyle.Activated += (sender, e) =>
            {
                var menuItem = PopupWpStyle.SelectedItem;

                // Maps the chosen title back to a style by name. If no style has that name, null
                // is assigned to the view model property.
                var st = MelvatraStyleManager.WpStylesObs.FirstOrDefault(s => s.Name == menuItem.Title);
                _settingsViewModel.DefaultWpIconStyle = st;
            };

            FillLineStyleDropDown(PopupTrkLineStyle);
            iconBitmap = IconManager.IconToBitmap(_settingsViewModel.DefaultTkIcon.Icon);
            if (iconBitmap != null)
            {
                var image = iconBitmap.ToNSImage();
                DefaultTrkPtIcon.Image = image;
            }

            // Reads DefaultTkIconDisplayName here, while the property-change handler later reads
            // DefaultTkIcon.DisplayName for the same label.
            LblDefaultTrkPtIcon.StringValue = _settingsViewModel.DefaultTkIconDisplayName == null ? "" : _settingsViewModel.DefaultTkIconDisplayName;

            BtnTrkPtChangeIcon.Activated += (sender, e) =>
            {
                _settingsViewModel.SetDefaultTrackIcon.Execute(null);
            };

            ChkTrkPtNoIcon.State = _settingsViewModel.DefaultTrackpointIconCheckBoxValue ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkTrkPtNoIcon.Activated += (sender, e) =>
            {
                // When "no icon" is checked the value is true, and the helper is passed false.
                // That hides the icon controls and disables the track point style pop-up.
                _settingsViewModel.DefaultTrackpointIconCheckBoxValue = ChkTrkPtNoIcon.State == NSCellStateValue.On ? true : false;

                ShowDefaultTrackIconControls(!_settingsViewModel.DefaultTrackpointIconCheckBoxValue);
            };

            // Applies the same show or hide rule once at load, so the controls match the stored
            // checkbox value before any click.
            ShowDefaultTrackIconControls(!_settingsViewModel.DefaultTrackpointIconCheckBoxValue);

            FillPointStyleDropDown(PopupTrkPtStyle);

            PopupTrkPtStyle.Title = _settingsViewModel.DefaultTkIconStyle.Name;
            // Track point styles are looked up in the waypoint style collection, the same list
            // used to fill this pop-up.
            PopupTrkPtStyle.Activated += (sender, e) =>
            {
                var menuItem = PopupTrkPtStyle.SelectedItem;

                var st = MelvatraStyleManager.WpStylesObs.FirstOrDefault(s => s.Name == menuItem.Title);
                _settingsViewModel.DefaultTkIconStyle = st;
            };

            PopupTrkLineStyle.Title = _settingsViewModel.DefaultTkLineStyle.Name;
            PopupTrkLineStyle.Activated += (sender, e) =>
            {
                var menuItem = PopupTrkLineStyle.SelectedItem;

                // Line styles come from LineStylesObs, so a track line style and a point style can
                // share a name without colliding.
                var st = MelvatraStyleManager.LineStylesObs.FirstOrDefault(s => s.Name == menuItem.Title);
                _settingsViewModel.DefaultTkLineStyle = st;
            };

            // Route point and route line pop-ups are filled before their titles are set below.
            // Setting Title then selects an existing item instead of adding one.
            FillPointStyleDropDown(PopupRtPtStyle);
            FillLineStyleDropDown(PopupRouteLineStyle);

            iconBitmap = IconManager.IconToBitmap(_settingsViewModel.DefaultRtIcon.Icon);
            if (iconBitmap != null)
            {
                var image = iconBitmap.ToNSImage();
                DefaultRtPtIcon.Image = image;
            }

            LblDefaultRtPtIcon.StringValue = _settingsViewModel.DefaultRtIconDisplayName == null ? "" : _settingsViewModel.DefaultRtIconDisplayName;

            BtnRtPtChangeIcon.Activated += (sender, e) =>
            {
                _settingsViewModel.SetDefaultRouteIcon.Execute(null);
            };

            ChkRtPtNoIcon.State = _settingsViewModel.DefaultRoutepointIconCheckBoxValue ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkRtPtNoIcon.Activated += (sender, e) =>
            {
                // Same inversion as for track points: checking "no icon" hides the route icon
                // controls and disables the route point style pop-up.
                _settingsViewModel.DefaultRoutepointIconCheckBoxValue = ChkRtPtNoIcon.State == NSCellStateValue.On ? true : false;

                ShowDefaultRouteIconControls(!_settingsViewModel.DefaultRoutepointIconCheckBoxValue);
            };


            PopupRtPtStyle.Title = _settingsViewModel.DefaultRtPtIconStyle.Name;
            PopupRtPtStyle.Activated += (sender, e) =>
            {
                var menuItem = PopupRtPtStyle.SelectedItem;

                var st = MelvatraStyleManager.WpStylesObs.FirstOrDefault(s => s.Name == menuItem.Title);
                _settingsViewModel.DefaultRtPtIconStyle = st;
            };

            // Runs after the route point style title is set, so the disabled pop-up still shows
            // the stored style.
            ShowDefaultRouteIconControls(!_settingsViewModel.DefaultRoutepointIconCheckBoxValue);

            PopupRouteLineStyle.Title = _settingsViewModel.DefaultRtLineStyle.Name;
            PopupRouteLineStyle.Activated += (sender, e) =>
            {
                var menuItem = PopupRouteLineStyle.SelectedItem;

                var st = MelvatraStyleManager.LineStylesObs.FirstOrDefault(s => s.Name == menuItem.Title);
                _settingsViewModel.DefaultRtLineStyle = st;
            };

            #endregion
            #region Arrows on lines

            // The text field and the stepper both show MarkersDistance as text. Each one pushes
            // its value to the other and to the view model.
            TxtArrowInterval.StringValue = _settingsViewModel.MarkersDistance.ToString();
            TxtArrowInterval.Changed += (sender, e) =>
            {
                // Typed values below the stepper's minimum are ignored, and neither the stepper
                // nor MarkersDistance changes. For example, with a minimum of 1, typing 0.5 leaves
                // both as they were.
                if (TxtArrowInterval.DoubleValue >= StpArrowInterval.MinValue)
                {
                    StpArrowInterval.StringValue = TxtArrowInterval.DoubleValue.ToString();
                    _settingsViewModel.MarkersDistance = TxtArrowInterval.DoubleValue;
                }
            };
            StpArrowInterval.StringValue = _settingsViewModel.MarkersDistance.ToString();
            // The stepper copies its string into the text field, and the value is then read back
            // from the field. Both routes therefore store the same parsed double.
            StpArrowInterval.Activated += (sender, e) =>
            {
                TxtArrowInterval.StringValue = StpArrowInterval.StringValue;
                _settingsViewModel.MarkersDistance = TxtArrowInterval.DoubleValue;
            };

            // Shows the distance unit label next to the interval field, taken from the view
            // model's DistanceString.
            LblUnitDistance.StringValue = _settingsViewModel.DistanceString;
            ChkShowOneArrow.State = _settingsViewModel.MarkersShowOnlyOne ? NSCellStateValue.On : NSCellStateValue.Off;

            ChkShowOneArrow.Activated += (sender, e) =>
            {
                _settingsViewModel.MarkersShowOnlyOne = ChkShowOneArrow.State == NSCellStateValue.On;
            };

            ChkScale.State = _settingsViewModel.ScaleDataOnMap ? NSCellStateValue.On : NSCellStateValue.Off;

            ChkScale.Activated += (sender, e) =>
            {
                _settingsViewModel.ScaleDataOnMap = ChkScale.State == NSCellStateValue.On;
            };

            #endregion
            #region Column Setup

            // Initial checkbox states are set only when ColVisible exists and has at least 26
            // entries. Otherwise the checkboxes keep their nib states, but the handlers below are
            // attached either way.
            if (StaticSettings.ColVisible != null && StaticSettings.ColVisible.Length >= 26)
            {
                ChkName.State = _settingsViewModel.DeName ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkLatLon.State = _settingsViewModel.Dewgs84 ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkPosition.State = _settingsViewModel.DeGridPosition ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkDistance.State = _settingsViewModel.DeDistance ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkCumulativeDistance.State = _settingsViewModel.DeCumulativeDistance ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkBearing.State = _settingsViewModel.DeBearing ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkTime.State = _settingsViewModel.DeTime ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkElevation.State = _settingsViewModel.DeEleFormatted ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkMagVar.State = _settingsViewModel.DeMagVar ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkComment.State = _settingsViewModel.DeCmt ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkDescription.State = _settingsViewModel.DeDsc ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkSource.State = _settingsViewModel.DeSrc ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkSymbol.State = _settingsViewModel.DeSym ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkType.State = _settingsViewModel.DeType ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkWaypointStyle.State = _settingsViewModel.WpStyle ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkLineStyle.State = _settingsViewModel.LineStyle ? NSCellStateValue.On : NSCellStateValue.Off;

                ChkHiddenDistance.State = _settingsViewModel.DeHiddenDistance ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkCumulativeHiddenDistance.State = _settingsViewModel.DeCumulativeHiddenDistance ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkMinHeight.State = _settingsViewModel.DeMinHeight ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkMaxHeight.State = _settingsViewModel.DeMaxHeight ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkAscent.State = _settingsViewModel.DeAscent ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkDescent.State = _settingsViewModel.DeDescent ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkTotalAscent.State = _settingsViewModel.DeTotalAscent ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkTotalDescent.State = _settingsViewModel.DeTotalDescent ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkEstimatedTime.State = _settingsViewModel.DeEstimatedTime ? NSCellStateValue.On : NSCellStateValue.Off;
                ChkCumulativeEstimatedTime.State = _settingsViewModel.DeCumulativeEstimatedTime ? NSCellStateValue.On : NSCellStateValue.Off;
            }

            // Each column checkbox writes only its own view model flag. None of them reads or
            // changes another checkbox.
            ChkName.Activated += (sender, e) =>
            {
                _settingsViewModel.DeName = ChkName.State == NSCellStateValue.On;
            };
            ChkLatLon.Activated += (sender, e) =>
            {
                _settingsViewModel.Dewgs84 = ChkLatLon.State == NSCellStateValue.On;
            };
            ChkPosition.Activated += (sender, e) =>
            {
                _settingsViewModel.DeGridPosition = ChkPosition.State == NSCellStateValue.On;
            };
            ChkDistance.Activated += (sender, e) =>
            {
                _settingsViewModel.DeDistance = ChkDistance.State == NSCellStateValue.On;
            };
            ChkCumulativeDistance.Activated += (sender, e) =>
            {
                _settingsViewModel.DeCumulativeDistance = ChkCumulativeDistance.State == NSCellStateValue.On;
            };
            ChkBearing.Activated += (sender, e) =>
            {
                _settingsViewModel.DeBearing = ChkBearing.State == NSCellStateValue.On;
            };
            ChkTime.Activated += (sender, e) =>
            {
                _settingsViewModel.DeTime = ChkTime.State == NSCellStateValue.On;
            };
            ChkElevation.Activated += (sender, e) =>
            {
                _settingsViewModel.DeEleFormatted = ChkElevation.State == NSCellStateValue.On;
            };
            ChkMagVar.Activated += (sender, e) =>
            {
                _settingsViewModel.DeMagVar = ChkMagVar.State == NSCellStateValue.On;
            };
            ChkComment.Activated += (sender, e) =>
            {
                _settingsViewModel.DeCmt = ChkComment.State == NSCellStateValue.On;
            };
            ChkDescription.Activated += (sender, e) =>
            {
                _settingsViewModel.DeDsc = ChkDescription.State == NSCellStateValue.On;
            };
            ChkSource.Activated += (sender, e) =>
            {
                _settingsViewModel.DeSrc = ChkSource.State == NSCellStateValue.On;
            };
            ChkSymbol.Activated += (sender, e) =>
            {
                _settingsViewModel.DeSym = ChkSymbol.State == NSCellStateValue.On;
            };
            ChkType.Activated += (sender, e) =>
            {
                _settingsViewModel.DeType = ChkType.State == NSCellStateValue.On;
            };
            ChkWaypointStyle.Activated += (sender, e) =>
            {
                _settingsViewModel.WpStyle = ChkWaypointStyle.State == NSCellStateValue.On;
            };
            ChkLineStyle.Activated += (sender, e) =>
            {
                _settingsViewModel.LineStyle = ChkLineStyle.State == NSCellStateValue.On;
            };
            ChkHiddenDistance.Activated += (sender, e) =>
            {
                _settingsViewModel.DeHiddenDistance = ChkHiddenDistance.State == NSCellStateValue.On;
            };
            ChkCumulativeHiddenDistance.Activated += (sender, e) =>
            {
                _settingsViewModel.DeCumulativeHiddenDistance = ChkCumulativeHiddenDistance.State == NSCellStateValue.On;
            };
            ChkMinHeight.Activated += (sender, e) =>
            {
                _settingsViewModel.DeMinHeight = ChkMinHeight.State == NSCellStateValue.On;
            };
            ChkMaxHeight.Activated += (sender, e) =>
            {
                _settingsViewModel.DeMaxHeight = ChkMaxHeight.State == NSCellStateValue.On;
            };
            ChkAscent.Activated += (sender, e) =>
            {
                _settingsViewModel.DeAscent = ChkAscent.State == NSCellStateValue.On;
            };
            ChkDescent.Activated += (sender, e) =>
            {
                _settingsViewModel.DeDescent = ChkDescent.State == NSCellStateValue.On;
            };
            ChkTotalAscent.Activated += (sender, e) =>
            {
                _settingsViewModel.DeTotalAscent = ChkTotalAscent.State == NSCellStateValue.On;
            };
            ChkTotalDescent.Activated += (sender, e) =>
            {
                _settingsViewModel.DeTotalDescent = ChkTotalDescent.State == NSCellStateValue.On;
            };

            ChkEstimatedTime.Activated += (sender, e) =>
            {
                _settingsViewModel.DeEstimatedTime = ChkEstimatedTime.State == NSCellStateValue.On;
            };
            ChkCumulativeEstimatedTime.Activated += (sender, e) =>
            {
                _settingsViewModel.DeCumulativeEstimatedTime = ChkCumulativeEstimatedTime.State == NSCellStateValue.On;
            };
            #endregion

            #region Estimated Time
            // Profiles are added with AddItem, which removes an existing item with the same title
            // before adding. Duplicate profile names therefore appear once.
            FillProfileDropDown();
            ProfilePopup.Activated += (sender, e) =>
            {
                // Looks up the profile by the selected title. No match assigns null to
                // SelectedEstimatedTimeProfile.
                var profile = _settingsViewModel.EstimatedTimeCombo.FirstOrDefault(t => t.Name == ProfilePopup.SelectedItem.Title);
                _settingsViewModel.SelectedEstimatedTimeProfile = profile;
            };
            BtnNewProfile.Activated += (sender, e) =>
            {
                _settingsViewModel.EstimatedTimeNewPofile.Execute(null);
            };
            // The handler is async and awaits the deletion, so the UI stays responsive. The
            // resulting list change arrives through the EstimatedTimes property change.
            BtnDeleteProfile.Activated += async (object sender, EventArgs e) =>
            {
                await _settingsViewModel.ExecuteEstimatedTimeDeleteProfile();
            };
            BtnSyncProfiles.Activated += (sender, e) =>
            {
                // Disables every profile control and starts the spinner. They are re-enabled only
                // when the view model raises EstimatedTimes, which calls
                // HideEsitmatedTimeProgress.
                ShowEsitmatedTimeProgress();
                _settingsViewModel.EstimatedTimeSyncPofiles.Execute(null);
                Console.WriteLine("sync profiles");
            };
            LblSpeedUnit.StringValue = _settingsViewModel.EstimatedTimeSpeedUnit;
            LblAscentUnit.StringValue = _settingsViewModel.EstimatedTimeAltitudeUnit;
            LblDescentUnit.StringValue = _settingsViewModel.EstimatedTimeAltitudeUnit;
            // Speed, ascent and descent are shown with the default ToString of their view model
            // values.
            TxtSpeed.StringValue = _settingsViewModel.EstimatedTimeSpeed.ToString();
            TxtAscent.StringValue = _settingsViewModel.EstimatedTimeAscent.ToString();
            TxtDescent.StringValue = _settingsViewModel.EstimatedTimeDescent.ToString();

            TxtSpeed.Changed += (sender, e) =>
            {
                // Speed is read as a double, while ascent and descent below use IntValue, so only
                // their whole-number part is stored.
                _settingsViewModel.EstimatedTimeSpeed = TxtSpeed.DoubleValue;

            };
            TxtAscent.Changed += (sender, e) =>
            {
                _settingsViewModel.EstimatedTimeAscent = TxtAscent.IntValue;
            };
            TxtDescent.Changed += (sender, e) =>
            {
                _settingsViewModel.EstimatedTimeDescent = TxtDescent.IntValue;
            };
            // The steppers start from the same view model values as the text fields.
            StpSpeed.StringValue = _settingsViewModel.EstimatedTimeSpeed.ToString();
            StpAscent.StringValue = _settingsViewModel.EstimatedTimeAscent.ToString();
            StpDescent.StringValue = _settingsViewModel.EstimatedTimeDescent.ToString();

            StpSpeed.Activated += (sender, e) =>
              {
                  // The stepper value passes through the text field, so the view model gets
                  // exactly what the field parses, the same as a typed entry.
                  TxtSpeed.StringValue = StpSpeed.StringValue;
                  _settingsViewModel.EstimatedTimeSpeed = TxtSpeed.DoubleValue;

              };
            StpAscent.Activated += (sender, e) =>
            {
                TxtAscent.StringValue = StpAscent.StringValue;
                _settingsViewModel.EstimatedTimeAscent = TxtAscent.IntValue;
            };
            StpDescent.Activated += (sender, e) =>
            {
                TxtDescent.StringValue = StpDescent.StringValue;
                _settingsViewModel.EstimatedTimeDescent = TxtDescent.IntValue;
            };
            #endregion

            #region Other

            LblEmail.StringValue = _settingsViewModel.Email;
            // Streaming is the only option in this group that can be edited; the labels after it
            // are set once and not updated later in this file.
            ChkStream.State = _settingsViewModel.StreamingEnabled ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkStream.Activated += (sender, e) =>
            {
                _settingsViewModel.StreamingEnabled = (ChkStream.State == NSCellStateValue.On);
            };

            LblDataDirText.StringValue = _settingsViewModel.UserDataDirectoryText;
            LblDataDir.StringValue = _settingsViewModel.UserDataDirectory;
            LblMapDataDirText.StringValue = _settingsViewModel.MapDataDirectoryText;
            LblMapDataDir.StringValue = _settingsViewModel.MapDataDirectory;

            #endregion

            #region Reset
            LblResetText.StringValue = _settingsViewModel.ResetText;
            LblResetIconText.StringValue = _settingsViewModel.ResetIconsText;
            LblResetStylesText.StringValue = _settingsViewModel.ResetStylesText;
            LblResetFindPlaceText.StringValue = _settingsViewModel.ResetGazeteerText;

            // Each reset disables all four reset buttons and shows the shared spinner while the
            // awaited task runs. This stops a second reset from starting during the first.
            BtnReset.Activated += async (sender, e) =>
            {
                ShowResetProgress();
                await _settingsViewModel.Reset();
                HideResetProgress();
            };

            BtnIconReset.Activated += async (sender, e) =>
            {
                ShowResetProgress();
                await _settingsViewModel.ResetIcons();
                HideResetProgress();
            };

            BtnStylesReset.Activated += async (sender, e) =>
            {
                ShowResetProgress();
                await _settingsViewModel.ResetStyles();
                HideResetProgress();
            };

            BtnFindPlaceReset.Activated += async (sender, e) =>
            {
                ShowResetProgress();
                await _settingsViewModel.ResetGazetteers();
                HideResetProgress();
            };

            #endregion

            #region Re-index MyMaps Database
            // Seeds the re-index labels and button states. ReIndexViewModel_PropertyChanged keeps
            // them current afterwards.
            LblReIndexInfo.StringValue = _ReIndexViewModel.IntroText;
            LblProgress.StringValue = _ReIndexViewModel.Message;
            BtnReIndex.Enabled = _ReIndexViewModel.CanExecuteReIndex;
            BtnCancelReIndex.Enabled = _ReIndexViewModel.CanExecuteCancel;
            #endregion

            #region Tracking

            // Each checkbox mirrors one static per-window flag. WinSettingsOsx, set by the
            // preferences checkbox, also controls how this window's own level changes in the
            // notification handlers below.
            ChkDEWindow.State = (StaticSettings.WinDeOsx) ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkGMWindow.State = (StaticSettings.WinGmOsx) ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkMyMapsWindow.State = (StaticSettings.WinMyMapsOsx) ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkFindWindow.State = (StaticSettings.WinFindOsx) ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkPrefWindow.State = (StaticSettings.WinSettingsOsx) ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkPrintWindow.State = (StaticSettings.WinPrintOsx) ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkLineStyleWindow.State = (StaticSettings.WinStylesLinesOsx) ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkWaypointStyleWindow.State = (StaticSettings.WinStylesWpOsx) ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkIconManagerWindow.State = (StaticSettings.WinIconManagerOsx) ? NSCellStateValue.On : NSCellStateValue.Off;
            ChkEditWindow.State = (StaticSettings.WinEditOsx) ? NSCellStateValue.On : NSCellStateValue.Off;

            // The window checkboxes only store their flags; apart from WinSettingsOsx, nothing in
            // this file acts on them.
            ChkDEWindow.Activated += (sender, e) =>
            {
                StaticSettings.WinDeOsx = (ChkDEWindow.State == NSCellStateValue.On);
            };
            ChkGMWindow.Activated += (sender, e) =>
            {
                StaticSettings.WinGmOsx = (ChkGMWindow.State == NSCellStateValue.On);
            };
            ChkMyMapsWindow.Activated += (sender, e) =>
            {
                StaticSettings.WinMyMapsOsx = (ChkMyMapsWindow.State == NSCellStateValue.On);
            };
            ChkFindWindow.Activated += (sender, e) =>
            {
                StaticSettings.WinFindOsx = (ChkFindWindow.State == NSCellStateValue.On);
            };
            ChkPrefWindow.Activated += (sender, e) =>
            {
                StaticSettings.WinSettingsOsx = (ChkPrefWindow.State == NSCellStateValue.On);
            };
            ChkPrintWindow.Activated += (sender, e) =>
            {
                StaticSettings.WinPrintOsx = (ChkPrintWindow.State == NSCellStateValue.On);
            };
            ChkLineStyleWindow.Activated += (sender, e) =>
            {
                StaticSettings.WinStylesLinesOsx = (ChkLineStyleWindow.State == NSCellStateValue.On);
            };
            ChkWaypointStyleWindow.Activated += (sender, e) =>
            {
                StaticSettings.WinStylesWpOsx = (ChkWaypointStyleWindow.State == NSCellStateValue.On);
            };
            ChkIconManagerWindow.Activated += (sender, e) =>
            {
                StaticSettings.WinIconManagerOsx = (ChkIconManagerWindow.State == NSCellStateValue.On);
            };
            ChkEditWindow.Activated += (sender, e) =>
            {
                StaticSettings.WinEditOsx = (ChkEditWindow.State == NSCellStateValue.On);
            };

            #endregion

            #endregion

            #endregion
        }

        #endregion

        #region Actions

        #region subscription Link

        /// <summary>
        /// The Action attribute exposes the method to the nib under the subscriptionLinkClicked:
        /// selector, so a control can target it.
        /// </summary>
        [Action("subscriptionLinkClicked:")]
        void SubscriptionLinkClicked(NSObject sender)
        {
            _settingsViewModel.SubscriptionsLink.Execute(null);
        }

        #endregion

        #region Subscriptions Table

        /// <summary>
        /// Exported under the NSTableView data source selector, so a table using this controller as
        /// its data source gets one row per subscription.
        /// </summary>
        [Export("numberOfRowsInTableView:")]
        int GetRowCount(NSTableView tableView)
        {
            return _settingsViewModel.Subscriptions.Count;
        }

        [Export("tableView:objectValueForTableColumn:row:")]
        NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            // The column is chosen by its header title. "Name" shows the subscription name, and
            // every other column shows Expires formatted as day without a leading zero,
            // abbreviated month and four-digit year in the current culture.
            if (tableColumn.Title.Equals("Name"))
                return (NSString)_settingsViewModel.Subscriptions[row].Name;
            else
                return (NSString)_settingsViewModel.Subscriptions[row].Expires.ToString("d MMM yyyy");
        }

        /// <summary>
        /// Exported as the table delegate method; returning false blocks in-place editing of every
        /// cell.
        /// </summary>
        [Export("tableView:shouldEditTableColumn:row:")]
        public bool ShouldEditTableColumn(NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            // no column is editable
            return false;
        }
        #endregion

        #endregion

        public void Refresh()
        {
            // Delegates to the view model. Any controls that need updating follow from the
            // property changes it raises.
            _settingsViewModel.Refresh();
        }

        void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the local and cloud flags are handled; every other property name from the
            // shared settings is ignored.
            if (e.PropertyName.Equals("LocalFileManagement"))
            {
                if (_staticSettings.LocalFileManagement)
                    ChkLocal.State = NSCellStateValue.On;
                else
                    ChkLocal.State = NSCellStateValue.Off;
            }
            else if (e.PropertyName.Equals("CloudFileManagement"))
            {
                if (_staticSettings.CloudFileManagement)
                    ChkCloud.State = NSCellStateValue.On;
                else
                    ChkCloud.State = NSCellStateValue.Off;
            }
        }

        void SettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Control updates are dispatched through IDispatchOnUIThread, so they run on the UI
            // thread whichever thread raises the event.
            ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke(() =>
         {
             #region Display Units

             // The visibility checks are separate ifs, not an else-if chain, and each is tested
             // for every property name.
             if (e.PropertyName.Equals("NationGridGreatBritainVisible"))
                 NatGridView.Hidden = !_settingsViewModel.NationGridGreatBritainVisible;

             if (e.PropertyName.Equals("NationGridIrelandVisible"))
                 IrishGridView.Hidden = !_settingsViewModel.NationGridIrelandVisible;

             if (e.PropertyName.Equals("UtmVisible"))
                 UtmView.Hidden = !_settingsViewModel.UtmVisible;

             if (e.PropertyName.Equals("Lambert93FranceVisible"))
                 Lam93View.Hidden = !_settingsViewModel.Lambert93FranceVisible;

             if (e.PropertyName.Equals("DisplayExample"))
             {
                 LblExample.StringValue = _settingsViewModel.DisplayExample;
                 // A new display example also refreshes CoreFindWindow, so that window shows
                 // positions in the current format.
                 CoreFindWindow.Refresh();
             }

             #endregion

             #region Icons & Styles
             // From here, the icon and estimated time branches form one else-if chain, so at most
             // one of them runs per event. The property names must match exactly the strings the
             // view model raises, spelled as written.
             if (e.PropertyName.Equals("DefaultWpIcon") ||
                 e.PropertyName.Equals("DefaultWpIconDisplayName"))
             {
                 LblDefaultWPIcon.StringValue = _settingsViewModel.DefaultWpIcon.DisplayName;
             }
             else if (e.PropertyName.Equals("DefaultWpIconImage"))
             {
                 // As at load, a null bitmap leaves the current image in place.
                 var iconBitmap = IconManager.IconToBitmap(_settingsViewModel.DefaultWpIcon.Icon);
                 if (iconBitmap != null)
                 {
                     var image = iconBitmap.ToNSImage();
                     DefaultWPIcon.Image = image;
                 }
             }
             else if (e.PropertyName.Equals("DefaultTkIcon") ||
                 e.PropertyName.Equals("DefaultTkIconDisplayName"))
             {
                 LblDefaultTrkPtIcon.StringValue = _settingsViewModel.DefaultTkIcon.DisplayName;
             }
             else if (e.PropertyName.Equals("DefaulTkIconImage"))
             {
                 var iconBitmap = IconManager.IconToBitmap(_settingsViewModel.DefaultTkIcon.Icon);
                 if (iconBitmap != null)
                 {
                     var image = iconBitmap.ToNSImage();
                     DefaultTrkPtIcon.Image = image;
                 }
             }
             else if (e.PropertyName.Equals("DefaultRtIcon") ||
                e.PropertyName.Equals("DefaultRtIconDisplayName"))
             {
                 LblDefaultRtPtIcon.StringValue = _settingsViewModel.DefaultRtIcon.DisplayName;
             }
             else if (e.PropertyName.Equals("DefaulRtIconImage"))
             {
                 var iconBitmap = IconManager.IconToBitmap(_settingsViewModel.DefaultRtIcon.Icon);
                 if (iconBitmap != null)
                 {
                     var image = iconBitmap.ToNSImage();
                     DefaultRtPtIcon.Image = image;
                 }
             }
             #endregion

             #region Estimated Time
             else if (e.PropertyName.Equals("EstimatedTimes"))
             {
                 // EstimatedTimes marks the end of a sync or profile change. It re-enables the
                 // profile controls and rebuilds the pop-up from EstimatedTimeCombo.
                 HideEsitmatedTimeProgress();
                 FillProfileDropDown();
             }
             else if (e.PropertyName.Equals("SelectedEstimatedTimeProfile"))
             {
                 // Selects by title, so the profile's name must match an item added by
                 // FillProfileDropDown.
                 ProfilePopup.SelectItem(_settingsViewModel.SelectedEstimatedTimeProfile.Name);
             }
             else if (e.PropertyName.Equals("EstimatedTimeSpeed"))
             {
                 // Writes the text field only; the stepper keeps its previous value until the user
                 // next uses it.
                 TxtSpeed.StringValue = _settingsViewModel.EstimatedTimeSpeed.ToString();
             }
             else if (e.PropertyName.Equals("EstimatedTimeAscent"))
             {
                 TxtAscent.StringValue = _settingsViewModel.EstimatedTimeAscent.ToString();
             }
             else if (e.PropertyName.Equals("EstimatedTimeDescent"))
             {
                 TxtDescent.StringValue = _settingsViewModel.EstimatedTimeDescent.ToString();
             }
             #endregion
         });
        }

        /// <summary>
        /// Unlike the settings handler, this handler updates controls directly on whatever thread
        /// raises the event.
        /// </summary>
        void ReIndexViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IntroText"))
            {
                LblReIndexInfo.StringValue = _ReIndexViewModel.IntroText;
            }
            else if (e.PropertyName.Equals("Message"))
            {
                LblProgress.StringValue = _ReIndexViewModel.Message;
            }
            else if (e.PropertyName.Equals("ProgressValue"))
            {
                // Progress is copied straight to the indicator's DoubleValue, with no scaling
                // here.
                PrgReIndex.DoubleValue = _ReIndexViewModel.ProgressValue;
            }
            else if (e.PropertyName.Equals("CanExecuteReIndex"))
            {
                BtnReIndex.Enabled = _ReIndexViewModel.CanExecuteReIndex;
            }
            else if (e.PropertyName.Equals("CanExecuteCancel"))
            {
                BtnCancelReIndex.Enabled = _ReIndexViewModel.CanExecuteCancel;
            }
        }

        /// <summary>
        /// A change to the waypoint style collection rebuilds all three point style pop-ups,
        /// because all three list WpStylesObs. The previous selections are not restored here.
        /// </summary>
        void WpStylesObs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FillPointStyleDropDown(PopupWpStyle);
            FillPointStyleDropDown(PopupTrkPtStyle);
            FillPointStyleDropDown(PopupRtPtStyle);
        }

        /// <summary>
        /// A change to the line style collection rebuilds both line style pop-ups from
        /// LineStylesObs.
        /// </summary>
        void LIneStylesObs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FillLineStyleDropDown(PopupRouteLineStyle);
            FillLineStyleDropDown(PopupTrkLineStyle);
        }

        #region Grid Settings
        void PopupCoordinates_Activated(object sender, EventArgs e)
        {
            // Reads the pop-up's Title, which is the selected item's title. FirstOrDefault returns
            // null when no option has that name.
            var opt = _settingsViewModel.CoordinateCombo.FirstOrDefault(p => p.Name == PopupCoordinates.Title);
            _settingsViewModel.SelectedCoordinateCombo = opt;
        }

        void PopupOSGBPrecision_Activated(object sender, EventArgs e)
        {
            // The four precision handlers all search the one shared Precision list and differ only
            // in the property they set.
            var prec = _settingsViewModel.Precision.FirstOrDefault(p => p.Name == PopupOSGBPrecision.Title);
            _settingsViewModel.OsgbPrecision = prec;
        }

        void PopupIngPrecision_Activated(object sender, EventArgs e)
        {
            var prec = _settingsViewModel.Precision.FirstOrDefault(p => p.Name == PopupIngPrecision.Title);
            _settingsViewModel.IngPrecision = prec;
        }

        void PopupUTMPrecision_Activated(object sender, EventArgs e)
        {
            var prec = _settingsViewModel.Precision.FirstOrDefault(p => p.Name == PopupUTMPrecision.Title);
            _settingsViewModel.UtmPrecision = prec;
        }

        void PopupLam93Precision_Activated(object sender, EventArgs e)
        {
            var prec = _settingsViewModel.Precision.FirstOrDefault(p => p.Name == PopupLam93Precision.Title);
            _settingsViewModel.Lambert93Precision = prec;
        }

        void ChkNatGridUsePrefixLetters_Activated(object sender, EventArgs e)
        {
            // The prefix-letter and spacing checkboxes each write one boolean to the view model,
            // which raises DisplayExample if the example text depends on it.
            _settingsViewModel.OsgbUsePrefixLetters = ChkNatGridUsePrefixLetters.State == NSCellStateValue.On;
        }

        void ChkIngUsePrefixLetters_Activated(object sender, EventArgs e)
        {
            _settingsViewModel.IngUsePrefixLetter = ChkIngUsePrefixLetters.State == NSCellStateValue.On;
        }

        void ChkOSGBSpaces_Activated(object sender, EventArgs e)
        {
            _settingsViewModel.OsgbUseSpaces = ChkOSGBSpaces.State == NSCellStateValue.On;
        }

        void ChkIngSpaces_Activated(object sender, EventArgs e)
        {
            _settingsViewModel.IngUseSpaces = ChkIngSpaces.State == NSCellStateValue.On;
        }

        #endregion

        #region SettingsWindow

        //Active Window from Main
        [Export("windowDidBecomeKey:")]
        void WindowDidBecomeKey(NSNotification obj)
        {
            // Whenever this window becomes key it floats above normal windows, whatever the
            // WinSettingsOsx setting.
            Window.Level = NSWindowLevel.Floating;
        }

        //Active Main Window from Main
        [Export("MainWindowActiveNotification:")]
        void MainWindowActiveNotification(NSNotification obj)
        {
            // When the main window becomes active, this window drops to normal level and moves
            // behind, unless it is miniaturized or WinSettingsOsx asks for it to stay on top.
            if (!this.Window.IsMiniaturized && !StaticSettings.WinSettingsOsx)
            {
                this.Window.Level = NSWindowLevel.Normal;
                this.Window.OrderBack(this);
            }
        }

        [Export("ActiveAppNotification:")]
        void ActiveAppNotification(NSNotification obj)
        {
            // When the app becomes active again, the window floats only if WinSettingsOsx is set;
            // otherwise its level is left unchanged.
            if (StaticSettings.WinSettingsOsx)
            {
                this.Window.Level = NSWindowLevel.Floating;
            }
        }

        [Export("ResignAppNotification:")]
        void ResignAppNotification(NSNotification obj)
        {
            // When the app resigns active, the window always drops to normal level and moves
            // behind, so it does not float over other apps.
            this.Window.Level = NSWindowLevel.Normal;
            this.Window.OrderBack(this);
        }

        [Export("windowWillMiniaturize:")]
        void WillMiniaturize(NSObject sender)
        {
            // Returning to normal level before the window miniaturizes means a floating level does
            // not carry over.
            this.Window.Level = NSWindowLevel.Normal;
        }

        [Export("windowWillClose:")]
        public void WindowWillClose(NSNotification notification)
        {
            //close colour picker
            NSColorPanel.SharedColorPanel.OrderOut(null);
            // Ordering out the shared colour panel closes a picker that a colour well may have
            // opened. CoreSettingsWindow.Close then runs the matching close on the shared side.
            CoreSettingsWindow.Close();
        }

        #endregion

        #region Functions

        System.Drawing.Color FromNSColor(NSColor color)
        {
            // The component properties work only for RGB-based colours, so the colour is first
            // converted to generic RGB. If the conversion returns null, the original colour is
            // used.
            color = color.UsingColorSpace(NSColorSpace.GenericRGBColorSpace) ?? color;
            // Each channel is scaled and truncated, not rounded. For example, 0.5 × 255 = 127.5
            // becomes 127.
            var red = (int)(color.RedComponent * 255);
            var green = (int)(color.GreenComponent * 255);
            var blue = (int)(color.BlueComponent * 255);
            return System.Drawing.Color.FromArgb((int)(color.AlphaComponent * 255), red, green, blue);

        }

        NSColor ToNSColor(System.Drawing.Color color)
        {
            // Each byte channel becomes a fraction of 255: 255 gives 1.0 and 128 gives about
            // 0.502.
            var red = (double)color.R / 255;
            var green = (double)color.G / 255;
            var blue = (double)color.B / 255;
            var alpha = (double)color.A / 255;
            // The fractions are narrowed to float before building the colour, so a round trip
            // through FromNSColor may not return exactly the same byte values.
            return NSColor.FromRgba((float)red, (float)green, (float)blue, (float)alpha);
        }

        void FillLineStyleDropDown(NSPopUpButton popup)
        {
            // Items are added through the menu, not AddItem. Styles with the same name therefore
            // each keep their own item, and name lookups return the first match.
            popup.RemoveAllItems();
            foreach (var lineStyle in MelvatraStyleManager.LineStylesObs)
            {
                var item = new NSMenuItem(lineStyle.Name);
                popup.Menu.AddItem(item);
            }
        }

        void FillPointStyleDropDown(NSPopUpButton popup)
        {
            // Same approach as the line style list: clear, then add one menu item per waypoint
            // style name, in collection order.
            popup.RemoveAllItems();
            foreach (var pointStyle in MelvatraStyleManager.WpStylesObs)
            {
                var item = new NSMenuItem(pointStyle.Name);
                popup.Menu.AddItem(item);

            }
        }

        void FillProfileDropDown()
        {
            // Uses AddItem, so a profile name that appears twice ends up as a single entry.
            ProfilePopup.RemoveAllItems();
            foreach (var item in _settingsViewModel.EstimatedTimeCombo)
            {
                ProfilePopup.AddItem(item.Name);
            }
        }

        void ShowDefaultTrackIconControls(bool show)
        {
            // The icon button, label and image are hidden, while the style pop-up is only disabled
            // and stays visible.
            BtnTrkPtChangeIcon.Hidden = !show;
            LblDefaultTrkPtIcon.Hidden = !show;
            DefaultTrkPtIcon.Hidden = !show;
            PopupTrkPtStyle.Enabled = show;
        }

        void ShowDefaultRouteIconControls(bool show)
        {
            BtnRtPtChangeIcon.Hidden = !show;
            LblDefaultRtPtIcon.Hidden = !show;
            DefaultRtPtIcon.Hidden = !show;
            PopupRtPtStyle.Enabled = show;
        }

        void ShowResetProgress()
        {
            // Disables all four reset buttons, so starting one reset blocks the others until
            // HideResetProgress runs.
            BtnReset.Enabled = false;
            BtnIconReset.Enabled = false;
            BtnStylesReset.Enabled = false;
            BtnFindPlaceReset.Enabled = false;

            ProgressView.Hidden = false;
            ProgressView.StartAnimation(null);
        }

        void HideResetProgress()
        {
            BtnReset.Enabled = true;
            BtnIconReset.Enabled = true;
            BtnStylesReset.Enabled = true;
            BtnFindPlaceReset.Enabled = true;

            ProgressView.Hidden = true;
            ProgressView.StopAnimation(null);
        }

        void ShowEsitmatedTimeProgress()
        {
            // Dispatched to the UI thread, so it can be called from any thread, such as the sync
            // command's completion path.
            ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke(() =>
            {
                BtnNewProfile.Enabled = false;
                BtnDeleteProfile.Enabled = false;
                BtnSyncProfiles.Enabled = false;
                ProfilePopup.Enabled = false;

                TxtSpeed.Enabled = false;
                TxtAscent.Enabled = false;
                TxtDescent.Enabled = false;
                StpSpeed.Enabled = false;
                StpAscent.Enabled = false;
                StpDescent.Enabled = false;

                PrgEstimatedTimeSync.Hidden = false;
                PrgEstimatedTimeSync.StartAnimation(null);
            });

        }

        void HideEsitmatedTimeProgress()
        {
            // Re-enables exactly the controls that ShowEsitmatedTimeProgress disabled and stops
            // and hides the sync spinner.
            ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke(() =>
            {
                BtnNewProfile.Enabled = true;
                BtnDeleteProfile.Enabled = true;
                BtnSyncProfiles.Enabled = true;
                ProfilePopup.Enabled = true;

                TxtSpeed.Enabled = true;
                TxtAscent.Enabled = true;
                TxtDescent.Enabled = true;
                StpSpeed.Enabled = true;
                StpAscent.Enabled = true;
                StpDescent.Enabled = true;

                PrgEstimatedTimeSync.Hidden = true;
                PrgEstimatedTimeSync.StopAnimation(null);
            });
        }

        #endregion

        #region Outlets

        /// <summary>
        /// Outlets are connected when the nib loads and are null before that. All control access in
        /// this class therefore starts in WindowDidLoad or later.
        /// </summary>
        [Outlet]
        NSPopUpButton PopupCoordinates { get; set; }

        [Outlet]
        NSPopUpButton PopupOSGBPrecision { get; set; }

        [Outlet]
        NSPopUpButton PopupUTMPrecision { get; set; }

        [Outlet]
        NSPopUpButton PopupIngPrecision { get; set; }

        [Outlet]
        NSPopUpButton PopupLam93Precision { get; set; }

        [Outlet]
        NSButton ChkNatGridUsePrefixLetters { get; set; }

        [Outlet]
        NSButton ChkIngUsePrefixLetters { get; set; }

        [Outlet]
        NSButton ChkOSGBSpaces { get; set; }

        [Outlet]
        NSButton ChkIngSpaces { get; set; }

        [Outlet]
        NSView NatGridView { get; set; }

        [Outlet]
        NSView IrishGridView { get; set; }

        [Outlet]
        NSView UtmView { get; set; }

        [Outlet]
        NSView Lam93View { get; set; }

        [Outlet]
        NSTextField LblExample { get; set; }

        [Outlet]
        NSButton ChkEditProtected { get; set; }

        [Outlet]
        NSButton ChkEditGradHandle { get; set; }

        [Outlet]
        NSColorWell CwSelected { get; set; }

        [Outlet]
        NSColorWell CwPrimary { get; set; }

        [Outlet]
        NSColorWell CwScandary { get; set; }

        [Outlet]
        NSColorWell CwEdit { get; set; }

        [Outlet]
        NSButton ChkPrimaryColor { get; set; }

        [Outlet]
        NSButton ChkScandaryColor { get; set; }

        [Outlet]
        NSButton ChkEditColor { get; set; }

        [Outlet]
        NSButton BtnResetColors { get; set; }

        [Outlet]
        NSImageView DefaultWPIcon { get; set; }

        [Outlet]
        NSButton BtnWPChangeIcon { get; set; }

        [Outlet]
        NSTextField LblDefaultWPIcon { get; set; }

        [Outlet]
        NSPopUpButton PopupWpStyle { get; set; }

        [Outlet]
        NSImageView DefaultTrkPtIcon { get; set; }

        [Outlet]
        NSTextField LblDefaultTrkPtIcon { get; set; }

        [Outlet]
        NSPopUpButton PopupTrkPtStyle { get; set; }

        [Outlet]
        NSButton BtnTrkPtChangeIcon { get; set; }

        [Outlet]
        NSButton ChkTrkPtNoIcon { get; set; }

        [Outlet]
        NSPopUpButton PopupTrkLineStyle { get; set; }

        [Outlet]
        NSImageView DefaultRtPtIcon { get; set; }

        [Outlet]
        NSTextField LblDefaultRtPtIcon { get; set; }

        [Outlet]
        NSPopUpButton PopupRtPtStyle { get; set; }

        [Outlet]
        NSButton BtnRtPtChangeIcon { get; set; }

        [Outlet]
        NSButton ChkRtPtNoIcon { get; set; }

        [Outlet]
        NSPopUpButton PopupRouteLineStyle { get; set; }

        [Outlet]
        NSButton ChkScale { get; set; }

        [Outlet]
        NSTextField TxtArrowInterval { get; set; }

        [Outlet]
        NSStepper StpArrowInterval { get; set; }

        [Outlet]
        NSTextField LblUnitDistance { get; set; }

        [Outlet]
        NSButton ChkShowOneArrow { get; set; }

        [Outlet]
        NSButton ChkName { get; set; }

        [Outlet]
        NSButton ChkLatLon { get; set; }

        [Outlet]
        NSButton ChkPosition { get; set; }

        [Outlet]
        NSButton ChkDistance { get; set; }

        [Outlet]
        NSButton ChkCumulativeDistance { get; set; }

        [Outlet]
        NSButton ChkBearing { get; set; }

        [Outlet]
        NSButton ChkTime { get; set; }

        [Outlet]
        NSButton ChkElevation { get; set; }

        [Outlet]
        NSButton ChkMagVar { get; set; }

        [Outlet]
        NSButton ChkComment { get; set; }

        [Outlet]
        NSButton ChkDescription { get; set; }

        [Outlet]
        NSButton ChkSource { get; set; }

        [Outlet]
        NSButton ChkSymbol { get; set; }

        [Outlet]
        NSButton ChkType { get; set; }

        [Outlet]
        NSButton ChkWaypointStyle { get; set; }

        [Outlet]
        NSButton ChkLineStyle { get; set; }

        [Outlet]
        NSButton ChkHiddenDistance { get; set; }

        [Outlet]
        NSButton ChkCumulativeHiddenDistance { get; set; }

        [Outlet]
        NSButton ChkMinHeight { get; set; }

        [Outlet]
        NSButton ChkMaxHeight { get; set; }

        [Outlet]
        NSButton ChkAscent { get; set; }

        [Outlet]
        NSButton ChkDescent { get; set; }

        [Outlet]
        NSButton ChkTotalAscent { get; set; }

        [Outlet]
        NSButton ChkTotalDescent { get; set; }

        [Outlet]
        NSButton ChkEstimatedTime { get; set; }

        [Outlet]
        NSButton ChkCumulativeEstimatedTime { get; set; }

        [Outlet]
        NSPopUpButton ProfilePopup { get; set; }

        [Outlet]
        NSButton BtnNewProfile { get; set; }

        [Outlet]
        NSButton BtnDeleteProfile { get; set; }

        [Outlet]
        NSButton BtnSyncProfiles { get; set; }

        [Outlet]
        NSTextField TxtSpeed { get; set; }

        [Outlet]
        NSTextField TxtAscent { get; set; }

        [Outlet]
        NSTextField TxtDescent { get; set; }

        [Outlet]
        NSStepper StpSpeed { get; set; }

        [Outlet]
        NSStepper StpAscent { get; set; }

        [Outlet]
        NSStepper StpDescent { get; set; }

        [Outlet]
        NSProgressIndicator PrgEstimatedTimeSync { get; set; }

        [Outlet]
        NSTextField LblSpeedUnit { get; set; }

        [Outlet]
        NSTextField LblAscentUnit { get; set; }

        [Outlet]
        NSTextField LblDescentUnit { get; set; }

        [Outlet]
        NSTextField LblEmail { get; set; }

        [Outlet]
        NSButton ChkStream { get; set; }

        [Outlet]
        NSTextField LblDataDirText { get; set; }

        [Outlet]
        NSTextField LblDataDir { get; set; }

        [Outlet]
        NSTextField LblMapDataDirText { get; set; }

        [Outlet]
        NSTextField LblMapDataDir { get; set; }

        [Outlet]
        NSTextField LblSubsLink { get; set; }

        /// <summary>
        /// The two unit matrices hold one row of two cells, with column 0 standing for the inverted
        /// flag being true.
        /// </summary>
        [Outlet]
        NSMatrix DistanceOptions { get; set; }

        [Outlet]
        NSMatrix HeightOptions { get; set; }

        [Outlet]
        NSTextField LblResetText { get; set; }

        [Outlet]
        NSButton BtnReset { get; set; }

        [Outlet]
        NSTextField LblResetIconText { get; set; }

        [Outlet]
        NSButton BtnIconReset { get; set; }

        [Outlet]
        NSTextField LblResetStylesText { get; set; }

        [Outlet]
        NSButton BtnStylesReset { get; set; }

        [Outlet]
        NSTextField LblResetFindPlaceText { get; set; }

        [Outlet]
        NSButton BtnFindPlaceReset { get; set; }

        /// <summary>
        /// One spinner is shared by all four reset buttons and is driven by ShowResetProgress and
        /// HideResetProgress.
        /// </summary>
        [Outlet]
        NSProgressIndicator ProgressView { get; set; }

        [Outlet]
        NSTextField LblReIndexInfo { get; set; }

        [Outlet]
        NSTextField LblProgress { get; set; }

        /// <summary>
        /// Its value is set only from the re-index view model's ProgressValue.
        /// </summary>
        [Outlet]
        NSProgressIndicator PrgReIndex { get; set; }

        [Outlet]
        NSButton BtnReIndex { get; set; }

        [Outlet]
        NSButton BtnCancelReIndex { get; set; }

        [Outlet]
        NSButton ChkLocal { get; set; }

        [Outlet]
        NSButton ChkCloud { get; set; }

        [Outlet]
        NSButton ChkAutoSave { get; set; }

        [Outlet]
        NSButton ChkDEWindow { get; set; }

        [Outlet]
        NSButton ChkFindWindow { get; set; }

        [Outlet]
        NSButton ChkGMWindow { get; set; }

        [Outlet]
        NSButton ChkMyMapsWindow { get; set; }

        [Outlet]
        NSButton ChkPrefWindow { get; set; }

        [Outlet]
        NSButton ChkPrintWindow { get; set; }

        [Outlet]
        NSButton ChkWaypointStyleWindow { get; set; }

        [Outlet]
        NSButton ChkLineStyleWindow { get; set; }

        [Outlet]
        NSButton ChkIconManagerWindow { get; set; }

        [Outlet]
        NSButton ChkEditWindow { get; set; }

        #endregion
    }
}
