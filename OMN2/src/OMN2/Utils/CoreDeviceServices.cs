/*
 * Wraps one platform IDeviceServices object behind static properties, so any code can query
 * connectivity, GPS and compass state or start and stop location and compass updates. The
 * constructor stores the service in a static field, so an instance must be constructed before any
 * static member is used, and constructing another instance replaces the service for every caller.
 * Connect subscribes the instance to the service's location, track-point and compass events and
 * re-raises the first two through static events, with this instance as sender. Disconnect must be
 * called on the same instance to remove those handlers.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using OMN2.Map;
using OMN2.Services;
using OMN2.ViewModels;
using BRATAVIA.Shared.Utils;

namespace OMN2.Utils
{
	public class CoreDeviceServices
	{
		/// <summary>
		/// Shared by every instance and every static member. It is null until the constructor runs,
		/// so earlier static calls throw NullReferenceException.
		/// </summary>
		private static IDeviceServices _deviceServices;

		public static event EventHandler GPSLocationUpdated;
		public static event EventHandler TrackPointAdded;

		public trkseg TrkSeg {
			get { return _deviceServices.TrkSeg; }
		}

		public MelvatraGPSObjectViewModel MelvatraGPSObjectViewModel{
			get { return _deviceServices.MelvatraGPSObjectViewModel; }
		}

		public CoreDeviceServices(IDeviceServices aDeviceServices)
		{
			_deviceServices = aDeviceServices;
		}

		public void Connect ()
		{
			try
			{
				_deviceServices.GPSLocationUpdated += LocationUpdated;
				_deviceServices.TrackPointAdded += TrackPointAddedToTrack;
				_deviceServices.CompassChanged += CompassChanged;
			}
			catch (Exception e)
			{
				System.Console.WriteLine (e);
			}
		}

		public void Disconnect ()
		{
			try
			{
				_deviceServices.GPSLocationUpdated -= LocationUpdated;
				_deviceServices.TrackPointAdded -= TrackPointAddedToTrack;
				_deviceServices.CompassChanged -= CompassChanged;
			}
			catch (Exception e)
			{
				System.Console.WriteLine (e);
			}
		}

		///<summary>
		/// Connectivity
		///</summary>

		public static bool PermissionConnectivity {
			get { return _deviceServices.PermissionConnectivity;}
		}

		public static async Task RequestConnectivity()
		{
			await MessageBoxShared.ShowAsync("Please turn on internet", "Connectivity");
		}

		public static bool ConnectivityWiFi {
			get { return _deviceServices.ConnectivityWiFi; }
		}

		public static bool ConnectivityCellular {
			get { return _deviceServices.ConnectivityCellular; }
		}

		public static bool Connectivity {
			get { return _deviceServices.Connectivity; }
		}

		///<summary>
		/// GPS
		///</summary>

		public static bool PermissionGPS()
		{
			System.Console.WriteLine("PermissionGPS");
			return _deviceServices.PermissionGPS();
		}

		public static bool GPSEnabled {
			get { return _deviceServices.GPSEnabled; }
		}

		public static bool PermissionCompass()
		{
			return _deviceServices.PermissionCompass();
		}

		public static bool IsGPSRunning {
			get { return _deviceServices.IsGPSRunning; }
		}

		public static async Task RequestGPS()
		{
			await MessageBoxShared.ShowAsync("Please turn on Location Services within Android to allow OMN access to your location.", "GPS");
		}

		/// <summary>
		/// Reloads any leftover track log before starting updates, so points written earlier are in
		/// memory before new fixes arrive.
		/// </summary>
		public static async Task StartLocationUpdate (bool aBackground)
		{
			// Ensure that trackpoints are read in from any lingering log.
			await TracklogReloadInfo.Load();
			await _deviceServices.StartLocationUpdate();
		}
        
		public static async Task StopLocationUpdate ()
		{
			await _deviceServices.StopLocationUpdate ();
		}

		public static void StartCompass()
		{
			_deviceServices.StartCompass();
		}

		public static void StopCompass()
		{
			_deviceServices.StopCompass();
		}

		// controller hears event here and forwards to main event
		private void TrackPointAddedToTrack(object sender, EventArgs e)
		{
			if(TrackPointAdded != null)
			{
				TrackPointAdded (this, e);
			}
		}

		private void LocationUpdated(object sender, EventArgs e)
		{
			try{
				if (GPSLocationUpdated != null)
				{
					// Listeners always receive null event arguments, not the platform's e, so only
					// the sender carries meaning.
					GPSLocationUpdated (this, null);
				}
			}
			catch(Exception ex){
				Console.WriteLine (ex);
				// The exception is logged and then rethrown, so a failing listener still
				// propagates back into the platform service that raised the event.
				throw;
			}
		}		

		private void CompassChanged(object sender, EventArgs e)
		{
		}
	}
}
