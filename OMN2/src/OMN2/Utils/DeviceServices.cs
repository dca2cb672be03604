/*
 * Implements IDeviceServices mostly with fixed answers: Wi-Fi always reports connected, GPS
 * permission is true, compass permission is false, and the location and compass start and stop
 * methods do no work. Connectivity is the only member that does real work, probing the network
 * each time it is read. The getter-only properties are never assigned here, so they keep their
 * default values.
 */
#region Using

using OMN2.Map;
using OMN2.Services;
using OMN2.ViewModels;
using System;
using System.Threading.Tasks;
using System.Net;

#endregion

namespace OMN2.Utils
{
    public class DeviceServices : IDeviceServices
    {
        public Map.trkseg TrkSeg { get; }

        public MelvatraGPSObjectViewModel MelvatraGPSObjectViewModel { get; }

        public event EventHandler GPSLocationUpdated;

        public event EventHandler TrackPointAdded;

        public event EventHandler CompassChanged;

        public bool PermissionConnectivity { get; }

        /// <summary>
        /// Blocks the caller on a web request on every read. It opens the address from the
        /// ConnectivityUrl setting, or a fixed address when that setting is null, and returns true
        /// if the stream opens. Any exception, such as no network or a bad address, yields false.
        /// </summary>
        public bool Connectivity
        {
            get
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        using (client.OpenRead(WebSettings.Instance.GetSettings("ConnectivityUrl") ?? "http://www.google.co.uk"))
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                    return false;
                }
            }
        }


        public bool ConnectivityWiFi => true;

        public bool ConnectivityCellular { get; }

        public bool PermissionGPS()
        {
           return true;
        }

        public bool GPSEnabled { get; }

        public bool IsGPSRunning { get; }

        public async Task StartLocationUpdate()
        {
        }
        public async Task StopLocationUpdate()
        {
        }
        public bool PermissionCompass()
        {
          return false;
        }

        public void StartCompass()
        {
        }

        public void StopCompass()
        {
        }

        /// <summary>
        /// Ignores runInBackground and returns an already completed task.
        /// </summary>
        public Task StartLocationUpdate(bool runInBackground = false)
        {
            return Task.FromResult(0);
        }

        public void UpdateMessage(string aString)
        {

        }


    }
        
}
