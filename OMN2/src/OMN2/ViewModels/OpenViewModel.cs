/*
 * The cloud GPX files window: the user's folders and the files in the selected folder, read from
 * the local copy of the cloud GPX table; open, import, export, new folder, rename, move, delete and
 * sync. A folder with no file yet is a row with a folder name and no file name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CALROREX.Azure;
using Microsoft.WindowsAzure.MobileServices;
using OMN2.Data.Entities;
using OMN2.Map;
using OMN2.Utils;
using OMN2.ViewModels;
using OMN2Core.DataObject;

namespace BRATAVIA.Shared.ViewModels
{
    public class OpenViewModel : BaseViewModel
    {
        List<GpxDb> _rows = new List<GpxDb>();
        int _selectedFolderIndex = -1;

        public List<ComboItem> Folders { get; private set; } = new List<ComboItem>();
        public List<GpxFile> GpxFiles { get; private set; } = new List<GpxFile>();

        public int SelectedFolderIndexValue
        {
            get { return _selectedFolderIndex; }
            set
            {
                _selectedFolderIndex = value;
                FillFiles();
            }
        }

        public int SelectedFileIndexValue
        {
            set { UpdateEnabled(); }
        }

        string SelectedFolder => _selectedFolderIndex >= 0 && _selectedFolderIndex < Folders.Count ? Folders[_selectedFolderIndex].Name : null;
        List<GpxFile> SelectedFiles => GpxFiles.Where(f => f.IsSelected).ToList();

        public bool SingleFileSelected => SelectedFiles.Count == 1;
        public bool RenameEnabled => SingleFileSelected || (SelectedFiles.Count == 0 && SelectedFolder != null);
        public bool DeleteEnabled => SelectedFiles.Count > 0 || SelectedFolder != null;

        public void PopulateFromDb()
        {
            var folder = SelectedFolder;
            Task.Run(async () =>
            {
                _rows = await AzureCloud.GpxTable.Where(g => g.UserId == StaticSettings.UserId).ToListAsync();
            }).GetAwaiter().GetResult();

            Folders = _rows.Select(r => r.Folder ?? "").Distinct().OrderBy(f => f)
                .Select((f, i) => new ComboItem { Name = f, Index = i }).ToList();
            _selectedFolderIndex = Folders.FindIndex(f => f.Name == folder);
            if (_selectedFolderIndex < 0 && Folders.Count > 0)
                _selectedFolderIndex = 0;
            RaisePropertyChanged(nameof(Folders));
            FillFiles();
        }

        void FillFiles()
        {
            var folder = SelectedFolder;
            GpxFiles = _rows.Where(r => (r.Folder ?? "") == folder && !string.IsNullOrEmpty(r.FileName))
                .OrderBy(r => r.FileName)
                .Select(r => new GpxFile { Id = r.Id, Folder = r.Folder, FileName = r.FileName }).ToList();
            RaisePropertyChanged(nameof(GpxFiles));
            UpdateEnabled();
        }

        void UpdateEnabled()
        {
            RaisePropertyChanged(nameof(SingleFileSelected));
            RaisePropertyChanged(nameof(RenameEnabled));
            RaisePropertyChanged(nameof(DeleteEnabled));
        }

        public async Task OpenGpxFromDb()
        {
            foreach (var file in SelectedFiles)
            {
                if (!GPXManager.IsOpen(file.Id))
                    await GPXManager.OpenGpxFromDb(file.Id);
            }
        }

        /// <summary>
        /// Stores the GPX file in the selected folder (or "My Routes") under its file name; gives the new row's id.
        /// </summary>
        public async Task<string> ImportGPXFile(string aPath)
        {
            var gpx = GPXManager.LoadGPXDataFromFile(aPath);
            var id = await AzureCloud.SaveGpxToDatabase(gpx, SelectedFolder ?? "My Routes", Path.GetFileNameWithoutExtension(aPath));
            PopulateFromDb();
            return id;
        }

        public GPX GetGpxFromDb()
        {
            var file = SelectedFiles.FirstOrDefault();
            return file == null ? null : Task.Run(() => GPXFromDatabase.GpxFromDatabase(file.Id)).GetAwaiter().GetResult();
        }

        public void NewFolder()
        {
            var name = MessageBoxShared.ShowInputAsync("Please enter the new folder name.", "New Folder", "").Result;
            if (string.IsNullOrEmpty(name))
                return;
            GPXManager.NewFolder(name);
            PopulateFromDb();
            SelectedFolderIndexValue = Folders.FindIndex(f => f.Name == name);
        }

        public async Task Rename(OpenViewModel aOpenVm)
        {
            var file = SelectedFiles.FirstOrDefault();
            var folder = SelectedFolder;
            var name = await MessageBoxShared.ShowInputAsync(file != null ? "Please enter the new file name." : "Please enter the new folder name.",
                "Rename", file != null ? file.FileName : folder);
            if (string.IsNullOrEmpty(name))
                return;
            foreach (var row in _rows.Where(r => file != null ? r.Id == file.Id : (r.Folder ?? "") == folder).ToList())
            {
                if (file != null)
                    row.FileName = name;
                else
                    row.Folder = name;
                await AzureCloud.GpxTable.UpdateAsync(row);
            }
            aOpenVm.PopulateFromDb();
            if (file == null)
                aOpenVm.SelectedFolderIndexValue = aOpenVm.Folders.FindIndex(f => f.Name == name);
        }

        public void MoveGpxFolderInDb(GpxFile aFile, string aFolderName, OpenViewModel aOpenVm)
        {
            var row = _rows.FirstOrDefault(r => r.Id == aFile.Id);
            if (row == null || row.Folder == aFolderName)
                return;
            row.Folder = aFolderName;
            Task.Run(() => AzureCloud.GpxTable.UpdateAsync(row)).GetAwaiter().GetResult();
            aOpenVm.PopulateFromDb();
        }

        public void Delete()
        {
            var files = SelectedFiles;
            var folder = SelectedFolder;
            if (!MessageBoxShared.ShowQuestionAsync(files.Count > 0 ? "Delete the selected files?" : $"Delete the folder {folder} and its files?", "Delete").Result)
                return;
            foreach (var row in _rows.Where(r => files.Count > 0 ? files.Any(f => f.Id == r.Id) : (r.Folder ?? "") == folder).ToList())
            {
                GPXManager.CloseDb(row.Id);
                Task.Run(() => AzureCloud.GpxTable.DeleteAsync(row)).GetAwaiter().GetResult();
            }
            PopulateFromDb();
        }

        public async Task Sync()
        {
            await AzureCloud.SyncDbGpx(this);
            PopulateFromDb();
        }
    }
}
