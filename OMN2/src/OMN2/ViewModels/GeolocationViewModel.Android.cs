/*
 * Drives the map's GPS button and tracklog recording as a small state machine. GeolocationStatus
 * combines two things: whether the fix is good (accuracy under 10) or delayed, and whether the map
 * follows the position (centred) or not. TracklogStatus is Stopped, Recording or Paused, and
 * IconName and TracklogMenuItems are derived from the two. Device events come in through
 * LocationUpdated, which stores the latest fix in StaticData and may recentre the map, and through
 * track-point events, which append new points to the current tracklog segment. Tracklog commands
 * set TracklogStatus before starting or stopping location updates, because StopGeolocation does
 * nothing while recording. LimitedQueue and AverageList keep a rolling integer average.
 */
using OMN2.Map;
using OMN2.Utils;
using BRATAVIA.Shared.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BRATAVIA.Shared.ViewModels;

namespace OMN2.ViewModels
{
    /// <summary>
    /// A queue that keeps only the most recent Limit items by dropping the oldest ones when a new
    /// item arrives.
    /// </summary>
    public class LimitedQueue<T> : Queue<T>
    {
        public int Limit { get; set; }

        public LimitedQueue(int limit)
            : base(limit)
        {
            Limit = limit;
        }

        /// <summary>
        /// This hides Queue&lt;T&gt;.Enqueue rather than overriding it, so the limit holds only
        /// when the call is made through a LimitedQueue-typed reference. The loop, rather than a
        /// single Dequeue, also trims the queue down when Limit has been lowered below Count.
        /// </summary>
        public new void Enqueue(T item)
        {
            while (Count >= Limit)
            {
                base.Dequeue();
            }
            base.Enqueue(item);
        }
    }

    /// <summary>
    /// Rolling average of the last aLimit integers, pre-filled with a default so early averages
    /// start from that value rather than from a few samples.
    /// </summary>
    public class AverageList
    {
        LimitedQueue<int> _queue = new LimitedQueue<int>(10);

        public AverageList(int aDefault, int aLimit)
        {
            // The queue is built with a limit of 10, so the limit is replaced here before filling.
            // The loop then enqueues exactly aLimit copies of aDefault.
            _queue.Limit = aLimit;
            for (int i = 0; i < _queue.Limit; i++)
            {
                _queue.Enqueue(aDefault);
            }
        }

        public int GetAverage()
        {
            return (int)_queue.Average();
        }

        /// <summary>
        /// Adds the value, which evicts the oldest, and truncates the mean to int. For example,
        /// with AverageList(0, 4), GetAverage(8) averages 0,0,0,8 and returns 2.
        /// </summary>
        public int GetAverage(int aValue)
        {
            _queue.Enqueue(aValue);
            return (int)_queue.Average();
        }
    }

    public class GeolocationViewModel : BaseViewModel
    {
        private GeolocationStatus _status;
        private TracklogStatus _tracklogStatus;

        public GeolocationViewModel()
        {
            CoreDeviceServices.GPSLocationUpdated += LocationUpdated;
            CoreDeviceServices.TrackPointAdded += CoreDeviceServicesOnTrackPointAdded;
        }

        protected virtual bool CanExecuteLocationUpdateCommand()
        {
            return true;
        }

        public GeolocationStatus Status
        {
            get { return _status; }
            set
            {
                // IconName is computed from Status, so bound icons need their own change
                // notification.
                SetProperty(ref _status, value, "Status");
                NotifyPropertyChanged("IconName");
            }
        }

        public string TracklogMenuText
        {
            get
            {
                return "Resume Tracklog";
            }
        }

        public TracklogStatus TracklogStatus
        {
            get
            {
                return _tracklogStatus;
            }
            set
            {
                // Only IconName is notified here. Views showing TracklogMenuItems get no
                // notification from this setter.
                _tracklogStatus = value;
                NotifyPropertyChanged("IconName");
            }
        }

