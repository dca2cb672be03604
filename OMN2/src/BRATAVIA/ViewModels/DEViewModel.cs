/*
 * Presents the state of open GPX files to a Cocoa view: enable flags, a profile caption and
 * colours built from StaticSettings, plus commands that pass through to GPXManager. Every flag is
 * a computed getter, so nothing is cached. The constructor hooks GPX collection, dirty, selection
 * and route-plotting events to Update, which raises change notifications so bindings re-read the
 * getters. Most flags read false while StaticData.PlottingRoute is set. File commands refresh
 * CoreOpenWindow after GPXManager finishes, and closing also resets the statistics view model.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using OMN2;
using OMN2.Commands;
using OMN2.CoreWindows;
using OMN2.Map;
using OMN2.Models;
using OMN2.Services;
using OMN2.Utils;
using OMN2.ViewModels;

namespace BRATAVIA.ViewModels
{
    public class DEViewModel : BaseViewModel
    {
        private readonly StatisticsViewModel _statisticsViewModel;

        public DEViewModel()
        {
            // These are static events, so every change to the GPX list, selection or plotting
            // state reaches this instance.
            GPXManager.GPXS.PropertyChanged += IsDirty_PropertyChanged;
            GPXManager.GPXS.CollectionChanged += GPXSchanged;
            GPXManager.GPXSelectionEventUpdate += GpxManagerOnGpxSelectionEventUpdate;
            StaticData.RoutePlottingUpdate += RoutePlottingUpdate;
            _statisticsViewModel = ServiceLocator.Instance.GetService<StatisticsViewModel>();
        }

        private void GpxManagerOnGpxSelectionEventUpdate()
        {
            Update();
        }

        private void RoutePlottingUpdate()
        {
            Update();
        }

        private void GPXSchanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
           Update();
        }

        /// <summary>
        /// Other property changes on the GPX collection are ignored; only dirty-state changes
        /// trigger a refresh.
        /// </summary>
        private void IsDirty_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDirty")
            {
                Update();
            }
        }

        public bool IsDirty
        {
            // Reads false during route plotting even when the selected file has unsaved changes.
            get { return (GPXManager.GetSelectedGpx() != null && GPXManager.GetSelectedGpx().IsDirty && StaticData.PlottingRoute == false); }
        }

        public bool IsAnyDirty
        {
            get
            {
                return GPXManager.GPXS.Any(gpx => (gpx.IsDirty && StaticData.PlottingRoute == false));
            }
        }
        public bool GpxFileOpen
        {
            get { return GPXManager.GPXS.Any() && StaticData.PlottingRoute == false; }
        }

        public bool GPXSelected
        {
            get { return GPXManager.GetSelectedGpx() != null && StaticData.PlottingRoute == false; }
        }

        /// <summary>
        /// Raises one notification per derived name so bindings re-evaluate the computed getters;
        /// nothing is stored.
        /// </summary>
        public void Update()
        {
            OnPropertyChanged("NewEnabled");
            OnPropertyChanged("IsDirty");
            OnPropertyChanged("IsAnyDirty");
            OnPropertyChanged("GpxFileOpen");
            OnPropertyChanged("GPXSelected");
            OnPropertyChanged("RenameEnabled");
            OnPropertyChanged("DeleteEnabled");

            OnPropertyChanged("StatsCols");

            OnPropertyChanged("OpenGMEnabled");

            OnPropertyChanged("ProfileEnabled");
            OnPropertyChanged("ProfileHeader");
         }

                    /// <summary>
                    /// Called after colour settings change, so the colour getters are read again.
                    /// </summary>
                    public void UpdateColours()
        {
            OnPropertyChanged("SelectedForegroundBrushLight");
            OnPropertyChanged("PrimaryHoverBrush");
            OnPropertyChanged("PrimaryHoverForegroundBrush");
            OnPropertyChanged("PrimaryHoverBrushLight");
            OnPropertyChanged("PrimaryHoverForegroundBrushLight");
            OnPropertyChanged("PrimaryHoverPen");
            OnPropertyChanged("SelectedBrush");
            OnPropertyChanged("SelectedBrushLight");
            OnPropertyChanged("SelectedPen");
            OnPropertyChanged("SelectedForegroundPen");
            OnPropertyChanged("SelectedPenLight");
            OnPropertyChanged("MouseOverShiftCtrl");
            OnPropertyChanged("BackgroundBrush");
            OnPropertyChanged("ForegroundBrush");
            OnPropertyChanged("SelectedForegroundBrush");
            OnPropertyChanged("SelectedForegroundBrushLight");
        }

        /// <summary>
        /// Reduces alpha by 100, floored at 0: 255 gives 155, 60 gives 0. The arithmetic is done in
        /// int, so it cannot wrap below zero.
        /// </summary>
        private byte Light(byte a)
        {
            return (byte)Math.Max(0, a - 100);
        }

        public NSColor PrimaryHoverBrush => NSColor.FromRgba(StaticSettings.PrimaryHoverColorR, StaticSettings.PrimaryHoverColorG, StaticSettings.PrimaryHoverColorB, StaticSettings.PrimaryHoverColorA);
        /// <summary>
        /// Picks white or black text from the hover colour, as decided by ForegroundColourWhite on
        /// its alpha and RGB.
        /// </summary>
        public NSColor PrimaryHoverForegroundBrush {
            get
            {
                if (MelvatraStyleManager.ForegroundColourWhite(StaticSettings.PrimaryHoverColorA, StaticSettings.PrimaryHoverColorR, StaticSettings.PrimaryHoverColorG, StaticSettings.PrimaryHoverColorB))
                {
                    return NSColor.White;
                }
                else
                {
                    return NSColor.Black;
                }
            }
        }

        public NSColor PrimaryHoverBrushLight => NSColor.FromRgba(StaticSettings.PrimaryHoverColorR, StaticSettings.PrimaryHoverColorG, StaticSettings.PrimaryHoverColorB, Light(StaticSettings.PrimaryHoverColorA));
        public NSColor PrimaryHoverForegroundBrushLight
        {
            get
            {
                // Uses the lightened alpha, so the text colour suits the more transparent
                // background.
                if (MelvatraStyleManager.ForegroundColourWhite(Light(StaticSettings.PrimaryHoverColorA), StaticSettings.PrimaryHoverColorR, StaticSettings.PrimaryHoverColorG, StaticSettings.PrimaryHoverColorB))
                {
                    return NSColor.White;
                }
                else
                {
                    return NSColor.Black;
                }
            }
        }

        public NSColor PrimaryHoverPen => NSColor.FromRgba(StaticSettings.PrimaryHoverColorR, StaticSettings.PrimaryHoverColorG, StaticSettings.PrimaryHoverColorB, StaticSettings.PrimaryHoverColorA);
        public NSColor SelectedBrush => NSColor.FromRgba(StaticSettings.SelectedColorR, StaticSettings.SelectedColorG, StaticSettings.SelectedColorB, StaticSettings.SelectedColorA);
        public NSColor SelectedBrushLight => NSColor.FromRgba(StaticSettings.SelectedColorR, StaticSettings.SelectedColorG, StaticSettings.SelectedColorB, Light(StaticSettings.SelectedColorA));
        public NSColor SelectedForegroundBrush
        {
            get
            {
                if (MelvatraStyleManager.ForegroundColourWhite(StaticSettings.SelectedColorA, StaticSettings.SelectedColorR, StaticSettings.SelectedColorG, StaticSettings.SelectedColorB))
                {
                    return NSColor.White;
                }
                else
                {
                    return NSColor.Black;
                }
            }
        }
        public NSColor SelectedForegroundBrushLight
        {
            get
            {
                if (MelvatraStyleManager.ForegroundColourWhite(Light(StaticSettings.SelectedColorA), StaticSettings.SelectedColorR, StaticSettings.SelectedColorG, StaticSettings.SelectedColorB))
                {
                    return NSColor.White;
                }
                else
                {
                    return NSColor.Black;
                }
            }
        }

        public NSColor SelectedPen => NSColor.FromRgba(StaticSettings.SelectedColorR, StaticSettings.SelectedColorG, StaticSettings.SelectedColorB, StaticSettings.SelectedColorA);
        public NSColor SelectedForegroundPen
        {
            get
            {
                if (MelvatraStyleManager.ForegroundColourWhite(StaticSettings.SelectedColorA, StaticSettings.SelectedColorR, StaticSettings.SelectedColorG, StaticSettings.SelectedColorB))
                {
                    return NSColor.White;
                }
                else
                {
                    return NSColor.Black;
                }
            }
        }
            public NSColor SelectedPenLight => NSColor.FromRgba(StaticSettings.SelectedColorR, StaticSettings.SelectedColorG, StaticSettings.SelectedColorB, Light(StaticSettings.SelectedColorA));


        public bool RenameEnabled => GPXManager.TrvRenameEnabled() && StaticData.PlottingRoute == false;

        public bool NewEnabled => StaticData.PlottingRoute == false;

        public bool OpenGMEnabled => StaticData.PlottingRoute == false;

        /// <summary>
        /// Unlike the other flags, it is not blocked during route plotting.
        /// </summary>
        public bool ProfileEnabled => GPXManager.TrvTrackRouteOrSegSelected();
        public string ProfileHeader
        {
            get
            {
                // Route takes priority over segment; anything else falls back to the track
                // caption.
                return GPXManager.TrvRouteSelected() ? "Route Profile" : GPXManager.TrvSegmentSelected() ? "Segement Profile" : " Track Profile";
            }
        }

        public async Task Rename()
        {
            await GPXManager.TrvRename();
        }

        public bool DeleteEnabled => GPXManager.CanDelete() && StaticData.PlottingRoute == false;

        public async Task Delete()
        {
            await GPXManager.DeleteSelections();
        }

        /// <summary>
        /// Closes only when a file is selected, but statistics are reset and the window refreshed
        /// either way.
        /// </summary>
        public async Task CloseFile()
        {
            var selectedGPX = GPXManager.GetSelectedGpx();
            if (selectedGPX != null) await GPXManager.CloseFile(selectedGPX.name);
            _statisticsViewModel.Set();
            CoreOpenWindow.Refresh();
        }

        public async Task CloseAll()
        {
            await GPXManager.CloseAll();
            _statisticsViewModel.Set();
            CoreOpenWindow.Refresh();
        }

        public async Task Save()
        {
            await GPXManager.Save();

            CoreOpenWindow.Refresh();
        }

        public async Task SaveAll()
        {
            // The dirty files are copied to a list first, so the set to save is fixed before any
            // save runs; they are then saved one at a time.
            foreach (var gpx in GPXManager.GPXS.Where(gpx => gpx.IsDirty).ToList())
            {
                await GPXManager.Save(gpx);
            }
            CoreOpenWindow.Refresh();
        }

        public async Task SaveAs()
        {
            await GPXManager.SaveAsToCloud();

            CoreOpenWindow.Refresh();
        }

        /// <summary>
        /// Not awaited and does not refresh the window, unlike SaveAs.
        /// </summary>
        public void FileSaveAs()
        {
            GPXManager.SaveAsToFile();
        }

        public void NewGpx()
        {
            GPXManager.NewGPX(true, "", "My Routes");
        }

        public void UnselectAll()
        {
            GPXManager.UnSelectAll();
        }


    }
}
