/*
 * Runs the Find panel: an offline place search, with a one-time download of the gazetteer data it
 * needs. On construction it asks Maps which gazetteers are missing and offers to download them; a
 * background worker fetches each file, zlib-decompresses it from .gazx to .gaz and reports
 * per-file progress. A search runs on a new BackgroundWorker once the text has at least three
 * characters. It queries every gazetteer catalog in parallel into the shared Places list, guarded
 * by _searchLock, then rebuilds Rows as dynamic ExpandoObject records and ColumnConfig to match
 * them. The selected row feeds GotoCommand, which centres the focused map, and AddWayPointCommand,
 * which adds a waypoint to the left map.
 */
using OMN2.Commands;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2.Models;
using OMN2.Models.MyMaps;
using OMN2.Utils;
using OMN2Core.Utils.Zlib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CustomColumn = OMN2.Models.CustomColumn;

namespace OMN2.ViewModels
{
    public class FindViewModel : BaseViewModel, ICloseable
    {
        /// <summary>
        /// Download worker; its handlers are attached only once the user accepts the download
        /// prompt in CheckGazDownload.
        /// </summary>
        BackgroundWorker tBackgroundWorker = new BackgroundWorker { WorkerReportsProgress = true };

        public static Action<GP> OnGotoPlace;

        /// <summary>
        /// Maps.Load runs before CheckGazDownload, which asks Maps which gazetteers are not
        /// installed.
        /// </summary>
        public FindViewModel()
        {
            GotoCommand = new RelayCommand(ExecuteGotoCommand, CanExecuteGotoCommand);
            SearchCommand = new RelayCommand(ExecuteSearchCommand, CanExecuteSearchCommand);
            AddWayPointCommand = new RelayCommand(AddWayPoint);

            Maps.Load();
            CheckGazDownload();
        }

        private async Task CheckGazDownload()
        {
            // Each tuple holds the server path (Item1), the expected uncompressed length compared
            // with FileInfo.Length (Item2), and a size (Item3) whose sum is divided by 1024 and
            // rounded for the prompt; sizes 3000 and 2500 give 5500/1024 = 5.37, shown as 5.
            List<Tuple<string, int, int>> GazNotInstalled = Maps.GazMapsNotInstalled();

            if (GazNotInstalled.Count > 0 && !warningShown)
            {
                double TotalSize = GazNotInstalled.Sum(tuple => tuple.Item3);
                TotalSize = Math.Round(TotalSize / 1024);

                if (await MessageBoxShared.ShowQuestionAsync(string.Format("Find needs to download data for offline searching to be enabled. This data is approximately {0} Mb. Download now?", TotalSize), "Find"))
                {
                    Download = true;
                    tBackgroundWorker.WorkerReportsProgress = true;
                    tBackgroundWorker.WorkerSupportsCancellation = true;
                    tBackgroundWorker.DoWork += bw_DoWork;
                    tBackgroundWorker.ProgressChanged += bw_ProgressChanged;
                    tBackgroundWorker.RunWorkerCompleted += bw_RunWorkerCompleted;

                    ProgressValue = 0;
                    Total = GazNotInstalled.Count;
                    tBackgroundWorker.RunWorkerAsync(GazNotInstalled);
                }
                // Static, so the prompt appears at most once per process across all FindViewModel
                // instances, whether the user accepted or declined.
                warningShown = true;
            }
        }

        private static bool warningShown;
        /// <summary>
        /// Number of files queued; the denominator for the progress figures.
        /// </summary>
        private int Total;
        /// <summary>
        /// Only requests cancellation: DoWork checks CancellationPending before each file, so a
        /// file already downloading completes first.
        /// </summary>
        public void CancelDownload()
        {
            if (tBackgroundWorker.WorkerSupportsCancellation)
            {
                // Cancel the asynchronous operation.
                tBackgroundWorker.CancelAsync();
                Progress = "Cancelling – finishing current data block download.";
            }
        }
        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage carries the 1-based file index rather than a percentage; file 3
            // of 8 gives (3/8)*100 = 37.5, stored as 37.
            double p = (int)e.ProgressPercentage;
            ProgressValue = (int)((p / this.Total) * 100);
            Progress = string.Format("Downloading {0} of {1}", p, this.Total);
        }
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            var data = (List<Tuple<string, int, int>>)e.Argument;
            int i = 0;

