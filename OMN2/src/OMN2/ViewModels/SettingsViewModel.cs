/*
 * Backs a settings screen whose properties mostly read and write fields on StaticSettings
 * directly, so a bound control changes the shared settings as soon as it writes. Setters raise
 * change notifications, and many also set StaticData.ForceRepaint, so the map and bound controls
 * re-read their values. Coordinate settings are chained: selecting a coordinate system calls
 * SetDatum, which folds the prefix-letter options into the stored datum, then SetPrecision
 * re-selects the precision items, and each step notifies DisplayExample so the sample coordinate
 * is rebuilt. Default icons are cached as icon objects and written back to StaticSettings by
 * display name, with Refresh rebuilding them from the stored names. The reset methods all pass
 * ResetCheck first, sync the data they do not reset, and end in ResetDelete, which removes local
 * settings and the database and shuts the application down.
 */
using AppKit;
using OMN2.CoreWindows;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2.Map;
using OMN2.Models;
using OMN2.Services;
using OMN2Core.DataObject;
using OMN2Core.Utils;
using BRATAVIA.Shared.CoreWindows;
using BRATAVIA.Shared.Models;
using BRATAVIA.Shared.Utils;
using BRATAVIA.Shared.ViewModels;
using CALROREX.Azure;
using OMN2.Commands;
using OMN2.Utils;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace OMN2.ViewModels
{
    //String 0 = Name, 1 = dWgs84, 2 = GridPosition, 3 = Distance, 4 = CumulativeDistance, 5 = HiddenDistance
    //String 6 = CumulativeHiddenDistance, 7 = Bearing, 8 = Time, 9 = ele_formatted, 10 = MinHeight, 11 = MaxHeight
    //String 12 = Ascent, 13 = Descent, 14 = TotalAscent, 15 = TotalDescent, 16 = EstimatedTime,17 = CumulativeEstimatedTime, 18 = MagVar, 19=Cmt, 20=Dsc
    //String 21=Src, 22=Sym, 23=Type
    //String24=linestyle, 25=wpstyle




    /// <summary>
    /// Class representing Settings
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for the coordinate-system combo. The five visibility getters read its
        /// Index, so they rely on it holding an item.
        /// </summary>
        private ComboItem _selectedCoordinateCombo;
        /// <summary>
        /// Backing fields for the four precision combos. Each holds an item from Precision, and
        /// each matching setter copies that item's Index into the corresponding StaticSettings
        /// precision value.
        /// </summary>
        private ComboItem _osgbPrecision;
        private ComboItem _utmPrecision;
        private ComboItem _lambert93Precision;
        private ComboItem _ingPrecision;

        /// <summary>
        /// Items for the coordinate-system combo, indexed by GPDatum values cast to int. It lists
        /// OSGB and OSI but not NatGridUK or NatGridIreland, so the constructor and SetDatum
        /// translate between each pair.
        /// </summary>
        public ObservableCollection<ComboItem> CoordinateCombo { get; set; }

        /// <summary>
        /// Commands bound by the view. Each is wired to its handler in the constructor, and every
        /// can-execute method in this class returns true.
        /// </summary>
        public RelayCommand DefaultColourSettings { get; internal set; }
        public RelayCommand OpenWpStyleManager { get; internal set; }
        public RelayCommand OpenLineStyleManager { get; internal set; }
        public RelayCommand OpenIconManager { get; internal set; }
        public RelayCommand AboutLink { get; internal set; }
        public RelayCommand SubscriptionsLink { get; internal set; }
        public RelayCommand SetDefaultWpIcon { get; internal set; }
        public RelayCommand SetDefaultRouteIcon { get; internal set; }
        public RelayCommand SetDefaultTrackIcon { get; internal set; }
        public RelayCommand EstimatedTimeNewPofile { get; internal set; }
        public RelayCommand EstimatedTimeSyncPofiles { get; internal set; }

        public string UserDataDirectoryText
        {
            get
            {
                return "Your settings and database file are stored in the following directory:";
            }
        }

        /// <summary>
        /// Read-only pass-through of the user data path. Refresh raises a change for
        /// MapDataDirectory, so a changed packages folder appears without building a new view
        /// model.
        /// </summary>
        public string UserDataDirectory
        {
            get
            {
                return StaticSettings.OMNDir;
            }
        }

        public string MapDataDirectoryText
        {
            get
            {
                return "Your map data is stored in the following directory:";
            }
        }

        public string MapDataDirectory
        {
            get
            {
                return StaticSettings.PackagesFolder;
            }
        }

        public string Email
        {
            get
            {
                return StaticSettings.Email;
            }
        }


        /// <summary>
        /// Returns the collection held by MySubscriptions itself, so the view observes that shared
        /// instance. Refresh raises a change for it after a sync.
        /// </summary>
        public ObservableCollection<SubscriptionObject> Subscriptions
        {
            get
            {
                return MySubscriptions.Subscriptions;
            }
        }

        /// <summary>
        /// Builds the combos and commands and selects the current values. Precision must be created
        /// before SelectedCoordinateCombo is assigned, because that setter calls SetPrecision,
        /// which searches Precision.
        /// </summary>
        public SettingsViewModel()
        {


#pragma warning disable VSTHRD110 // Observe result of async calls
            // Each precision item pairs a label with the index stored in StaticSettings. For
            // example, choosing "100 Metres" stores 8, and choosing "1 Metre" stores 12. The first
            // item also serves as the fallback in SetPrecision.
            Precision = new ObservableCollection<ComboItem>()
            {
                new ComboItem("1 Metre",12),
                new ComboItem("10 Metres",10),
                new ComboItem("100 Metres",8),
                new ComboItem("1 Kilometre",6),
                new ComboItem("10 Kilometres",4),
                new ComboItem("100 Kilometres",2)
            };


            CoordinateCombo = new ObservableCollection<ComboItem>()
            {
                new ComboItem("National Grid Great Britain",(int)GPDatum.OSGB),
                new ComboItem("UTM",(int)GPDatum.UTM),
                new ComboItem("Latitude / Longitude",(int)GPDatum.WGS84),
                new ComboItem("National Grid Ireland",(int)GPDatum.OSI),
                new ComboItem("Lambert93 France",(int)GPDatum.Lambert93),
            };


            // The stored datum may be a variant that the combo does not list. Example:
            // StaticSettings.Datum is NatGridUK, so tGpDatum becomes the OSGB index and the OSGB
            // item is selected. Its setter then calls SetDatum(OSGB), which turns it back into
            // NatGridUK when OsgbUsePrefixLetters is false.
            int tGpDatum = (int)StaticSettings.Datum;

            if (StaticSettings.Datum == GPDatum.NatGridUK) { tGpDatum = (int)GPDatum.OSGB; }
            if (StaticSettings.Datum == GPDatum.NatGridIreland) { tGpDatum = (int)GPDatum.OSI; }

            // If no item carries the index, SelectedCoordinateCombo stays null and the stored
            // datum is not rewritten. This happens for any datum other than the five listed and
            // the two remapped above.
            var tItem = CoordinateCombo.FirstOrDefault(p => p.Index == tGpDatum);

            if (tItem != null)
            {
                // Assigning the property rather than the field runs its setter. SetDatum writes
                // StaticSettings.Datum, the visibility flags are notified, and SetPrecision
                // selects the precision items.
                SelectedCoordinateCombo = tItem;
            }

            // Runs even when no coordinate item matched, so each of the four precision combos gets
            // an item. Any stored precision that is not in the list is replaced by the first
            // item's index, 12.
            SetPrecision();
#pragma warning restore VSTHRD110 // Observe result of async calls

            DefaultColourSettings = new RelayCommand(ExecuteDefaultColourSettingsCommand, CanDefaultColourSettingsCommand);
            OpenWpStyleManager = new RelayCommand(ExecuteOpenWpStyleManagerCommand, CanOpenWpStyleManagerCommand);
            OpenLineStyleManager = new RelayCommand(ExecuteOpenLineStyleManagerCommand, CanOpenLineStyleManagerCommand);
            OpenIconManager = new RelayCommand(ExecuteOpenIconManagerCommand, CanOpenIconManagerCommand);
            AboutLink = new RelayCommand(ExecuteAboutLink);
            SubscriptionsLink = new RelayCommand(ExecuteSubscriptionsLink);
            SetDefaultWpIcon = new RelayCommand(ExecuteSetDefaultWpIcon, CanExecuteSetDefaultWpIcon);
            SetDefaultRouteIcon = new RelayCommand(ExecuteSetDefaultRouteIcon, CanExecuteSetDefaultRouteIcon);
            SetDefaultTrackIcon = new RelayCommand(ExecuteSetDefaultTrackIcon, CanExecuteSetDefaultTrackIcon);

            EstimatedTimeNewPofile = new RelayCommand(ExecuteEstimatedTimeNewPofile);
            EstimatedTimeSyncPofiles = new RelayCommand(ExecuteEstimatedTimeSyncPofiles);


            // Resolves the four default icons from their stored display names. Each setter writes
            // the resolved icon's DisplayName back to StaticSettings, so the stored name becomes
            // whatever the lookup returned, or null if the lookup returns null.
            DefaultWpIcon = IconManager.GetMelvatraIconfromDisplayName(StaticSettings.DefaultWpIcon, false);
            DefaultRtIcon = IconManager.GetMelvatraIconfromDisplayName(StaticSettings.DefaultRtIcon, false);
            DefaultTkIcon = IconManager.GetMelvatraIconfromDisplayName(StaticSettings.DefaultTkIcon, false);
            DefaultGpsIcon = IconManager.GetMelvatraIconfromDisplayName(StaticSettings.GpsIcon, false);



        }

        /// <summary>
        /// Opens the subscriptions web page by passing its address to Process.Start. Any exception
        /// from the start goes to the command that invoked it.
        /// </summary>
        private void ExecuteSubscriptionsLink()
        {

            Process.Start("https://www.omn-maps.example/pages/annual-subscriptions");
        }

        /// <summary>
        /// Pattern used by the simple settings below: the getter and setter pass straight through
        /// to StaticSettings, and the setter raises a change under the property's own name.
        /// </summary>
        public string SupportedOrientation
        {
            get
            {
                return StaticSettings.SupportedOrientation;
            }
            set
            {
                StaticSettings.SupportedOrientation = value;
                NotifyPropertyChanged("SupportedOrientation");
            }



        }


        public int StandardStatsBarRows
        {
            get
            {
                return StaticSettings.StandardStatsBarRows;
            }
            set
            {
                StaticSettings.StandardStatsBarRows = value;
                NotifyPropertyChanged("StandardStatsBarRows");
            }
        }

        public int ExtendedStatsBarRows
        {
            get
            {
                return StaticSettings.ExtendedStatsBarRows;
            }
            set
            {
                StaticSettings.ExtendedStatsBarRows = value;
                NotifyPropertyChanged("ExtendedStatsBarRows");
            }
        }

        public bool GpsUseIcon
        {
            get
            {
                return StaticSettings.GpsUseIcon;
            }
            set
            {
                StaticSettings.GpsUseIcon = value;
                NotifyPropertyChanged("GpsUseIcon");
            }
        }


        public System.Drawing.Color GpsIconC
        {
            get
            {
                return StaticSettings.GpsIconC;
            }
            set
            {
                StaticSettings.GpsIconC = value;
                NotifyPropertyChanged("GpsIconC");
            }
        }

        public System.Drawing.Color GpsIconR
        {
            get
            {
                return StaticSettings.GpsIconR;
            }
            set
            {
                StaticSettings.GpsIconR = value;
                NotifyPropertyChanged("GpsIconR");
            }
        }



        public string GpsIcon
        {
            get
            {
                return StaticSettings.GpsIcon;
            }
            set
            {
                StaticSettings.GpsIcon = value;
                NotifyPropertyChanged("GpsIcon");
            }
        }


        public int GpsIconSize
        {
            get
            {
                return StaticSettings.GpsIconSize;
            }
            set
            {
                StaticSettings.GpsIconSize = value;

            }
        }



        public int GpsSeconds
        {
            get
            {
                return StaticSettings.GpsSeconds;
            }
            set
            {
                StaticSettings.GpsSeconds = value;
                NotifyPropertyChanged("GpsSeconds");
            }
        }

        public int GpsMetres
        {
            get
            {
                return StaticSettings.GpsMetres;
            }
            set
            {
                StaticSettings.GpsMetres = value;
                NotifyPropertyChanged("GpsMetres");
            }
        }

        public string GpsBaseFolder
        {
            get
            {
                return StaticSettings.GpsBaseFolder;
            }
            set
            {
                StaticSettings.GpsBaseFolder = value;
                NotifyPropertyChanged("GpsBaseFolder");
            }
        }


        /// <summary>
        /// A checked box means the stored waypoint icon name is "No Icon". Checking it stores "No
        /// Icon" and remembers the previous name. Unchecking restores the remembered name, unless
        /// no name is remembered or the cached DefaultWpIcon is itself "No Icon". In that case the
        /// icon is looked up again from the stored name, with true as the second argument, and
        /// Refresh reloads the cached icons.
        /// </summary>
        public bool DefaultWaypointCheckBoxValue
        {
            get
            {
                return StaticSettings.DefaultWpIcon == "No Icon";
            }
            set
            {
                if (value)
                {
                    _LastDefaultWpIconName = StaticSettings.DefaultWpIcon;
                    StaticSettings.DefaultWpIcon = "No Icon";

                }
                else
                {
                    // DefaultWpIcon changes only through its setter, which the constructor and
                    // Refresh call. After the box is checked it still holds the icon from the last
                    // Refresh. Example: on a fresh instance _LastDefaultWpIconName is null, so
                    // unchecking always takes this lookup branch.
                    if (String.IsNullOrEmpty(_LastDefaultWpIconName) || DefaultWpIcon?.DisplayName == "No Icon")
                    {
                        // Refresh must follow this write. It re-reads all four stored names, and
                        // its DefaultWpIcon assignment writes the resolved DisplayName back to
                        // StaticSettings again.
                        StaticSettings.DefaultWpIcon = IconManager.GetMelvatraIconfromDisplayName(StaticSettings.DefaultWpIcon, true)?.DisplayName;
                        Refresh();
                    }
                    else
                    {
                        StaticSettings.DefaultWpIcon = _LastDefaultWpIconName;
                    }
                }

                // Set after either branch so the map redraws with the new default waypoint icon.
                StaticData.ForceRepaint = true;

            }
        }

        /// <summary>
        /// Works like the waypoint checkbox, except that the remembered name changes only when the
        /// current name is not "No Icon". Example: with icon "Flag", checking remembers "Flag" and
        /// stores "No Icon". Unchecking restores "Flag", as long as the cached DefaultRtIcon is not
        /// itself "No Icon".
        /// </summary>
        public bool DefaultRoutepointIconCheckBoxValue
        {
            get
            {
                return StaticSettings.DefaultRtIcon == "No Icon";

            }
            set
            {
                if (value)
                {
                    if (StaticSettings.DefaultRtIcon != "No Icon")
                    {
                        _LastDefaultRouteIconName = StaticSettings.DefaultRtIcon;
                    }
                    StaticSettings.DefaultRtIcon = "No Icon";

                }
                else
                {

                    // The lookup branch is taken when nothing is remembered yet, which is the case
                    // in every new instance, or when the cached route icon resolved to "No Icon"
                    // at the last Refresh.
                    if (String.IsNullOrEmpty(_LastDefaultRouteIconName) || DefaultRtIcon?.DisplayName == "No Icon")
                    {
                        StaticSettings.DefaultRtIcon = IconManager.GetMelvatraIconfromDisplayName(StaticSettings.DefaultRtIcon, true)?.DisplayName;
                        Refresh();
                    }
                    else
                    {
                        StaticSettings.DefaultRtIcon = _LastDefaultRouteIconName;
                    }



                }

                StaticData.ForceRepaint = true;

            }
        }

        /// <summary>
        /// Same behaviour as the route checkbox, applied to the default track icon name and its
        /// cached icon.
        /// </summary>
        public bool DefaultTrackpointIconCheckBoxValue
        {
            get
            {
                return StaticSettings.DefaultTkIcon == "No Icon";

            }
            set
            {
                if (value)
                {
                    if (StaticSettings.DefaultTkIcon != "No Icon")
                    {
                        _LastDefaultTrackIconName = StaticSettings.DefaultTkIcon;
                    }

                    StaticSettings.DefaultTkIcon = "No Icon";

                }
                else
                {
                    // As for routes: with no remembered name, or with a cached "No Icon", the name
                    // comes from the icon lookup with true as the second argument, and Refresh
                    // then rebuilds the cached icons.
                    if (String.IsNullOrEmpty(_LastDefaultTrackIconName) || DefaultTkIcon?.DisplayName == "No Icon")
                    {
                        StaticSettings.DefaultTkIcon = IconManager.GetMelvatraIconfromDisplayName(StaticSettings.DefaultTkIcon, true)?.DisplayName;
                        Refresh();
                    }
                    else
                    {
                        StaticSettings.DefaultTkIcon = _LastDefaultTrackIconName;
                    }
                }

                StaticData.ForceRepaint = true;

            }
        }

        private bool CanExecuteSetDefaultWpIcon()
        {
            return true;
        }


        /// <summary>
        /// Opens the icon manager in the mode for choosing the default waypoint icon. Nothing in
        /// this method waits for or applies the chosen icon.
        /// </summary>
        private void ExecuteSetDefaultWpIcon()
        {
            CoreIconManagerWindow.Show(IconManagerViewModel.SelectCommandEnum.DefaultWaypointIcon);

        }

        private bool CanExecuteSetDefaultRouteIcon()
        {
            return true;
        }


        private void ExecuteSetDefaultRouteIcon()
        {
            CoreIconManagerWindow.Show(IconManagerViewModel.SelectCommandEnum.DefaultRoutepointIcon);
        }


        private bool CanExecuteSetDefaultTrackIcon()
        {
            return true;
        }
        private void ExecuteSetDefaultTrackIcon()
        {
            CoreIconManagerWindow.Show(IconManagerViewModel.SelectCommandEnum.DefaultTrackpointIcon);
        }

        private void ExecuteOpenIconManagerCommand()
        {
            CoreIconManagerWindow.Show(IconManagerViewModel.SelectCommandEnum.DefaultTrackpointIcon);
        }

        /// <summary>
        /// Reloads the four cached icons from the names in StaticSettings. Each assignment goes
        /// through a setter that writes the name back and sets ForceRepaint. It then raises changes
        /// for the icon, image and display-name properties, plus MapDataDirectory and
        /// Subscriptions. The checkbox setters call it when an icon has to be re-resolved.
        /// </summary>
        public void Refresh()
        {

            

            DefaultWpIcon = IconManager.GetMelvatraIconfromDisplayName(StaticSettings.DefaultWpIcon, false);
            DefaultRtIcon = IconManager.GetMelvatraIconfromDisplayName(StaticSettings.DefaultRtIcon, false);
            DefaultTkIcon = IconManager.GetMelvatraIconfromDisplayName(StaticSettings.DefaultTkIcon, false);
            DefaultGpsIcon = IconManager.GetMelvatraIconfromDisplayName(StaticSettings.GpsIcon, false);

            NotifyPropertyChanged("DefaultWpIcon");
            NotifyPropertyChanged("DefaultRtIcon");
            NotifyPropertyChanged("DefaultTkIcon");

            NotifyPropertyChanged("DefaultWpIconImage");
            NotifyPropertyChanged("DefaultWpIconDisplayName");

            NotifyPropertyChanged("DefaulRtIconImage");
            NotifyPropertyChanged("DefaultRtIconDisplayName");

            NotifyPropertyChanged("DefaulTkIconImage");
            NotifyPropertyChanged("DefaultTkIconDisplayName");

            NotifyPropertyChanged("DefaultGpsIcon");

            NotifyPropertyChanged("MapDataDirectory");
            NotifyPropertyChanged("Subscriptions");
        }

        private bool CanOpenIconManagerCommand()
        {
            return true;
        }

        private bool CanOpenLineStyleManagerCommand()
        {
            return true;
        }

        private bool CanOpenWpStyleManagerCommand()
        {
            return true;
        }

        /// <summary>
        /// Shows the line style manager. LineStylesObs returns the same shared style collection, so
        /// edits made in that window appear through this view model's list.
        /// </summary>
        private void ExecuteOpenLineStyleManagerCommand()
        {
            CoreSMLineWindow.Show();
        }


        /// <summary>
        /// Shows the waypoint style manager. WpStylesObs exposes the shared waypoint style
        /// collection that this window edits.
        /// </summary>
        private void ExecuteOpenWpStyleManagerCommand()
        {
            CoreSMWpWindow.Show();
        }



        private bool CanDefaultColourSettingsCommand()
        {
            return true;
        }

        /// <summary>
        /// Resets the colour settings in StaticSettings, refreshes the data-entry window, then
        /// raises changes for each colour, checkbox and enabled property so bound controls re-read
        /// the reset values.
        /// </summary>
        private void ExecuteDefaultColourSettingsCommand()
        {
            StaticSettings.ResetDefaultColourSettings();
            CoreDEWindow.Refresh();
            NotifyPropertyChanged("BackgroundBrush");
            NotifyPropertyChanged("ForegroundBrush");

            NotifyPropertyChanged("SelectedColor");

            NotifyPropertyChanged("PrimaryHoverColor");

            NotifyPropertyChanged("SecondaryHoverColor");

            NotifyPropertyChanged("EditColor");


            NotifyPropertyChanged("PrimaryHoverChecked");

            NotifyPropertyChanged("SecondaryHoverChecked");

            NotifyPropertyChanged("EditStyleChecked");

            NotifyPropertyChanged("SelectedColorEnabled");

            NotifyPropertyChanged("PrimaryHoverColorEnabled");

            NotifyPropertyChanged("SecondaryHoverColorEnabled");

            NotifyPropertyChanged("EditColorEnabled");
        }

        /// <summary>
        /// For each of the four grid systems, picks the Precision item whose Index equals the
        /// stored value, falling back to the first item ("1 Metre", index 12). Example: a stored
        /// UtmPrecision of 8 selects "100 Metres". A stored 7 matches nothing, so "1 Metre" is
        /// selected and its setter writes 12 back. Each assignment also notifies DisplayExample.
        /// </summary>
        private void SetPrecision()
        {

            ComboItem OsgbPrecisionItem = Precision.FirstOrDefault(p => p.Index == StaticSettings.OsgbPrecision);
            if (OsgbPrecisionItem == null) { OsgbPrecisionItem = Precision.FirstOrDefault(); }
            OsgbPrecision = OsgbPrecisionItem;

            ComboItem UtmPrecisionItem = Precision.FirstOrDefault(p => p.Index == StaticSettings.UtmPrecision);
            if (UtmPrecisionItem == null) { UtmPrecisionItem = Precision.FirstOrDefault(); }
            UtmPrecision = UtmPrecisionItem;

            ComboItem Lambert93PrecisionItem = Precision.FirstOrDefault(p => p.Index == StaticSettings.Lambert93Precision);
            if (Lambert93PrecisionItem == null) { Lambert93PrecisionItem = Precision.FirstOrDefault(); }
            Lambert93Precision = Lambert93PrecisionItem;

            ComboItem IngPrecisionItem = Precision.FirstOrDefault(p => p.Index == StaticSettings.IngPrecision);
            if (IngPrecisionItem == null) { IngPrecisionItem = Precision.FirstOrDefault(); }
            IngPrecision = IngPrecisionItem;
        }


        /// <summary>
        /// Each visibility flag is true for only the one combo item it names, so the view shows
        /// that system's options alone. The SelectedCoordinateCombo setter notifies all five when
        /// the selection changes.
        /// </summary>
        public bool NationGridGreatBritainVisible
        {
            get
            {
                return (SelectedCoordinateCombo.Index) == (int)GPDatum.OSGB;
            }
        }


        public bool UtmVisible
        {
            get
            {
                return (SelectedCoordinateCombo.Index) == (int)GPDatum.UTM;
            }
        }


        public bool LatitudeLongitudeVisible
        {
            get
            {
                return (SelectedCoordinateCombo.Index) == (int)GPDatum.WGS84;
            }
        }


        public bool NationGridIrelandVisible
        {
            get
            {
                return (SelectedCoordinateCombo.Index) == (int)GPDatum.OSI;
            }
        }


        public bool Lambert93FranceVisible
        {
            get
            {
                return (SelectedCoordinateCombo.Index) == (int)GPDatum.Lambert93;
            }
        }


        /// <summary>
        /// Converts a sample point to the current datum and returns it formatted as "Example: …".
        /// With a focused map the sample is that map's centre; otherwise it is a fixed pixel point.
        /// Every read also calls CoreWindowRefresh.Refresh, so each DisplayExample notification
        /// (from the precision, spacing, prefix and datum setters) refreshes the core windows too.
        /// </summary>
        public string DisplayExample
        {
            get
            {
                try
                {
                    if (StaticData.FocusedMap != null)
                    {
                        GP gpPoint = new GP(StaticData.FocusedMap.Centre);

                        gpPoint.ConvertTo(StaticSettings.Datum);

                        CoreWindowRefresh.Refresh();

                        return "Example: " + gpPoint.coordinatePoint.ToString();

                    }
                    else
                    {
                        GP gpPoint = new GP(new PixelPoint(3350, 5150, 1040));

                        gpPoint.ConvertTo(StaticSettings.Datum);

                        CoreWindowRefresh.Refresh();

                        return "Example: " + gpPoint.coordinatePoint.ToString();

                    }
                }
                catch (Exception)
                {
                    GP gpPoint = new GP(new PixelPoint(3350, 5150, 1040));

                    gpPoint.ConvertTo(StaticSettings.Datum);

                    CoreWindowRefresh.Refresh();

                    return "Example: " + gpPoint.coordinatePoint.ToString();
                }


            }
        }

        /// <summary>
        /// Besides storing the flag, sets ForceRepaint so the map is redrawn under the new
        /// streaming setting.
        /// </summary>
        public bool StreamingEnabled
        {
            get
            {
                return StaticSettings.StreamingEnabled;
            }
            set
            {
                StaticSettings.StreamingEnabled = value;
                StaticData.ForceRepaint = true;
                NotifyPropertyChanged("StreamingEnabled");
            }
        }

        public bool StreamingOnWiFiOnly
        {
            get
            {
                return StaticSettings.StreamingOnWiFiOnly;
            }
            set
            {
                StaticSettings.StreamingOnWiFiOnly = value;
                NotifyPropertyChanged("StreamingOnWiFiOnly");
            }
        }

        /// <summary>
        /// The spacing options only notify DisplayExample, because the stored datum does not depend
        /// on them. The prefix-letter options below also call SetDatum.
        /// </summary>
        public bool IngUseSpaces
        {
            get
            {
                return StaticSettings.IngUseSpaces;
            }
            set
            {
                StaticSettings.IngUseSpaces = value;
                NotifyPropertyChanged("DisplayExample");

            }
        }

        public bool OsgbUseSpaces
        {
            get
            {
                return StaticSettings.OsgbUseSpaces;
            }
            set
            {
                StaticSettings.OsgbUseSpaces = value;
                NotifyPropertyChanged("DisplayExample");

            }
        }
        /// <summary>
        /// Re-applies the current datum so the choice between OSGB and NatGridUK follows the flag.
        /// Example: with Datum OSGB and the flag turned off, SetDatum(OSGB) stores NatGridUK.
        /// Turning the flag back on changes NatGridUK to OSGB.
        /// </summary>
        public bool OsgbUsePrefixLetters
        {
            get
            {
                return StaticSettings.OsgbUsePrefixLetters;
            }
            set
            {
                StaticSettings.OsgbUsePrefixLetters = value;
                SetDatum(StaticSettings.Datum);
                NotifyPropertyChanged("DisplayExample");

            }
        }
        /// <summary>
        /// Same re-application for Ireland: with the flag on, NatGridIreland becomes OSI, and with
        /// it off, OSI becomes NatGridIreland. Other datums are left unchanged.
        /// </summary>
        public bool IngUsePrefixLetter
        {
            get
            {
                return StaticSettings.IngUsePrefixLetter;
            }
            set
            {
                StaticSettings.IngUsePrefixLetter = value;
                SetDatum(StaticSettings.Datum);
                NotifyPropertyChanged("DisplayExample");

            }
        }

        /// <summary>
        /// Exposes the shared waypoint style collection. The setter ignores assignments, so the
        /// view cannot replace that collection.
        /// </summary>
        public ObservableCollection<WpStyle> WpStylesObs
        {
            get
            {
                return MelvatraStyleManager.WpStylesObs;
            }
            set
            {
            }
        }

        public ObservableCollection<LineStyle> LineStylesObs
        {
            get
            {
                return MelvatraStyleManager.LineStylesObs;
            }
            set
            {
            }
        }


        /// <summary>
        /// Styles are stored by name. The getter looks up the stored name on every read, and the
        /// setter keeps only value.Name. A null value is ignored, so the previously stored name
        /// stays.
        /// </summary>
        public LineStyle DefaultRtLineStyle
        {
            get
            {
                return MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultRtLineStyle);
            }
            set
            {
                if (value == null) { return; }
                StaticSettings.DefaultRtLineStyle = value.Name;
            }
        }


        /// <summary>
        /// Same name-based storage for the default waypoint style. The stored name is resolved on
        /// each read, and a null assignment leaves the setting as it was.
        /// </summary>
        public WpStyle DefaultWpIconStyle
        {
            get
            {
                return MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultWpIconStyle);
            }
            set
            {
                if (value == null) { return; }
                StaticSettings.DefaultWpIconStyle = value.Name;

            }
        }

        public WpStyle DefaultTkIconStyle
        {
            get
            {
                return MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultTkIconStyle);
            }
            set
            {
                if (value == null) { return; }
                StaticSettings.DefaultTkIconStyle = value.Name;

            }
        }


        public WpStyle DefaultRtPtIconStyle
        {
            get
            {
                return MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultRtPtIconStyle);
            }
            set
            {
                if (value == null) { return; }
                StaticSettings.DefaultRtPtIconStyle = value.Name;

            }
        }



        public LineStyle DefaultTkLineStyle
        {
            get
            {
                return MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultTkLineStyle);
            }
            set
            {
                if (value == null) { return; }
                StaticSettings.DefaultTkLineStyle = value.Name;
            }
        }


        /// <summary>
        /// Cached icon objects behind the default icon properties. They are set through those
        /// properties, as the constructor and Refresh do, and each setter keeps StaticSettings in
        /// step.
        /// </summary>
        MelvatraIcon _defaultWpIcon;
        MelvatraIcon _defaultRtIcon;
        MelvatraIcon _defaultTkIcon;

        MelvatraIcon _defaultGpsIcon;

        /// <summary>
        /// The setter stores the icon, writes its DisplayName (null for a null icon) to
        /// StaticSettings and sets ForceRepaint. It raises no change notification; Refresh raises
        /// the icon notifications.
        /// </summary>
        public MelvatraIcon DefaultWpIcon
        {
            get
            {
                return _defaultWpIcon;
            }
            set
            {
                _defaultWpIcon = value;
                StaticSettings.DefaultWpIcon = value?.DisplayName;
                StaticData.ForceRepaint = true;

            }
        }

        /// <summary>
        /// Reads the cached icon, not StaticSettings.DefaultWpIcon. After the checkbox writes "No
        /// Icon", this still shows the previous name until Refresh runs.
        /// </summary>
        public string DefaultWpIconDisplayName
        {
            get
            {
                return _defaultWpIcon?.DisplayName;
            }
        }

        public MelvatraIcon DefaultRtIcon
        {
            get
            {
                return _defaultRtIcon;
            }
            set
            {
                _defaultRtIcon = value;
                StaticSettings.DefaultRtIcon = value?.DisplayName;
                StaticData.ForceRepaint = true;

            }
        }

        public string DefaultRtIconDisplayName
        {
            get
            {
                return _defaultRtIcon?.DisplayName;
            }
        }

        public MelvatraIcon DefaultTkIcon
        {
            get
            {
                return _defaultTkIcon;
            }
            set
            {
                _defaultTkIcon = value;
                StaticSettings.DefaultTkIcon = value?.DisplayName;
                StaticData.ForceRepaint = true;

            }
        }


        /// <summary>
        /// The GPS icon follows the same pattern: the setter writes the DisplayName into
        /// StaticSettings.GpsIcon and requests a repaint.
        /// </summary>
        public MelvatraIcon DefaultGpsIcon
        {
            get
            {
                return _defaultGpsIcon;
            }
            set
            {
                _defaultGpsIcon = value;
                StaticSettings.GpsIcon = value?.DisplayName;
                StaticData.ForceRepaint = true;

            }
        }

        /// <summary>
        /// Names remembered when a "No Icon" box is ticked and restored when it is unticked. They
        /// exist only in this instance and start as null, which sends the first untick down the
        /// lookup branch.
        /// </summary>
        private string _LastDefaultWpIconName;
        private string _LastDefaultRouteIconName;
        private string _LastDefaultTrackIconName;


        public string DefaultTkIconDisplayName
        {
            get
            {
                return _defaultTkIcon?.DisplayName;
            }
        }

        /// <summary>
        /// Read-only mirrors of the "use" flags. The matching *Checked setters notify these, so a
        /// colour control is enabled and disabled together with its checkbox.
        /// </summary>
        public bool PrimaryHoverColorEnabled
        {
            get
            {
                return StaticSettings.PrimaryHoverUse;
            }
        }


        public bool SecondaryHoverColorEnabled
        {
            get
            {
                return StaticSettings.SecondaryHoverUse;
            }
        }

        public bool EditColorEnabled
        {
            get
            {
                return StaticSettings.EditUse;
            }
        }


        public bool SelectedColorEnabled
        {
            get
            {
                return StaticSettings.SelectedUse;
            }
        }


        public bool SelectedRouteColorEnabled
        {
            get
            {
                return StaticSettings.SecondaryHoverUse;
            }
        }

        public bool AddAccuracyToTrackPointComment
        {
            get
            {
                return StaticSettings.AddAccuracyToTrackPointComment;
            }
            set
            {
                StaticSettings.AddAccuracyToTrackPointComment = value;
                NotifyPropertyChanged("AddAccuracyToTrackPointComment");
            }
        }

        public bool ProtectedEdit
        {
            get
            {
                return StaticSettings.ProtectedEdit;
            }
            set
            {
                StaticSettings.ProtectedEdit = value;
                NotifyPropertyChanged("ProtectedEdit");
            }
        }

        /// <summary>
        /// Also sets ForceRepaint so the map is redrawn with the new handle setting.
        /// </summary>
        public bool GrabHandle
        {
            get
            {
                return StaticSettings.GrabHandle;
            }
            set
            {
                StaticSettings.GrabHandle = value;
                NotifyPropertyChanged("GrabHandle");
                StaticData.ForceRepaint = true;
            }
        }

        public bool GrabHandleEditOnly
        {
            get
            {
                return StaticSettings.GrabHandleEditOnly;
            }
            set
            {
                StaticSettings.GrabHandleEditOnly = value;
                NotifyPropertyChanged("GrabHandleEditOnly");
            }
        }


        /// <summary>
        /// Writes the flag, then notifies both this property and PrimaryHoverColorEnabled, which
        /// reads the same setting.
        /// </summary>
        public bool PrimaryHoverChecked
        {
            get
            {
                return StaticSettings.PrimaryHoverUse;
            }
            set
            {
                StaticSettings.PrimaryHoverUse = value;
                NotifyPropertyChanged("PrimaryHoverChecked");
                NotifyPropertyChanged("PrimaryHoverColorEnabled");
            }
        }

        /// <summary>
        /// Same pairing for the secondary hover colour: one write, followed by notifications for
        /// the checkbox and its enabled flag.
        /// </summary>
        public bool SecondaryHoverChecked
        {
            get
            {
                return StaticSettings.SecondaryHoverUse;
            }
            set
            {
                StaticSettings.SecondaryHoverUse = value;
                NotifyPropertyChanged("SecondaryHoverChecked");
                NotifyPropertyChanged("SecondaryHoverColorEnabled");

            }
        }


        public bool EditStyleChecked
        {
            get
            {
                return StaticSettings.EditUse;
            }
            set
            {
                StaticSettings.EditUse = value;
                NotifyPropertyChanged("EditStyleChecked");
                NotifyPropertyChanged("EditColorEnabled");
            }
        }


        public bool SelectedStyleChecked
        {
            get
            {
                return StaticSettings.SelectedUse;
            }
            set
            {
                StaticSettings.SelectedUse = value;
                NotifyPropertyChanged("SelectedStyleChecked");
                NotifyPropertyChanged("SelectedColorEnabled");
            }
        }

        /// <summary>
        /// Shared item list for all four precision combos. SetPrecision and the precision setters
        /// depend on its Index values, and the constructor fills it before any selection is made.
        /// </summary>
        public ObservableCollection<ComboItem> Precision { get; set; }


        /// <summary>
        /// The setter reads value.Index, so assigning null throws NullReferenceException. It stores
        /// the item, copies its index into StaticSettings.OsgbPrecision and notifies
        /// DisplayExample.
        /// </summary>
        public ComboItem OsgbPrecision
        {
            get
            {
                return _osgbPrecision;
            }
            set
            {
                _osgbPrecision = value;
                StaticSettings.OsgbPrecision = value.Index;
                NotifyPropertyChanged("DisplayExample");

            }
        }


        public ComboItem UtmPrecision
        {
            get
            {
                return _utmPrecision;
            }
            set
            {
                _utmPrecision = value;
                StaticSettings.UtmPrecision = value.Index;
                NotifyPropertyChanged("DisplayExample");

            }
        }



        public ComboItem Lambert93Precision
        {
            get
            {
                return _lambert93Precision;
            }
            set
            {
                _lambert93Precision = value;
                StaticSettings.Lambert93Precision = value.Index;
                NotifyPropertyChanged("DisplayExample");

            }
        }



        public ComboItem IngPrecision
        {
            get
            {
                return _ingPrecision;
            }
            set
            {
                _ingPrecision = value;
                StaticSettings.IngPrecision = value.Index;
                NotifyPropertyChanged("DisplayExample");

            }
        }



        public ObservableCollection<string> EditMode { get; set; }

        public ObservableCollection<string> EditStyleMode { get; set; }



        /// <summary>
        /// Folds the prefix-letter flags into the datum. NatGridUK with prefix letters on becomes
        /// OSGB, and OSGB with them off becomes NatGridUK; NatGridIreland and OSI map the same way
        /// using IngUsePrefixLetter. At most one branch applies, and UTM, WGS84 and Lambert93 pass
        /// through unchanged. The result is stored in StaticSettings.Datum.
        /// </summary>
        private void SetDatum(GPDatum aGpDatum)
        {
            if (aGpDatum == GPDatum.NatGridUK && StaticSettings.OsgbUsePrefixLetters)
            {
                aGpDatum = GPDatum.OSGB;
            }
            else if (aGpDatum == GPDatum.OSGB && !StaticSettings.OsgbUsePrefixLetters)
            {
                aGpDatum = GPDatum.NatGridUK;
            }
            else if (aGpDatum == GPDatum.NatGridIreland && StaticSettings.IngUsePrefixLetter)
            {
                aGpDatum = GPDatum.OSI;
            }
            else if (aGpDatum == GPDatum.OSI && !StaticSettings.IngUsePrefixLetter)
            {
                aGpDatum = GPDatum.NatGridIreland;
            }


            StaticSettings.Datum = aGpDatum;
            NotifyPropertyChanged("DisplayExample");

        }

        /// <summary>
        /// Setter order: store the item, cast its Index to GPDatum and pass it to SetDatum, notify
        /// the visibility flags and the example, then call SetPrecision so the precision combos are
        /// re-read from settings. A null value throws at value.Index.
        /// </summary>
        public ComboItem SelectedCoordinateCombo
        {
            get
            {
                return _selectedCoordinateCombo;
            }
            set
            {
                _selectedCoordinateCombo = value;
                SetDatum((GPDatum)value.Index);
                NotifyPropertyChanged("NationGridGreatBritainVisible");
                NotifyPropertyChanged("UtmVisible");
                NotifyPropertyChanged("LatitudeLongitudeVisible");
                NotifyPropertyChanged("NationGridIrelandVisible");
                NotifyPropertyChanged("Lambert93FranceVisible");
                NotifyPropertyChanged("DisplayExample");
                SetPrecision();
            }
        }


        public string ResetText
        {
            get
            {
                return "Reset will remove from this device all of your sync’d route data (GPX files) and local settings. It will not remove any of your map data. The system will then close down. When you restart, you will be asked for your email/password and then a sync will be performed against Melvatra Cloud to restore all of your sync’d data. If you have un-synced data that you wish to keep, please do a sync first.";
            }
        }
        public string ResetIconsText
        {
            get
            {
                return "This will reset the icons listed in the Icon Manager back to their original state. It will therefore delete any icons you have imported and re-instate any icons you have deleted or renamed.";
            }
        }
        public string ResetStylesText
        {
            get
            {
                return "This will reset all of the styles in the Waypoint Style Manager and the Line Style Manager back to their original state.";
            }
        }
        public string ResetGazeteerText
        {
            get
            {
                return "This will remove all offline Find Place data from your device. The next time you use Find you will be prompted to re-download the data.";
            }
        }

        /// <summary>
        /// Returns early if ResetCheck fails. It then syncs GPX data and both style sets, passing
        /// true, but not icons, which are the part this method resets. Next it calls the server's
        /// icon reset and finishes with ResetDelete, which shuts the application down.
        /// </summary>
        public async Task ResetIcons()
        {

            bool tGoAhead = await ResetCheck();

            if (!tGoAhead) { return; }

            await AzureCloud.SyncDbGPX();
            await AzureCloud.SyncWpStyles(true);
            await AzureCloud.SyncLineStyles(true);




            // The base is the FunctionsUrl web setting, or a built-in address when that setting is
            // null. The query adds the email and password, each escaped with Uri.EscapeDataString,
            // and a null value is sent as an empty string.
            string uri = (WebSettings.Instance.GetSettings("FunctionsUrl") ?? "https://omn-functions.example/") + "api/OMN2IconsReset?code=YOUR_FUNCTION_KEY&email=" + Uri.EscapeDataString(StaticSettings.Email ?? "") + "&password=" + Uri.EscapeDataString(StaticSettings.Password ?? "");

            // DownloadString runs synchronously and its response text is discarded. If it throws,
            // the exception propagates out of this task and ResetDelete is not reached.
            using (WebClient client = new WebClient())
            {
                client.Headers["User-Agent"] =
                    "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 6.0) " +
                    "(compatible; MSIE 6.0; Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
                client.DownloadString(uri);
            }

            await ResetDelete();
        }


        /// <summary>
        /// Mirrors ResetIcons. It syncs GPX data and icons but not the styles it resets, calls the
        /// style reset function, then ends in ResetDelete.
        /// </summary>
        public async Task ResetStyles()
        {

            bool tGoAhead = await ResetCheck();

            if (!tGoAhead) { return; }

            await AzureCloud.SyncDbGPX();
            await AzureCloud.SyncIcons(true);


            string uri = (WebSettings.Instance.GetSettings("FunctionsUrl") ?? "https://omn-functions.example/") + "api/OMN2StyleReset?code=YOUR_FUNCTION_KEY&email=" + Uri.EscapeDataString(StaticSettings.Email ?? "") + "&password=" + Uri.EscapeDataString(StaticSettings.Password ?? "");

            using (WebClient client = new WebClient())
            {
                client.Headers["User-Agent"] =
                    "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 6.0) " +
                    "(compatible; MSIE 6.0; Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
                client.DownloadString(uri);
            }

            await ResetDelete();
        }



        /// <summary>
        /// After ResetCheck passes, asks whether to sync first. Yes syncs GPX data, both style sets
        /// and icons, in that order; no goes straight to ResetDelete. Either answer ends with local
        /// data removed and a shutdown.
        /// </summary>
        public async Task Reset()
        {
            bool tGoAhead = await ResetCheck();

            if (!tGoAhead) { return; }


            if (await MessageBoxShared.ShowQuestionAsync("Do you wish to sync local data to Melvatra Cloud before resetting the local data?", "Sync before Reset?"))
            {
                await AzureCloud.SyncDbGPX();
                await AzureCloud.SyncWpStyles(true);
                await AzureCloud.SyncLineStyles(true);
                await AzureCloud.SyncIcons(true);

            }
            await ResetDelete();



        }

        /// <summary>
        /// Returns true only when the login step succeeds and, unless aIgnoreInternetCheck is set,
        /// the device reports connectivity. A UserId of 1 ends the check with false before any
        /// login is tried. For any other id, Login is awaited, and a false result also returns
        /// false.
        /// </summary>
        public async Task<bool> ResetCheck(bool aIgnoreInternetCheck = false)
        {

            bool tLogon = StaticSettings.UserId == 1;

            if (!tLogon) { tLogon = !(await AzureCloud.Login()); }

            if (tLogon)
            {
                return false;
            }

            if (!aIgnoreInternetCheck)
            {

                // When connectivity is missing, a message is shown before returning false. The
                // login path returns false here without a message of its own.
                if (!OMN2.Utils.CoreDeviceServices.Connectivity)
                {
                    await MessageBoxShared.ShowAsync("OMN requires an internet connection to reset.", "No Internet Connection.");

                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Deletes Settings.xml from the user data directory if it exists, sets
        /// StaticData.DontSaveSettings and deletes the local database. It then awaits the restart
        /// message and shuts down. Every reset path in this class ends here.
        /// </summary>
        public async Task ResetDelete(bool aIgnoreInternetCheck = false)
        {
            //Remove the Settings file.


            string tFileName = "Settings.xml";
            string tPath = System.IO.Path.Combine(StaticSettings.OMNDir, tFileName);

            if (System.IO.File.Exists(tPath))
            {
                System.IO.File.Delete(tPath);
            }

            // Raised before the database deletion and ApplicationHelpers.ShutDown, so the flag is
            // already true during shutdown.
            StaticData.DontSaveSettings = true;
            AzureCloud.DeleteDatabase();

            await MessageBoxShared.ShowAsync("OMN will now close down. Please re-start OMN.", "Restart required.");

            ApplicationHelpers.ShutDown();
        }

        /// <summary>
        /// Any index at or beyond the array length counts as visible, so a shorter stored array
        /// leaves the extra columns shown. Example: with Length 24, GetVis(25) returns true and
        /// does not touch the array.
        /// </summary>
        private bool GetVis(int i)
        {
            if (i >= StaticSettings.ColVisible.Length)
            {
                return true;
            }
            return StaticSettings.ColVisible[i];
        }

        /// <summary>
        /// Extends the array with true values up to index i before writing. Example: with Length
        /// 24, SetVis(25, false) appends 25 + 1 - 24 = 2 entries, giving Length 26 with index 24
        /// true and index 25 false. In that case a new array is assigned to
        /// StaticSettings.ColVisible. The data-entry window then reloads its columns.
        /// </summary>
        private void SetVis(int i, bool aValue)
        {
            if (i >= StaticSettings.ColVisible.Length)
            {
                StaticSettings.ColVisible = StaticSettings.ColVisible.Concat(Enumerable.Repeat(true, i + 1 - StaticSettings.ColVisible.Length)).ToArray();
            }
            StaticSettings.ColVisible[i] = aValue;
            CoreDEWindow.RefreshColumns();
        }

        /// <summary>
        /// Each column property maps to a fixed ColVisible index, from 0 for name through 25 for
        /// waypoint style. Changing a number here changes which column the checkbox controls.
        /// </summary>
        public bool DeName
        {
            get
            {
                return GetVis(0);
            }
            set
            {
                SetVis(0, value);
            }
        }

        public bool Dewgs84
        {
            get
            {
                return GetVis(1);
            }
            set
            {
                SetVis(1, value);
            }
        }
        public bool DeGridPosition
        {
            get
            {
                return GetVis(2);
            }
            set
            {
                SetVis(2, value);
            }
        }
        public bool DeDistance
        {
            get
            {
                return GetVis(3);
            }
            set
            {
                SetVis(3, value);
            }
        }
        public bool DeCumulativeDistance
        {
            get
            {
                return GetVis(4);
            }
            set
            {
                SetVis(4, value);
            }
        }
        public bool DeHiddenDistance
        {
            get
            {
                return GetVis(5);
            }
            set
            {
                SetVis(5, value);
            }
        }
        public bool DeCumulativeHiddenDistance
        {
            get
            {
                return GetVis(6);
            }
            set
            {
                SetVis(6, value);
            }
        }
        public bool DeBearing
        {
            get
            {
                return GetVis(7);
            }
            set
            {
                SetVis(7, value);
            }
        }
        public bool DeTime
        {
            get
            {
                return GetVis(8);
            }
            set
            {
                SetVis(8, value);
            }
        }
        public bool DeEleFormatted
        {
            get
            {
                return GetVis(9);
            }
            set
            {
                SetVis(9, value);
            }
        }
        public bool DeMinHeight
        {
            get
            {
                return GetVis(10);
            }
            set
            {
                SetVis(10, value);
            }
        }
        public bool DeMaxHeight
        {
            get
            {
                return GetVis(11);
            }
            set
            {
                SetVis(11, value);
            }
        }
        public bool DeAscent
        {
            get
            {
                return GetVis(12);
            }
            set
            {
                SetVis(12, value);
            }
        }
        public bool DeDescent
        {
            get
            {
                return GetVis(13);
            }
            set
            {
                SetVis(13, value);
            }
        }
        public bool DeTotalAscent
        {
            get
            {
                return GetVis(14);
            }
            set
            {
                SetVis(14, value);
            }
        }
        public bool DeTotalDescent
        {
            get
            {
                return GetVis(15);
            }
            set
            {
                SetVis(15, value);
            }
        }
        public bool DeEstimatedTime
        {
            get
            {
                return GetVis(16);
            }
            set
            {
                SetVis(16, value);
            }
        }
        public bool DeCumulativeEstimatedTime
        {
            get
            {
                return GetVis(17);
            }
            set
            {
                SetVis(17, value);
            }
        }

        public bool DeMagVar
        {
            get
            {
                return GetVis(18);
            }
            set
            {
                SetVis(18, value);
            }
        }

        public bool DeCmt
        {
            get
            {
                return GetVis(19);
            }
            set
            {
                SetVis(19, value);
            }
        }

        public bool DeDsc
        {
            get
            {
                return GetVis(20);
            }
            set
            {
                SetVis(20, value);
            }
        }

        public bool DeSrc
        {
            get
            {
                return GetVis(21);
            }
            set
            {
                SetVis(21, value);
            }
        }

        public bool DeSym
        {
            get
            {
                return GetVis(22);
            }
            set
            {
                SetVis(22, value);
            }
        }

        public bool DeType
        {
            get
            {
                return GetVis(23);
            }
            set
            {
                SetVis(23, value);
            }
        }

        /// <summary>
        /// Plain column visibility flags for indexes 24 (line style) and 25 (waypoint style), even
        /// though they share their names with the style types.
        /// </summary>
        public bool LineStyle
        {
            get
            {
                return GetVis(24);
            }
            set
            {
                SetVis(24, value);
            }
        }

        public bool WpStyle
        {
            get
            {
                return GetVis(25);
            }
            set
            {
                SetVis(25, value);
            }
        }


        /// <summary>
        /// Writes the flag, notifies it and sets ForceRepaint so the map redraws its markers.
        /// </summary>
        public bool MarkersShowOnlyOne
        {
            get
            {
                return StaticSettings.MarkersShowOnlyOne;
            }
            set
            {
                StaticSettings.MarkersShowOnlyOne = value;
                NotifyPropertyChanged("MarkersShowOnlyOne");
                StaticData.ForceRepaint = true;
            }
        }

        public double MarkersDistance
        {
            get
            {
                return StaticSettings.MarkersDistance;
            }
            set
            {
                StaticSettings.MarkersDistance = value;

                StaticData.ForceRepaint = true;
            }
        }




        /// <summary>
        /// True means Miles and false means Km. Reading it with any other unit, such as Metres,
        /// gives false. Both unit properties notify DistanceString and set ForceRepaint.
        /// </summary>
        public bool UnitsDistanceImperial
        {
            get
            {
                return StaticSettings.DistanceUnit == GDDistanceUnit.Miles;
            }
            set
            {
                StaticSettings.DistanceUnit = value ? GDDistanceUnit.Miles : GDDistanceUnit.Km;
                NotifyPropertyChanged("DistanceString");
                StaticData.ForceRepaint = true;
            }
        }

        /// <summary>
        /// Inverse of UnitsDistanceImperial for a second control: writing true selects Km and false
        /// selects Miles. With DistanceUnit set to Metres it reads true.
        /// </summary>
        public bool UnitsDistanceImperialInverted
        {
            get
            {
                return !(StaticSettings.DistanceUnit == GDDistanceUnit.Miles);
            }
            set
            {
                StaticSettings.DistanceUnit = !value ? GDDistanceUnit.Miles : GDDistanceUnit.Km;
                NotifyPropertyChanged("DistanceString");
                StaticData.ForceRepaint = true;
            }
        }

        public string DistanceString
        {
            get
            {
                return DisplayStrings.DistanceString();
            }
        }




        public bool ScaleDataOnMap
        {
            get
            {
                return StaticSettings.ScaleDataOnMap;
            }
            set
            {
                StaticSettings.ScaleDataOnMap = value;
                StaticData.ForceRepaint = true;
            }
        }




        public string AboutText
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                var tOmnOrX = "OMNX";
                var tVersion = "";


                sb.AppendLine(tOmnOrX);


                sb.AppendLine();
                sb.AppendLine($"Version : {tVersion}");
                sb.AppendLine();
                sb.AppendLine($"Melvatra Technology Ltd.");
                sb.AppendLine($"©Melvatra Technology Ltd 2005 - {DateTime.Now.Year}. All rights reserved.");




                return sb.ToString();
            }
        }

        private void ExecuteAboutLink()
        {
            Process.Start("http://www.omn-maps.example");
        }

        /// <summary>
        /// Forwards to EstimatedTimeViewModel, so the profile list and the selection are those held
        /// there, not copies made by this view model.
        /// </summary>
        public ObservableCollection<EstimatedTime> EstimatedTimeCombo
        {
            get
            {
                return EstimatedTimeViewModel.EstimatedTimes;
            }
            set
            {
                EstimatedTimeViewModel.EstimatedTimes = value;
            }
        }

        /// <summary>
        /// Storing a new selection re-notifies the speed, ascent and descent properties so their
        /// fields show the new profile's values.
        /// </summary>
        public EstimatedTime SelectedEstimatedTimeProfile
        {
            get
            {
                return EstimatedTimeViewModel.SelectedEstimatedTimeProfile;
            }
            set
            {
                EstimatedTimeViewModel.SelectedEstimatedTimeProfile = value;
                UpdateEstimatedTimeUI();
            }
        }


        /// <summary>
        /// Raises changes for the profile list, the selection and its three values. It is called
        /// after any change to the profile list or the selected profile.
        /// </summary>
        private void UpdateEstimatedTimeUI()
        {
            NotifyPropertyChanged("EstimatedTimes");
            NotifyPropertyChanged("EstimatedTimesCombo");
            NotifyPropertyChanged("SelectedEstimatedTimeProfile");
            NotifyPropertyChanged("EstimatedTimeSpeed");
            NotifyPropertyChanged("EstimatedTimeAscent");
            NotifyPropertyChanged("EstimatedTimeDescent");
        }

        /// <summary>
        /// Deletes the selected profile through EstimatedTimeViewModel, then refreshes the profile
        /// UI. It returns a Task, unlike the command handlers, which are async void.
        /// </summary>
        public async Task ExecuteEstimatedTimeDeleteProfile()
        {
            await EstimatedTimeViewModel.DeleteEsimatedTimeProfile();
            UpdateEstimatedTimeUI();
        }

        /// <summary>
        /// async void so it can serve as the command's parameterless action. The UI refresh runs
        /// only after the new profile has been awaited.
        /// </summary>
        private async void ExecuteEstimatedTimeNewPofile()
        {
            await EstimatedTimeViewModel.NewEstimatedTimeProfile();
            UpdateEstimatedTimeUI();
        }

        /// <summary>
        /// Returns 0 when no profile is selected, and ignores writes in that case. Otherwise the
        /// setter updates the profile and calls GPXManager.ResetAllStats so statistics are reset
        /// under the new rate.
        /// </summary>
        public double EstimatedTimeSpeed
        {
            get
            {
                if (EstimatedTimeViewModel.SelectedEstimatedTimeProfile != null)
                {
                    return EstimatedTimeViewModel.SelectedEstimatedTimeProfile.Speed;
                }

                return 0;
            }
            set
            {
                if (EstimatedTimeViewModel.SelectedEstimatedTimeProfile == null)
                    return;
                EstimatedTimeViewModel.SelectedEstimatedTimeProfile.Speed = value;
                GPXManager.ResetAllStats();
            }
        }

        /// <summary>
        /// Km and Metres both give "Kmh"; every other distance unit, including Miles, gives "Mih".
        /// </summary>
        public string EstimatedTimeSpeedUnit
        {
            get
            {
                var lSpeedUnit = StaticSettings.DistanceUnit;

                switch (lSpeedUnit)
                {
                    case GDDistanceUnit.Km:
                    case GDDistanceUnit.Metres:
                        {
                            return "Kmh";
                        }
                    default:
                        return "Mih";
                }
            }
        }


        /// <summary>
        /// Same rules as EstimatedTimeSpeed, applied to the ascent value of the selected profile,
        /// including the statistics reset after a write.
        /// </summary>
        public double EstimatedTimeAscent
        {
            get
            {
                if (EstimatedTimeViewModel.SelectedEstimatedTimeProfile != null)
                {
                    return EstimatedTimeViewModel.SelectedEstimatedTimeProfile.Ascent;
                }

                return 0;
            }
            set
            {
                if (EstimatedTimeViewModel.SelectedEstimatedTimeProfile == null)
                    return;
                EstimatedTimeViewModel.SelectedEstimatedTimeProfile.Ascent = value;
                GPXManager.ResetAllStats();
            }
        }


        /// <summary>
        /// Same rules again, for the selected profile's descent value.
        /// </summary>
        public double EstimatedTimeDescent
        {
            get
            {
                if (EstimatedTimeViewModel.SelectedEstimatedTimeProfile != null)
                {
                    return EstimatedTimeViewModel.SelectedEstimatedTimeProfile.Descent;
                }

                return 0;
            }
            set
            {
                if (EstimatedTimeViewModel.SelectedEstimatedTimeProfile == null)
                    return;
                EstimatedTimeViewModel.SelectedEstimatedTimeProfile.Descent = value;
                GPXManager.ResetAllStats();
            }
        }


        /// <summary>
        /// Feet gives "Feet", and every other height unit gives "Metres".
        /// </summary>
        public string EstimatedTimeAltitudeUnit
        {
            get
            {

                var lGPHeightUnit = StaticSettings.HeightUnit;

                if (lGPHeightUnit == GPHeightUnit.Feet)
                {
                    return "Feet";
                }

                return "Metres";
            }
        }

        /// <summary>
        /// Logs in first if needed, syncs estimated-time profiles with the cloud, then refreshes
        /// the profile UI so the synced list and selection appear.
        /// </summary>
        private async void ExecuteEstimatedTimeSyncPofiles()
        {
            await CALROREX.Azure.AzureCloud.LoginIfNotLoggedIn();
            await CALROREX.Azure.AzureCloud.SyncDbEstimatedTime();
            UpdateEstimatedTimeUI();
        }

        /// <summary>
        /// Awaits the restart message before the offline Find catalogs are deleted. It ends through
        /// NSApplication.Terminate rather than through ResetDelete.
        /// </summary>
        public async Task ResetGazetteers()
        {
            await MessageBoxShared.ShowAsync("OMN will now delete your offline Find files and close down. Please then re-start OMN.", "Restart required.");
            Gazetteer.DeleteGazetteercatalogs();
            AppKit.NSApplication.SharedApplication.Terminate(AppKit.NSApplication.SharedApplication);
        }

        /// <summary>
        /// Runs a full background sync, then refreshes the core windows so the synced data is
        /// shown.
        /// </summary>
        public async Task SubsSync()
        {
            await AzureCloud.FullSyncBackgroundTask();
            CoreWindowRefresh.Refresh();
        }



        /// <summary>
        /// Asks for a password and verifies it by logging in with the stored email. On success it
        /// stores and saves the password, confirms, and returns early. Empty input or a failed
        /// login falls through to the failure message.
        /// </summary>
        public async Task EnterPassword()
        {


            string tNewPassword = await MessageBoxShared.ShowInputAsync("Please enter your password","Enter your password","");

            if (!String.IsNullOrEmpty(tNewPassword))
            {
                var tPasswordUpdatedOk = await AzureCloud.Login(new OMN2.Models.Credential() { Email = StaticSettings.Email, Password = tNewPassword });

                if (tPasswordUpdatedOk)
                {

                    StaticSettings.Password = tNewPassword;
                    StaticSettings.Save();

                    await MessageBoxShared.ShowAsync("Password update was successful.", "Password Updated");

                    return;

                }


            }

            await MessageBoxShared.ShowAsync("Password update failed. Please try again. To reset your password, please visit www.omn-maps.example", "Password Update Failed");



        }


    }
}
