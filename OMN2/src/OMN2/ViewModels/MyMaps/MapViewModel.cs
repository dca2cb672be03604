/*
 * One map of the My Maps list: its name with its install state or download progress, and
 * whether it is the selected row.
 */
using System;
using OMN2.Models.MyMaps;

namespace OMN2.ViewModels.MyMaps
{
    using Map = OMN2.Models.MyMaps.Map;

    public class MapViewModel : BaseViewModel
    {
        private bool _isSelected;

        public MapViewModel(Map aMap)
        {
            Map = aMap;
        }

        public Map Map { get; }

        /// <summary>
        /// Raised when the row is selected.
        /// </summary>
        public event Action<MapViewModel> Selected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (SetProperty(ref _isSelected, value) && value)
                    Selected?.Invoke(this);
            }
        }

        public string DisplayInformation
        {
            get
            {
                switch (Map.DownloadStatus)
                {
                    case DownloadStatus.Downloading:
                    case DownloadStatus.PendingDownload:
                        return Map.UserMapName + " - Downloading" + Map.DownloadString();
                    case DownloadStatus.Verifying:
                    case DownloadStatus.PendingVerify:
                        return Map.UserMapName + " - Verifying" + Map.CountVerifyRemove();
                    case DownloadStatus.Removing:
                    case DownloadStatus.PendingRemove:
                        return Map.UserMapName + " - Removing" + Map.CountVerifyRemove();
                }
                switch (Map.Status)
                {
                    case MapStatus.Installed:
                        return Map.UserMapName + " - Installed";
                    case MapStatus.Partial:
                        return Map.UserMapName + " - Partially installed" + Map.Count();
                    default:
                        return Map.UserMapName;
                }
            }
        }

        public void Refresh()
        {
            RaisePropertyChanged(nameof(DisplayInformation));
        }
    }
}
