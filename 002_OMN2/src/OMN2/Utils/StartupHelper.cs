/*
 * The program's start, between the splash window and the main window: the settings, the device
 * services, the local cloud store, a login when no account is stored, the data kept in the store and
 * the queued map tiles. Once the main window is up the cloud data is synced in the background.
 */
using System.Threading.Tasks;
using BRATAVIA.Shared;
using CALROREX.Azure;
using OMN2.CoreWindows;
using OMN2.Helpers;
using OMN2.Map;

namespace OMN2.Utils
{
    public static class StartupHelper
    {
        /// <summary>
        /// aSilent: start without asking for a login.
        /// </summary>
        public static async Task PerformStartupSteps(bool aSilent)
        {
            await StaticSettings.Initialize();

            StaticData.DeviceServices = new CoreDeviceServices(new DeviceServices());
            StaticData.OMNRemovableDrivePath = RemovableDriveHelper.GetOMNRemovableDrive();

            await AzureCloud.OpenOrCreateLocalDb();
            if (!aSilent && !StaticSettings.ValidCredentials)
                await CoreLoginWindow.Show();
            await AzureCloud.LoadData();
            // the map types the main window opens on: pulled when there are none yet, kept locally after
            if (MapTypes.GetMapTypeShortNames().Length == 0)
                await AzureCloud.SyncDb(true, StaticSettings.UserId);

            MapTileLoader.StartLoads();
            StaticData.StartupComplete = true;
        }

        public static async Task BackgroundTasksOnceStarted()
        {
            await AzureCloud.FullSyncBackgroundTask();
            // the travel-time profiles loaded at the start are replaced by the account's, as the sync pulled them
            BRATAVIA.Shared.ViewModels.EstimatedTimeViewModel.Clear();
            await BRATAVIA.Shared.ViewModels.EstimatedTimeViewModel.Load();
        }
    }
}
