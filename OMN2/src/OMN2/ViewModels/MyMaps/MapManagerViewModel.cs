/*
 * The My Maps window: the user's maps grouped by product, and the download, verify, remove,
 * cancel, sync and view commands on the selected map or on every map of the selected product.
 * A map is downloaded only where a subscription enables download or the map was bought in the
 * last two years, and NMDownload checks again that a subscription covers it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BRATAVIA.Shared.Models;
using BRATAVIA.Shared.Utils;
using CALROREX.Azure;
using OMN2.Map;
using OMN2.Models.MyMaps;
using OMN2.Utils;
using OMN2Core.Maps;

namespace OMN2.ViewModels.MyMaps
{
    public class MapManagerViewModel : BaseViewModel
    {
        private MapViewModel _selectedMap;
        private ProductViewModel _selectedProduct;
        private double _progressValue;
        private string _message;
        private bool _isSyncRunning;

        /// <summary>
        /// Raised with the map to show in the map view.
        /// </summary>
        public static event Action<MapViewModel> OnViewMap;

        public ObservableCollection<ProductViewModel> Products { get; } = new ObservableCollection<ProductViewModel>();

        public void Init()
        {
            Maps.Load();
            Products.Clear();
            foreach (var product in Maps.All.GroupBy(m => m.ProductName))
            {
                var maps = product.Select(m => new MapViewModel(m)).ToList();
                foreach (var map in maps)
                {
                    map.Selected += m => { _selectedMap = m; _selectedProduct = null; Changed(); };
                    map.Map.MapProgress = () => Progress(map);
                    map.Map.MapDownloaded = () => { map.Map.Status = map.Map.GetMapStatus(); Progress(map); };
                }
                var productViewModel = new ProductViewModel(product.Key, maps);
                productViewModel.Selected += p => { _selectedProduct = p; _selectedMap = null; Changed(); };
                Products.Add(productViewModel);
            }
        }

        /// <summary>
        /// The selected map, or every map of the selected product.
        /// </summary>
        private List<MapViewModel> SelectedMaps
        {
            get
            {
                if (_selectedMap != null) return new List<MapViewModel> { _selectedMap };
                return _selectedProduct?.MapViewModels.ToList() ?? new List<MapViewModel>();
            }
        }

        private bool Busy => SelectedMaps.Any(m => m.Map.DownloadStatus != DownloadStatus.NoAction);

        public bool CanExecuteAction => SelectedMaps.Count > 0 && !Busy && !IsSyncRunning;

        public bool CanExecuteView => _selectedMap != null;

        public bool CanExecuteVerifyOrRemove => SelectedMaps.Any(m => m.Map.Status != MapStatus.Downloadable) && !Busy && !IsSyncRunning;

        public bool CanExecuteCancelAll => NMDownloadService.PkgsDownloading();

        public string CommandTitle => "Download";

        public double ProgressValue
        {
            get { return _progressValue; }
            set { SetProperty(ref _progressValue, value); }
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public bool IsSyncRunning
        {
            get { return _isSyncRunning; }
            set { SetProperty(ref _isSyncRunning, value); }
        }

        public void ViewMap()
        {
            if (_selectedMap != null)
                OnViewMap?.Invoke(_selectedMap);
        }

        public async Task DoAction()
        {
            var maps = SelectedMaps;
            if (maps.Count == 0) return;
            if (!Plugins.CanDownload && maps.Any(m => m.Map.PurchasedDate < DateTime.UtcNow.AddYears(-2)))
            {
                await Plugins.NoValidSubscription();
                return;
            }
            await Queue(maps, DownloadStatus.PendingDownload, "Downloading");
        }

        public async Task Verify()
        {
            await Queue(SelectedMaps, DownloadStatus.PendingVerify, "Verifying");
        }

        public async Task Remove()
        {
            await Queue(SelectedMaps, DownloadStatus.PendingRemove, "Removing");
        }

        private async Task Queue(List<MapViewModel> aMaps, DownloadStatus aDownloadStatus, string aMessage)
        {
            foreach (var map in aMaps)
            {
                map.Map.DownloadStatus = aDownloadStatus;
                map.Refresh();
            }
            Message = aMessage;
            Changed();
            await NMDownload.AddToMapQueue(aMaps.Select(m => m.Map.ID).ToList(), aDownloadStatus);
            foreach (var map in aMaps.Where(m => m.Map.DownloadStatus == aDownloadStatus && !NMDownloadService.PkgsDownloading()))
            {
                // Nothing was queued: no subscription covers the map, or there was nothing to do.
                NoAction(map);
                Message = "";
            }
            Changed();
        }

        public async Task PauseAll()
        {
            await NMDownload.StopDownloads();
            foreach (var map in Products.SelectMany(p => p.MapViewModels))
                NoAction(map);
            Message = "";
            Changed();
        }

        // The map has no action queued: its row shows its status worked out again from the packages on disk.
        private static void NoAction(MapViewModel aMap)
        {
            aMap.Map.DownloadStatus = DownloadStatus.NoAction;
            aMap.Map.Status = aMap.Map.GetMapStatus();
            aMap.Refresh();
        }

        /// <summary>
        /// Pulls the user's maps, coverage grids and subscriptions from the cloud and lists the maps again.
        /// </summary>
        public async Task Sync()
        {
            IsSyncRunning = true;
            try
            {
                await AzureCloud.SyncData(true, StaticSettings.UserId, StaticData.DemoUserId);
                await MySubscriptions.Refresh();
                MasterPkgsManager.Clear();
                Init();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                IsSyncRunning = false;
            }
        }

        public void Refresh()
        {
            Maps.ClearMapStatus();
            foreach (var map in Products.SelectMany(p => p.MapViewModels))
                map.Refresh();
            Changed();
        }

        private void Progress(MapViewModel aMap)
        {
            var map = aMap.Map;
            ProgressValue = map.TotalToProcess == 0 ? 0 : 100.0 * map.TotalProcessed / map.TotalToProcess;
            if (map.DownloadStatus == DownloadStatus.NoAction)
                Message = "";
            aMap.Refresh();
            Changed();
        }

        private void Changed()
        {
            RaisePropertyChanged(nameof(CanExecuteAction));
        }
    }
}
