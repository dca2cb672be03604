/*
 * Holds one GPS fix (position, accuracy, altitude, heading, speed and time), with each setter
 * raising a property-change notification. It converts the fix into a WGS84 grid point for the map
 * and offers a partial copy and a field-by-field comparison.
 */
using OMN2.Map;
using OMN2.Grids.GPs;
using System;

namespace OMN2.ViewModels
{
    public class MelvatraGPSObjectViewModel : BaseViewModel
    {
        double _latitude;
        double _longitude;
        double _accuracy;
        double _altitude;
        double _altitudeAccuracy;
        double _heading;
        double _speed;
        DateTimeOffset _timestamp;

        public double Latitude
        {
            get { return _latitude; }
            set { SetProperty(ref _latitude, value, "Latitude"); }
        }

        public double Longitude
        {
            get { return _longitude; }
            set { SetProperty(ref _longitude, value, "Longitude"); }
        }

        public double Accuracy
        {
            get { return _accuracy; }
            set { SetProperty(ref _accuracy, value, "Accuracy"); }
        }

        public double Altitude
        {
            get { return _altitude; }
            set { SetProperty(ref _altitude, value, "Altitude"); }
        }

        public double AltitudeAccuracy
        {
            get { return _altitudeAccuracy; }
            set { SetProperty(ref _altitudeAccuracy, value, "AltitudeAccuracy"); }
        }

        public double Heading
        {
            get { return _heading; }
            set { SetProperty(ref _heading, value, "Heading"); }
        }

        public double Speed
        {
            get { return _speed; }
            set { SetProperty(ref _speed, value, "Speed"); }
        }

        public DateTimeOffset Timestamp
        {
            get { return _timestamp; }
            set { SetProperty(ref _timestamp, value, "Timestamp"); }
        }

        /// <summary>
        /// Builds a new GP on each read from the current values, passing longitude before latitude.
        /// </summary>
        public GP GridPoint
        {
            get
            {
                return new GP(GPDatum.WGS84, Longitude, Latitude);
            }
        }

        public MelvatraGPSObjectViewModel(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// Copies only position, accuracy, altitude and timestamp. Heading, speed and altitude
        /// accuracy are left at their defaults in the copy.
        /// </summary>
        public MelvatraGPSObjectViewModel Copy()
        {
            return new MelvatraGPSObjectViewModel(Latitude, Longitude)
            {
                Accuracy = Accuracy,
                Altitude = Altitude,
                Timestamp = Timestamp
            };
        }

        /// <summary>
        /// Compares the same five fields that Copy keeps, using exact equality on doubles, so a
        /// copy compares equal to its source. aGPS must not be null.
        /// </summary>
        public bool Equals(MelvatraGPSObjectViewModel aGPS)
        {
            if (aGPS.Latitude != Latitude)
                return false;

            if (aGPS.Longitude != Longitude)
                return false;

            if (aGPS.Accuracy != Accuracy)
                return false;

            if (aGPS.Altitude != Altitude)
                return false;

            if (aGPS.Timestamp != Timestamp)
                return false;

            return true;
        }
    }
}
