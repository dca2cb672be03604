using System;
using System.Threading.Tasks;

using OMN2.Map;
using OMN2.ViewModels;

namespace OMN2.Utils
{
	public interface IDeviceServices
	{
		// This is the original device base tracklog
		// Needed a few changes for compatability
		trkseg TrkSeg { get; }

		MelvatraGPSObjectViewModel MelvatraGPSObjectViewModel { get; } // The V2 Tracklog

		void UpdateMessage(string aString);

		bool PermissionConnectivity { get;  }

		bool Connectivity { get; }

		bool ConnectivityWiFi { get; }

		bool ConnectivityCellular { get; }

		bool PermissionGPS();

		bool GPSEnabled { get; }

		bool IsGPSRunning { get; }

		Task StartLocationUpdate();

		Task StopLocationUpdate();

		bool PermissionCompass();

		void StartCompass();

		void StopCompass();

		event EventHandler GPSLocationUpdated;

		event EventHandler TrackPointAdded;

		event EventHandler CompassChanged;
	}
}
