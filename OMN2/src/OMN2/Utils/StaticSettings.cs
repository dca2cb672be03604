/*
 * Exposes the program's saved settings as properties that read and write fields of one
 * StaticSettingsXML object, which Initialize loads from the config folder and Save writes back.
 * Initialize must run first: it sets OMNDir, loads the object, picks a working packages folder,
 * repairs missing map centre points and creates the gazetteer folder. Most accessors use the
 * loaded object with no null check. Colour setters split a Color into four stored bytes and
 * trigger a repaint, while the account email, password and user id are kept encrypted and
 * decrypted on each read. The instance setters for local and cloud file management raise change
 * notifications and keep at least one of the two modes switched on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OMN2.CoreWindows;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2.Models;
using OMN2.ViewModels;
using OMN2Core.Utils;
using BRATAVIA.Shared.ViewModels;
using BRATAVIA.Shared.Utils;

namespace OMN2.Utils
{
    /// <summary>
    /// Almost all state is static, so every instance sees the same loaded settings; the few
    /// instance properties exist so that changes can be announced through SetProperty.
    /// </summary>
    public class StaticSettings : BaseViewModel
    {
        /// <summary>
        /// Null until Initialize assigns it. Email, Password, UserId, the members built on them and
        /// the PackagesFolder getter tolerate that. Most other accessors dereference it directly
        /// and so need Initialize to have run.
        /// </summary>
        private static StaticSettingsXML _staticSettingsXml;

        public static MainWindowParameters MainWindowLogs
        {
            get => _staticSettingsXml.MainWindowLogs;
            set => _staticSettingsXml.MainWindowLogs = value;
        }

        /// <summary>
        /// Backing field for the derived LocalAndCloudFileManagement value; it is overwritten from
        /// the stored flags on every read and set.
        /// </summary>
        private bool _localAndCloudFileManagement;
        
        /// <summary>
        /// Writes the estimated-time data first, then the settings object into OMNDir. Both OMNDir
        /// and the settings object are filled by Initialize, so call this only after it has run.
        /// </summary>
        public static void Save()
        {
            EstimatedTimeViewModel.Save();
            StaticSettingsXMLHelper.Save(OMNDir, _staticSettingsXml);
        }
        /// <summary>
        /// Unlike the static LocalFileManagementStatic, this setter notifies and enforces the rule
        /// that local and cloud cannot both be off.
        /// </summary>
        public bool LocalFileManagement
        {
            get => _staticSettingsXml.LocalFileManagement;
            set
            {
                // The XML field itself is passed by ref, so SetProperty updates the stored setting
                // and raises the notification in one step.
                SetProperty(ref _staticSettingsXml.LocalFileManagement, value, nameof(LocalFileManagement));
                // Example: local on and cloud off, then local is set false. Both are now off, so
                // cloud is set true; its setter sees cloud on and does not bounce back here. The
                // result is cloud only.
                if (!LocalFileManagement && !CloudFileManagement)
                    CloudFileManagement = true;

                // The true assigned here is ignored. Both derived setters recompute from the
                // stored flags, so these two lines only refresh their values and notifications
                // after the change above.
                LocalAndCloudFileManagement = true;
                LocalXorCloudFileManagement = true;
            }
        }

        /// <summary>
        /// Mirror of LocalFileManagement: switching cloud off while local is off switches local
        /// back on, so these instance setters never leave both modes disabled.
        /// </summary>
        public bool CloudFileManagement
        {
            get => _staticSettingsXml.CloudFileManagement; 
            set 
            { 
                SetProperty(ref _staticSettingsXml.CloudFileManagement, value, nameof(CloudFileManagement));
                if (!LocalFileManagement && !CloudFileManagement)
                    LocalFileManagement = true;

                LocalAndCloudFileManagement = true;
                LocalXorCloudFileManagement = true;
            }
        }

        /// <summary>
        /// True only for local on and cloud off. With both on, JustLocal and JustCloud are both
        /// false and LocalAndCloudFileManagement is true.
        /// </summary>
        public static bool JustLocalFileManagement => _staticSettingsXml.LocalFileManagement && !_staticSettingsXml.CloudFileManagement;

        public static bool JustCloudFileManagement => _staticSettingsXml.CloudFileManagement && !_staticSettingsXml.LocalFileManagement;

        /// <summary>
        /// Derived flag that is true only when both modes are on; it reads the stored flags, never
        /// its backing field.
        /// </summary>
        public bool LocalAndCloudFileManagement
        {
            get
            {
                _localAndCloudFileManagement = _staticSettingsXml.CloudFileManagement && _staticSettingsXml.LocalFileManagement;
                return _localAndCloudFileManagement;
            }

            set
            {
                // The incoming value is discarded and SetProperty receives the AND of the two
                // stored flags, so assigning this property cannot change any setting.
                SetProperty(ref _localAndCloudFileManagement, _staticSettingsXml.CloudFileManagement && _staticSettingsXml.LocalFileManagement, nameof(LocalAndCloudFileManagement));
            }
        }

        private bool _localXorCloudFileManagement;
      
        /// <summary>
        /// Exclusive or of the two modes: local on and cloud off gives true, both on gives false,
        /// both off gives false.
        /// </summary>
        public bool LocalXorCloudFileManagement
        {
            get
            {
                _localXorCloudFileManagement = _staticSettingsXml.CloudFileManagement ^ _staticSettingsXml.LocalFileManagement;
                return _localXorCloudFileManagement;
                
            }

            set
            {
                // As with LocalAndCloudFileManagement, the assigned value is discarded and
                // replaced by the recomputed XOR, so this only refreshes the notification.
                SetProperty(ref _localXorCloudFileManagement, _staticSettingsXml.CloudFileManagement ^ _staticSettingsXml.LocalFileManagement, nameof(LocalXorCloudFileManagement));
            }
        }

        /// <summary>
        /// Plain pass-through: unlike the colour setters, changing one of these Use flags requests
        /// no repaint.
        /// </summary>
        public static bool PrimaryHoverUse
        {
            get => _staticSettingsXml.PrimaryHoverUse;
            set => _staticSettingsXml.PrimaryHoverUse = value;
        }

        public static bool SelectedUse
        {
            get => _staticSettingsXml.SelectedUse;
            set => _staticSettingsXml.SelectedUse = value;
        }

        public static bool SecondaryHoverUse
        {
            get => _staticSettingsXml.SecondaryHoverUse;
            set => _staticSettingsXml.SecondaryHoverUse = value;
        }

        public static bool EditUse
        {
            get => _staticSettingsXml.EditUse;
            set => _staticSettingsXml.EditUse = value;
        }

        /// <summary>
        /// The getter rebuilds a Color in ARGB order from four stored bytes on each read. The
        /// setter stores the channels separately, then repaints through Refresh. Example:
        /// Color.FromArgb(128, 255, 0, 0) is stored as alpha 128, red 255, green 0, blue 0.
        /// </summary>
        public static Color PrimaryHoverColor
        {
            get => Color.FromArgb(_staticSettingsXml.PrimaryHoverAlpha, _staticSettingsXml.PrimaryHoverRed, _staticSettingsXml.PrimaryHoverGreen, _staticSettingsXml.PrimaryHoverBlue);
            set
            {
                _staticSettingsXml.PrimaryHoverAlpha = value.A;
                _staticSettingsXml.PrimaryHoverRed = value.R;
                _staticSettingsXml.PrimaryHoverGreen = value.G;
                _staticSettingsXml.PrimaryHoverBlue = value.B;
                Refresh();
            }
        }

        /// <summary>
        /// Read-only views of the stored channels; to change one, assign the whole
        /// PrimaryHoverColor.
        /// </summary>
        public static byte PrimaryHoverColorA => _staticSettingsXml.PrimaryHoverAlpha;
        public static byte PrimaryHoverColorR => _staticSettingsXml.PrimaryHoverRed;
        public static byte PrimaryHoverColorG => _staticSettingsXml.PrimaryHoverGreen;
        public static byte PrimaryHoverColorB => _staticSettingsXml.PrimaryHoverBlue;

        /// <summary>
        /// Same per-channel storage and repaint as PrimaryHoverColor, with its own four stored
        /// bytes.
        /// </summary>
        public static Color SelectedColor
        {
            get => Color.FromArgb(_staticSettingsXml.SelectedAlpha, _staticSettingsXml.SelectedRed, _staticSettingsXml.SelectedGreen, _staticSettingsXml.SelectedBlue);
            set
            {
                _staticSettingsXml.SelectedAlpha = value.A;
                _staticSettingsXml.SelectedRed = value.R;
                _staticSettingsXml.SelectedGreen = value.G;
                _staticSettingsXml.SelectedBlue = value.B;
                Refresh();
            }
        }

        public static byte SelectedColorA => _staticSettingsXml.SelectedAlpha;
        public static byte SelectedColorR => _staticSettingsXml.SelectedRed;
        public static byte SelectedColorG => _staticSettingsXml.SelectedGreen;
        public static byte SelectedColorB => _staticSettingsXml.SelectedBlue;

        /// <summary>
        /// Same per-channel storage and repaint as PrimaryHoverColor.
        /// </summary>
        public static Color SecondaryHoverColor
        {
            get => Color.FromArgb(
              _staticSettingsXml.SecondaryHoverAlpha, _staticSettingsXml.SecondaryHoverRed,
              _staticSettingsXml.SecondaryHoverGreen,
              _staticSettingsXml.SecondaryHoverBlue
            );
            set
            {
                _staticSettingsXml.SecondaryHoverAlpha = value.A;
                _staticSettingsXml.SecondaryHoverRed = value.R;
                _staticSettingsXml.SecondaryHoverGreen = value.G;
                _staticSettingsXml.SecondaryHoverBlue = value.B;
                Refresh();
            }
        }

        public static byte SecondaryHoverColorA => _staticSettingsXml.SecondaryHoverAlpha;
        public static byte SecondaryHoverColorR => _staticSettingsXml.SecondaryHoverRed;
        public static byte SecondaryHoverColorG => _staticSettingsXml.SecondaryHoverGreen;
        public static byte SecondaryHoverColorB => _staticSettingsXml.SecondaryHoverBlue;

        /// <summary>
        /// Stored like the hover colours and repaints on set, but has no single-channel accessors.
        /// </summary>
        public static Color GpsIconC
        {
            get => Color.FromArgb(_staticSettingsXml.GpsIconCAlpha, _staticSettingsXml.GpsIconCRed, _staticSettingsXml.GpsIconCGreen, _staticSettingsXml.GpsIconCBlue);
            set
            {
                _staticSettingsXml.GpsIconCAlpha = value.A;
                _staticSettingsXml.GpsIconCRed = value.R;
                _staticSettingsXml.GpsIconCGreen = value.G;
                _staticSettingsXml.GpsIconCBlue = value.B;
                Refresh();
            }
        }

        /// <summary>
        /// Same layout as GpsIconC; the matching thickness is kept separately in GpsIconRThickness.
        /// </summary>
        public static Color GpsIconR
        {
            get => Color.FromArgb(_staticSettingsXml.GpsIconRAlpha, _staticSettingsXml.GpsIconRRed, _staticSettingsXml.GpsIconRGreen, _staticSettingsXml.GpsIconRBlue);
            set
            {
                _staticSettingsXml.GpsIconRAlpha = value.A;
                _staticSettingsXml.GpsIconRRed = value.R;
                _staticSettingsXml.GpsIconRGreen = value.G;
                _staticSettingsXml.GpsIconRBlue = value.B;
                Refresh();
            }
        }

        /// <summary>
        /// Stored and repainted like the other colours; it has no single-channel accessors.
        /// </summary>
        public static Color EditColor
        {
            get => Color.FromArgb(_staticSettingsXml.EditAlpha, _staticSettingsXml.EditRed, _staticSettingsXml.EditGreen,
            _staticSettingsXml.EditBlue);
            set
            {
                _staticSettingsXml.EditAlpha = value.A;
                _staticSettingsXml.EditRed = value.R;
                _staticSettingsXml.EditGreen = value.G;
                _staticSettingsXml.EditBlue = value.B;
                Refresh();
            }
        }

        /// <summary>
        /// Asks the core window to refresh and sets StaticData.ForceRepaint, so code that checks
        /// that flag knows the display must be redrawn.
        /// </summary>
        private static void Refresh()
        {
            CoreDEWindow.Refresh();
            StaticData.ForceRepaint = true;
        }

        /// <summary>
        /// Static alternatives that write the flags directly. They raise no notification and do not
        /// keep one mode on, so both can end up false, and the derived instance flags are not
        /// refreshed.
        /// </summary>
        public static bool LocalFileManagementStatic
        {
            get => _staticSettingsXml.LocalFileManagement;
            set => _staticSettingsXml.LocalFileManagement = value;
        }

        public static bool CloudFileManagementStatic
        {
            get => _staticSettingsXml.CloudFileManagement;
            set => _staticSettingsXml.CloudFileManagement = value;
        }

        /// <summary>
        /// Only Miles counts as imperial, so any other stored unit reads false. Setting true stores
        /// Miles and setting false stores Km.
        /// </summary>
        public static bool UnitsDistanceImperial
        {
            get => _staticSettingsXml.DistanceUnit == GDDistanceUnit.Miles;
            set => _staticSettingsXml.DistanceUnit = value ? GDDistanceUnit.Miles : GDDistanceUnit.Km;
        }

        /// <summary>
        /// Negation of UnitsDistanceImperial: it reads true for any unit other than Miles. Setting
        /// true stores Km and setting false stores Miles.
        /// </summary>
        public static bool UnitsDistanceImperialInverted
        {
            get => !(_staticSettingsXml.DistanceUnit == GDDistanceUnit.Miles);
            set => _staticSettingsXml.DistanceUnit = !value ? GDDistanceUnit.Miles : GDDistanceUnit.Km;
        }

        /// <summary>
        /// Only Feet counts as imperial. Setting true stores Feet and setting false stores Metres.
        /// </summary>
        public static bool UnitsHeightImperial
        {
            get => _staticSettingsXml.HeightUnit == GPHeightUnit.Feet;
            set => _staticSettingsXml.HeightUnit = value ? GPHeightUnit.Feet : GPHeightUnit.Metres;
        }

        /// <summary>
        /// Negation of UnitsHeightImperial: setting true stores Metres and setting false stores
        /// Feet.
        /// </summary>
        public static bool UnitsHeightImperialInverted
        {
            get => !(_staticSettingsXml.HeightUnit == GPHeightUnit.Feet);
            set => _staticSettingsXml.HeightUnit = !value ? GPHeightUnit.Feet : GPHeightUnit.Metres;
        }

        public static string SupportedOrientation
        {
            get => _staticSettingsXml.SupportedOrientation;
            set => _staticSettingsXml.SupportedOrientation = value;
        }

        public static int StandardStatsBarRows
        {
            get => _staticSettingsXml.StandardStatsBarRows;
            set => _staticSettingsXml.StandardStatsBarRows = value;
        }

        public static int ExtendedStatsBarRows
        {
            get => _staticSettingsXml.ExtendedStatsBarRows;
            set => _staticSettingsXml.ExtendedStatsBarRows = value;
        }

        public static string GpsIcon
        {
            get => _staticSettingsXml.GpsIcon;
            set => _staticSettingsXml.GpsIcon = value;
        }

        public static int GpsIconSize
        {
            get => _staticSettingsXml.GpsIconSize;
            set => _staticSettingsXml.GpsIconSize = value;
        }

        public static bool GpsUseIcon
        {
            get => _staticSettingsXml.GpsUseIcon;
            set => _staticSettingsXml.GpsUseIcon = value;
        }

        public static string SelectedEstimatedTimeProfile
        {
            get => _staticSettingsXml.SelectedEstimatedTimeProfile;
            set => _staticSettingsXml.SelectedEstimatedTimeProfile = value;
        }

        public static int GpsIconRThickness
        {
            get => _staticSettingsXml.GpsIconRThickness;
            set => _staticSettingsXml.GpsIconRThickness = value;
        }

        public static int GpsMetres
        {
            get => _staticSettingsXml.GpsMetres;
            set => _staticSettingsXml.GpsMetres = value;
        }

        public static int GpsSeconds
        {
            get => _staticSettingsXml.GpsSeconds;
            set => _staticSettingsXml.GpsSeconds = value;
        }

        public static string GpsBaseFolder
        {
            get => _staticSettingsXml.GpsBaseFolder;
            set => _staticSettingsXml.GpsBaseFolder = value;
        }

        /// <summary>
        /// The getter builds a new Credential from the decrypted Email and Password each time, so
        /// changing the returned object leaves the settings alone. The setter goes through the
        /// encrypting Email and Password setters, which drop the write before Initialize. The value
        /// must not be null.
        /// </summary>
        public static Credential Credentials
        {
            get => new Credential(Email, Password);
            set
            {
                Email = value.Email;
                Password = value.Password;
            }
        }

        public static bool ForceSync
        {
            get => _staticSettingsXml.ForceSync;
            set => _staticSettingsXml.ForceSync = value;
        }

        public static double ForegroundColourWhiteBrightnessThreshold
        {
            get => _staticSettingsXml.ForegroundColourWhiteBrightnessThreshold;
            set => _staticSettingsXml.ForegroundColourWhiteBrightnessThreshold = value;
        }

        public static double ForegroundColourWhiteTransparencyThreshold
        {
            get => _staticSettingsXml.ForegroundColourWhiteTransparencyThreshold;
            set => _staticSettingsXml.ForegroundColourWhiteTransparencyThreshold = value;
        }

        public static double MinZoomFactor
        {
            get => _staticSettingsXml.MinZoomFactor;
            set => _staticSettingsXml.MinZoomFactor = value;
        }

        public static bool ScaleDataOnMap
        {
            get => _staticSettingsXml.ScaleDataOnMap;
            set => _staticSettingsXml.ScaleDataOnMap = value;
        }

        public static string DefaultWpIcon
        {
            get => _staticSettingsXml.DefaultWpIcon;
            set => _staticSettingsXml.DefaultWpIcon = value;
        }

        public static string DefaultRtIcon
        {
            get => _staticSettingsXml.DefaultRtIcon;
            set => _staticSettingsXml.DefaultRtIcon = value;
        }

        public static string DefaultTkIcon
        {
            get => _staticSettingsXml.DefaultTkIcon;
            set => _staticSettingsXml.DefaultTkIcon = value;
        }

        /// <summary>
        /// Stored encrypted. The getter returns "" when the settings are not loaded or hold no
        /// email, and otherwise decrypts on every read. The setter encrypts, and silently drops the
        /// value if Initialize has not run.
        /// </summary>
        public static string Email
        {
            get
            {
                if (_staticSettingsXml?.Email == null)
                {
                    return "";
                }
                return Encryption.Decrypt(_staticSettingsXml.Email);
            }

            set
            {
                if (_staticSettingsXml == null) return;
                _staticSettingsXml.Email = Encryption.Encrypt(value);
            }
        }
        
        /// <summary>
        /// Same scheme as Email: encrypted at rest, "" when absent, and writes dropped before
        /// Initialize.
        /// </summary>
        public static string Password
        {
            get
            {
                if (_staticSettingsXml?.Password == null)
                {
                    return "";
                }
                return Encryption.Decrypt(_staticSettingsXml.Password);
            }

            set
            {
                if (_staticSettingsXml == null) return;
                _staticSettingsXml.Password = Encryption.Encrypt(value);
            }
        }

        /// <summary>
        /// Kept as an encrypted decimal string in Token2, with -1 meaning no id is stored or the
        /// settings are not loaded. A read decrypts, then parses with the invariant culture.
        /// Example: setting 42 stores Encrypt("42"), and reading decrypts "42" back to 42.
        /// </summary>
        public static long UserId
        {
            get
            {
                if (_staticSettingsXml?.Token2 == null)
                {
                    return -1;
                }
                return System.Convert.ToInt32(Encryption.Decrypt(_staticSettingsXml.Token2), 
                    System.Globalization.CultureInfo.InvariantCulture);
            }

            set
            {
                if (_staticSettingsXml == null) return;
                _staticSettingsXml.Token2 =
                    Encryption.Encrypt(value.ToString());
            }
        }

        /// <summary>
        /// Only ids above 0 count, so both the -1 returned for a missing id and a stored 0 read as
        /// logged out.
        /// </summary>
        public static bool IsLoggedIn => UserId > 0;

        public static bool GoodSync
        {
            get => _staticSettingsXml.GoodSync;
            set => _staticSettingsXml.GoodSync = value;
        }

        /// <summary>
        /// Also switches StaticData.AutoSaveTimer on or off, so that timer must exist before this
        /// setter is used.
        /// </summary>
        public static bool AutoSave
        {
            get => _staticSettingsXml.AutoSave;
            set
            {
                _staticSettingsXml.AutoSave = value;
                StaticData.AutoSaveTimer.Enabled = value;
            }
        }

        public static int DbVersion
        {
            get => _staticSettingsXml.DbVersion;
            set => _staticSettingsXml.DbVersion = value;
        }

        public static bool LocalNetworkUsePkgs
        {
            get => _staticSettingsXml.LocalNetworkUsePkgs;
            set => _staticSettingsXml.LocalNetworkUsePkgs = value;
        }

        public static string LocalNetworkPkgsDir
        {
            get => _staticSettingsXml.LocalNetworkPkgsDir;
            set => _staticSettingsXml.LocalNetworkPkgsDir = value;
        }

        public static bool LocalNetworkSaveToPkgsDir
        {
            get => _staticSettingsXml.LocalNetworkSaveToPkgsDir;
            set => _staticSettingsXml.LocalNetworkSaveToPkgsDir = value;
        }

        /// <summary>
        /// The getter returns null before Initialize, but the setter does not guard and needs the
        /// settings loaded.
        /// </summary>
        public static string PackagesFolder
        {
            get => _staticSettingsXml?.PackagesFolder;
            set => _staticSettingsXml.PackagesFolder = value;
        }

        /// <summary>
        /// Initialize replaces a missing point, or one whose _MapTypeZoomID is below 1, with a
        /// default, so both are set once loading completes.
        /// </summary>
        public static PixelPoint LeftMapCenterPoint => _staticSettingsXml.LeftMapCenterPoint;

        public static PixelPoint RightMapCenterPoint => _staticSettingsXml.RightMapCenterPoint;

        /// <summary>
        /// Stored zooms below 0.05, including a 0 left by a missing value, read back as 1. For
        /// example, stored 0.02 reads 1 and stored 0.05 reads 0.05. The setter stores any value
        /// unchanged.
        /// </summary>
        public static double Zoom 
        { 
            get 
            {  
                if (_staticSettingsXml.Zoom < .05)
                {
                    return 1;
                }

                return _staticSettingsXml.Zoom;
            } 
            
            set => _staticSettingsXml.Zoom = value; 
        }
		
		public static bool GPXOMN1StripExtension
        {
            get => _staticSettingsXml.GPXOMN1StripExtension;
            set => _staticSettingsXml.GPXOMN1StripExtension = value;
        }

        public static bool StreamingEnabled
        {
            get => _staticSettingsXml.StreamingEnabled;
            set => _staticSettingsXml.StreamingEnabled = value;
        }

        public static bool StreamingOnWiFiOnly
        {
            get => _staticSettingsXml.StreamingOnWiFiOnly;
            set => _staticSettingsXml.StreamingOnWiFiOnly = value;
        }

        public static bool GridLines
        {
            get => _staticSettingsXml.GridLines;
            set => _staticSettingsXml.GridLines = value;
        }

        public static bool GridNumbers
        {
            get => _staticSettingsXml.GridNumbers;
            set => _staticSettingsXml.GridNumbers = value;
        }

        public static bool WinDeOsx
        {
            get => _staticSettingsXml.WinDeOsx;
            set => _staticSettingsXml.WinDeOsx = value;
        }

        public static bool WinGmOsx
        {
            get => _staticSettingsXml.WinGmOsx;
            set => _staticSettingsXml.WinGmOsx = value;
        }

        public static bool WinFindOsx
        {
            get => _staticSettingsXml.WinFindOsx;
            set => _staticSettingsXml.WinFindOsx = value;
        }

        public static bool WinMyMapsOsx
        {
            get => _staticSettingsXml.WinMyMapsOsx;
            set => _staticSettingsXml.WinMyMapsOsx = value;
        }

        public static bool WinPrintOsx
        {
            get => _staticSettingsXml.WinPrintOsx;
            set => _staticSettingsXml.WinPrintOsx = value;
        }

        public static bool WinSettingsOsx
        {
            get => _staticSettingsXml.WinSettingsOsx;
            set => _staticSettingsXml.WinSettingsOsx = value;
        }

        public static bool WinStylesLinesOsx
        {
            get => _staticSettingsXml.WinStylesLinesOsx;
            set => _staticSettingsXml.WinStylesLinesOsx = value;
        }

        public static bool WinStylesWpOsx
        {
            get => _staticSettingsXml.WinStylesWpOsx;
            set => _staticSettingsXml.WinStylesWpOsx = value;
        }

        public static bool WinIconManagerOsx
        {
            get => _staticSettingsXml.WinIconManagerOsx;
            set => _staticSettingsXml.WinIconManagerOsx = value;
        }

        public static bool WinEditOsx
        {
            get => _staticSettingsXml.WinEditOsx;
            set => _staticSettingsXml.WinEditOsx = value;
        }

        public static bool GrabHandle
        {
            get => _staticSettingsXml.GrabHandle;
            set => _staticSettingsXml.GrabHandle = value;
        }

        public static bool GrabHandleOffSetX
        {
            get => _staticSettingsXml.GrabHandleOffSetX;
            set => _staticSettingsXml.GrabHandleOffSetX = value;
        }

        public static bool GrabHandleOffSetY
        {
            get => _staticSettingsXml.GrabHandleOffSetY;
            set => _staticSettingsXml.GrabHandleOffSetY = value;
        }

        public static string DefaultWpIconStyle
        {
            get => _staticSettingsXml.DefaultWpIconStyle;
            set => _staticSettingsXml.DefaultWpIconStyle = value;
        }

        public static string DefaultRtPtIconStyle
        {
            get => _staticSettingsXml.DefaultRtPtIconStyle;
            set => _staticSettingsXml.DefaultRtPtIconStyle = value;
        }

        public static string DefaultRtLineStyle
        {
            get => _staticSettingsXml.DefaultRtLineStyle;
            set => _staticSettingsXml.DefaultRtLineStyle = value;
        }

        public static string DefaultTkIconStyle
        {
            get => _staticSettingsXml.DefaultTkIconStyle;
            set => _staticSettingsXml.DefaultTkIconStyle = value;
        }

        public static string DefaultTkLineStyle
        {
            get => _staticSettingsXml.DefaultTkLineStyle;
            set => _staticSettingsXml.DefaultTkLineStyle = value;
        }

        public static bool AddAccuracyToTrackPointComment
        {
            get => _staticSettingsXml.AddAccuracyToTrackPointComment;
            set => _staticSettingsXml.AddAccuracyToTrackPointComment = value;
        }

        /// <summary>
        /// Sets ForceRepaint only, without the window refresh that the colour setters perform
        /// through Refresh.
        /// </summary>
        public static bool ProtectedEdit
        {
            get => _staticSettingsXml.ProtectedEdit;
            set
            {
                _staticSettingsXml.ProtectedEdit = value;
                StaticData.ForceRepaint = true;
            }
        }

        public static bool GrabHandleEditOnly
        {
            get => _staticSettingsXml.GrabHandleEditOnly;
            set => _staticSettingsXml.GrabHandleEditOnly = value;
        }

        /// <summary>
        /// Generated on first read when empty and written into the settings. Later reads return the
        /// same value, and the next Save writes it out.
        /// </summary>
        public static string GUID
        {
            get
            {
                if (string.IsNullOrEmpty(_staticSettingsXml.GUID))
                {
                    _staticSettingsXml.GUID = System.Guid.NewGuid().ToString();
                }

                return _staticSettingsXml.GUID;
            }
            set => _staticSettingsXml.GUID = value;
        }

        /// <summary>
        /// Checks run in order and the first match wins. Map type 18 streams whatever the settings;
        /// otherwise streaming must be enabled. Example: streaming enabled, WiFi-only off, no WiFi
        /// and a cellular link skips the first two tests and returns true at the third. With
        /// streaming disabled, every test fails and the result is false.
        /// </summary>
        public static bool StreamingNow(int aMapTypeID)
        {
            if (aMapTypeID == 18)
            {
                return true;
            }
            // Test for WiFi Connection
            if (StreamingEnabled && CoreDeviceServices.ConnectivityWiFi)
            {
                return true;
            }
            // Test for stream over WiFi only and no WiFi Connection
            if (StreamingEnabled && StreamingOnWiFiOnly && !CoreDeviceServices.ConnectivityWiFi)
            {
                return false;
            }
            // Test for stream over mobile Data and Mobile Connection
            if (StreamingEnabled && !StreamingOnWiFiOnly && CoreDeviceServices.ConnectivityCellular)
            {
                return true;
            }

            return false;
        }

        public static bool OsgbUseSpaces
        {
            get => _staticSettingsXml.OsgbUseSpaces;
            set => _staticSettingsXml.OsgbUseSpaces = value;
        }

        /// <summary>
        /// Stored values whose integer form is below 1, such as an enum's default 0, read as OSGB;
        /// the setter stores whatever it is given.
        /// </summary>
        public static GPDatum Datum
        {
            get
            {
                if ((int)_staticSettingsXml.Datum < 1)
                    return GPDatum.OSGB;

                return _staticSettingsXml.Datum;
            }
            set => _staticSettingsXml.Datum = value;
        }

        public static GDDistanceUnit DistanceUnit
        {
            get => _staticSettingsXml.DistanceUnit;
            set => _staticSettingsXml.DistanceUnit = value;
        }

        public static GPHeightUnit HeightUnit
        {
            get => _staticSettingsXml.HeightUnit;
            set => _staticSettingsXml.HeightUnit = value;
        }

        public static int OsgbPrecision
        {
            get => _staticSettingsXml.OsgbPrecision;
            set => _staticSettingsXml.OsgbPrecision = value;
        }

        public static bool OsgbUsePrefixLetters
        {
            get => _staticSettingsXml.OsgbUsePrefixLetters;
            set => _staticSettingsXml.OsgbUsePrefixLetters = value;
        }

        public static int UtmPrecision
        {
            get => _staticSettingsXml.UtmPrecision;
            set => _staticSettingsXml.UtmPrecision = value;
        }

        public static int Lambert93Precision
        {
            get => _staticSettingsXml.Lambert93Precision;
            set => _staticSettingsXml.Lambert93Precision = value;
        }

        public static double MarkersDistance
        {
            get => _staticSettingsXml.MarkersDistance;
            set => _staticSettingsXml.MarkersDistance = value;
        }

        public static bool MarkersShowOnlyOne
        {
            get => _staticSettingsXml.MarkersShowOnlyOne;
            set => _staticSettingsXml.MarkersShowOnlyOne = value;
        }

        public static int RouteProfileHeight
        {
            get => _staticSettingsXml.RouteProfileHeight;
            set => _staticSettingsXml.RouteProfileHeight = value;
        }

        public static int IngPrecision
        {
            get => _staticSettingsXml.IngPrecision;
            set => _staticSettingsXml.IngPrecision = value;
        }

        public static bool IngUsePrefixLetter
        {
            get => _staticSettingsXml.IngUsePrefixLetter;
            set => _staticSettingsXml.IngUsePrefixLetter = value;
        }

        public static bool IngUseSpaces
        {
            get => _staticSettingsXml.IngUseSpaces;
            set => _staticSettingsXml.IngUseSpaces = value;
        }

        /// <summary>
        /// These array properties return the stored arrays themselves, so changing an element in
        /// place changes the setting without going through a setter.
        /// </summary>
        public static bool[] ColVisible
        {
            get => _staticSettingsXml.ColVisible;
            set => _staticSettingsXml.ColVisible = value;
        }

        public static int[] ColPosition
        {
            get => _staticSettingsXml.ColPosition; 
            set => _staticSettingsXml.ColPosition = value;
        }

        public static int[] ColWidth
        {
            get => _staticSettingsXml.ColWidth;
            set => _staticSettingsXml.ColWidth = value;
        }

        public static string[] StatsItems
        {
            get => _staticSettingsXml.StatsItems;
            set => _staticSettingsXml.StatsItems = value;
        }

        public static int StatsViewState
        {
            get => _staticSettingsXml.StatsViewState;
            set => _staticSettingsXml.StatsViewState = value;
        }

        public static bool StatsViewMinimized
        {
            get => _staticSettingsXml.StatsViewMinimized;
            set => _staticSettingsXml.StatsViewMinimized = value;
        }

        /// <summary>
        /// Set by Initialize to GetConfigPath(); Save writes the settings file here.
        /// </summary>
        public static string OMNDir { get; set; }

        /// <summary>
        /// The folder of the program's own data files (map and subscription files, map KMLs).
        /// </summary>
        public static string AppDataPath => GetConfigPath();

        /// <summary>
        /// The root of the local GPX folders, ending in a separator so that a folder name can be
        /// appended.
        /// </summary>
        public static string OMNRootGeoData => _staticSettingsXml.UserSyncFolder + Path.DirectorySeparatorChar;

        /// <summary>
        /// Adds to aList the path of the master packages file aFileName (a full path, or a name in
        /// the packages folder) when that file exists and is not listed yet.
        /// </summary>
        public static Task<List<string>> GetMasterPkgsList(List<string> aList, string aFileName)
        {
            // Relative names are resolved against PackagesFolder, which must therefore be set.
            // List.Contains compares strings exactly, so the same file spelled with different case
            // or separators is added again. The returned task is already complete and wraps the
            // list instance that was passed in.
            var tPath = Path.IsPathRooted(aFileName) ? aFileName : Path.Combine(PackagesFolder, aFileName);
            if (File.Exists(tPath) && !aList.Contains(tPath))
                aList.Add(tPath);
            return Task.FromResult(aList);
        }

        public static string ServerFolder { get; set; }

        public static string UserFolder { get; set; }

        public static string GazetteersFolder { get; set; }

        public static string MyMaps { get; set; }

        public static bool DontShowDownloadAlert
        {
            get => _staticSettingsXml.DontShowDownloadAlert;
            set => _staticSettingsXml.DontShowDownloadAlert = value;
        }

        public static string UsersSyncFolder_GPX { get; set; }

        /// <summary>
        /// Same test as IsLoggedIn: only ids above 0 are valid.
        /// </summary>
        public static bool ValidUserId => UserId > 0;

        /// <summary>
        /// Passes UserId through UserIDHelper, so with no stored id the helper receives -1.
        /// </summary>
        public static string LongUserId => UserIDHelper.GetLongUserId(UserId);

        /// <summary>
        /// Checks only that the encrypted stored strings are non-empty, without decrypting. Unlike
        /// Email and Password, this needs Initialize to have run.
        /// </summary>
        public static bool ValidCredentials => !string.IsNullOrEmpty(_staticSettingsXml.Email) &&
                                               !string.IsNullOrEmpty(_staticSettingsXml.Password);

        /// <summary>
        /// The order matters: the directory before loading, the loaded settings before choosing the
        /// packages folder, and the packages folder before the gazetteer folder.
        /// </summary>
        public static async Task Initialize()
        {
            // OMNDir is set first because Load reads the settings from it, and Save later writes
            // there.
            OMNDir = GetConfigPath();

            _staticSettingsXml = await StaticSettingsXMLHelper.Load(OMNDir);

            // Must finish before GazetteersFolder is built, since that path is combined from
            // PackagesFolder.
            await SetPackagesFolder();

            // Left and right centre points are checked independently. A missing one, or one with
            // _MapTypeZoomID below 1, is replaced by the same fixed default point.
            if (_staticSettingsXml.LeftMapCenterPoint == null ||
                _staticSettingsXml.LeftMapCenterPoint._MapTypeZoomID < 1)
            {
                _staticSettingsXml.LeftMapCenterPoint = new PixelPoint(13670, 20795,
                    1010);
            }

            if (_staticSettingsXml.RightMapCenterPoint == null ||
                _staticSettingsXml.RightMapCenterPoint._MapTypeZoomID < 1)
            {
                _staticSettingsXml.RightMapCenterPoint = new PixelPoint(13670, 20795,
                    1010);
            }


            // CreateDirectory makes the findplace subfolder when absent and returns the existing
            // one otherwise, so on success FullName is an absolute path to an existing folder.
            GazetteersFolder = Directory.CreateDirectory(Path.Combine(PackagesFolder, "findplace")).FullName;
            // MyMaps starts empty on every initialization, whatever it held before.
            MyMaps = "";
        }

        /// <summary>
        /// Probes a folder by writing one line to a fixed file name, reading it back, comparing and
        /// deleting the file. Returns true only when the text matches and the file is gone
        /// afterwards. Any exception, for example from a missing or unwritable folder, gives false.
        /// A file that already uses that name is overwritten and removed.
        /// </summary>
        private static bool TestReadWrite(string folderPath)
        {
            try
            {
                const string testStr = "Melvatra Outdoor Map Navigator test file";
                var filePath = Path.Combine(folderPath, "Melvatra-OMN-test.txt");

                using (var streamWriter = new StreamWriter(filePath))
                {
                    streamWriter.WriteLine(testStr);
                }

                var readSuccess = false;
                using (var streamReader = new StreamReader(filePath))
                {
                    // ReadLine drops the line break that WriteLine added, and string.Compare
                    // returns 0 only for equal strings, so an intact round trip gives true.
                    readSuccess = string.Compare(streamReader.ReadLine(), testStr) == 0;
                }

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                if (File.Exists(filePath))
                {
                    // still exists, probably a readonly location.
                    return false;
                }

                return readSuccess;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps the saved folder when it exists and passes the read/write probe; otherwise clears
        /// it and looks for the pkgs folder on the available drives.
        /// </summary>
        private static async Task SetPackagesFolder()
        {
            if (!string.IsNullOrEmpty(_staticSettingsXml.PackagesFolder))
            {
                if (Directory.Exists(_staticSettingsXml.PackagesFolder) &&
                    TestReadWrite(_staticSettingsXml.PackagesFolder))
                {
                    // folder already exists and works
                    return;
                }

                _staticSettingsXml.PackagesFolder = "";
            }

            // we need to choose a new folder for pkgs download.
            var driveInfoList = DriveInfo.GetDrives().Where(drive => drive.IsReady && drive.DriveType != DriveType.CDRom && drive.AvailableFreeSpace > 0).ToList();
            var mainDataFolderPath = Path.Combine(GetOldConfigPath(), "pkgs");

            // do we have the primary folder on a connected location?
            foreach(var drive in driveInfoList)
            {
                // Strips the root so the same folder can be tried on each drive. Example:
                // C:\A\B\pkgs has root C:\ (length 3), leaving A\B\pkgs, which on drive D:\ is
                // tested as D:\A\B\pkgs. The first drive where it exists wins.
                var relativeFolderPath = mainDataFolderPath.Substring(Path.GetPathRoot(mainDataFolderPath).Length);
                var testFolderPath = Path.Combine(drive.Name, relativeFolderPath);
                if (Directory.Exists(testFolderPath))
                {
                   _staticSettingsXml.PackagesFolder = testFolderPath;
                    return;
                }
            }
            // When no drive has the folder, the pkgs path under GetOldConfigPath is stored as is;
            // this method neither creates nor probes it.
            _staticSettingsXml.PackagesFolder = Path.Combine(GetOldConfigPath(), "pkgs");
        }

        /// <summary>
        /// Path of the tracklog file in the config folder; nothing here checks or creates the file.
        /// The two methods below work the same way.
        /// </summary>
        public static string TracklogGPX()
        {
            return Path.Combine(GetConfigPath(), "tracklog.gpx");
        } 

        public static string TracklogTxt()
        {
            return Path.Combine(GetConfigPath(), "tracklog.txt");
        }

        public static string StartupTxt()
        {
            return Path.Combine(GetConfigPath(), "StartupChecker.txt");
        }

        /// <summary>
        /// Builds the program folder under "Library/Application Support" inside the user's Personal
        /// special folder. OMNDir, AppDataPath and the tracklog and startup files all use this
        /// path.
        /// </summary>
        public static string GetConfigPath()
        {
            var folder = Path.Combine(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Library/Application Support"), "Outdoor Map Navigator");
            return folder;
        }

        /// <summary>
        /// Builds the same per-user path as GetConfigPath and turns to CommonApplicationData only
        /// when that first path comes out empty.
        /// </summary>
        public static string GetOldConfigPath()
        {
            var path = "";
            path = Path.Combine(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Library/Application Support"), "Outdoor Map Navigator");
            if (path == "")
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Outdoor Map Navigator");
            }

            return path;
        }

        /// <summary>
        /// The program folder under CommonApplicationData, kept apart from the per-user config
        /// folder.
        /// </summary>
        public static string MapDataPath
        {
            get
            {
                var path = "";
                if (path == "")
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Outdoor Map Navigator");
                }
                return path;
            }
        }

        /// <summary>
        /// Hands the loaded settings object to the helper to restore the colour fields. Unlike the
        /// colour setters, this requests no repaint.
        /// </summary>
        public static void ResetDefaultColourSettings()
        {
            StaticSettingsXMLHelper.ResetDefaultColourSettings(_staticSettingsXml);
        }
    }
}
