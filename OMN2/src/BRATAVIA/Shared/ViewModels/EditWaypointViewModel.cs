/*
 * View model for editing the name, comment and description of one waypoint. It follows
 * GPXManager's selection: at construction and on every selection event, it takes the single
 * selected waypoint, or none when more than one is selected. It then raises change notifications
 * for all four bound properties. With no waypoint, the text properties read as empty and Enabled
 * is false. The setters write straight into the waypoint and set StaticData.ForceRepaint so the
 * map redraws.
 */
using System.ComponentModel;
using OMN2.Map;
using OMN2.Utils;
using OMN2.ViewModels;

namespace BRATAVIA.Shared.ViewModels
{
    internal class EditWaypointViewModel : BaseViewModel, INotifyPropertyChanged
    {
        private Waypoint _waypoint;

        public EditWaypointViewModel()
        {
            GPXManager.GPXSelectionEventUpdate += GpxManagerOnGpxSelectionEventUpdate;

            // Called once directly so the fields match the current selection before any event
            // fires.
            GpxManagerOnGpxSelectionEventUpdate();
        }

        private void GpxManagerOnGpxSelectionEventUpdate()
        {
            _waypoint = GPXManager.MoreThanOneSelectedInWaypoints() ? null : GPXManager.GetOneSelectedWaypoint();

            OnPropertyChanged("Name");
            OnPropertyChanged("Comment");
            OnPropertyChanged("Description");
            OnPropertyChanged("Enabled");
        }

        public bool Enabled
        {
            get { return _waypoint != null; }
        }

        public string Name
        {
            // The getter reads nameNoTrim, while the setter writes name.
            get { return _waypoint != null ? _waypoint.nameNoTrim : ""; }
            set
            {
                if (_waypoint != null)
                {
                    _waypoint.name = value;
                }
                // A repaint is requested and the change is announced even when there is no
                // waypoint and nothing was stored.
                StaticData.ForceRepaint = true;
                OnPropertyChanged("Name");
            }
        }
        public string Comment
        {
            get { return _waypoint != null ? _waypoint.cmt : ""; }
            set
            {
                if (_waypoint != null)
                {
                    _waypoint.cmt = value;
                }
                StaticData.ForceRepaint = true;
                OnPropertyChanged("Comment");
            }
        }

        public string Description
        {
            get { return _waypoint != null ? _waypoint.desc : ""; }
            set
            {
                if (_waypoint != null)
                {
                    _waypoint.desc = value;
                }
                StaticData.ForceRepaint = true;
                OnPropertyChanged("Description");
            }
        }

    }
}
