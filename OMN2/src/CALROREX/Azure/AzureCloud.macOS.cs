/*
 * Synchronizes per-user data between the Azure Mobile Apps offline sync tables and the server.
 * Most methods push pending local changes through the shared MobileService sync context first,
 * then purge or pull tables filtered by StaticSettings.UserId. SyncData skips the network and only
 * turns the subscription rows already in SubDbTable into objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using OMN2.CoreWindows;
using OMN2.Map;
using OMN2.Utils;
using OMN2Core.DataObject;
using OMN2Core;
using OMN2Core.Utils;

namespace CALROREX.Azure
{
    public static partial class AzureCloud
    {
        public static async Task<List<SubscriptionObject>> SyncData(int aUserId)
        {
            List <SubscriptionObject> aSubscriptions = new List <SubscriptionObject>();
            // Queries on a sync table read the local store, so this returns whatever the last pull
            // left there.
            var liSubDb = await SubDbTable.Where(u => u.UserId == aUserId).ToListAsync();
            foreach (var subDb in liSubDb)
            {
                SubscriptionObject aSub = new SubscriptionObject();
                // Rows whose bytes Load turns into null are skipped rather than added.
                aSub = aSub.Load(subDb.SubBytes);
                if(aSub != null)
                    aSubscriptions.Add(aSub);
            }

            return aSubscriptions;
        }

        public static async Task RemoteSyncRoute()
        {
            try
            {
                await MobileService.SyncContext.PushAsync();

                // Subscriptions refresh only for a UserId above 1, but the session table is purged
                // either way.
                if (StaticSettings.UserId > 1)
                {
                    // Purging first clears local subscription rows, so the pull below rebuilds
                    // them from the server for this user alone; a null query id makes it a full
                    // pull, not an incremental one.
                    await SubDbTable.PurgeAsync();
                    await SubDbTable.PullAsync(null,
                        SubDbTable.Where(u => u.UserId == StaticSettings.UserId));
                }

                await SesDbTable.PurgeAsync();
            }
            catch (MobileServicePushFailedException ex)
            {
            }
        }

        public static async Task SyncRoute()
        {
            try
            {
                await MobileService.SyncContext.PushAsync();

                if (StaticSettings.UserId <= 1) { return; }

                await SubDbTable.PurgeAsync();
                await SubDbTable.PullAsync(null,
                    SubDbTable.Where(u => u.UserId == StaticSettings.UserId));
            }
            catch (MobileServicePushFailedException ex)
            {
                Console.WriteLine("failed so sync subs");
            }
        }

        public static async Task SyncSub()
        {
            // This returns early only for UserId exactly 1.
            if (StaticSettings.UserId == 1) { return; }

            await MobileService.SyncContext.PushAsync();

            // The query id joins a table prefix with the GUID, so incremental pull state is kept
            // per table under that GUID.
            await GpxTable.PullAsync("Gpx" + StaticSettings.GUID,
                 GpxTable.Where(u => u.UserId == StaticSettings.UserId));

            await GPXManager.LoadChanges();
        }

        public static async Task SyncStylesWayPoint(bool aSilent)
        {
            // Saving runs before the push, so its changes go up in the same sync.
            await CoreSMWpWindow.Save();

            await MobileService.SyncContext.PushAsync();

            Notify(aSilent, 0.9, "Synching Waypoint Styles");
            await StyleWpTable.PullAsync("WpStyle" + StaticSettings.GUID,
                 StyleWpTable.Where(u => u.UserId == StaticSettings.UserId));
            await RemoveStyleWpDuplicates();
        }
    }
}
