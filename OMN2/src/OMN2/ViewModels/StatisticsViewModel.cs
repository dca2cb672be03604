using OMN2.Map;
using OMN2Core.Utils;
using System.Collections.Generic;

namespace OMN2.ViewModels
{
    /// <summary>
    /// This class manage the statistics display
    /// </summary>
    public class StatisticsViewModel : BaseViewModel
    {
        GPX _gpx;
        bool _waypointsNode;
        Route _route;
        Waypoint _waypoint1;
        Waypoint _waypoint2;
        Track _track;
        trkseg _trkseg;
        bool _buySubscription;

        /// <summary>
        /// When set to true, we need to announce user how to buy the subscription
        /// </summary>
        /// <value>The buy subscription.</value>
        public bool BuySubscription
        { 
            get
            { return _buySubscription; }
            set
            { 
                _buySubscription = value;
                OnPropertyChanged("BuySubscription");
            }
        }

        /// <summary>
        /// Make statistics columns. Name, Value,
        /// </summary>
        /// <value>The stats cols.</value>
        public List<StatsCols> StatsCols
        { 
            get
            { 
                if (_gpx != null)
                {
					if (_waypointsNode)
						return WaypointsNodeStatsCols(_gpx.Waypoints);
					return GpxStatsCols(_gpx);
                }
                if (_route != null)
                    return RouteStatsCols(_route);
                if (_trkseg != null)
                    return TrackSegStatsCols(_trkseg);
                if (_track != null)
                    return TrackStatsCols(_track);
                if (_waypoint1 != null)
                    return WaypointStatsCols(_waypoint1);

                GPX gpx = GPXManager.LastSelectionWasAGpx();
                if (gpx != null)
                    return GpxStatsCols(gpx);

                DirtyCollection<Waypoint> waypoints = GPXManager.LastSelectionWasWayPointsCollection();
                if (waypoints != null)
                    return WaypointsNodeStatsCols(waypoints);

                Route route = GPXManager.LastSelectionWasARoute();
                if (route != null)
                    return RouteStatsCols(route);

                trkseg seg = GPXManager.LastSelectionWasATrkSeg();
                if (seg != null)
                    return TrackSegStatsCols(seg);

                Track track = GPXManager.LastSelectionWasATrack();
                if (track != null)
                    return TrackStatsCols(track);

                return new List<StatsCols>();
            }
        }
        /// <summary>
        /// Fill the GPX stats
        /// </summary>
        /// <param name="aGpx">Source GPX</param>
        private static List<StatsCols> GpxStatsCols(GPX aGpx)
        {
            List<StatsCols> cols = new List<StatsCols>();

            // Sanity check
            if (aGpx == null)
                return cols;

            cols.Add(new StatsCols("Name", aGpx.name));
            cols.Add(new StatsCols("Distance", aGpx.DistanceFormatted));
            cols.Add(new StatsCols("Hidden Distance", aGpx.HiddenDistanceFormatted));
            cols.Add(new StatsCols("Min Height", aGpx.MinHeightFormatted));
            cols.Add(new StatsCols("Max Height", aGpx.MaxHeightFormatted));
            cols.Add(new StatsCols("Estimated Time", aGpx.EstimatedTimeFormatted));
            cols.Add(new StatsCols("Total Ascent", aGpx.TotalAscentFormatted));
            cols.Add(new StatsCols("Total Descent", aGpx.TotalDescentFormatted));
            if (aGpx.Area > 0)
                cols.Add(new StatsCols("Area", aGpx.AreaFormatted));
            cols.Add(new StatsCols("Waypoints count", aGpx.WaypointsCount));
            cols.Add(new StatsCols("Routes count", aGpx.RoutesCount));
            cols.Add(new StatsCols("Route Points count", aGpx.RoutePointCount));
            cols.Add(new StatsCols("Tracks count", aGpx.TrackCount));
            cols.Add(new StatsCols("Track Segments count", aGpx.TrackSegCount));
            cols.Add(new StatsCols("Track Points count", aGpx.TrackPointCount));

            return cols;
        }

        /// <summary>
        /// Fill the waypoints node stats
        /// </summary>
        /// <param name="aWaypoints">Source waypoints</param>
        private static List<StatsCols> WaypointsNodeStatsCols(DirtyCollection<Waypoint> aWaypoints)
        {
            List<StatsCols> cols = new List<StatsCols>();

            // Sanity check
            if (aWaypoints == null)
                return cols;

            cols.Add(new StatsCols("Waypoints count", aWaypoints.Count.ToString()));

            return cols;
        }