        public List<string> TracklogMenuItems
        {
            get
            {
                // Paused offers Resume and Stop, Recording offers Pause and Stop. Stopped, and any
                // other value, offers only Start.
                switch (TracklogStatus)
                {
                    case TracklogStatus.Stopped:
                        var list2 = new List<string>();
                        list2.Add("Start Tracklog");
                        return list2;
                    case TracklogStatus.Paused:
                        var list = new List<string>();
                        list.Add("Resume Tracklog");
                        list.Add("Stop Tracklog");
                        return list;
                    case TracklogStatus.Recording:
                        var list1 = new List<string>();
                        list1.Add("Pause Tracklog");
                        list1.Add("Stop Tracklog");
                        return list1;
                }

                var list0 = new List<string>();
                list0.Add("Start Tracklog");
                return list0;
            }
        }

        public bool SignalDelayed
        {
            get
            {
                return (Status == GeolocationStatus.OnDelayedCentred || Status == GeolocationStatus.OnDelayedNotCentred);
            }
        }

        public bool LocationCentred
        {
            get
            {
                return (Status == GeolocationStatus.OnCentred || Status == GeolocationStatus.OnDelayedCentred);
            }
        }

        /// <summary>
        /// Keeps the delayed or non-delayed part of the status and only drops the centred part.
        /// While Off, nothing changes.
        /// </summary>
        public void UserMovedMap()
        {
            if (Status != GeolocationStatus.Off)
                Status = SignalDelayed ? GeolocationStatus.OnDelayedNotCentred : GeolocationStatus.OnNotCentred;
        }

        public string IconName
        {
            get
            {
                var aRetVal = "GpsOff";
                // Each status selects an icon family, and any tracklog state other than Stopped
                // (Recording or Paused) selects the tracklog variant of that icon.
                switch (Status)
                {
                    case GeolocationStatus.OnCentred:
                        if (TracklogStatus != TracklogStatus.Stopped)
                        {
                            aRetVal = "GpsOnTracklogGreen";
                        }
                        else
                        {
                            aRetVal = "GpsOnGreen";
                        }
                        break;

                    case GeolocationStatus.OnNotCentred:
                        if (TracklogStatus != TracklogStatus.Stopped)
                        {
                            aRetVal = "RecenterTracklogGreen";
                        }
                        else
                        {
                            aRetVal = "RecenterGreen";
                        }
                        break;

                    case GeolocationStatus.OnDelayedCentred:
                        if (TracklogStatus != TracklogStatus.Stopped)
                        {
                            aRetVal = "GpsOnTracklogOrange";
                        }
                        else
                        {
                            aRetVal = "GpsOnOrange";
                        }
                        break;

                    case GeolocationStatus.OnDelayedNotCentred:
                        if (TracklogStatus != TracklogStatus.Stopped)
                        {
                            aRetVal = "RecenterTracklogOrange";
                        }
                        else
                        {
                            aRetVal = "RecenterOrange";
                        }
                        break;

                    case GeolocationStatus.Off:
                        if (TracklogStatus != TracklogStatus.Stopped)
                        {
                            aRetVal = "GpsOffTracklog";
                        }
                        else
                        {
                            aRetVal = "GpsOff";
                        }
                        break;
                }
                return aRetVal;
            }
        }

        public async Task ExecuteLocationUpdateCommand()
        {
            // Button behaviour: Off turns GPS on as delayed and centred until a good fix arrives.
            // A centred state turns GPS off unless a tracklog is recording. A not-centred state
            // recentres the map on the last known grid point, keeping the delayed flag.
            switch (Status)
            {
                case GeolocationStatus.Off:
                    Status = GeolocationStatus.OnDelayedCentred;
                    await StartGeolocation();
                    break;

                case GeolocationStatus.OnCentred:
                case GeolocationStatus.OnDelayedCentred:
                    if (TracklogStatus != TracklogStatus.Recording)
                    {
                        Status = GeolocationStatus.Off;
                        await StopGeolocation();
                    }
                    break;

                case GeolocationStatus.OnNotCentred:
                    Status = GeolocationStatus.OnCentred;
                    if (StaticData.LastLocation != null)
                        if (StaticData.LastLocation.GridPoint != null)
                            StaticData.FocusedMap.CentreGP = StaticData.LastLocation.GridPoint;
                    break;

                case GeolocationStatus.OnDelayedNotCentred:
                    Status = GeolocationStatus.OnDelayedCentred;
                    if (StaticData.LastLocation != null)
                        if (StaticData.LastLocation.GridPoint != null)
                            StaticData.FocusedMap.CentreGP = StaticData.LastLocation.GridPoint;
                    break;
            }
            StaticData.ForceRepaint = true;
        }