            foreach (var tuple in data)
            {
                if (worker != null && worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                i++;
                worker.ReportProgress(i);

                // Item1 starts with a separator: directory is the text between the first character
                // and the next '/', file is the rest, so "/uk/a.gazx" yields "uk" and "a.gazx".
                var directory = tuple.Item1.Substring(1, tuple.Item1.IndexOf("/", 1) - 1);
                var file = tuple.Item1.Substring(tuple.Item1.IndexOf("/", 1) + 1);

                string fileName = Path.GetFileName(tuple.Item1);

                string fname = Path.Combine(StaticSettings.GazetteersFolder, fileName);

                // The uncompressed name replaces every "gazx" in the full path with "gaz".
                var fnameUncompressed = fname.Replace("gazx", "gaz");

                // A file is skipped when its .gaz copy exists with exactly the expected length;
                // otherwise the stale copy is deleted (File.Delete does not throw for a missing
                // file) and fetched again.
                if (!File.Exists(fnameUncompressed) || new FileInfo(fnameUncompressed).Length != tuple.Item2)
                {
                    File.Delete(fnameUncompressed);

                    using (var myWebClient = new System.Net.WebClient())
                    {
                        // A null proxy makes WebClient connect directly instead of through the
                        // system proxy.
                        myWebClient.Proxy = null;
                        var fn = string.Format("{0}{1}/{2}", StaticData.StreamingUrl, directory, file);
                        myWebClient.DownloadFile(fn, fname);
                    }

                    // The compressed download is only an intermediate: it is decompressed next to
                    // itself and then removed.
                    UnZipGazetteer(fname);

                    File.Delete(fname);
                }
            }
        }

        /// <summary>
        /// Streams the zlib data from the .gazx file into the matching .gaz path through
        /// ZipStream.UnZlib.
        /// </summary>
        private static void UnZipGazetteer(string filename)
        {
            using (FileStream input = File.OpenRead(filename))
            {
                using (FileStream output = File.OpenWrite(filename.Replace("gazx", "gaz")))
                    ZipStream.UnZlib(input, output);
            }
        }

