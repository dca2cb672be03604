/*
 * The icon manager window over OMN2.Services.IconManager: the icon folders and the icons of the
 * selected one; select an icon (for the selected waypoints, or as a default icon of the settings,
 * as the window was opened for), favourite, import, export, new folder, rename, move, delete, sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CALROREX.Azure;
using OMN2.Commands;
using OMN2.CoreWindows;
using OMN2.Map;
using BRATAVIA.Shared.CoreWindows;
using OMN2.Services;
using OMN2.Utils;
using OMN2.ViewModels;

namespace BRATAVIA.Shared.ViewModels
{
    public class IconManagerViewModel : BaseViewModel
    {
        public enum SelectCommandEnum
        {
            GPXManager,
            DefaultWaypointIcon,
            DefaultRoutepointIcon,
            DefaultTrackpointIcon
        }

        public IconManagerViewModel()
        {
            SelectCommand = new RelayCommand(aName => Select(aName as string), () => IconManager.OnlyOneSelected());
            FavouriteCommand = new RelayCommand(() => { IconManager.MarkFavourite(); Changed(); }, () => IconManager.ItemsSelected());
            ImportCommand = new RelayCommand(() => { IconManager.Import(SelectedFolderName); Changed(); });
            ExportCommand = new RelayCommand(IconManager.ExportIcon, () => IconManager.OnlyOneSelected());
            NewFolderCommand = new RelayCommand(NewFolder);
            RenameCommand = new RelayCommand(aName => Rename(aName as string));
            DeleteCommand = new RelayCommand(Delete);
            SyncCommand = new RelayCommand(() => { AzureCloud.SyncIcons(false).GetAwaiter().GetResult(); IconManager.Load(); Changed(); });
        }

        public SelectCommandEnum SelectedCommandChoice { get; set; }

        public ICommand SelectCommand { get; }
        public ICommand FavouriteCommand { get; }
        public ICommand ImportCommand { get; }
        public ICommand ExportCommand { get; }
        public ICommand NewFolderCommand { get; }
        public ICommand RenameCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand SyncCommand { get; }

        public IList<MelvatraIconFolder> Folders => IconManager.IconFolders;

        public int SelectedFolderIndexValue { get; set; }

        string SelectedFolderName => Folders != null && SelectedFolderIndexValue >= 0 && SelectedFolderIndexValue < Folders.Count
            ? Folders[SelectedFolderIndexValue].FolderName : null;

        public IEnumerable<MelvatraIcon> Icons => Folders?.FirstOrDefault(f => f.FolderName == SelectedFolderName)?.Icons
            ?? Enumerable.Empty<MelvatraIcon>();

        public void OnFolderSelectionChanged()
        {
            IconManager.UnSelectAll();
            Changed();
        }

        public void OnListSelectionChanged()
        {
            foreach (var command in new[] { SelectCommand, FavouriteCommand, ExportCommand })
                (command as RelayCommand)?.RaiseCanExecuteChanged();
        }

        public void MoveFolder(MelvatraIcon aIcon, string aFolderName)
        {
            IconManager.MoveFolder(aIcon, aFolderName);
            Changed();
        }

        void Changed()
        {
            RaisePropertyChanged(nameof(Folders));
            RaisePropertyChanged(nameof(Icons));
            OnListSelectionChanged();
        }

        void Select(string aIconName)
        {
            var iconName = aIconName ?? IconManager.GetFirstSelected();
            if (string.IsNullOrEmpty(iconName))
                return;
            var name = IconManager.GetMelvatraIcon(iconName).DisplayName;
            switch (SelectedCommandChoice)
            {
                case SelectCommandEnum.GPXManager:
                    GPXManager.SetWpIconOnSelections(name);
                    break;
                case SelectCommandEnum.DefaultWaypointIcon:
                    StaticSettings.DefaultWpIcon = name;
                    break;
                case SelectCommandEnum.DefaultRoutepointIcon:
                    StaticSettings.DefaultRtIcon = name;
                    break;
                case SelectCommandEnum.DefaultTrackpointIcon:
                    StaticSettings.DefaultTkIcon = name;
                    break;
            }
            CoreWindowRefresh.Refresh();
        }

        void NewFolder()
        {
            var name = MessageBoxShared.ShowInputAsync("Please enter the new folder name.", "New Folder", "").Result;
            if (string.IsNullOrEmpty(name))
                return;
            IconManager.AddFolder(name);
            SelectedFolderIndexValue = Folders.ToList().FindIndex(f => f.FolderName == name);
            Changed();
        }

        void Rename(string aIconName)
        {
            var icon = aIconName == null ? null : IconManager.GetMelvatraIcon(aIconName);
            var folder = SelectedFolderName;
            var name = MessageBoxShared.ShowInputAsync(icon != null ? "Please enter the new icon name." : "Please enter the new folder name.",
                "Rename", icon != null ? icon.DisplayName : folder).Result;
            if (string.IsNullOrEmpty(name))
                return;
            if (icon != null)
                IconManager.Rename(icon, name);
            else if (folder != null)
            {
                IconManager.RenameFolder(folder, name);
                SelectedFolderIndexValue = Folders.ToList().FindIndex(f => f.FolderName == name);
            }
            Changed();
        }

        void Delete()
        {
            if (IconManager.ItemsSelected())
                IconManager.DeleteSelected();
            else if (SelectedFolderName != null)
                IconManager.DeleteFolder(SelectedFolderName);
            Changed();
        }
    }
}