        /// <summary>
        /// Track points are copied into the tracklog only while GPS is on and recording. Paused
        /// points are ignored.
        /// </summary>
        public void CoreDeviceServicesOnTrackPointAdded(object sender, EventArgs trackPointAddedEventArgs)
        {
            if (Status == GeolocationStatus.Off || TracklogStatus != TracklogStatus.Recording)
                return;

            UpdateTracklogTrkSeg(StaticData.DeviceServices.TrkSeg, StaticData.TracklogTrkseg);
        }

        /// <summary>
        /// Appends to aDest the points of aSource that follow the point matching aDest's last point
        /// by name, so repeated calls do not add the same points twice. For example, if aDest ends
        /// with "P3" and aSource holds P1..P5, the match is index 2 and P4 and P5 are added. If no
        /// name matches, source_i ends at Count and nothing is added. If aDest is empty, every
        /// source point is added.
        /// </summary>
        public void UpdateTracklogTrkSeg(trkseg aSource, trkseg aDest)
        {
            if (aSource == null || aDest == null || aSource.TrackPoints.Count < 1)
                return;

            var source_i = 0;

            // We need to make sure we only combine trackpoints once, so we need to find a common element
            if (aDest.TrackPoints.Count > 0)
            {
                // Find last point in aDest and iterate through the other trackpoints until we find the same name
                var point = aDest.TrackPoints.Last();
                source_i = 0;
                for (; source_i < aSource.TrackPoints.Count; source_i++)
                {
                    if (string.Compare(point.name, aSource.TrackPoints[source_i].name) == 0)
                        break;
                }

                // We should have found a match, so lets continue from next
                if (source_i < aSource.TrackPoints.Count)
                    source_i++;
            }

            // The loop holds aDest's lock while adding points, and each copied point gets the
            // default tracklog symbol.
            lock (aDest)
            {
                for (var i = source_i; i < aSource.TrackPoints.Count; i++)
                {
                    var newWayPt = aSource.TrackPoints[i];
                    newWayPt.sym = StaticSettings.DefaultTkIcon;
                    aDest.AddWaypoint(newWayPt);
                }
            }
        }

        /// <summary>
        /// Runs on each device location event. It stores the latest fix, then sets the status from
        /// accuracy, keeping whether the map is centred, and recentres the map only when it is
        /// centred. Fixes without a grid point, or arriving while Off, are ignored.
        /// </summary>
        public void LocationUpdated(object sender, EventArgs e)
        {
            try
            {
                if (Status != GeolocationStatus.Off)
                {
                    if (StaticData.DeviceServices.MelvatraGPSObjectViewModel != null)
                    {
                        if (StaticData.DeviceServices.MelvatraGPSObjectViewModel.GridPoint != null)
                        {
                            StaticData.LastLocation = StaticData.DeviceServices.MelvatraGPSObjectViewModel;

                            // An accuracy below 10 counts as a good fix and any other value as
                            // delayed. For example, an accuracy of 12 while centred gives
                            // OnDelayedCentred.
                            if (StaticData.LastLocation.Accuracy < 10)
                                Status = LocationCentred ? GeolocationStatus.OnCentred : GeolocationStatus.OnNotCentred;
                            else
                                Status = LocationCentred ? GeolocationStatus.OnDelayedCentred : GeolocationStatus.OnDelayedNotCentred;

                            if (LocationCentred)
                                StaticData.FocusedMap.CentreGP = StaticData.LastLocation.GridPoint;

                            StaticData.ForceRepaint = true;
                        }
                    }
                }
            }
            catch (Exception aEx)
            {
                Console.WriteLine(aEx);
            }
        }

