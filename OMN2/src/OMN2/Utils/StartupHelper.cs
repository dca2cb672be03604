/*
 * The program's start, between the splash window and the main window: the settings, the device
 * services, the local cloud store, a login when no account is stored, the account's styles and profiles
 * when the store has none, the data kept in the store and the queued map tiles. Once the main window is
 * up the cloud data is synced in the background.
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
            // a store that holds nothing of the account (a new machine) first pulls its styles and profiles,
            // else the defaults made for an empty store are loaded and pushed beside them
            if (StaticSettings.UserId != StaticData.DemoUserId && (await AzureCloud.StyleLineTable.Where(u => u.UserId == StaticSettings.UserId).ToListAsync()).Count == 0)
            {
                await AzureCloud.SyncLineStyles(true);
                await AzureCloud.SyncWpStyles(true);
                await AzureCloud.SyncDbEstimatedTime();
            }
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
        }
    }
}
