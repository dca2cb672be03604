/*
 * The program's shared run-time state: the map views, what the mouse is over on the map and in
 * the Data Explorer, the route being plotted, the running tracklog, printing and profile state,
 * and the addresses of the map and file server. Nothing here is saved; the settings that persist
 * are in StaticSettings. Init creates the parts that need creating once, before the settings are
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRATAVIA.Shared.ViewModels;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2.Map;
using OMN2.Services;
using OMN2.ViewModels;
using OMN2Core.Utils;

namespace OMN2.Utils
{
    public static class StaticData
    {
        /// <summary>
        /// What the mouse is over on the map.
        /// </summary>
        public enum SetAbove
        {
            Nothing,
            Waypoint,
            RouteWaypoint,
            TrkSegWaypoint,
            RouteArc,
            TrkSegArc
        }

        private const double AutoSaveMinutes = 5;
        private static SMViewModel _smViewModel;
        private static int _waypointNumber;

        public static void Init()
        {
            AutoSaveTimer = new System.Timers.Timer(TimeSpan.FromMinutes(AutoSaveMinutes).TotalMilliseconds) { AutoReset = true };
            AutoSaveTimer.Elapsed += (sender, e) => AutoSaveDirtyGpxs();
        }

        public static Task Log(Exception aException)
        {
            Console.Error.WriteLine(aException);
            return Task.CompletedTask;
        }

        #region Start, settings and server

        public static bool StartupComplete { get; set; }

        /// <summary>
        /// When set, StaticSettingsXMLHelper.Save writes nothing (after a reset of the settings).
        /// </summary>
        public static bool DontSaveSettings { get; set; }

        /// <summary>
        /// Saves, every few minutes while AutoSave is on, the open files that have changed and
        /// already have a place to go (a file name or a cloud row).
        /// </summary>
        public static System.Timers.Timer AutoSaveTimer { get; private set; }

        public static bool LoggedIn { get; set; }

        public static GpxDatabase GpxDatabase { get; } = new GpxDatabase();

        /// <summary>
        /// The user whose maps and files make up the demo data, also the user of a skipped login.
        /// </summary>
        public static int DemoUserId => 1;

        /// <summary>
        /// The file server, without a trailing "/", and the hosts of streamed and downloaded
        /// packages: rows of the cloud's WebLinks table, empty until a sync has brought them.
        /// </summary>
        public static string UHost => Task.Run(() => CALROREX.Azure.AzureCloud.GetWebLink("UHost")).GetAwaiter().GetResult();

        public static string StreamingUrl => Task.Run(() => CALROREX.Azure.AzureCloud.GetWebLink("StreamingUrl")).GetAwaiter().GetResult();

        public static string DownloadUrl => Task.Run(() => CALROREX.Azure.AzureCloud.GetWebLink("DownloadUrl")).GetAwaiter().GetResult();

        /// <summary>
        /// The removable drive holding map data, or null when there is none.
        /// </summary>
        public static string OMNRemovableDrivePath { get; set; }

        public static List<int> PkgDownloadedMapIds { get; } = new List<int>();

        #endregion

        #region Maps

        public static bool ForceRepaint { get; set; }

        public static bool ForceTileReload { get; set; }

        public static MapView LeftMap { get; set; }

        public static MapView RightMap { get; set; }

        public static bool LeftMapFocused { get; set; } = true;

        public static MapView FocusedMap => LeftMapFocused || RightMap == null ? LeftMap : RightMap;

        public static GPDatum CurrentDatum { get; set; } = GPDatum.OSGB;

        public static double MagneticVariation { get; set; }

        /// <summary>
        /// The centre to go back to when leaving the demo map; null when not on it.
        /// </summary>
        public static PixelPoint LastPosition { get; set; }

        public static MelvatraGPSObjectViewModel LastLocation { get; set; }

        public static CoreDeviceServices DeviceServices { get; set; }

        public static GP FindPlaceResult { get; set; }

        #endregion

        #region Keyboard and mouse

        public static bool ShiftDown { get; set; }

        public static bool CtrlKeyDown { get; set; }

        public static bool? RightMouseDown { get; set; }

        public static bool DisableMouse { get; set; }

        public static bool AllowEdit { get; set; } = true;

        public static bool GrabHandleSelected { get; set; }

        public static SetAbove Above { get; set; }

        public static Waypoint AboveWaypoint { get; set; }

        public static Route AboveRoute { get; set; }

        public static Track AboveTrack { get; set; }

        public static trkseg AboveTrkSeg { get; set; }

        /// <summary>
        /// The point that ends the route arc the mouse is over.
        /// </summary>
        public static Waypoint AboveRouteArc1 { get; set; }

        /// <summary>
        /// The points of the collection the mouse is over, where a new point is inserted.
        /// </summary>
        public static DirtyCollection<Waypoint> WaypointList { get; set; }

        public static Waypoint MovingWaypoint { get; set; }

        public static Waypoint WaypointToAdd { get; set; }

        public static Waypoint SelectedRouteArc1 { get; set; }

        public static Waypoint SelectedRouteArc2 { get; set; }

        /// <summary>
        /// Forgets what the mouse was over and takes the hover marks off every item.
        /// </summary>
        public static void SetClear()
        {
            Above = SetAbove.Nothing;
            AboveWaypoint = null;
            AboveRoute = null;
            AboveTrack = null;
            AboveTrkSeg = null;
            AboveRouteArc1 = null;
            WaypointList = null;
            GPXManager.MouseOverClearAll();
            ForceRepaint = true;
        }

        /// <summary>
        /// Takes the hover marks off every item but remembers what the mouse is over.
        /// </summary>
        public static void SetClearMouseOver()
        {
            GPXManager.MouseOverClearAll();
            ForceRepaint = true;
        }

        public static void SetAboveWaypoint(GPX aGpx, Waypoint aWaypoint)
        {
            SetClear();
            Above = SetAbove.Waypoint;
            AboveWaypoint = aWaypoint;
            WaypointList = aGpx.Waypoints;
            aWaypoint.MouseOver = true;
        }

        public static void SetAboveRouteArc(GPX aGpx, Route aRoute, Waypoint aWaypoint1, Waypoint aWaypoint2)
        {
            SetClear();
            Above = SetAbove.RouteArc;
            AboveRoute = aRoute;
            AboveWaypoint = aWaypoint2;
            AboveRouteArc1 = aWaypoint2;
            WaypointList = aRoute.RoutePoints;
            aRoute.MouseOver = true;
        }

        public static void SetAboveGPX(GPX aGpx)
        {
            SetClearMouseOver();
            GPXManager.MouseOverCollection(aGpx.Id);
        }

        public static void MouseOverWaypoint(Waypoint aWaypoint)
        {
            SetClearMouseOver();
            AboveWaypoint = aWaypoint;
            aWaypoint.MouseOver = true;
        }

        public static void MouseOver(ID aId)
        {
            SetClearMouseOver();
            GPXManager.MouseOverCollection(aId);
        }

        #endregion

        #region Editing

        private static bool _plottingRoute;

        public static bool PlottingRoute
        {
            get => _plottingRoute;
            set
            {
                if (_plottingRoute == value) return;
                _plottingRoute = value;
                RoutePlottingUpdate?.Invoke();
            }
        }

        /// <summary>
        /// Raised when route plotting starts or ends.
        /// </summary>
        public static event Action RoutePlottingUpdate;

        public static string GMSelectedFolder { get; set; } = "";

        public static SMViewModel SMViewModel => _smViewModel ?? (_smViewModel = new SMViewModel());

        /// <summary>
        /// "Start" for the first point of a new route, otherwise the next of WP001, WP002 and so on.
        /// </summary>
        public static string GetNextWaypointName(bool aFirstInRoute = false)
        {
            return aFirstInRoute ? "Start" : $"WP{++_waypointNumber:000}";
        }

        public static GPX TracklogGpx { get; set; }

        public static Track TracklogTrk { get; set; }

        public static trkseg TracklogTrkseg { get; set; }

        private static void AutoSaveDirtyGpxs()
        {
            foreach (var tGpx in GPXManager.GPXS.ToList().Where(g => g.IsDirty && !PlottingRoute))
            {
                if (tGpx.Cloud && !string.IsNullOrEmpty(tGpx.DatabaseID) || !tGpx.Cloud && !string.IsNullOrEmpty(tGpx.FileName))
                    GPXManager.Save(tGpx).GetAwaiter().GetResult();
            }
        }

        #endregion

        #region Profile and printing

        public static bool ShowProfile { get; set; }

        public static Microsoft.Xna.Framework.Rectangle ProfileRect { get; set; }

        /// <summary>
        /// The mouse's x over the route profile, or -1 when it is not over it.
        /// </summary>
        public static int ProfileMouseLocationX { get; set; } = -1;

        public static bool MouseDownOverProfile { get; set; }

        /// <summary>
        /// Set while a page is drawn for printing, so the map adds its licence text.
        /// </summary>
        public static bool LicenseText { get; set; }

        public static double PrintablePaperSizeW { get; set; }

        public static double PrintablePaperSizeH { get; set; }

        public static byte[] PrintLogo { get; set; }

        public static string PrintLogoText { get; set; }

        #endregion
    }
}
