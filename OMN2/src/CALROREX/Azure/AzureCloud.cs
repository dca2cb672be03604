/*
 * Connects the app's local SQLite cache to the Melvatra mobile service and keeps the two in step.
 * One lazily created MelvatraMobileServiceClient backs a set of lazily created sync tables;
 * OpenOrCreateLocalDb must initialise the client's SyncContext before those tables are pushed,
 * pulled or queried. The sync methods push pending local changes and then pull the current user's
 * rows for one table at a time, while the background tasks chain database setup, server sync and
 * reloading of the app's in-memory managers. Progress goes to listeners through SyncEvent, and
 * DeleteDatabase drops the client, every cached table and the database file together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.WindowsAzure.MobileServices;
using System.IO;
using Microsoft.WindowsAzure.MobileServices.Sync;
using System.Threading.Tasks;
using OMN2.Utils;
using OMN2Core.DataObject;
using OMN2Core.Azure;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;

namespace CALROREX.Azure
{
    public static partial class AzureCloud
    {
        /// <summary>
        /// Each table field starts null and is filled on first use by its property below;
        /// DeleteDatabase sets them all back to null so they are rebuilt against a new client.
        /// </summary>
        private static IMobileServiceSyncTable<UMaps> _uMapsTable;
        private static IMobileServiceSyncTable<UGba> _uGbaTable;
        private static IMobileServiceSyncTable<UGbd> _uGbdTable;
        private static IMobileServiceSyncTable<UGbdd> _uGbddTable;
        private static IMobileServiceSyncTable<UGbs> _uGbsTable;
        private static IMobileServiceSyncTable<UMapGba> _uMapGbaTable;
        private static IMobileServiceSyncTable<MapTypesDb> _uMapTypesDbTable;
        private static IMobileServiceSyncTable<WebLinks> _webLinksTable;
        private static IMobileServiceSyncTable<AccountUpdateProgress>_accountUpdateProgressTable;
        private static IMobileServiceSyncTable<CartographerDb> _cartographerTable;
        private static IMobileServiceSyncTable<GazetteerDb> _gazetteerTable;
        private static IMobileServiceSyncTable<GpxDb> _gpxTable;
        private static IMobileServiceSyncTable<StyleLineDb> _styleLineTable;
        private static IMobileServiceSyncTable<StyleWpDb> _styleWpTable;
        private static IMobileServiceSyncTable<IconDb> _iconTable;
        private static IMobileServiceSyncTable<EstimatedTimeDb> _estimatedTimeTable;
        private static IMobileServiceSyncTable<SesDb> _sesDbTable;
        private static IMobileServiceSyncTable<SubDb> _subDbTable;
        /// <summary>
        /// The single client that every table field is obtained from; the table fields stay valid
        /// only while this instance stays in place.
        /// </summary>
        private static MelvatraMobileServiceClient _MobileService;


        /// <summary>
        /// Listeners receive a fraction from 0 to 1 plus a status text; the callers here report
        /// values such as 0.1, 0.8 and 1 for "Sync Complete".
        /// </summary>
        public static event SyncUpdateHandler SyncEvent;
        public static void NotifySync(double aPct, string aMessage)
        {
            // With no subscriber the event is null, so the check stops the call from throwing when
            // nobody is listening.
            if (SyncEvent != null)
                SyncEvent(aPct, aMessage);
        }


        /// <summary>
        /// Gives the user a chance to deal with unsaved GPX edits first; if AllowSync returns false
        /// the sync is abandoned with a message and nothing is pushed or pulled.
        /// </summary>
        public static async Task SyncDbGpx(BRATAVIA.Shared.ViewModels.OpenViewModel aOpenVm)
        {
            if (!(await OMN2.Map.GPXManager.AllowSync("You have unsaved edits. Save now before sync?", "Save before Sync")))
            {
                await MessageBoxShared.ShowAsync("Sync cancelled due to un-saved edits.", "Sync Cancelled.");
                return;
            }
            await SyncDbGpx();
        }

        /// <summary>
        /// Syncs GPX and styles silently, then reloads styles, estimated times, icons and changed
        /// maps from the local store so the UI reflects the pulled rows.
        /// </summary>
        public static async Task SyncDbGpx()
        {
            // SyncDbGpxAndStyles catches its own exceptions and returns early for user 1, so the
            // reloads below still run in those cases.
            await SyncDbGpxAndStyles(true);

            await OMN2.Models.MelvatraStyleManager.Load();
            await BRATAVIA.Shared.ViewModels.EstimatedTimeViewModel.Load();
            OMN2.Services.IconManager.Load();
            await OMN2.Map.GPXManager.LoadChanges();      // reload changed new modified maps
        }


        /// <summary>
        /// Returns false only when an exception escapes the server check or the polling; otherwise
        /// true, whether or not any polling happened.
        /// </summary>
        public static async Task<bool> UpdateAccountOnServer()
        {
            try
            {
                NotifySync(0, "Checking if account updates are required.");
                // The server's ReadyToSync API answers whether the account is ready; polling only
                // starts when it answers false.
                if (false == await MobileService.InvokeApiAsync<bool>("ReadyToSync", System.Net.Http.HttpMethod.Get, new Dictionary<string, string>() { { "aUserId", StaticSettings.UserId.ToString() } }))
                {
                    // poll until progress is 1;
                    double pct = 0;
                    // ReportAccountUpdateProgress as written below always returns Percent 1, so
                    // this loop ends after one pass and one 500 ms pause. If that call throws, pct
                    // keeps its previous value and the loop polls again.
                    do
                    {
                        try
                        {
                            AccountUpdateProgress tCur = await ReportAccountUpdateProgress(StaticSettings.UserId.ToString());
                            pct = tCur.Percent;
                            NotifySync(pct, tCur.Status);
                            // Thread.Sleep blocks the current thread for the pause rather than
                            // yielding as an awaited delay would.
                            System.Threading.Thread.Sleep(500);
                        }
                        catch (Exception tExE)
                        {
                            Console.WriteLine(tExE);
                        }
                    }
                    while (pct < 1);

                }
            }
            catch (Exception tEx)
            {
                // Resets listeners to zero progress with an empty message before reporting
                // failure.
                NotifySync(0, "");
                return false;
            }
            return true;

        }


        /// <summary>
        /// Full sync order: show the sync window, ensure the local database, update the account,
        /// sync data, sync map types and icons, reload everything locally, refresh subscriptions,
        /// then clear package and plugin caches. An exception at any step skips every later step
        /// and is written to the console.
        /// </summary>
        public static async Task FullSyncBackgroundTask()
        {
            try
            {
                await OMN2.CoreWindows.CoreSyncWindow.Show();
                await OpenOrCreateLocalDb();
                await UpdateAccountOnServer();
                await SyncData(false, StaticSettings.UserId, StaticData.DemoUserId);
                await SyncDb(false, StaticSettings.UserId, StaticData.DemoUserId);
                await LoadData();
                await BRATAVIA.Shared.Models.MySubscriptions.Refresh();
                OMN2.Map.MasterPkgsManager.Clear();
                BRATAVIA.Shared.Utils.Plugins.Reset();
            }
            catch (Exception tE)
            {
                Console.WriteLine(tE);
            }
            finally
            {
                // Runs on success and on failure, so the sync window is always closed once Show
                // has been reached.
                OMN2.CoreWindows.CoreSyncWindow.Close();
            }
        }


        /// <summary>
        /// Lighter variant of the full sync that does not talk to the server for account updates or
        /// data; it only opens the local database and reloads the in-memory state from it.
        /// </summary>
        public static async Task SmallSyncBackgroundTask()
        {
            try
            {
                await OpenOrCreateLocalDb();
                await LoadData();
                await BRATAVIA.Shared.Models.MySubscriptions.Refresh();
                OMN2.Map.MasterPkgsManager.Clear();
                BRATAVIA.Shared.Utils.Plugins.Reset();
            }
            catch (Exception tE)
            {
                Console.WriteLine(tE);
            }
        }


        /// <summary>
        /// Reloads the in-memory managers from the local store after a sync. Map types are loaded
        /// before GPX changes and map statuses are cleared afterwards.
        /// </summary>
        public static async Task LoadData()
        {

            await BRATAVIA.Shared.ViewModels.EstimatedTimeViewModel.Load();
            await OMN2.Models.MelvatraStyleManager.Load();
            OMN2.Services.IconManager.Load();
            await OMN2.Map.MapTypes.LoadLocalDb();

            await OMN2.Map.GPXManager.LoadChanges();      // reload changed new modified maps

            OMN2.Models.MyMaps.Maps.ClearMapStatus();


            // The refresh touches UI elements, so it is handed to the dispatcher service to run on
            // the UI thread instead of the calling thread.
            OMN2.Services.ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke(() =>
            {
                BRATAVIA.Shared.CoreWindows.CoreWindowRefresh.Refresh();
            });
        }
        
        /// <summary>
        /// Wraps the two strings in a Credential and defers to the Credential overload.
        /// </summary>
        public static async Task<bool> Login(string email, string password)
        {
            return await Login(new OMN2.Models.Credential() {Email = email, Password = password});
        }


        /// <summary>
        /// Logs in again with the credentials stored in StaticSettings.
        /// </summary>
        public static async Task<bool> Login()
        {
            return await Login(StaticSettings.Credentials);
        }


        /// <summary>
        /// Reads from the local WebLinks table only. A missing row or a null Url both yield
        /// string.Empty, so callers never receive null.
        /// </summary>
        public static async Task<string> GetWebLink(string id)
        {
            return (await WebLinksTable.Where(u => u.Id == id).ToListAsync()).FirstOrDefault()?.Url ?? string.Empty;

        }



        /// <summary>
        /// Every table property follows the same lazy pattern: the first access asks MobileService
        /// for the sync table and caches it in the field until DeleteDatabase clears it.
        /// </summary>
        public static IMobileServiceSyncTable<UMaps> UMapsTable
        {
            get
            {
                if (_uMapsTable == null)
                {
                    _uMapsTable = MobileService.GetSyncTable<UMaps>();
                }
                return _uMapsTable;
            }
        }

        public static IMobileServiceSyncTable<UGba> UGbaTable
        {
            get
            {
                if (_uGbaTable == null)
                {
                    _uGbaTable = MobileService.GetSyncTable<UGba>();
                }
                return _uGbaTable;
            }
        }
        public static IMobileServiceSyncTable<UGbd> UGbdTable
        {
            get
            {
                if (_uGbdTable == null)
                {
                    _uGbdTable = MobileService.GetSyncTable<UGbd>();
                }
                return _uGbdTable;
            }
        }

        public static IMobileServiceSyncTable<UGbdd> UGbddTable
        {
            get
            {
                if (_uGbddTable == null)
                {
                    _uGbddTable = MobileService.GetSyncTable<UGbdd>();
                }
                return _uGbddTable;
            }
        }

        public static IMobileServiceSyncTable<UGbs> UGbsTable
        {
            get
            {
                if (_uGbsTable == null)
                {
                    _uGbsTable = MobileService.GetSyncTable<UGbs>();
                }
                return _uGbsTable;
            }
        }

        public static IMobileServiceSyncTable<UMapGba> UMapGbaTable
        {
            get
            {
                if (_uMapGbaTable == null)
                {
                    _uMapGbaTable = MobileService.GetSyncTable<UMapGba>();
                }
                return _uMapGbaTable;
            }
        }

        public static IMobileServiceSyncTable<MapTypesDb> UMapTypesDbTable
        {
            get
            {
                if (_uMapTypesDbTable == null)
                {
                    _uMapTypesDbTable = MobileService.GetSyncTable<MapTypesDb>();
                }
                return _uMapTypesDbTable;
            }
        }

        public static IMobileServiceSyncTable<WebLinks> WebLinksTable
        {
            get
            {
                if (_webLinksTable == null)
                {
                    _webLinksTable = MobileService.GetSyncTable<WebLinks>();
                }
                return _webLinksTable;
            }
        }

        public static IMobileServiceSyncTable<AccountUpdateProgress> AccountUpdateProgressTable
        {
            get
            {
                if (_accountUpdateProgressTable == null)
                {
                    _accountUpdateProgressTable = MobileService.GetSyncTable<AccountUpdateProgress>();
                }
                return _accountUpdateProgressTable;
            }
        }

        public static IMobileServiceSyncTable<CartographerDb> CartographerTable
        {
            get
            {
                if (_cartographerTable == null)
                {
                    _cartographerTable = MobileService.GetSyncTable<CartographerDb>();
                }
                return _cartographerTable;
            }
        }

        public static IMobileServiceSyncTable<GazetteerDb> GazetteerTable
        {
            get
            {
                if (_gazetteerTable == null)
                {
                    _gazetteerTable = MobileService.GetSyncTable<GazetteerDb>();
                }
                return _gazetteerTable;
            }
        }

        public static IMobileServiceSyncTable<GpxDb> GpxTable
        {
            get
            {
                if (_gpxTable == null)
                {
                    _gpxTable = MobileService.GetSyncTable<GpxDb>();
                }
                return _gpxTable;
            }
        }

        public static IMobileServiceSyncTable<StyleLineDb> StyleLineTable
        {
            get
            {
                if (_styleLineTable == null)
                {
                    _styleLineTable = MobileService.GetSyncTable<StyleLineDb>();
                }
                return _styleLineTable;
            }
        }

        public static IMobileServiceSyncTable<StyleWpDb> StyleWpTable
        {
            get
            {
                if (_styleWpTable == null)
                {
                    _styleWpTable = MobileService.GetSyncTable<StyleWpDb>();
                }
                return _styleWpTable;
            }
        }

        public static IMobileServiceSyncTable<IconDb> IconTable
        {
            get
            {
                if (_iconTable == null)
                {
                    _iconTable = MobileService.GetSyncTable<IconDb>();
                }
                return _iconTable;
            }
        }

        public static IMobileServiceSyncTable<EstimatedTimeDb> EstimatedTimeTable
        {
            get
            {
                if (_estimatedTimeTable == null)
                {
                    _estimatedTimeTable = MobileService.GetSyncTable<EstimatedTimeDb>();
                }
                return _estimatedTimeTable;
            }
        }

        public static IMobileServiceSyncTable<SesDb> SesDbTable
        {
            get
            {
                if (_sesDbTable == null)
                {
                    _sesDbTable = MobileService.GetSyncTable<SesDb>();
                }
                return _sesDbTable;
            }
        }

        public static IMobileServiceSyncTable<SubDb> SubDbTable
        {
            get
            {
                if (_subDbTable == null)
                {
                    _subDbTable = MobileService.GetSyncTable<SubDb>();
                }
                return _subDbTable;
            }
        }




        /// <summary>
        /// Created on first access with the URL from MobileServiceUrl; DeleteDatabase disposes it
        /// and sets it to null so the next access builds a fresh client.
        /// </summary>
        public static MelvatraMobileServiceClient MobileService
        {
            get
            {
                if (_MobileService == null)
                    _MobileService = new MelvatraMobileServiceClient(MobileServiceUrl.GetServiceURL());

                return _MobileService;
            }
        }

        public static bool DatabaseFileExists()
        {
            if (File.Exists(DatabaseFullPathName()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The database lives as OMN.db inside the configured config folder; DatabaseFileExists,
        /// DeleteDatabase and OpenOrCreateLocalDb all rely on this single path.
        /// </summary>
        public static string DatabaseFullPathName()
        {
            string path = "OMN.db";
            return Path.Combine(StaticSettings.GetConfigPath(), path);
        }

        /// <summary>
        /// Only acts when the file exists. The client is disposed and the login flag cleared, with
        /// any error from that ignored, before the cached state is dropped.
        /// </summary>
        public static void DeleteDatabase()
        {
            string path = DatabaseFullPathName();
            if (File.Exists(path))
            {
                try
                {
                    _MobileService?.Dispose();
                    StaticData.LoggedIn = false;
                }
                catch
                {
                }
                // Clearing the client and every table field means nothing cached still refers to
                // the old store; the next property access rebuilds against a new client.
                _MobileService = null;
                _uMapsTable = null; _uGbaTable = null; _uGbdTable = null; _uGbddTable = null; _uGbsTable = null; _uMapGbaTable = null;
                _uMapTypesDbTable = null; _webLinksTable = null; _accountUpdateProgressTable = null; _cartographerTable = null; _gazetteerTable = null; _gpxTable = null;
                _styleLineTable = null; _styleWpTable = null; _iconTable = null; _estimatedTimeTable = null; _sesDbTable = null; _subDbTable = null;
                // A forced collection runs after the references are dropped and before the file is
                // deleted.
                GC.Collect();

                File.Delete(path);
            }
        }

        /// <summary>
        /// Initialises the sync context once per client instance; calls made after that return at
        /// once. Every push and pull method below calls this first, because sync tables cannot be
        /// used before the context has a store.
        /// </summary>
        public static async Task OpenOrCreateLocalDb()
        {
            try
            {
                if (!MobileService.SyncContext.IsInitialized)
                {
                    string path = DatabaseFullPathName();

                    try
                    {
                        // An empty file is created when none exists; a failure here is swallowed
                        // and the store is still built on the path.
                        if (!File.Exists(path))
                            File.Create(path).Dispose();
                    }
                    catch (Exception tE)
                    {
                    }

                    MobileServiceSQLiteStore store = new MobileServiceSQLiteStore(path);

                    // Each table must be defined on the store before InitializeAsync; a type left
                    // out here cannot be used through GetSyncTable afterwards.
                    store.DefineTable<UMaps>();
                    store.DefineTable<UGba>();
                    store.DefineTable<UGbd>();
                    store.DefineTable<UGbdd>();
                    store.DefineTable<UGbs>();
                    store.DefineTable<UMapGba>();
                    store.DefineTable<MapTypesDb>();
                    store.DefineTable<WebLinks>();
                    store.DefineTable<AccountUpdateProgress>();
                    store.DefineTable<CartographerDb>();
                    store.DefineTable<GazetteerDb>();
                    store.DefineTable<GpxDb>();
                    store.DefineTable<StyleLineDb>();
                    store.DefineTable<StyleWpDb>();
                    store.DefineTable<IconDb>();
                    store.DefineTable<EstimatedTimeDb>();
                    store.DefineTable<SesDb>();
                    store.DefineTable<SubDb>();
                    SyncHandler handler = new SyncHandler();
                    try
                    {
                        // The SyncHandler passed here is what the sync context calls during
                        // pushes. If initialisation throws, the error is only printed and
                        // IsInitialized stays false, so the next call tries again.
                        await MobileService.SyncContext.InitializeAsync(store, handler);
                    }
                    catch (Exception tEx2)
                    {
                        Console.WriteLine(tEx2);
                    }
                }
            }
            catch(Exception tE)
            {

                Console.WriteLine(tE);
            }
        }
        public static async Task Test()
        {


        }

        /// <summary>
        /// Returns the ProductUserId of every subscription that is not expired. GetSubs returns an
        /// empty list on any failure, so a server error gives an empty result here too.
        /// </summary>
        public static async Task<List<int>> GetSubsProductUserIds(int aUserid)
        {
            List<int> tRes = new List<int>();
            var tSubs = await GetSubs(aUserid);

            foreach (var tCur in tSubs)
            {
                if (!tCur.Expired)
                    tRes.Add(tCur.ProductUserId);
            }
            return tRes;

        }


        /// <summary>
        /// Forwards progress to NotifySync unless aSilent is set, which lets the same sync code run
        /// with or without visible progress.
        /// </summary>
        private static void Notify(bool aSilent, double aPct, string aMessage)
        {
            if (!aSilent)
                NotifySync(aPct, aMessage);
        }

        /// <summary>
        /// The earlier progress steps only report messages; the work done here is pulling map
        /// types, reloading them locally and renaming icon duplicates. Any exception is logged and
        /// turns into false.
        /// </summary>
        public static async Task<bool> SyncDb(bool aSilent, long aUserid, long aUserid2 = 0)
        {
            Notify(aSilent, 0, "Starting Sync....");
            try
            {
                Notify(aSilent, 0.1, "GPX Maps changes synced...");

                Notify(aSilent, 0.2, "Errors reported....");
                Notify(aSilent, 0.4, "Gazetter files synced...");

                Notify(aSilent, 0.7, "Admin duplicate files synced");

                
                // GetMapTypesDb always returns true when it does not throw, so map types are
                // reloaded after every successful pull.
                if (await GetMapTypesDb(StaticSettings.UserId))
                {
                    Notify(aSilent, 0.8, "MapTypes synced");
                    await OMN2.Map.MapTypes.LoadLocalDb();
                }

                Notify(aSilent, 0.8, "Done loading map types.");

                await AzureCloud.RenameIconDuplicates();
                Notify(aSilent, 1, "Sync Complete");
                return true;
            }
            catch (Exception tEx)
            {
                await StaticData.Log(tEx);
                return false;
            }
        }


        private static async Task<bool> GetMapTypesDb(long aUserId)
        {
            // The query id combines the table name with the install GUID; the sync library uses a
            // named query id to remember where the last pull ended, so later pulls fetch only
            // newer rows for this install.
            await UMapTypesDbTable.PullAsync("MapTypesDb" + StaticSettings.GUID, UMapTypesDbTable.CreateQuery());
            return true;
        }

        /// <summary>
        /// Maps true to 1 and false to 0, used to narrow the loop bound in
        /// RemoveStyleLineDuplicates.
        /// </summary>
        private static int toInt(bool aValue)
        {
            return aValue ? 1 : 0;
        }

        public static async Task<List<SubscriptionObject>> GetSubs(int aUserId)
        {
            try
            {
                // Any failure, including network errors, yields an empty list instead of an
                // exception, so callers cannot tell "no subscriptions" from "request failed".
                return await MobileService.InvokeApiAsync<List<SubscriptionObject>>("GetSubs", System.Net.Http.HttpMethod.Get, new Dictionary<string, string>() { { "aUserId", aUserId.ToString() } });
            }
            catch
            {
                return new List<SubscriptionObject>();
            }
            
        }

        /// <summary>
        /// PushAsync on the sync context sends the pending changes of every table, sessions
        /// included, but the pull brings back only SubDb rows for the current user. All exceptions
        /// are swallowed without logging.
        /// </summary>
        public static async Task SyncDbSessionsAndSubs()
        {
            await OpenOrCreateLocalDb();
            try
            {
                await MobileService.SyncContext.PushAsync();
                await MobileService.SyncContext.PullAsync(new PullOptions(),OMN2Core.Azure.SyncHandler.ToQuery(SubDbTable.Where(a=> a.UserId == StaticSettings.UserId)));
                Thread.Sleep(500);//give the ui some time
            }
            catch (Exception te)
            {
            }
        }


        /// <summary>
        /// Same push and user-filtered SubDb pull as SyncDbSessionsAndSubs, without the pause and
        /// with exceptions written to the console.
        /// </summary>
        public static async Task SyncSubs()
        {
            await OpenOrCreateLocalDb();
            try
            {
                await MobileService.SyncContext.PushAsync();
                await MobileService.SyncContext.PullAsync(new PullOptions(), OMN2Core.Azure.SyncHandler.ToQuery(SubDbTable.Where(a => a.UserId == StaticSettings.UserId)));
            }
            catch (Exception tE)
            {
                Console.WriteLine(tE);
            }
        }





        /// <summary>
        /// User id 1 is treated as a guest and gets a message instead of a sync. For other users,
        /// login, GPX sync and style sync run in that order; an exception from any of them stops
        /// the rest and is shown to the user.
        /// </summary>
        public static async Task SyncDbGpxAndStyles(bool aSilent)
        {
            if (StaticSettings.UserId == 1)
            {
                await MessageBoxShared.ShowAsync("You need a free Melvatra Cloud account to sync your GPX files to Melvatra Cloud. To setup an account, simply close and restart OMN. On restarting, opt to create the free account.", "Guest users can't sync.");
                return;
            }

            try
            {
                await LoginIfNotLoggedIn();

                await SyncDbGPX();

                await SyncStyles(aSilent);
            }
            catch(Exception tE)
            {
                await MessageBoxShared.ShowAsync("Sync failed: " + tE.Message, "Sync Failed.");
            }
           
            
        }

        /// <summary>
        /// Pushes all pending local changes first so local edits reach the server before the pull.
        /// Exceptions are not caught here; SyncDbGpxAndStyles reports them.
        /// </summary>
        public static async Task SyncDbGPX()
        {
            await OpenOrCreateLocalDb();
            
            await MobileService.SyncContext.PushAsync();
            await MobileService.SyncContext.PullAsync(new PullOptions(), OMN2Core.Azure.SyncHandler.ToQuery(GpxTable.Where(a => a.UserId == StaticSettings.UserId)));
        }
                

        /// <summary>
        /// Line styles are synced before waypoint styles; the style manager is reloaded and both
        /// style windows refreshed only after both pulls complete.
        /// </summary>
        public static async Task SyncStyles(bool aSilent)
        {
            if (StaticSettings.UserId == 1)
                return;
            await SyncLineStyles(aSilent);
            await SyncWpStyles(aSilent);
            await OMN2.Models.MelvatraStyleManager.ReLoad();
            OMN2.CoreWindows.CoreSMLineWindow.Refresh();
            OMN2.CoreWindows.CoreSMWpWindow.Refresh();

        }

        /// <summary>
        /// Push then user-filtered pull, the same pattern as the GPX sync but for line styles.
        /// </summary>
        public static async Task SyncLineStyles(bool aSilent)
        {

            await OpenOrCreateLocalDb();


            await MobileService.SyncContext.PushAsync();
            await MobileService.SyncContext.PullAsync(new PullOptions(), OMN2Core.Azure.SyncHandler.ToQuery(StyleLineTable.Where(a => a.UserId == StaticSettings.UserId)));
        }


        /// <summary>
        /// Push then user-filtered pull for waypoint styles.
        /// </summary>
        public static async Task SyncWpStyles(bool aSilent)
        {
            await OpenOrCreateLocalDb();

            await MobileService.SyncContext.PushAsync();
            await MobileService.SyncContext.PullAsync(new PullOptions(), OMN2Core.Azure.SyncHandler.ToQuery(StyleWpTable.Where(a => a.UserId == StaticSettings.UserId)));
        }


        public static async Task SyncIcons(bool aSilent)
        {
            // users can NOT sync icons, they just don't have that sort of privilege...
        }

        /// <summary>
        /// Push then user-filtered pull for estimated-time rows.
        /// </summary>
        public static async Task SyncDbEstimatedTime()
        {
            await OpenOrCreateLocalDb();

            await MobileService.SyncContext.PushAsync();
            await MobileService.SyncContext.PullAsync(new PullOptions(), OMN2Core.Azure.SyncHandler.ToQuery(EstimatedTimeTable.Where(a=>a.UserId == StaticSettings.UserId)));
        }

        /// <summary>
        /// Collects ids of the current user's line styles whose bytes match an earlier one, then
        /// purges them from the local store. Two passes feed one list: a paged comparison and a
        /// full grouping by content.
        /// </summary>
        public static async Task RemoveStyleLineDuplicates()
        {
            await OpenOrCreateLocalDb();

            int i = 3;
            bool tKeep = false;
            int tKeepRatio = 10;
            List<int> tCurDups;
            var tDdups = new List<string>();

            // Full list of the user's line styles, used for the grouping pass after the paged
            // loop.
            List<StyleLineDb> tLines1 = await AzureCloud.StyleLineTable.Where(a => a.UserId == StaticSettings.UserId).ToListAsync();
            

            // Pages start at i = 3 and take 20 rows from offset i * 10, so the first page covers
            // rows 30 to 49, the next 40 to 59, and so on, overlapping by 10. The loop ends when a
            // page comes back empty.
            while (true)
            {
                List<StyleLineDb> tLines = await AzureCloud.StyleLineTable.CreateQuery().Where(a => a.UserId == StaticSettings.UserId).Skip(i * tKeepRatio).Take(tKeepRatio*2).ToListAsync();
                if (tLines.Count == 0)
                    break;
                tCurDups = new List<int>();
                // When tKeep is false, row j is compared with row j + 10 and the loop stops once j
                // + 10 passes the page end. When tKeep is true, row j is compared with its
                // neighbour j + 1 and the bound shrinks by two.
                for (int j = 0; j < (tKeep ? tLines.Count - 1 : tLines.Count) - toInt(tKeep); j++)
                {
                    var t1 = tLines[j];
                    var t2 = tKeep ? j + 1 : j + tKeepRatio;
                    if (t2 >= tLines.Count)
                        break;
                    var t3 = tLines[t2];
                    if (t1.StyleLineBytes.SequenceEqual(t3.StyleLineBytes))
                        tCurDups.Add(j);
                }
                // The later row of each matching pair is the one marked, so the earlier one
                // survives.
                foreach (var tInt in tCurDups)
                {
                    if (tKeep)
                        tDdups.Add(tLines[tInt + 1].Id);
                    else
                        tDdups.Add(tLines[tInt + tKeepRatio].Id);
                }
                i++;
                // Flipping tKeep makes pages alternate between the distance-10 and the adjacent
                // comparison.
                tKeep = !tKeep;
            }

            // Rows are grouped by the Base64 text of their bytes; the first row in each group is
            // kept and every other one is marked.
            foreach (var tCur in tLines1.GroupBy(a=> Convert.ToBase64String(a.StyleLineBytes)))
            {
                foreach (var tLine in tCur.Skip(1))
                {
                    tDdups.Add(tLine.Id);
                }
            }

            // Distinct stops an id found by both passes from being purged twice.
            tDdups = tDdups.Distinct().ToList();
            foreach (var tDDup in tDdups)
            {
                // PurgeAsync removes rows from the local store only, not from the server. The
                // filter is built by inserting the id between quotes.
                await AzureCloud.StyleLineTable.PurgeAsync(new MobileServiceTableQueryDescription() { Table = "StyleLineDb", QueryString = "$filter=id eq '" + tDDup + "'" });
            }

        }

        /// <summary>
        /// Same content-grouping approach as the line styles: the first waypoint style with given
        /// bytes is kept and the rest are purged locally.
        /// </summary>
        public static async Task RemoveStyleWpDuplicates()
        {
            await OpenOrCreateLocalDb();

            var tDups = new List<string>();

            List<StyleWpDb> tWps1 = await AzureCloud.StyleWpTable.Where(a => a.UserId == StaticSettings.UserId).ToListAsync();
           

            foreach (var tCur in tWps1.GroupBy(a => Convert.ToBase64String(a.StyleWpBytes)))
            {
                foreach (var tLine in tCur.Skip(1))
                {
                    tDups.Add(tLine.Id);
                }
            }
            foreach (var tDup in tDups)
            {
                await AzureCloud.StyleWpTable.PurgeAsync(new MobileServiceTableQueryDescription() { Table = "StyleWpDb", QueryString = "$filter=id eq '" + tDup + "'" });
            }
        }


        /// <summary>
        /// Walks the whole local icon table in pages of 500, with no user filter, and rewrites a
        /// small set of known icon names in place; the loop ends on the first empty page.
        /// </summary>
        public static async Task RenameIconDuplicates()
        {
            await OpenOrCreateLocalDb();

            int i = 0;
            List<IconDb> tAdos;
            while (true)
            {

                tAdos = await AzureCloud.IconTable.CreateQuery().Skip(i * 500).Take(500).ToListAsync();
                if (tAdos.Count == 0)
                    break;

                foreach (var tCurAdo in tAdos)
                {
                    // Icons with an empty or whitespace name are left alone.
                    if (string.IsNullOrWhiteSpace(tCurAdo.Name))
                        continue;

                    var tIsMod = false;

                    // Only the five names in this list are considered; any other name is skipped.
                    if ("Path.png,,Path 2.png,,Path 3.png,,Path@.png,,Path®.png".Split(new[] { ",," }, StringSplitOptions.None).Contains(tCurAdo.Name))
                    {
                        // Tracing the listed names: "Path@.png" and "Path®.png" become "Path.png";
                        // "Path 2.png" loses its space and becomes "Path.png"; "Path 3.png"
                        // likewise becomes "Path.png"; "Path.png" itself stays unchanged.
                        if (tCurAdo.Name.Contains("@"))
                        {
                            tCurAdo.Name = tCurAdo.Name.Replace("@", "");
                            tIsMod = true;
                        }

                        if (tCurAdo.Name.Contains("®"))
                        {
                            tCurAdo.Name = tCurAdo.Name.Replace("®", "");
                            tIsMod = true;
                        }


                        if (tCurAdo.Name.EndsWith("2.png"))
                        {
                            tCurAdo.Name = tCurAdo.Name.Replace(" ", "");
                            if (tCurAdo.Name.EndsWith("3.png"))
                            {
                                tCurAdo.Name = tCurAdo.Name.Replace("2.png", "");
                                tIsMod = true;
                            }
                            else
                            {
                                tCurAdo.Name = tCurAdo.Name.Replace("Path2.png", "Path.png");
                                tIsMod = true;
                            }
                        }
                        else if (tCurAdo.Name.EndsWith("3.png"))
                        {
                            tCurAdo.Name = tCurAdo.Name.Replace(" ", "");
                            if (tCurAdo.Name.EndsWith("32.png"))
                            {
                                if (i == 1)
                                {
                                    tCurAdo.Name = tCurAdo.Name.Replace("32.png", ".png");
                                    tIsMod = true;
                                }
                                else
                                {
                                    tCurAdo.Name = tCurAdo.Name.Replace("32.png", "32.png");
                                    tIsMod = true;
                                }
                            }
                            else
                            {
                                tCurAdo.Name = tCurAdo.Name.Replace("Path3.png", "Path.png");
                                tIsMod = true;
                            }
                        }


                        // Only renamed icons are written back, via a parameterised update of the
                        // name column keyed by id.
                        if (tIsMod)
                        {
                            await AzureCloud.IconTable.ExecuteQueryAsync("update IconDb set name=@name where id=@id", new Dictionary<string, Object>() { { "@name", tCurAdo.Name }, { "@id", tCurAdo.Id } });
                        }
                    }


                }

                i++;
            }


        }

        /// <summary>
        /// Returns a finished progress object with Percent 1 regardless of aId; no table or server
        /// is read.
        /// </summary>
        public static async Task<AccountUpdateProgress> ReportAccountUpdateProgress(string aId)
        {
            return new AccountUpdateProgress()
            {
                Percent = 1
            };
        }

        /// <summary>
        /// Each of these getters forwards the id to a matching GetXxxFromAzureWithID helper and
        /// returns its result.
        /// </summary>
        public static async Task<OMN2.Map.GBA> GetUGba(string id)
        {
            return await GetGBAFromAzureWithID(id);
        }

        public static async Task<OMN2.Map.GBD> GetUGbd(string id)
        {
            return await GetGbdFromAzureWithID(id);
        }
        /// <summary>
        /// Returns the same GBD type as GetUGbd, taken from the Gbdd helper.
        /// </summary>
        public static async Task<OMN2.Map.GBD> GetUGbdd(string id)
        {
            return await GetGbddFromAzureWithID(id);
        }
    }
}