        /// <summary>
        /// Fill the route stats
        /// </summary>
        /// <param name="aRoute">Source route</param>
        private static List<StatsCols> RouteStatsCols(Route aRoute)
        {
            List<StatsCols> cols = new List<StatsCols>();

            // Sanity check
            if (aRoute == null)
                return cols;

            cols.Add(new StatsCols("Name", aRoute.name));
            cols.Add(new StatsCols("Distance", aRoute.DistanceFormatted));
            cols.Add(new StatsCols("Hidden Distance", aRoute.HiddenDistanceFormatted));
            cols.Add(new StatsCols("Min Height", aRoute.MinHeightFormatted));
            cols.Add(new StatsCols("Max Height", aRoute.MaxHeightFormatted));
            cols.Add(new StatsCols("Estimated Time", aRoute.EstimatedTimeFormatted));
            cols.Add(new StatsCols("Total Ascent", aRoute.TotalAscentFormatted));
            cols.Add(new StatsCols("Total Descent", aRoute.TotalDescentFormatted));
            if (aRoute.Area > 0)
                cols.Add(new StatsCols("Area", aRoute.AreaFormatted));
            cols.Add(new StatsCols("Route Points count", aRoute.RoutePointCount));

            return cols;
        }

        /// <summary>
        /// Fill the waypoint stats
        /// </summary>
        /// <param name="aWaypoint">Source waypoint</param>
        private static List<StatsCols> WaypointStatsCols(Waypoint aWaypoint)
        {
            List<StatsCols> cols = new List<StatsCols>();

            // Sanity check
            if (aWaypoint == null)
                return cols;

            cols.Add(new StatsCols("Name", aWaypoint.name));
            cols.Add(new StatsCols("Location", aWaypoint.GridPosition));
            cols.Add(new StatsCols("Elevation", DisplayStrings.Height((double)aWaypoint.ele)));

            return cols;
        }


        /// <summary>
        /// Fill the Track segment stats
        /// </summary>
        /// <param name="trkseg">Source track segment</param>
        private static List<StatsCols> TrackSegStatsCols(trkseg trkseg)
        {
            List<StatsCols> cols = new List<StatsCols>();

            // Sanity check
            if (trkseg == null)
                return cols;

            cols.Add(new StatsCols("Name", trkseg.name));
            cols.Add(new StatsCols("Distance", trkseg.DistanceFormatted));
            cols.Add(new StatsCols("Hidden Distance", trkseg.HiddenDistanceFormatted));
            cols.Add(new StatsCols("Min Height", trkseg.MinHeightFormatted));
            cols.Add(new StatsCols("Max Height", trkseg.MaxHeightFormatted));
            cols.Add(new StatsCols("Estimated Time", trkseg.EstimatedTimeFormatted));
            cols.Add(new StatsCols("Total Ascent", trkseg.TotalAscentFormatted));
            cols.Add(new StatsCols("Total Descent", trkseg.TotalDescentFormatted));
            if (trkseg.Area > 0)
                cols.Add(new StatsCols("Area", trkseg.AreaFormatted));
            cols.Add(new StatsCols("Track Points count", trkseg.TrackPointsCount));

            return cols;
        }

        /// <summary>
        /// Fill the Track stats
        /// </summary>
        /// <param name="track">Source track</param>
        private static List<StatsCols> TrackStatsCols(Track track)
        {
            List<StatsCols> cols = new List<StatsCols>();

            // Sanity check
            if (track == null)
                return cols;

            cols.Add(new StatsCols("Name", track.name));
            cols.Add(new StatsCols("Distance", track.DistanceFormatted));
            cols.Add(new StatsCols("Hidden Distance", track.HiddenDistanceFormatted));
            cols.Add(new StatsCols("Min Height", track.MinHeightFormatted));
            cols.Add(new StatsCols("Max Height", track.MaxHeightFormatted));
            cols.Add(new StatsCols("Estimated Time", track.EstimatedTimeFormatted));
            cols.Add(new StatsCols("Total Ascent", track.TotalAscentFormatted));
            cols.Add(new StatsCols("Total Descent", track.TotalDescentFormatted));
            if (track.Area > 0)
                cols.Add(new StatsCols("Area", track.AreaFormatted));
            cols.Add(new StatsCols("Track Points count", track.TrackPointsCount));

            return cols;
        }


        /// <summary>
        /// Constructor with no selection
        /// </summary>
        public StatisticsViewModel()
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = null;
            _waypoint2 = null;
            _track = null;
            _trkseg = null;
        }

        /// <summary>
        /// Constructor with a Gpx selection
        /// </summary>
        /// <param name="aGpx">associated GPX</param>
        public StatisticsViewModel(GPX aGpx)
        {
            Set(aGpx, false);
        }

