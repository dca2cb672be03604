/*
 * Moves a map-data folder tree to a new location on a BackgroundWorker, reporting percentage
 * progress to bound properties, and can move already-moved files back if the user cancels. Copy
 * starts the forward worker with a (source, destination) tuple. ExecuteCancelCopyCommand stops it,
 * swaps the two path fields and runs a second worker over the same move routine in the opposite
 * direction. Both workers share the progress and completion handlers. On a successful finish the
 * destination is saved as the packages folder. Progress doubles as the busy flag: nonzero blocks
 * CanCopy, and the completion handler resets it to 0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using OMN2.Commands;
using OMN2.Utils;
using OMN2.ViewModels;
using Tuple = System.Tuple;

namespace BRATAVIA.ViewModels
{
    public class CopyFilesViewModel : BaseViewModel
    {
        /// <summary>
        /// Percentage of files handled in the current run, from 0 to 100; 0 means idle.
        /// </summary>
        private int _progress;
        private string _sourceDirectory;
        private string _destinationDirectory;
       
        private string _progressString;
        public RelayCommand CopyCommand { get; internal set; }
        public RelayCommand CancelCopyCommand { get; internal set; }

        /// <summary>
        /// Forward-move worker; it is the only one that checks for cancellation.
        /// </summary>
        private BackgroundWorker tBackgroundWorker = new BackgroundWorker
        {
            WorkerReportsProgress = true,
            WorkerSupportsCancellation = true
        };

        /// <summary>
        /// Revert worker for the backwards move after a cancel; it runs to the end once started.
        /// </summary>
        private BackgroundWorker tBackgroundWorker2 = new BackgroundWorker
        {
            WorkerReportsProgress = true,
        };

        public CopyFilesViewModel()
        {
            CopyCommand = new RelayCommand(Copy, CanCopy);
            CancelCopyCommand = new RelayCommand(ExecuteCancelCopyCommand, CanCancelCopyCommand);

            // Starts from the saved packages folder, so the user only has to pick a destination.
            SourceDirectory = StaticSettings.PackagesFolder;
            CopyCommand.RaiseCanExecuteChanged();
        }

        private bool CanCancelCopyCommand()
        {
            return true;
        }
        /// <summary>
        /// Enabled only when a destination is set, differs from the source, and no run is in
        /// progress; a Progress of 37 disables it, as does destination == source after a finished
        /// move.
        /// </summary>
        private bool CanCopy()
        {
            if (_destinationDirectory == null)
            {
                return false;
            }
            return _sourceDirectory != _destinationDirectory && Progress == 0;
        }

        /// <summary>
        /// True only strictly between 0 and 100, so both the idle state (0) and the final 100
        /// report read as not moving.
        /// </summary>
        public bool MovingMapData => _progress > 0 && _progress < 100;

        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;

                NotifyPropertyChanged("Progress");
                NotifyPropertyChanged("MovingMapData");
                NotifyPropertyChanged("CanCancelCopyCommand");
                NotifyPropertyChanged("CancelCopyCommand");

                // Copy's enabled state depends on Progress, so it is re-queried on every progress
                // change.
                CopyCommand.RaiseCanExecuteChanged();
            }
        }

        public string SourceDirectory
        {
            get
            {
                return _sourceDirectory;
            }
            set
            {
                _sourceDirectory = value;
                NotifyPropertyChanged("SourceDirectory");
                NotifyPropertyChanged("CopyCommand");
                CopyCommand.RaiseCanExecuteChanged();
            }
        }
        
        public string DestinationDirectory
        {
            get
            {
                return _destinationDirectory;
            }
            set
            {
                _destinationDirectory = value;
                NotifyPropertyChanged("DestinationDirectory");
                NotifyPropertyChanged("CopyCommand");
                CopyCommand.RaiseCanExecuteChanged();
            }
        }
    
        public string ProgressString
        {
            get
            {
                return _progressString;
            }
            set
            {
                _progressString = value;
                NotifyPropertyChanged("ProgressString");
                NotifyPropertyChanged("MovingMapData");
            }
        }

        /// <summary>
        /// Recursively collects full file paths under sourceDir. Directories flagged as reparse
        /// points are not descended into, so their contents are never listed or moved.
        /// </summary>
        private static List<string> GetFiles(string sourceDir)
        {
            var fileNames = new List<string>();
            foreach (var name in Directory.GetFiles(sourceDir))
            {
                fileNames.Add(name);
            }
            foreach (var dir in Directory.GetDirectories(sourceDir))
            {
                if ((File.GetAttributes(dir) & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
                {
                    fileNames.AddRange(GetFiles(dir));
                }
            }
            return fileNames;
        }
       
        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, so bound properties are
        /// updated from there.
        /// </summary>
        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
            ProgressString = $"Moving - {e.ProgressPercentage}% done.";
        }


        /// <summary>
        /// Shared by the forward and revert workers. On success DestinationDirectory becomes the
        /// packages folder. After a revert the paths are swapped, so that is the original location
        /// again.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                ProgressString = "Move cancelled.";
            }
            else if (e.Error != null)
            {
                ProgressString = $"Move failed: {e.Error.Message}";
            }
            else
            {
                StaticSettings.PackagesFolder = DestinationDirectory; // Only on success
                // CreateDirectory also returns the folder when it already exists, so this succeeds
                // whether or not "findplace" was moved along.
                StaticSettings.GazetteersFolder = Directory.CreateDirectory(Path.Combine(StaticSettings.PackagesFolder, "findplace")).FullName;
                StaticSettings.Save();
                // Source now equals destination, which keeps Copy disabled until another
                // destination is chosen.
                SourceDirectory = StaticSettings.PackagesFolder;
                ProgressString = "Move Finished";
            }
            // Runs for every outcome and marks the view model idle again, which re-enables Copy.
            Progress = 0;
        }

        public async void Copy()
        {
            var result = await MessageBoxShared.ShowQuestionAsync("Depending on how much mapping you have, moving your map data could take a while. If you cancel the copy, we will move the copied data back to the original location. Are you sure you wish to move your map data? ", "Move Map Data ?");
            if (!result) return;

            // Removing before adding keeps exactly one subscription per handler, however many
            // times Copy runs.
            tBackgroundWorker.DoWork -= bw_DoWork;
            tBackgroundWorker.ProgressChanged -= bw_ProgressChanged;
            tBackgroundWorker.RunWorkerCompleted -= bw_RunWorkerCompleted;
            tBackgroundWorker.DoWork += bw_DoWork;
            tBackgroundWorker.ProgressChanged += bw_ProgressChanged;
            tBackgroundWorker.RunWorkerCompleted += bw_RunWorkerCompleted;

            Progress = 0;
            ProgressString = "Starting move";
            if (_sourceDirectory == null || _destinationDirectory == null)
            {
                return;
            }
            var pathTuple = new Tuple<string, string>(_sourceDirectory, _destinationDirectory);
            tBackgroundWorker.RunWorkerAsync(pathTuple);
        }
        /// <summary>
        /// Ignored when nothing is running, a cancel is already pending, or a revert is under way.
        /// </summary>
        private async void ExecuteCancelCopyCommand()
        {
            if (Progress <= 0 || !tBackgroundWorker.WorkerSupportsCancellation || tBackgroundWorker.CancellationPending || tBackgroundWorker2.IsBusy)
            {
                return;
            }
            tBackgroundWorker.CancelAsync(); // Stop the backgroundworker work and get the backwards copy work going to restore data positions
            while (tBackgroundWorker.IsBusy) await System.Threading.Tasks.Task.Delay(20);
            if (_sourceDirectory == _destinationDirectory) return; // the move ended before the cancel: nothing to move back

            tBackgroundWorker2.ProgressChanged -= bw_ProgressChanged;
            tBackgroundWorker2.RunWorkerCompleted -= bw_RunWorkerCompleted;
            tBackgroundWorker2.ProgressChanged += bw_ProgressChanged;
            tBackgroundWorker2.RunWorkerCompleted += bw_RunWorkerCompleted;

            Progress = 0;

            ProgressString = "Reverting System." ;

            tBackgroundWorker2.DoWork -= bw_DoWorkRepair;
            tBackgroundWorker2.DoWork += bw_DoWorkRepair;
            tBackgroundWorker2.WorkerSupportsCancellation = false;

            Progress = 0;
            // The swap writes the fields directly, so no change notifications fire; the revert
            // moves files from the destination back to the source.
            var temp = _sourceDirectory;
            _sourceDirectory = _destinationDirectory;
            _destinationDirectory = temp;
            if (_sourceDirectory == null || _destinationDirectory == null)
            {
                return;
            }
            var pathTuple = new Tuple<string, string>(_sourceDirectory, _destinationDirectory);
            tBackgroundWorker2.RunWorkerAsync(pathTuple);

        }

        /// <summary>
        /// The same per-file move as bw_DoWork, without cancellation checks, used to return files
        /// to their original folder.
        /// </summary>
        private void bw_DoWorkRepair(object sender, DoWorkEventArgs e)

        {
            var worker = sender as BackgroundWorker;
            var paths = (Tuple<string, string>)e.Argument;

            var old = paths.Item1;
            var newFolder = paths.Item2;

            if (string.IsNullOrEmpty(old))
                return;
            var allFiles = GetFiles(old); // Get ALL Files on source
            var total = allFiles.Count;
            double n = 0;

            foreach (var file in allFiles.ToArray()) // Repair back to original spot

            {
                var newFileName = file.Replace(old, newFolder);
                var fileInfo = new FileInfo(newFileName);
                var folder = fileInfo.DirectoryName;
                if (folder == null) return;

                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                // When the target already exists, the source copy is deleted and the file already
                // at the target is kept.
                if (!File.Exists(newFileName))
                    File.Move(file, newFileName);
                else File.Delete(file); // dups
                n++;
                // Clamped to 99 so 100 is reported only after cleanup. With 3 files: 33, 66, then
                // 100 clamped to 99.
                var percentComplete = (n / total) * 100;
                if (percentComplete > 99)
                    percentComplete = 99;
                worker?.ReportProgress((int) percentComplete);
            }

            DeleteEmptyDirectories(old);
            worker?.ReportProgress(100);
            return;

        }



        /// <summary>
        /// Moves every file under Item1 to the same relative path under Item2, creating folders as
        /// needed, then removes the emptied source folders. An empty source list skips the loop, so
        /// no division by zero happens.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            var paths = (Tuple<string,string>)e.Argument;

            var old = paths.Item1;
            var newFolder = paths.Item2;

            if (string.IsNullOrEmpty(old))
                return;
            var allFiles = GetFiles(old);
            var total = allFiles.Count;
            double n = 0;

            foreach (var file in allFiles.ToArray())
            {
                // Checked before each file, so a cancel takes effect between files and
                // already-moved files stay at the destination.
                if (worker != null && worker.CancellationPending)
                {
                    // Marks the run as cancelled for RunWorkerCompleted; cleanup and the final
                    // report still run after the break.
                    e.Cancel = true;
                    break;
                }
                else
                {
                    var newFileName = file.Replace(old, newFolder);
                    var fileInfo = new FileInfo(newFileName);
                    var folder = fileInfo.DirectoryName;
                    if (folder == null) return;

                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);
                    if (!File.Exists(newFileName))
                        File.Move(file, newFileName);
                    else File.Delete(file); // dups
                    n++;
                    var percentComplete = (n / total) * 100;
                    if (percentComplete > 99)
                        percentComplete = 99;
                    worker?.ReportProgress((int) percentComplete);
                }
            }

            DeleteEmptyDirectories(old);
            worker?.ReportProgress(100);
            return;
        }

        /// <summary>
        /// Post-order recursion: children are cleared first, so a parent emptied by that cleanup is
        /// deleted in the same pass. startLocation itself is kept.
        /// </summary>
        private static void DeleteEmptyDirectories(string startLocation)
        {
            var dirs = new List<string>(Directory.GetDirectories(startLocation));
            foreach (var directory in dirs)
            {
                DeleteEmptyDirectories(directory);
                if (Directory.GetFiles(directory).Length == 0 && Directory.GetDirectories(directory).Length == 0)
                {
                    // Non-recursive delete; the check above guarantees the folder is empty.
                    Directory.Delete(directory, false);
                }
            }
        }
    }
}