        /// <summary>
        /// Exceptions thrown inside DoWork, such as a failed download, arrive here as e.Error. A
        /// successful run leaves the last "Downloading" message in Progress, and Download is
        /// cleared in every case.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                Progress = "Canceled!";
            }
            else if (e.Error != null)
            {
                Progress = "Download failed: " + e.Error.Message;
            }

            Download = false;
        }

        bool _download;
        public bool Download
        {
            get { return _download; }
            set { SetProperty(ref _download, value); }
        }

        string _progress;
        public string Progress
        {
            get { return _progress; }
            set { SetProperty(ref _progress, value); }
        }

        int _progressValue;
        public int ProgressValue
        {
            get { return _progressValue; }
            set { SetProperty(ref _progressValue, value); }
        }

        public RelayCommand GotoCommand { get; internal set; }
        public RelayCommand SearchCommand { get; internal set; }

        /// <summary>
        /// Enforced both by CanExecuteSearchCommand and at the start of ExecuteSearchCommand.
        /// </summary>
        const int MIN_SEARCH_STRING = 3;
        FindPlaceFilter _currentOption;
        /// <summary>
        /// A changed filter reruns the search at once; ExecuteSearchCommand returns without
        /// searching while the text is too short.
        /// </summary>
        public FindPlaceFilter CurrentOption
        {
            get { return _currentOption; }
            set
            {
                if (value != _currentOption)
                {
                    SetProperty(ref _currentOption, value);
                    ExecuteSearchCommand();
                }
                SetProperty(ref _currentOption, value);
            }
        }

        string _SearchText;
        public string SearchText
        {
            get { return _SearchText; }
            set
            {
                SetProperty(ref _SearchText, value);

                SearchCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Shared accumulator for one search: cleared at the start and filled from parallel catalog
        /// lookups.
        /// </summary>
        List<Place> Places = new List<Place>();

        bool _Searching;
        public bool Searching
        {
            get { return _Searching; }
            set { SetProperty(ref _Searching, value); }
        }

        List<object> _Rows;
        public List<object> Rows
        {
            get { return _Rows; }
            set { SetProperty(ref _Rows, value); }
        }

        List<Column> _columns;
        public List<Column> Columns
        {
            get { return _columns; }
            set { SetProperty(ref _columns, value); }
        }

        object _searchResultSelectedItem;

        protected virtual bool CanExecuteGotoCommand() { return SearchResultSelectedItem != null; }
        public void ExecuteGotoCommand()
        {
            // Anything that is not an ExpandoObject, or has an empty Position, is ignored.
            var tDynamic = SearchResultSelectedItem as ExpandoObject;

            if (tDynamic == null)
                return;

            var t = ((IDictionary<string, object>)tDynamic)["Position"];

            if (t == null || string.IsNullOrEmpty((string)t))
                return;

            var Lat = ((IDictionary<string, object>)tDynamic)["Lat"];

            var Lon = ((IDictionary<string, object>)tDynamic)["Lon"];

            // Lat and Lon are the raw WGS84 doubles stored with the row, not the datum-converted
            // Position text; the new point becomes both the find result and the focused map's
            // centre.
            StaticData.FocusedMap.CentreGP = StaticData.FindPlaceResult = new GP(new GPGrid_WGS84((double)Lat, (double)Lon));
        }

        public System.Windows.Input.ICommand AddWayPointCommand { get; set; }

        void AddWayPoint()
        {
            var tDynamic = SearchResultSelectedItem as ExpandoObject;

            if (tDynamic == null)
                return;

            var t = ((IDictionary<string, object>)tDynamic)["Position"];

            if (t == null || string.IsNullOrEmpty((string)t))
                return;

            var Lat = ((IDictionary<string, object>)tDynamic)["Lat"];

            var Lon = ((IDictionary<string, object>)tDynamic)["Lon"];

            // The waypoint uses the left map's current map type and zoom ID, whichever map is
            // focused.
            var point = new PixelPoint(new GP(new GPGrid_WGS84((double)Lat, (double)Lon)), StaticData.LeftMap.Centre._MapTypeZoomID);

            StaticData.LeftMap.AddWaypoint(point);
        }

        /// <summary>
        /// A null SearchText gives a null length, so the comparison is false and the command is
        /// disabled.
        /// </summary>
        protected virtual bool CanExecuteSearchCommand() { return SearchText?.Length >= MIN_SEARCH_STRING; }
        public object SearchResultSelectedItem
        {
            get { return _searchResultSelectedItem; }
            set
            {
                // GotoCommand is re-evaluated only when the selection actually changes.
                if (SetProperty(ref _searchResultSelectedItem, value))
                {
                    GotoCommand.RaiseCanExecuteChanged();
                }
            }
        }

        ColumnConfig _ColumnConfig;
        public ColumnConfig ColumnConfig
        {
            get { return _ColumnConfig; }
            set { SetProperty(ref _ColumnConfig, value); }
        }

        BackgroundWorker _backgroundWorker;
        private readonly object _searchLock = new object();
        /// <summary>
        /// Every call creates a fresh worker; overlapping searches are not cancelled but run one
        /// after another, because each DoWork takes _searchLock.
        /// </summary>
        public void ExecuteSearchCommand()
        {
            if (SearchText == null || SearchText.Length < MIN_SEARCH_STRING)
                return;
            _backgroundWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            _backgroundWorker.DoWork += backgroundWorker_DoWork;
            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.RunWorkerAsync();
        }


        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            lock (_searchLock)
            {
            // Set from the worker thread.
            Searching = true;

            Places.Clear();

            //Search Gazetteer
            Parallel.ForEach(Gazetteer.GetGazetteerCatalogs(_currentOption, StaticData.FocusedMap.MapTypeZoomID),
           (catalog) =>
           {
               // Catalog lookups run concurrently; List is not thread-safe, so each batch is
               // appended under a lock on Places.
               var tt = Gazetteer.FindPlace(SearchText, catalog);
               lock (Places)
               {
                   Places.AddRange(tt);
               }
           }
           );

            //get columns
            var columnNames = Places.SelectMany(p => p.CustomColumns.Select(c => c.Name))
               .Distinct()
               .ToList();

            // create Rows
            const int MAX_ROWS = 200;

            // Distinct relies on Place equality, and the projection is lazy, so only the first 200
            // distinct places become rows; 350 places give 200 rows plus the notice row, 201 in
            // all.
            Rows = Places
               .Distinct()
               .Select(f =>
               {
                    var item = new ExpandoObject();
                    var dict = item as IDictionary<string, object>;

                    var gp = new GP(new GPGrid_WGS84(f.Lat, f.Lon));
                    // Only the displayed Position is converted to the user's datum; Lat and Lon
                    // keep the original values for navigation.
                    gp.ConvertTo(StaticSettings.Datum);
                    dict["Name"] = f.Name;
                    dict["Position"] = gp.coordinatePoint.ToString();
                    dict["Lat"] = f.Lat;
                    dict["Lon"] = f.Lon;

                    dict["Distance"] = f.GetDistance(StaticData.FocusedMap.CentreGP);

                    //add custom columns - properties are the same for all rows
                    foreach (var loopColumn in f.CustomColumns)
                    {
                        // Keys are cleaned with the same function as the column DataField, so
                        // bindings match: "Post Code" becomes "PostCode".
                        dict[GetCleanPropertyName(loopColumn.Name)] = loopColumn.Value;
                    }

                    return (object)item;
                })
               .Take(MAX_ROWS)
               .ToList();

            // if max rows returned, then add blank one at bottom of list
            if (Rows.Count == MAX_ROWS)
            {
                // Added whenever exactly MAX_ROWS rows came back, including when there were
                // exactly 200 results.
                var emptyRow = new RowPlace
                {
                    Name = "Only first " + MAX_ROWS + " results were returned"
                };
                Rows.Add(emptyRow);
            }

            // setup columns
            var columns = new List<Column>();

            // With no results the grid gets a single message row and one "Error" column bound to
            // its Name.
            if (Rows.Count == 0)
            {
                var row = new RowPlace
                {
                    Name = "No results found"
                };
                Rows.Add(row);
                columns.Add(new Column
                {
                    Header = "Error",
                    DataField = "Name",
                });
            }
            else
            {

                // add standard columns
                columns.Add(new Column
                {
                    Header = "Name",
                    DataField = "Name",
                });
                columns.Add(new Column
                {
                    Header = "Position",
                    DataField = "Position",
                });
                var distanceColumn = new Column
                {
                    Header = "Distance",
                    DataField = "Distance"
                };
                columns.Add(distanceColumn);

                // add custom columns
                foreach (string name in columnNames)
                {
                    // Custom columns follow the order in which names first appear across Places;
                    // the header keeps the original name, while the DataField uses the cleaned
                    // key.
                    var col = new Column();
                    col.Header = name;
                    col.DataField = GetCleanPropertyName(name);
                    columns.Add(col);
                }
            }

            // Assigned after Rows, so the column set always describes the rows just produced.
            this.ColumnConfig =
               new ColumnConfig
               {
                   Columns = columns
               };

            Searching = false;
            }
        }

        public event EventHandler<EventArgs> RequestClose;

        /// <summary>
        /// Removes '/' and spaces so the name works as a property key for binding.
        /// </summary>
        private string GetCleanPropertyName(string propertyName)
        {
            return propertyName
                .Replace("/", "")
                .Replace(" ", "");
        }

        /// <summary>
        /// Reruns the current search with the same text and filter, for example after the map
        /// centre has moved and distances are stale.
        /// </summary>
        public void Refresh()
        {
            ExecuteSearchCommand();
        }
    }
}