        public async Task<bool> CheckGPS(bool aRequireAlways = false)
        {
            return false;
        }

        public async Task TracklogStart()
        {
            if (!await CheckGPS(true))
                return;

            // Local time in year-month-day hours-minutes-seconds form with hyphens, used as the
            // GPX and cloud file name.
            var name = string.Format("{0:yyyy-MM-dd HH-mm-ss}", DateTime.Now);

            StaticData.TracklogGpx = GPXManager.NewGPX(false, name, StaticSettings.GpsBaseFolder);
            // The cloud save runs before the track structure is attached and its returned ID is
            // stored on the GPX.
            StaticData.TracklogGpx.DatabaseID = await GPXManager.CloudSave(StaticData.TracklogGpx, StaticSettings.GpsBaseFolder, name, true);
            StaticData.TracklogGpx.metadata.time = DateTime.Now;
            StaticData.TracklogGpx.metadata.timeSpecified = true;

            // A fresh track with one segment. Incoming points are appended to
            // StaticData.TracklogTrkseg by UpdateTracklogTrkSeg.
            StaticData.TracklogTrkseg = new trkseg();
            StaticData.TracklogTrk = new Track { name = "Track" };
            StaticData.TracklogTrk.trkseg.Add(StaticData.TracklogTrkseg);
            StaticData.TracklogGpx.Tracks.Add(StaticData.TracklogTrk);

            Status = GeolocationStatus.OnDelayedCentred;
            // Recording must be set before location updates start so that the track-point handler
            // accepts points.
            TracklogStatus = TracklogStatus.Recording;

            TracklogReloadInfo.Save();

            await StartGeolocation();
        }

        public async Task TracklogPause()
        {
            // TracklogStatus changes to Paused before StopGeolocation, which would otherwise
            // return without stopping updates while Recording.
            TracklogStatus = TracklogStatus.Paused;
            TracklogReloadInfo.Save();
            TracklogReloadInfo.DeleteGpxFile();
            Status = GeolocationStatus.Off;
            await StopGeolocation();
        }

        public async Task TracklogResume()
        {
            if (!await CheckGPS(true))
                return;

            // Resuming starts a new segment in the existing track, so the paused interval becomes
            // a break between segments. This depends on TracklogTrk having been set by
            // TracklogStart.
            StaticData.TracklogTrkseg = new trkseg();
            StaticData.TracklogTrk.trkseg.Add(StaticData.TracklogTrkseg);
            TracklogStatus = TracklogStatus.Recording;
            Status = GeolocationStatus.OnDelayedCentred;
            TracklogReloadInfo.Save();
            await StartGeolocation();
        }

        public async Task TracklogStop()
        {
            // Both states are cleared first so that StopGeolocation actually stops updates. The
            // tracklog objects are released afterwards and statistics are refreshed if that
            // service is registered.
            Status = GeolocationStatus.Off;
            TracklogStatus = TracklogStatus.Stopped;
            await StopGeolocation();

            TracklogReloadInfo.Clear();

            StaticData.TracklogGpx = null;
            StaticData.TracklogTrk = null;
            StaticData.TracklogTrkseg = null;
            OMN2.Services.ServiceLocator.Instance.GetService<StatisticsViewModel>()?.Refresh();
        }

        public async Task StartGeolocation()
        {
            try
            {
                if (Status == GeolocationStatus.Off)
                    return;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// While Recording this returns without doing anything, which keeps the GPS running for the
        /// tracklog. By default it also clears the last location and refreshes statistics.
        /// </summary>
        public async Task StopGeolocation(bool aSetLastLocationNull = true)
        {
            if (TracklogStatus == TracklogStatus.Recording)
                return;

            await CoreDeviceServices.StopLocationUpdate();
            if (aSetLastLocationNull)
            {
                StaticData.LastLocation = null;
                OMN2.Services.ServiceLocator.Instance.GetService<StatisticsViewModel>()?.Refresh();
            }

            StaticData.ForceRepaint = true;
        }
    }
}
