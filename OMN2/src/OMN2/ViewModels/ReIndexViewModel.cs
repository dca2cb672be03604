/*
 * Re-index: rebuilds each map type's coverage grids (gba.gbaz, which packages are on disk, and
 * gbs.gbsz, their sizes) from the package files in the packages folder, one map type after the
 * other in the background; Cancel stops after the map type being done.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OMN2.Map;
using OMN2.Utils;

namespace OMN2.ViewModels
{
    public class ReIndexViewModel : BaseViewModel
    {
        bool _running, _cancel;
        string _message = "";
        double _progressValue, _maximumValue = 1;

        public string IntroText => "Re-index rebuilds the index of the map data on this computer from the map files in the map data folder.";

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public double ProgressValue
        {
            get { return _progressValue; }
            set { SetProperty(ref _progressValue, value); }
        }

        public double MaximumValue
        {
            get { return _maximumValue; }
            set { SetProperty(ref _maximumValue, value); }
        }

        public bool CanExecuteReIndex => !_running;
        public bool CanExecuteCancel => _running;
        public bool CanExecuteExit => !_running;

        void SetRunning(bool aRunning)
        {
            _running = aRunning;
            RaisePropertyChanged(nameof(CanExecuteReIndex));
            RaisePropertyChanged(nameof(CanExecuteCancel));
            RaisePropertyChanged(nameof(CanExecuteExit));
        }

        public Task BtnReIndex_Click()
        {
            if (_running)
                return Task.CompletedTask;
            _cancel = false;
            SetRunning(true);
            return Task.Run(() => ReIndex());
        }

        public void BtnCancel_Click()
        {
            _cancel = true;
        }

        void ReIndex()
        {
            try
            {
                var folder = StaticSettings.PackagesFolder;
                var mapTypes = Directory.Exists(folder)
                    ? Directory.GetDirectories(folder).Select(Path.GetFileName).Where(m => MapTypes.GetMapTypeZooms(m).Length > 0).ToList()
                    : new System.Collections.Generic.List<string>();
                MaximumValue = mapTypes.Count;
                ProgressValue = 0;
                foreach (var mapType in mapTypes)
                {
                    if (_cancel)
                        break;
                    Message = "Re-indexing " + mapType;
                    foreach (var zoom in MapTypes.GetMapTypeZooms(mapType))
                    {
                        var dir = Path.Combine(folder, mapType, "1", zoom.ToString(CultureInfo.InvariantCulture));
                        foreach (var file in new[] { "gba.gbaz", "gbs.gbsz" }.Select(f => Path.Combine(dir, f)).Where(File.Exists))
                            File.Delete(file);
                    }
                    MasterPkgsManager.Clear();
                    MasterPkgsManager.ProcessMapDirectoryGBAS(mapType);
                    ProgressValue++;
                }
                MasterPkgsManager.Clear();
                StaticData.ForceTileReload = true;
                Message = _cancel ? "Re-index cancelled." : "Re-index complete.";
            }
            catch (IOException e)
            {
                Message = "Re-index failed: " + e.Message;
            }
            finally
            {
                SetRunning(false);
            }
        }
    }
}
