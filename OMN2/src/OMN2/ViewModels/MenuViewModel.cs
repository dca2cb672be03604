/*
 * The context menus of the map and of the Data Explorer: which items show for what is selected
 * (a waypoint, a route, a track or segment), their titles, and the icon and style sub-menus, whose
 * items put that icon or style on the selection and show the ones it has now with a tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using BRATAVIA.Shared.CoreWindows;
using BRATAVIA.Shared.ViewModels;
using OMN2.Map;
using OMN2.Models;
using OMN2.Services;
using OMN2.Utils;

namespace OMN2.ViewModels
{
    public class MenuViewModel : BaseViewModel
    {
        bool _stylesMenuVisible, _addWaypoint, _startRoute, _endRoute;

        public bool StylesMenuVisible { get { return _stylesMenuVisible; } set { SetProperty(ref _stylesMenuVisible, value); } }
        public bool AddWaypoint { get { return _addWaypoint; } set { SetProperty(ref _addWaypoint, value); } }
        public bool StartRoute { get { return _startRoute; } set { SetProperty(ref _startRoute, value); } }
        public bool EndRoute { get { return _endRoute; } set { SetProperty(ref _endRoute, value); } }

        static bool TrackSelected => GPXManager.IsLastSelectionATrackOrTrackSeg();
        static bool RouteSelected => GPXManager.IsLastSelectionARoute();
        static string RouteOrTrack => TrackSelected ? "Track" : "Route";

        public bool CanContinueRoute => RouteSelected && !StaticData.PlottingRoute;
        public bool DeleteEnabled => GPXManager.IsAnythingSelected();
        public bool DeleteRouteTrackEnabled => RouteSelected || TrackSelected;
        public bool ProfileVisible => StaticData.ShowProfile;
        public bool MouseDownOverProfile => StaticData.MouseDownOverProfile;
        public bool WaypointMenuVisible => GPXManager.AnyWaypointsSelected();
        public bool LineMenuVisible => DeleteRouteTrackEnabled;
        public bool SegmentMenuVisible => GPXManager.LastSeletedWaypoint() is Waypoint wp &&
            (GPXManager.GetRouteContainsWaypointId(wp.Id) != null || GPXManager.GetTrackSegContainsWaypointID(wp.Id) != null);
        public bool WaypointMenuGEVisible => GPXManager.IsAnyGpxOrGpxObjectSelected();
        public bool LineMenuTrvVisible => GPXManager.TrvTrackRouteOrSegSelected() || GPXManager.IsLastSelectionAGpx();

        public string ContinueRouteHeader => "Continue Route";
        public string DeleteWaypointHeader => GPXManager.CountWaypointsSelected() > 1 ? "Delete Waypoints" : "Delete Waypoint";
        public string DeleteRouteTrackHeader => "Delete " + RouteOrTrack;
        public string LineMenuHeader => RouteOrTrack + " Line Style";
        public string LineMenuHeaderTrv => "Line Style";
        public string RouteWaypointIcons => RouteOrTrack + " Point Icons";
        public string RouteWaypointStyles => RouteOrTrack + " Point Styles";
        public string ShowRouteProfileHeader => "Show " + RouteOrTrack + " Profile";

        public IEnumerable<NSMenuItem> WaypointIconMenuItems { get; private set; } = new List<NSMenuItem>();
        public IEnumerable<NSMenuItem> WaypointStyleMenuItems { get; private set; } = new List<NSMenuItem>();
        public IEnumerable<NSMenuItem> LineStyleMenuItems { get; private set; } = new List<NSMenuItem>();
        public IEnumerable<NSMenuItem> SegmentStyleMenuItems { get; private set; } = new List<NSMenuItem>();
        public IEnumerable<NSMenuItem> RouteWaypointIconMenuItems { get; private set; } = new List<NSMenuItem>();
        public IEnumerable<NSMenuItem> RouteWaypointStyleMenuItems { get; private set; } = new List<NSMenuItem>();

        public MenuViewModel()
        {
            StaticData.RoutePlottingUpdate += Update;
        }

        public void Update()
        {
            StylesMenuVisible = GPXManager.IsAnythingSelected();
            AddWaypoint = !StaticData.PlottingRoute;
            StartRoute = !StaticData.PlottingRoute;
            EndRoute = StaticData.PlottingRoute;
        }

        /// <summary>
        /// One item a name, ticked when the selection has it, that applies it to the selection off the main
        /// thread: the setters' parallel loops raise changes that the windows show through the main thread.
        /// </summary>
        static List<NSMenuItem> Items(IEnumerable<string> aNames, IEnumerable<string> aCurrent, Action<string> aApply)
        {
            var current = new HashSet<string>((aCurrent ?? Enumerable.Empty<string>()).Select(n => n?.ToLowerInvariant()));
            return aNames.Distinct().Select(name =>
            {
                var item = new NSMenuItem(name) { State = current.Contains(name.ToLowerInvariant()) ? NSCellStateValue.On : NSCellStateValue.Off };
                item.Activated += (sender, e) => Task.Run(() => aApply(name));
                return item;
            }).ToList();
        }

        /// <summary>
        /// The favourite icons and the ones on the selection, then the icon manager for any other.
        /// </summary>
        static List<NSMenuItem> IconItems(List<string> aCurrent, Action<string> aApply)
        {
            var names = (IconManager.IconFolders ?? Enumerable.Empty<MelvatraIconFolder>()).SelectMany(f => f.Icons)
                .Where(i => i.Favourite || (aCurrent?.Contains(i.DisplayName, StringComparer.OrdinalIgnoreCase) ?? false))
                .Select(i => i.DisplayName).Where(n => !string.IsNullOrEmpty(n)).OrderBy(n => n);
            var items = Items(names, aCurrent, aApply);
            var more = new NSMenuItem("Icon Manager...");
            more.Activated += (sender, e) => CoreIconManagerWindow.Show(IconManagerViewModel.SelectCommandEnum.GPXManager);
            items.Add(more);
            return items;
        }

        static IEnumerable<string> WpStyleNames => MelvatraStyleManager.WpStylesObs.Select(s => s.Name);
        static IEnumerable<string> LineStyleNames => MelvatraStyleManager.LineStylesObs.Select(s => s.Name);

        public void UpdateWpIconSubItems()
        {
            WaypointIconMenuItems = IconItems(GPXManager.GetIconNamesOnSelections(), GPXManager.SetWpIconOnSelections);
        }

        public void UpdateWpStyleSubItems()
        {
            WaypointStyleMenuItems = Items(WpStyleNames, GPXManager.GetWpStylesOnSelections(), GPXManager.SetWpStyleOnSelections);
        }

        public void UpdateLineStyleSubItems()
        {
            LineStyleMenuItems = Items(LineStyleNames, GPXManager.GetLineStylesOnSelections(), GPXManager.SetLineStyleOnSelectedObjects);
        }

        public void UpdateSegmentStyleSubItems()
        {
            SegmentStyleMenuItems = Items(LineStyleNames, GPXManager.GetLineStylesOnSelections(), GPXManager.SetLineStyleOnSelectedWaypoints);
        }

        public void UpdateRouteWaypointIconsSubItems()
        {
            RouteWaypointIconMenuItems = IconItems(GPXManager.GetIconNamesOnSelectedPtsCollection(), GPXManager.SetWpIconOnSelectedObjectsCollection);
        }

        public void UpdateRouteWaypointStylesSubItems()
        {
            RouteWaypointStyleMenuItems = Items(WpStyleNames, GPXManager.GetWpStylesOnCollection(), GPXManager.SetWpStyleOnSelectedObjectsCollection);
        }
    }
}