        /// <summary>
        /// Constructor with a Route selected
        /// </summary>
        /// <param name="aRoute">route selected</param>
        public StatisticsViewModel(Route aRoute)
        {
            Set(aRoute);
        }

        /// <summary>
        /// Constructor with one waypoint selected
        /// </summary>
        /// <param name="aWaypoint">associated waypoint to display</param>
        public StatisticsViewModel(Waypoint aWaypoint)
        {
            Set(aWaypoint);
        }

        /// <summary>
        /// Constructor with a Track selected
        /// </summary>
        /// <param name="aTrack">track selected</param>
        public StatisticsViewModel(Track aTrack)
        {
            Set(aTrack);
        }

        /// <summary>
        /// Constructor with a segment track selected
        /// </summary>
        /// <param name="aTrkseg">track segment selected</param>
        public StatisticsViewModel(trkseg aTrkseg)
        {
            Set(aTrkseg);
        }

        /// <summary>
        /// Clear the selection.
        /// </summary>
        public void Set()
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = null;
            _waypoint2 = null;
            _track = null;
            _trkseg = null;
            Refresh();
        }

        /// <summary>
        /// Assign the GPX statistics viewmodel to the passed gpx.
        /// </summary>
        /// <param name="aGpx">Gpx.</param>
        /// <param name="aWaypoints">If set to <c>true</c> the waypoints node of the gpx is selected.</param>
        public void Set(GPX aGpx, bool aWaypoints = false)
        {
            _gpx = aGpx;
            _waypointsNode = aWaypoints;
            _route = null;
            _waypoint1 = null;
            _waypoint2 = null;
            _track = null;
            _trkseg = null;
            Refresh();
        }

        /// <summary>
        /// Change the selection to a route
        /// </summary>
        /// <param name="aRoute">Route.</param>
        public void Set(Route aRoute)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = aRoute;
            _waypoint1 = null;
            _waypoint2 = null;
            _track = null;
            _trkseg = null;
            Refresh();
        }

        /// <summary>
        /// Change the selection to a waypoint
        /// </summary>
        /// <param name="aWaypoint">Waypoint.</param>
        public void Set(Waypoint aWaypoint)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = aWaypoint;
            _waypoint2 = null;
            _track = null;
            _trkseg = null;
            Refresh();
        }

        /// <summary>
        /// Change the selection to a Route and a Waypoint
        /// </summary>
        /// <param name="aWaypoint">Waypoint.</param>
        /// <param name="aRoute">Route.</param>
        public void Set(Waypoint aWaypoint, Route aRoute)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = aRoute;
            _waypoint1 = aWaypoint;
            _waypoint2 = null;
            _track = null;
            _trkseg = null;
            Refresh();
        }

        /// <summary>
        /// Change the selection to a Route and Two Waypoints
        /// </summary>
        /// <param name="aWp1">First waypoint.</param>
        /// <param name="aWp2">Second waypoint.</param>
        /// <param name="aRoute">Route.</param>
        public void Set(Waypoint aWp1, Waypoint aWp2, Route aRoute)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = aRoute;
            _waypoint1 = aWp1;
            _waypoint2 = aWp2;
            _track = null;
            _trkseg = null;
            Refresh();
        }

        /// <summary>
        /// Change the selection to a Two waypoints and a Track
        /// </summary>
        public void Set(Waypoint aWp1, Waypoint aWp2, Track aTrack)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = aWp1;
            _waypoint2 = aWp2;
            _track = aTrack;
            _trkseg = null;
            Refresh();
        }

        /// <summary>
        /// Change the selection to a Two waypoints and a Track segment
        /// </summary>
        public void Set(Waypoint aWp1, Waypoint aWp2, Track aTrack, trkseg aTrkseg)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = aWp1;
            _waypoint2 = aWp2;
            _track = aTrack;
            _trkseg = aTrkseg;
            Refresh();
        }

        /// <summary>
        /// Change the selection to a waypoint and a Track
        /// </summary>
        /// <param name="aWaypoint">Waypoint</param>
        /// <param name="aTrack">Track</param>
        public void Set(Waypoint aWaypoint, Track aTrack)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = aWaypoint;
            _waypoint2 = null;
            _track = aTrack;
            _trkseg = null;
            Refresh();
        }

        /// <summary>
        /// Change the selection to a waypoint and a Track Segment and Track
        /// </summary>
        /// <param name="aWaypoint">Waypoint.</param>
        /// <param name="aTrkseg">Trkseg.</param>
        /// <param name="aTrack">Track.</param>
        public void Set(Waypoint aWaypoint, trkseg aTrkseg, Track aTrack)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = aWaypoint;
            _waypoint2 = null;
            _track = aTrack;
            _trkseg = aTrkseg;
            Refresh();
        }

        /// <summary>
        /// Change the selection to a Track
        /// </summary>
        /// <param name="aTrack">Track</param>
        public void Set(Track aTrack)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = null;
            _waypoint2 = null;
            _track = aTrack;
            _trkseg = null;
            Refresh();
        }

        /// <summary>
        /// Change the selection to a Track segment
        /// </summary>
        /// <param name="aTrkseg">Trkseg</param>
        public void Set(trkseg aTrkseg)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = null;
            _waypoint2 = null;
            _track = null;
            _trkseg = aTrkseg;
            Refresh();
        }

        /// <summary>
        /// Change the selection to a Track and a Track Segment
        /// </summary>
        /// <param name="aTrack">Track</param>
        /// <param name="aTrkseg">Trkseg</param>
        public void Set(Track aTrack, trkseg aTrkseg)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = null;
            _waypoint2 = null;
            _track = aTrack;
            _trkseg = aTrkseg;
            Refresh();
        }

        /// <summary>
        /// Update the screen
        /// </summary>
        /// <param name="aReset">If set to <c>true</c> i will force all stat count to be computed again.</param>
        public void Refresh(bool aReset = false)
        {
            if (aReset)
            {
                _gpx?.StatsReset();
                _route?.StatsReset();
                _track?.StatsReset();
                _trkseg?.StatsReset();
            }

            OnPropertyChanged("ItemStatsString");
            OnPropertyChanged("Title");
            OnPropertyChanged("HaveItemSelected");
            OnPropertyChanged("StatsCols");
        }

        /// <summary>
        /// Gets the stats summary of the selection, shown in the title
        /// </summary>
        /// <value>The stats summary.</value>
        public string ItemStatsString
        { 
            get
            {
                string s = "";
                if (_route != null) // display selected route stats in the title
                {
                    s = string.Format(
                        "Route: {0}, Ascent: {1}, Descent: {2}.",
                        DisplayStrings.Distance(_route.Distance),
                        DisplayStrings.Height(_route.TotalAscent),
                        DisplayStrings.Height(_route.TotalDescent));
                }
                if (_trkseg != null) // display selected track segment stats in the title
                {
                    s = string.Format(
                        "Track Segment: {0}, Ascent: {1}, Descent: {2}.",
                        DisplayStrings.Distance(_trkseg.Distance),
                        DisplayStrings.Height(_trkseg.TotalAscent),
                        DisplayStrings.Height(_trkseg.TotalDescent));
                }
                else if (_track != null) // display selected track stats in the title
                {
                    s = string.Format(
                        "Track: {0}, Ascent: {1}, Descent: {2}.",
                        DisplayStrings.Distance(_track.Distance),
                        DisplayStrings.Height(_track.TotalAscent),
                        DisplayStrings.Height(_track.TotalDescent));
                }
                if (_waypoint1 != null && _waypoint2 == null) // display waypoint position in the title
                {
                    if (_waypoint1.WaypointBefore == null)
                    {
                        s = string.IsNullOrEmpty(s)? string.Format("Position {0}", _waypoint1.GridPosition) :
                            s + " " + string.Format("Position {0}", _waypoint1.GridPosition);
                    }
                    else
                    {
                        s = string.IsNullOrEmpty(s)? string.Format("Position {0}", _waypoint1.GridPosition) :
                            s + " " + string.Format("Position {0}", _waypoint1.GridPosition) + string.Format(" Leg: {0}.", DisplayStrings.Distance(_waypoint1.Distance));
                    }
                }
                else if (_waypoint1 != null && _waypoint2 != null) // display second waypoint position in the title
                {
                    s = string.IsNullOrEmpty(s) ? "" :
                        s + " " + string.Format("Position {0}", _waypoint2.GridPosition) + string.Format(" Leg: {0}.", DisplayStrings.Distance(_waypoint2.Distance));
                }
                return s;
            }
        }

        /// <summary>
        /// Return true only if any selected item isn't null
        /// </summary>
        /// <value>The have item selected.</value>
        public bool HaveItemSelected
        { 
            get
            {
                if (_gpx != null)
                    return true;
                if (_route != null)
                    return true;
                if (_waypoint1 != null)
                    return true;
                if (_waypoint2 != null)
                    return true;
                if (_track != null)
                    return true;
                if (_trkseg != null)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Gets the title of the page
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
			get
			{
                string title = "OMN";
				string stats = ItemStatsString;
                return title + (string.IsNullOrEmpty(stats) ? "" : " - " + ItemStatsString);
            }
            set { }
        }
    }
}
