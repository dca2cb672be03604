/*
 * Keeps the application's settings in one XML file per user folder and repairs them on load,
 * alongside plain data classes for cloud blob listings, saved places and line styles. Load writes
 * a default file through Create and InitDefaultValues when none exists. It then deserialises the
 * file and passes the result through CheckValues, which pads the column and stats arrays and
 * clamps the row counts. Save copies the current map centres and zoom from StaticData into the
 * object and overwrites the file, holding a static lock shared with Load's retry read. A file that
 * cannot be read on two attempts is deleted and the application shut down, so a later Load writes
 * fresh defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2.Utils;

namespace OMN2.Models
{
    /// <summary>
    /// This is the class that is serialized to disk when last on exit, and is read in on startup. It contains all the application settings.
    /// </summary>
    /// <remarks>
    /// The entries must not be changed without a full aplication test.
    /// </remarks>
    public class StaticSettingsXML
    {
        /// <summary>
        /// Holds the window height, width, top and left. It has no initialiser and
        /// InitDefaultValues does not set it, so a freshly created file has no element for it and
        /// it deserialises as null until something assigns it.
        /// </summary>
        public MainWindowParameters MainWindowLogs;

        /// <summary>
        /// Field initialisers act as defaults twice: for a new object, and for any element missing
        /// from an older file, because the XML serializer only overwrites members whose elements it
        /// finds.
        /// </summary>
        public string DefaultWpIcon = "Ball Blue";
        public string DefaultRtIcon = "Ball Blue";
        public string DefaultTkIcon = "Ball Blue";
        public string DefaultWpIconStyle = "Medium Icon";
        public string DefaultRtPtIconStyle = "No Icon";
        /// <summary>
        /// Line style names are plain text. "Medium Cyan" matches a case in the LineStyle(string)
        /// constructor below, giving an opaque cyan line of width 6. A name with no case there
        /// falls back to that constructor's black width-3 style named Walking.
        /// </summary>
        public string DefaultRtLineStyle = "Medium Cyan";
        public string DefaultTkIconStyle = "No Icon";
        public string DefaultTkLineStyle = "Medium Cyan";

        /// <summary>
        /// The element keeps a dotted name in the file that no C# field name could have. Renaming
        /// the field is harmless, but changing ElementName would make existing files lose this
        /// value on load.
        /// </summary>
        [XmlElement(ElementName = "ClientSettingsProvider.ServiceUri")]
        public string ClientSettingsProviderServiceUri;
        public string Email;
        public string Password;
        /// <summary>
        /// InitDefaultValues fills GUID once with Guid.NewGuid when the file is created. Later
        /// loads and saves carry it unchanged, so it only changes if the file is deleted and
        /// rebuilt.
        /// </summary>
        public string GUID;
        public bool GoodSync;
        public bool AutoSave;

        // version of the XML file format
        public int DbVersion;

        // Our identification token for cloud access
        public string Token2;             //encrypted azurewebsite token to give up data usage if over limit
        public bool LocalNetworkUsePkgs;         //only syncronise .pkgs files with cloud rather than all file types
        public string LocalNetworkPkgsDir;       //DDrive location to receive pkgs files
        public bool LocalNetworkSaveToPkgsDir;   //use LocalNetworkPkgsDir as target for Save As...
        public string PackagesFolder;
        public string UserSyncFolder;           // the drive/folder to sync files to
        public bool DontShowDownloadAlert;

        /// <summary>
        /// Save refreshes both centre points from StaticData before writing, but only when the map
        /// and its Centre are non-null; otherwise the point last read from the file is written
        /// back.
        /// </summary>
        public PixelPoint LeftMapCenterPoint;
        public PixelPoint RightMapCenterPoint;
        /// <summary>
        /// Save takes this from the left map only. InitDefaultValues starts it at 1.0, while a bare
        /// new object holds 0.
        /// </summary>
        public double Zoom;

        public bool GPXOMN1StripExtension;   //when importing GPX do not show the '.gpx' extension

        public bool StreamingEnabled;     //stream image tiles
        public bool StreamingOnWiFiOnly;  //restrict image streaming to when WiFi available
        public bool GridLines;            //false = use dim Grid Squares True = use background colour bright and dim
        public bool GridNumbers;          //determines whether to show grid numbers on the main grid view
        public bool LocalFileManagement;  //use local filesystem to manage data
        public bool CloudFileManagement;  //use cloud filesystem to manage data
        public bool ShowUserDataOnMap;    //true = show user data false = don't

        // BIG NOTE: ALWAYS ADD NEW PERSISTENT OPTIONS TO THE END OF THE LIST IN THE CODE

        public bool ForceSync;                            //OSX forece sync every 10 seconds

        public bool AddAccuracyToTrackPointComment;       //OSX If recording TrackLogs add GPS accuracy reading to the comments (always added in meters)

        public bool ProtectedEdit;

        public bool GrabHandleEditOnly;
        /// <summary>
        /// True makes it difficult to grab (more efficient on a Mac)
        /// </summary>
        public bool GrabHandle;
        public bool GrabHandleOffSetX;
        public bool GrabHandleOffSetY;
        /// <summary>
        /// Both unit enums have no initialiser, so a new object, and a file without these elements,
        /// hold the enum's zero value.
        /// </summary>
        public GPHeightUnit HeightUnit;
        public GDDistanceUnit DistanceUnit;

        /// <summary>
        /// Of the grid precision fields, only OsgbPrecision gets a start value (10) in
        /// InitDefaultValues. UtmPrecision, Lambert93Precision and IngPrecision stay 0 in a new
        /// file.
        /// </summary>
        public int OsgbPrecision;
        public bool OsgbUsePrefixLetters;
        public bool OsgbUseSpaces;

        public int UtmPrecision;

        public int Lambert93Precision;
        public bool MarkersShowOnlyOne;      // hides all but the selected marker during editing       

        public int IngPrecision;
        public bool IngUsePrefixLetter;
        public bool IngUseSpaces;

        /// <summary>
        /// InitDefaultValues sets OSGB again, so a bare object and a created file agree.
        /// </summary>
        public GPDatum Datum = GPDatum.OSGB;

        /// <summary>
        /// The height in pixels of the Route Profile screen
        /// </summary>
        public int RouteProfileHeight = 300;

        /// <summary>
        /// The distance interval in km between markers on a track you are editing
        /// </summary>
        public double MarkersDistance = 1.0;

        /// <summary>
        /// The number of columns to be visible to user
        /// </summary>
        public int ColumnsCount = 26;

        /// <summary>
        /// The visibility of this column
        /// </summary>
        public bool[] ColVisible = new bool[1];

        /// <summary>
        /// The position of this column
        /// </summary>
        public int[] ColPosition = new int[1];

        /// <summary>
        /// The width of this column
        /// </summary>
        public int[] ColWidth = new int[1];
        /// <summary>
        /// Constants are not written by the XML serializer, so this value never reaches the file.
        /// CheckValues sizes ColVisible, ColPosition and ColWidth from the serialised ColumnsCount
        /// instead. Because those arrays start with one element, a new object or a file lacking
        /// them is always grown to ColumnsCount.
        /// </summary>
        public const int Columns = 26;

        public bool StatsViewMinimized;



        // Used to control statsview
        // 0 off
        // 1 standard
        // 2 extended
        public int StatsViewState = 1;
        /// <summary>
        /// CheckValues pads a stored array shorter than StatsItem.Max with null entries at the end,
        /// so code reading these names must allow null. A longer stored array is kept as it is.
        /// </summary>
        public string[] StatsItems = new string[] { "Direction", "Speed", "Distance", "Altitude", "Grid Location", "Time" };

        /// <summary>
        /// The number of rows in the Std Stats View
        /// </summary>
        public int StandardStatsBarRows = 1;

        /// <summary>
        /// The number of rows in the Extended Stats View
        /// </summary>
        public int ExtendedStatsBarRows = 2;


        /// <summary>
        /// Each highlight colour is a Use flag plus alpha, red, green and blue bytes. These
        /// initialisers match the values ResetDefaultColourSettings writes (opaque blue here), so
        /// the two places must change together.
        /// </summary>
        public bool SelectedUse = true;
        public byte SelectedAlpha = 255;
        public byte SelectedRed;
        public byte SelectedGreen;
        public byte SelectedBlue = 255;


        /// <summary>
        /// Opaque pure green by default.
        /// </summary>
        public bool PrimaryHoverUse = true;
        public byte PrimaryHoverAlpha = 255;
        public byte PrimaryHoverRed;
        public byte PrimaryHoverGreen = 255;
        public byte PrimaryHoverBlue;

        /// <summary>
        /// Green at 127 of 255 gives a darker green than the primary hover colour.
        /// </summary>
        public bool SecondaryHoverUse = true;
        public byte SecondaryHoverAlpha = 255;
        public byte SecondaryHoverRed;
        public byte SecondaryHoverGreen = 127;
        public byte SecondaryHoverBlue;

        /// <summary>
        /// Opaque pure red by default.
        /// </summary>
        public bool EditUse = true;
        public byte EditAlpha = 255;
        public byte EditRed = 255;
        public byte EditGreen;
        public byte EditBlue;

        /// <summary>
        /// Kept as free text; nothing in this file checks it against the three names listed.
        /// </summary>
        public string SupportedOrientation = "Auto"; // "Portrait", "Landscape", "Auto"

        public bool GpsUseIcon;

        public string GpsIcon = "Sights Black";

        public int GpsIconSize = 20;
        
        /// <summary>
        /// Alpha 70 of 255 is roughly 27 percent opacity, so the C group is a mostly see-through
        /// blue by default.
        /// </summary>
        public byte GpsIconCRed;
        public byte GpsIconCGreen;
        public byte GpsIconCBlue = 255;
        public byte GpsIconCAlpha = 70;   // transparency, will have no effect on WinCE version
       
        /// <summary>
        /// The R group has its own thickness and colour, independent of the C group: opaque red at
        /// thickness 5 by default.
        /// </summary>
        public int GpsIconRThickness = 5;
        public byte GpsIconRRed = 255;
        public byte GpsIconRGreen;
        public byte GpsIconRBlue;
        public byte GpsIconRAlpha = 255;   // transparency, will have no effect on WinCE version


        // WinOsx we keep the window open when user selects a different option
        public bool WinDeOsx;           // Datum and Elevation
        /// <summary>
        /// InitDefaultValues turns on WinEditOsx, WinDeOsx, WinFindOsx, WinPrintOsx,
        /// WinStylesLinesOsx and WinStylesWpOsx, and leaves WinGmOsx, WinMyMapsOsx and
        /// WinSettingsOsx off. WinIconManagerOsx is not set there and starts false.
        /// </summary>
        public bool WinGmOsx;           // Grid Marks
        public bool WinFindOsx;         // Find 
        public bool WinMyMapsOsx;       // Maps
        public bool WinPrintOsx;        // Print
        public bool WinSettingsOsx;
        public bool WinStylesLinesOsx;  // Styles
        public bool WinStylesWpOsx;     // Style Places
        public bool WinIconManagerOsx;
        public bool WinEditOsx;


        public int GpsMetres = 25;     // Minimum number of metres measured for deciding that a GPS position update is worth recording
        public int GpsSeconds = 60;    // Maximum of number of seconds between GPS position updates


        public string GpsBaseFolder = "My Tracklogs";   // This is where we have been storing previous recorded Tracklogs

        public string SelectedEstimatedTimeProfile;

        public double ForegroundColourWhiteBrightnessThreshold = 0.5;
        public double ForegroundColourWhiteTransparencyThreshold = 100;

        /// <summary>
        /// When TRUE will abreviate grid strings on the map to last part of the grid string, e.g. 325 984
        /// </summary>
        public bool ScaleDataOnMap = true;

        public double MinZoomFactor = 4;
    }

    /// <summary>
    /// Plain window geometry, serialised as a nested element under MainWindowLogs; all four values
    /// default to 0.
    /// </summary>
    public class MainWindowParameters
    {
        public double Height;
        public double Width;
        public double Top;
        public double Left;
    }

    /// <summary>
    /// Handles the settings file from start to end: creating it with defaults, loading it with one
    /// retry and a repair, and saving it. Every path is built from the caller's user folder plus
    /// SETTINGS.
    /// </summary>
    public static class StaticSettingsXMLHelper
    {
        private const string SETTINGS = "Settings.xml";

        /// <summary>
        /// A process-wide lock taken by Save's write and by Load's second read attempt. Create and
        /// Load's first attempt do not take it, and it has no effect on other processes that open
        /// the file.
        /// </summary>
        private static readonly object _fileLock = new object();


        public static void Save(string aUserIdFolder, StaticSettingsXML aStaticSettingsXML)
        {
            // A global switch can suppress every save; when it is set, changes made this session
            // are not written.
            if (StaticData.DontSaveSettings) return;

            if (aStaticSettingsXML == null)
                return;

            // Map state is copied into the settings object here, so the caller's object is changed
            // as a side effect of saving.
            if (StaticData.LeftMap != null && StaticData.LeftMap.Centre != null)
                aStaticSettingsXML.LeftMapCenterPoint = StaticData.LeftMap.Centre;

            if (StaticData.RightMap != null && StaticData.RightMap.Centre != null)
                aStaticSettingsXML.RightMapCenterPoint = StaticData.RightMap.Centre;

            if (StaticData.LeftMap != null)
                aStaticSettingsXML.Zoom = StaticData.LeftMap.Zoom;

            // The file's shape comes from the public fields and properties of StaticSettingsXML,
            // so any new public member is written automatically.
            var serializer = new XmlSerializer(typeof(StaticSettingsXML));

            lock (_fileLock)
            {
                // A StreamWriter opened on a path creates the file or truncates an existing one,
                // so the old settings are replaced, not merged.
                TextWriter textWriter = new StreamWriter(Path.Combine(aUserIdFolder, SETTINGS));

                serializer.Serialize(textWriter, aStaticSettingsXML);
                // The file is complete only once Close flushes the writer. The lock is held until
                // then, so a concurrent Save in this process cannot interleave its output.
                textWriter.Close();
            }
        }

        /// <summary>
        /// Writes a settings object with one changed icon name to a fixed file, then reads it back
        /// ten times, discarding each result. Nothing is compared or returned, so it only shows
        /// whether serialisation and repeated deserialisation throw.
        /// </summary>
        public static void Test()
        {
            string aUserIdFolder = "c:\\temp\\test.xml";
            StaticSettingsXML aStaticSettingsXML = new StaticSettingsXML();
            aStaticSettingsXML.DefaultRtIcon = "Test";
            XmlSerializer serializer = new XmlSerializer(typeof(StaticSettingsXML));
            TextWriter textWriter = new StreamWriter(aUserIdFolder);

            serializer.Serialize(textWriter, aStaticSettingsXML);

            textWriter.Close();

            for (int i = 0; i < 10; i++)
            {
                using (TextReader textReader = new StreamReader(aUserIdFolder))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(StaticSettingsXML));
                    StaticSettingsXML deserializedSettings = (StaticSettingsXML)deserializer.Deserialize(textReader);
                }
            }
        }

        /// <summary>
        /// Has no await, so despite the Task signature it runs synchronously on the caller's
        /// thread, including the one-second sleep on failure. It returns null after a failed
        /// repair, which callers must handle.
        /// </summary>
        public static async System.Threading.Tasks.Task<StaticSettingsXML> Load(string aUserIdFolder)
        {

            string settingsPath = Path.Combine(aUserIdFolder, SETTINGS);

            // A missing file is first written with defaults, and a missing folder created, so the
            // read below always has something to parse.
            if (!File.Exists(settingsPath))
                Create(aUserIdFolder);

            try
            {
                using (TextReader textReader = new StreamReader(settingsPath))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(StaticSettingsXML));
                    StaticSettingsXML deserializedSettings = (StaticSettingsXML)deserializer.Deserialize(textReader);
                    // Repairs run on every successful load, but values fixed here reach the disk
                    // only at the next Save.
                    CheckValues(ref deserializedSettings);
                    return deserializedSettings;
                }
            }
            catch (Exception)
            {
                // Any exception takes this path, a malformed file as well as a locked one, and the
                // calling thread is blocked for the full second.
                System.Threading.Thread.Sleep(1000); // Could be a problem accessing the file if Dropbox hasn't released it yet.
                                                     // Give it a second and try again. If it fails twice then give up and run a repair 

                try
                {

                    // The retry holds the same lock as Save, so it cannot read a file this process
                    // is halfway through writing.
                    lock (_fileLock)
                    {
                        using (TextReader textReader = new StreamReader(settingsPath))
                        {
                            XmlSerializer deserializer = new XmlSerializer(typeof(StaticSettingsXML));
                            StaticSettingsXML deserializedSettings = (StaticSettingsXML)deserializer.Deserialize(textReader);
                            CheckValues(ref deserializedSettings);
                            return deserializedSettings;
                        }
                    }

                }
                catch
                {
                    // Corrupt or Missing settings, so just recreate
                    File.Delete(settingsPath);
                    // The file was just deleted, so the next Load finds no file and Create writes
                    // fresh defaults, losing every stored preference including GUID.
                    BRATAVIA.Shared.Utils.ApplicationHelpers.FastShutDown();
                    // Reached only if FastShutDown returns; the caller then receives null instead
                    // of settings.
                    return null;


                }
            }
        }


        /// <summary>
        /// Brings a deserialised object up to the shapes the rest of the code expects. Each array
        /// is touched only when it is shorter than required, so a file that already has full-size
        /// arrays keeps the user's values.
        /// </summary>
        static void CheckValues(ref StaticSettingsXML aStaticSettingsXML)
        {
            if (aStaticSettingsXML.ColVisible.Length < aStaticSettingsXML.ColumnsCount)
            {
                // Array.Resize keeps existing entries and pads with false. The ten listed columns
                // are then forced visible, even if they were hidden in the shorter stored array.
                // The indexes come from the Columns enum cast to int and must stay below
                // ColumnsCount.
                Array.Resize(ref aStaticSettingsXML.ColVisible, aStaticSettingsXML.ColumnsCount);
                aStaticSettingsXML.ColVisible[(int)Columns.Seq] = true;
                aStaticSettingsXML.ColVisible[(int)Columns.Location] = true;
                aStaticSettingsXML.ColVisible[(int)Columns.GridLocation] = true;
                aStaticSettingsXML.ColVisible[(int)Columns.Altitude] = true;
                aStaticSettingsXML.ColVisible[(int)Columns.Date] = true;
                aStaticSettingsXML.ColVisible[(int)Columns.Time] = true;
                aStaticSettingsXML.ColVisible[(int)Columns.Comment] = true;
                aStaticSettingsXML.ColVisible[(int)Columns.Icon] = true;
                aStaticSettingsXML.ColVisible[(int)Columns.Speed] = true;
                aStaticSettingsXML.ColVisible[(int)Columns.Direction] = true;
            }

            // When the array is grown, positions are rebuilt as 0, 1, 2 and so on up to
            // ColumnsCount minus 1, discarding any stored order so every column has a distinct
            // slot. With ColumnsCount 26 the result is 0 to 25.
            if (aStaticSettingsXML.ColPosition.Length < aStaticSettingsXML.ColumnsCount)
            {
                Array.Resize(ref aStaticSettingsXML.ColPosition, aStaticSettingsXML.ColumnsCount);
                for (int i = 0; i < aStaticSettingsXML.ColPosition.Length; i++)
                    aStaticSettingsXML.ColPosition[i] = i;
            }

            if (aStaticSettingsXML.ColWidth.Length < aStaticSettingsXML.ColumnsCount)
            {
                // When the array is grown, every width is set to -1, including widths stored in
                // the shorter array.
                Array.Resize(ref aStaticSettingsXML.ColWidth, aStaticSettingsXML.ColumnsCount);
                for (int i = 0; i < aStaticSettingsXML.ColWidth.Length; i++)
                    aStaticSettingsXML.ColWidth[i] = -1;
            }

            // StatsItem.Max is the required length; the new trailing slots are null.
            if (aStaticSettingsXML.StatsItems.Length < (int)StatsItem.Max)
                Array.Resize(ref aStaticSettingsXML.StatsItems, (int)StatsItem.Max);

            // Zero or negative row counts become 1.
            if (aStaticSettingsXML.StandardStatsBarRows <= 0)
                aStaticSettingsXML.StandardStatsBarRows = 1;

            // These two checks make the extended bar at least as tall as the standard bar and at
            // least 2 rows. Standard 3 with extended 1 gives extended 3. Standard 0 with extended
            // 0 gives standard 1, then extended 1, then extended 2.
            if (aStaticSettingsXML.ExtendedStatsBarRows < aStaticSettingsXML.StandardStatsBarRows)
                aStaticSettingsXML.ExtendedStatsBarRows = aStaticSettingsXML.StandardStatsBarRows;

            if (aStaticSettingsXML.ExtendedStatsBarRows < 2)
                aStaticSettingsXML.ExtendedStatsBarRows = 2;

            // A null or empty sync folder falls back to the user's Documents folder; the new value
            // is not written back until the next Save.
            if (string.IsNullOrEmpty(aStaticSettingsXML.UserSyncFolder))
                aStaticSettingsXML.UserSyncFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        /// <summary>
        /// Writes only when no file exists, so it never overwrites settings. Load calls it after
        /// its own existence check, and the check here repeats that test.
        /// </summary>
        static void Create(string aUserIdFolder)
        {
            if (!Directory.Exists(aUserIdFolder))
                Directory.CreateDirectory(aUserIdFolder);

            string settingsPath = Path.Combine(aUserIdFolder, SETTINGS);

            if (File.Exists(settingsPath))
                return;

            XmlSerializer serializer = new XmlSerializer(typeof(StaticSettingsXML));

            // Creates the file and fills it from a new object passed through InitDefaultValues, so
            // the file holds both the field initialisers and the values set there.
            TextWriter textWriter = new StreamWriter(settingsPath);

            StaticSettingsXML setting = new StaticSettingsXML();

            InitDefaultValues(setting);

            serializer.Serialize(textWriter, setting);

            textWriter.Close();
        }

        static void InitDefaultValues(StaticSettingsXML aStaticSettingsXML)
        {

            aStaticSettingsXML.Datum = GPDatum.OSGB;                                //default to OSGB

            // Stored in the form Encryption.Encrypt returns, so whatever reads it must decrypt
            // with the matching routine.
            aStaticSettingsXML.Token2 = Encryption.Encrypt("-1");                    //default cloud lock = -1 so cloud available
            aStaticSettingsXML.GoodSync = false;                                    //default to not syncing
            aStaticSettingsXML.GUID = Guid.NewGuid().ToString();    //create new ID token
            aStaticSettingsXML.LocalFileManagement = false;
            // Cloud file management starts on and local management off.
            aStaticSettingsXML.CloudFileManagement = true;
            aStaticSettingsXML.ShowUserDataOnMap = true;

            aStaticSettingsXML.Zoom = 1.0;

            aStaticSettingsXML.OsgbPrecision = 10;
            aStaticSettingsXML.OsgbUsePrefixLetters = true;
            aStaticSettingsXML.OsgbUseSpaces = true;
            aStaticSettingsXML.AutoSave = false;

            aStaticSettingsXML.LocalNetworkUsePkgs = false;
            aStaticSettingsXML.LocalNetworkSaveToPkgsDir = false;

            aStaticSettingsXML.LocalNetworkPkgsDir = @"c:\LocalData\Pkgs";
            aStaticSettingsXML.StreamingEnabled = true;
            aStaticSettingsXML.StreamingOnWiFiOnly = true;

            aStaticSettingsXML.WinEditOsx = true;
            aStaticSettingsXML.WinDeOsx = true;
            aStaticSettingsXML.WinFindOsx = true;
            aStaticSettingsXML.WinPrintOsx = true;

            aStaticSettingsXML.WinGmOsx = false;
            aStaticSettingsXML.WinMyMapsOsx = false;
            aStaticSettingsXML.WinSettingsOsx = false;
            aStaticSettingsXML.WinStylesLinesOsx = true;
            aStaticSettingsXML.WinStylesWpOsx = true;


            // Colour defaults come from the same routine used to reset them, so a new file and a
            // reset agree.
            ResetDefaultColourSettings(aStaticSettingsXML);

            aStaticSettingsXML.ScaleDataOnMap = true;
        }

        // This method is always reset on startup
        public static void ResetDefaultColourSettings(StaticSettingsXML aStaticSettingsXML)
        {
            // Writes the four highlight colours back to their initialiser values without touching
            // the file; the caller must Save for the reset to persist.
            aStaticSettingsXML.SelectedUse = true;
            aStaticSettingsXML.SelectedAlpha = 255;
            aStaticSettingsXML.SelectedRed = 0;
            aStaticSettingsXML.SelectedGreen = 0;
            aStaticSettingsXML.SelectedBlue = 255;

            aStaticSettingsXML.PrimaryHoverUse = true;
            aStaticSettingsXML.PrimaryHoverAlpha = 255;
            aStaticSettingsXML.PrimaryHoverRed = 0;
            aStaticSettingsXML.PrimaryHoverGreen = 255;
            aStaticSettingsXML.PrimaryHoverBlue = 0;

            aStaticSettingsXML.SecondaryHoverUse = true;
            aStaticSettingsXML.SecondaryHoverAlpha = 255;
            aStaticSettingsXML.SecondaryHoverRed = 0;
            aStaticSettingsXML.SecondaryHoverGreen = 127;
            aStaticSettingsXML.SecondaryHoverBlue = 0;

            aStaticSettingsXML.EditUse = true;
            aStaticSettingsXML.EditAlpha = 255;
            aStaticSettingsXML.EditRed = 255;
            aStaticSettingsXML.EditGreen = 0;
            aStaticSettingsXML.EditBlue = 0;

            // Sets a global flag so the display redraws with the new colours. The flag is also set
            // when this runs from InitDefaultValues during file creation.
            StaticData.ForceRepaint = true;
        }
    }

    // For Microsoft Azure, cached for file listings
    public class VersionFile
    {
        /// <summary>
        /// The version starts at 1 for a new instance; LastUpdated holds DateTime's default until
        /// it is set.
        /// </summary>
        private int versionNo = 1;
        private DateTime lastUpdated;
        public int VersionNo { get { return this.versionNo; } set { this.versionNo = value; } }
        public DateTime LastUpdated { get { return this.lastUpdated; } set { this.lastUpdated = value; } }
    }

    /// <summary>
    /// Plain holder of a URL, user name and key, with no serialisation attributes and no behaviour.
    /// </summary>
    public class AzureCredential
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Key { get; set; }
    }

    /// <remarks/>
    [XmlTypeAttribute(AnonymousType = true)]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class EnumerationResults
    {

        /// <summary>
        /// This class and the two below mirror the XML of an Azure Blob Storage container listing:
        /// a root with a ContainerName attribute, a Blobs element of Blob items, and a NextMarker
        /// element.
        /// </summary>
        private Blob[] blobsField;

        /// <summary>
        /// Typed as object rather than string, so code using it as a continuation marker must check
        /// what the serializer placed in it.
        /// </summary>
        private object nextMarkerField;

        private string containerNameField;

        /// <remarks/>
        [XmlArrayItemAttribute("Blob", IsNullable = false)]
        public Blob[] Blobs
        {
            get
            {
                return this.blobsField;
            }
            set
            {
                this.blobsField = value;
            }
        }

        /// <remarks/>
        public object NextMarker
        {
            get
            {
                return this.nextMarkerField;
            }
            set
            {
                this.nextMarkerField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string ContainerName
        {
            get
            {
                return this.containerNameField;
            }
            set
            {
                this.containerNameField = value;
            }
        }



    }

    [XmlTypeAttribute(AnonymousType = true)]
    public partial class Blob
    {

        /// <summary>
        /// Each Blob item carries a name, a URL and a nested properties element.
        /// </summary>
        private string nameField;

        private string urlField;

        private BlobProperties propertiesField;

        /// <remarks/>
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        public string Url
        {
            get
            {
                return this.urlField;
            }
            set
            {
                this.urlField = value;
            }
        }

        /// <remarks/>
        public BlobProperties Properties
        {
            get
            {
                return this.propertiesField;
            }
            set
            {
                this.propertiesField = value;
            }
        }

        /// <summary>
        /// Not part of the listing XML, so it stays null after a listing is deserialised. It has no
        /// XmlIgnore, so a filled array is written out if a Blob is serialised.
        /// </summary>
        public byte[] Content { get; set; }
    }

    /// <remarks/>
    [XmlTypeAttribute(AnonymousType = true)]
    public partial class BlobProperties
    {

        /// <summary>
        /// The XmlElement names carry hyphenated header-style spellings that C# identifiers cannot
        /// contain. Renaming a property keeps the mapping, but changing an element name breaks it.
        /// </summary>
        private string lastModifiedField;

        private string etagField;

        /// <summary>
        /// A long, so sizes beyond the int range fit; it is 0 when the element is absent.
        /// </summary>
        private long contentLengthField;

        private string contentTypeField;

        private object contentEncodingField;

        private object contentLanguageField;

        private string contentMD5Field;

        private object cacheControlField;

        private string blobTypeField;

        private string leaseStatusField;

        /// <remarks/>
        [XmlElementAttribute("Last-Modified")]
        public string LastModified
        {
            get
            {
                return this.lastModifiedField;
            }
            set
            {
                this.lastModifiedField = value;
            }
        }

        /// <remarks/>
        public string Etag
        {
            get
            {
                return this.etagField;
            }
            set
            {
                this.etagField = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("Content-Length")]
        public long ContentLength
        {
            get
            {
                return this.contentLengthField;
            }
            set
            {
                this.contentLengthField = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("Content-Type")]
        public string ContentType
        {
            get
            {
                return this.contentTypeField;
            }
            set
            {
                this.contentTypeField = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("Content-Encoding")]
        public object ContentEncoding
        {
            get
            {
                return this.contentEncodingField;
            }
            set
            {
                this.contentEncodingField = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("Content-Language")]
        public object ContentLanguage
        {
            get
            {
                return this.contentLanguageField;
            }
            set
            {
                this.contentLanguageField = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("Content-MD5")]
        public string ContentMD5
        {
            get
            {
                return this.contentMD5Field;
            }
            set
            {
                this.contentMD5Field = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("Cache-Control")]
        public object CacheControl
        {
            get
            {
                return this.cacheControlField;
            }
            set
            {
                this.cacheControlField = value;
            }
        }

        /// <remarks/>
        public string BlobType
        {
            get
            {
                return this.blobTypeField;
            }
            set
            {
                this.blobTypeField = value;
            }
        }

        /// <remarks/>
        public string LeaseStatus
        {
            get
            {
                return this.leaseStatusField;
            }
            set
            {
                this.leaseStatusField = value;
            }
        }
    }

    [Serializable]
    public class CustomColumn
    {
        /// <summary>
        /// Name and Value are written as attributes of each CustomColumn element rather than as
        /// child elements.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }

    [Serializable]
    public class Place : IEquatable<Place>
    {
        /// <summary>
        /// Every new Place gets an empty, non-null CustomColumns list, so adding columns needs no
        /// null check.
        /// </summary>
        public Place()
        {
            CustomColumns = new List<CustomColumn>();
        }

        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public double Lat { get; set; }
        [XmlAttribute]
        public double Lon { get; set; }
        public List<CustomColumn> CustomColumns { get; set; }

        /// <summary>
        /// Names compare ignoring case, and coordinates count as equal within the relative
        /// tolerance in AreEquals. Both other and this place's Name must be non-null.
        /// </summary>
        public bool Equals(Place other)
        {
            return
          Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase) &&
          AreEquals(Lat, other.Lat) &&
          AreEquals(Lon, other.Lon);
        }

        public override int GetHashCode()
        {
            return
                StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
        }

        private bool AreEquals(double value1, double value2)
        {
            // The tolerance is one ten-thousandth of this place's value. For Lat 51.5 it is
            // 0.00515, so 51.504 matches but 51.51 does not. At 0 the tolerance is 0 and only an
            // exact match counts. Only value1 sets the tolerance, so swapping the two sides can
            // change the result.
            double errorRate = Math.Abs(value1 * 0.0001);
            return Math.Abs(value1 - value2) <= errorRate;
        }

        /// <summary>
        /// Returns an empty string when no screen centre is given; otherwise the formatted distance
        /// from that centre to this place.
        /// </summary>
        public string GetDistance(GP centreOfScreen)
        {
            if (centreOfScreen != null)
            {
                // The place's coordinates are always taken as WGS84, and GP takes longitude before
                // latitude.
                GP point = new GP(GPDatum.WGS84, Lon, Lat);
                return OMN2Core.Utils.DisplayStrings.Distance(new GD(centreOfScreen, point));
            }

            return "";
        }
    }

    /// <summary>
    /// Represents the visible properties of lines on screen and how they are styled.
    /// </summary>
    public class LineStyle
    {
        /// <summary>
        /// A new style is opaque black, width 3, named Walking, with both marker flags off and
        /// Dirty already true.
        /// </summary>
        private byte _lineRed = 0;
        private byte _lineGreen = 0;
        private byte _lineBlue = 0;
        private bool _markersTick;
        private bool _markersArrow;

        private string _name = "Walking";
        private bool _dirty = true;

        private byte _lineAlpha = 255;
        private int _lineWidth = 3;

        public LineStyle()
        {
           
        }
        /// <summary>
        /// Renders the style as one switch case in the same shape as the constructor below, for
        /// producing new named cases. Marker flags and Dirty are left out.
        /// </summary>
        public string ToString()
        {
            return $"case \"{_name}\":Name = {_name}; _lineRed = {_lineRed}; _lineGreen = {_lineGreen}; _lineBlue = {_lineBlue}; _lineAlpha = {_lineAlpha}; _lineWidth = {_lineWidth};break;";
        }

        /// <summary>
        /// Construct a LineStyle from a name. Use this constructor to make a series of common line styles.
        /// </summary>
        /// <param name="aName">Name of the line style</param>
        public LineStyle(string aName)
        {
            // A name with no case leaves every default unchanged, so an unknown name silently
            // gives the black width-3 style still named Walking.
            switch (aName)
            {
                // Thin, Medium and Thick differ only in width (3, 6 and 12). The Blue styles use
                // 128, not 255, in the blue channel.
                case "Thin Cyan": Name = "Thin Cyan"; _dirty = true; _lineRed = 0; _lineGreen = 255; _lineBlue = 255; _lineAlpha = 255; _lineWidth = 3; break;
                case "Thin Magenta": Name = "Thin Magenta"; _dirty = true; _lineRed = 255; _lineGreen = 0; _lineBlue = 255; _lineAlpha = 255; _lineWidth = 3; break;
                case "Thin Blue": Name = "Thin Blue"; _dirty = true; _lineRed = 0; _lineGreen = 0; _lineBlue = 128; _lineAlpha = 255; _lineWidth = 3; break;
                case "Thin Yellow": Name = "Thin Yellow"; _dirty = true; _lineRed = 255; _lineGreen = 255; _lineBlue = 0; _lineAlpha = 255; _lineWidth = 3; break;

                case "Medium Cyan": Name = "Medium Cyan"; _dirty = true; _lineRed = 0; _lineGreen = 255; _lineBlue = 255; _lineAlpha = 255; _lineWidth = 6; break;
                case "Medium Magenta": Name = "Medium Magenta"; _dirty = true; _lineRed = 255; _lineGreen = 0; _lineBlue = 255; _lineAlpha = 255; _lineWidth = 6; break;
                case "Medium Blue": Name = "Medium Blue"; _dirty = true; _lineRed = 0; _lineGreen = 0; _lineBlue = 128; _lineAlpha = 255; _lineWidth = 6; break;
                case "Medium Yellow": Name = "Medium Yellow"; _dirty = true; _lineRed = 255; _lineGreen = 255; _lineBlue = 0; _lineAlpha = 255; _lineWidth = 6; break;

                case "Thick Cyan": Name = "Thick Cyan"; _dirty = true; _lineRed = 0; _lineGreen = 255; _lineBlue = 255; _lineAlpha = 255; _lineWidth = 12; break;
                case "Thick Magenta": Name = "Thick Magenta"; _dirty = true; _lineRed = 255; _lineGreen = 0; _lineBlue = 255; _lineAlpha = 255; _lineWidth = 12; break;
                case "Thick Blue": Name = "Thick Blue"; _dirty = true; _lineRed = 0; _lineGreen = 0; _lineBlue = 128; _lineAlpha = 255; _lineWidth = 12; break;
                case "Thick Yellow": Name = "Thick Yellow"; _dirty = true; _lineRed = 255; _lineGreen = 255; _lineBlue = 0; _lineAlpha = 255; _lineWidth = 12; break;

                // The Transparent styles share width 12 and alpha 76 of 255, roughly 30 percent
                // opacity. Leaving out _dirty here changes nothing, because the field starts true
                // and the Name setter sets it too.
                case "Transparent Cyan": Name = "Transparent Cyan"; _lineRed = 0; _lineGreen = 255; _lineBlue = 255; _lineAlpha = 76; _lineWidth = 12; break;
                case "Transparent Magenta": Name = "Transparent Magenta"; _lineRed = 255; _lineGreen = 0; _lineBlue = 255; _lineAlpha = 76; _lineWidth = 12; break;
                case "Transparent Red": Name = "Transparent Red"; _lineRed = 255; _lineGreen = 0; _lineBlue = 0; _lineAlpha = 76; _lineWidth = 12; break;
                case "Transparent Blue": Name = "Transparent Blue"; _lineRed = 0; _lineGreen = 0; _lineBlue = 128; _lineAlpha = 76; _lineWidth = 12; break;
                case "Transparent Green": Name = "Transparent Green"; _lineRed = 0; _lineGreen = 255; _lineBlue = 0; _lineAlpha = 76; _lineWidth = 12; break;
                case "Transparent Yellow": Name = "Transparent Yellow"; _dirty = true; _lineRed = 255; _lineGreen = 255; _lineBlue = 0; _lineAlpha = 76; _lineWidth = 12; break;
            }
        }

        /// <summary>
        /// Each setter returns early when the value is unchanged, so Dirty turns true only on a
        /// real change. Nothing here clears it except the Dirty setter.
        /// </summary>
        public string Name { get { return this._name; } set { if (this._name == value) return; this._name = value; this._dirty = true; } }
        public bool MarkersTick { get { return this._markersTick; } set { if (this._markersTick == value) return; this._markersTick = value; this._dirty = true; } }
        public bool MarkersArrow { get { return this._markersArrow; } set { if (this._markersArrow == value) return; this._markersArrow = value; this._dirty = true; } }

        public byte LineAlpha { get { return (this._lineAlpha); } set { if (this._lineAlpha == value) return; this._lineAlpha = value; this._dirty = true; } }
        public byte LineRed { get { return (this._lineRed); } set { if (this._lineRed == value) return; this._lineRed = value; this._dirty = true; } }
        public byte LineGreen { get { return (this._lineGreen); } set { if (this._lineGreen == value) return; this._lineGreen = value; this._dirty = true; } }
        public byte LineBlue { get { return (this._lineBlue); } set { if (this._lineBlue == value) return; this._lineBlue = value; this._dirty = true; } }
        /// <summary>
        /// Widths below 1 are ignored silently: setting 0 or -2 keeps the previous width.
        /// </summary>
        public int LineWidth { get { return (this._lineWidth); } set { if ((this._lineWidth == value) || (value < 1)) return; this._lineWidth = value; this._dirty = true; } }

        public bool Dirty { get { return this._dirty; } set { this._dirty = value; } }

        /// <summary>
        /// Combines the four channels in ARGB order; for Medium Cyan that gives alpha 255, red 0,
        /// green 255, blue 255.
        /// </summary>
        public System.Drawing.Color LineColor() { return System.Drawing.Color.FromArgb(LineAlpha, LineRed, LineGreen, LineBlue); }

        // Serialise and deserialise this LineStyle
        public byte[] SaveToCompressedBytes()
        {
            // XML serialisation of the public properties followed by zlib compression.
            // LoadFromCompressedBytes reverses it, so the two must stay paired.
            return OMN2Core.Utils.Zlib.ZlibBytes.Zip(Utils.SerializationHelper.XmlSerialize(this));
        }

        public static LineStyle LoadFromCompressedBytes(byte[] aBytes)
        {
            // Reverses SaveToCompressedBytes: unzips first, then XML-deserialises, so the input
            // must be bytes that method produced.
            return Utils.SerializationHelper.XmlDeserialize<LineStyle>(OMN2Core.Utils.Zlib.ZlibBytes.Unzip(aBytes));
        }
    }

}
