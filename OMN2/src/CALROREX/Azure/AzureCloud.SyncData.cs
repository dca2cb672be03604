/*
 * Refreshes the mobile service's local offline tables from the cloud for one user. SyncData pushes
 * pending local changes unless the user id is 1. It then purges six user tables and pulls them
 * back filtered by owner, and pulls the shared tables incrementally. Other users also get GPX
 * records, app state, styles and icons. Progress goes to Notify as a 0 to 1 fraction with a
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OMN2.Utils;
using OMN2Core.DataObject;
using Microsoft.WindowsAzure.MobileServices;

namespace CALROREX.Azure
{
    public static partial class AzureCloud
    {
        public static async Task<bool> SyncData(bool aSilent, Int64 aUserid, Int64 aUserid2)
        {
            //set to 1 for user 1 for initial upload of data

            //start notification
            Notify(aSilent, 0, "Starting Sync");

            //start upload
            if (aUserid != 1)
            {
                // A failed push is swallowed, so the pull steps below still run.
                try
                {
                    await MobileService.SyncContext.PushAsync();
                }
                catch (Exception) { }

            }
            await SyncDbSessionsAndSubs();
            var uId = (int)aUserid;
            // These are the owners whose maps are pulled: the user, the second id and the ids from
            // GetSubsProductUserIds. Both ids are narrowed to int to compare with the int UserId
            // columns.
            var list = new List<int> { uId, (int)aUserid2 };
            list.AddRange(await GetSubsProductUserIds(uId));

            // Purging first means records no longer matching the filters below do not stay behind.
            // The following pulls pass a null query id, so each one is a full pull.
            await UMapsTable.PurgeAsync();
            await UGbaTable.PurgeAsync();
            await UGbdTable.PurgeAsync();
            await UGbddTable.PurgeAsync();
            await UGbsTable.PurgeAsync();
            await UMapGbaTable.PurgeAsync();

            var ttlist = new List<int> { -99999, -58, -59, -60, -61,  };//-99999 is the new wave design map

            //sync maps
            Notify(aSilent, 0.05, "Syncing maps 1");
            // Keeps maps with a positive type or a listed type whose owner is in the list. For
            // example, type -58 owned by aUserid2 is kept, but type -1 is not.
            await UMapsTable.PullAsync(null, UMapsTable.Where(u => (u.MapTypeId > 0 || ttlist.Contains(u.MapTypeId)) && list.Contains(u.UserId)));

            Notify(aSilent, 0.1, "Syncing maps 2");
            await UGbaTable.PullAsync(null, UGbaTable.Where(u => (long)u.UserId == aUserid));

            Notify(aSilent, 0.15, "Syncing maps 3");
            await UGbdTable.PullAsync(null, UGbdTable.Where(u => (long)u.UserId == aUserid));

            Notify(aSilent, 0.2, "Syncing maps 4");
            await UGbddTable.PullAsync(null, UGbddTable.Where(u => (long)u.UserId == aUserid));

            Notify(aSilent, 0.25, "Syncing maps 5");
            await UGbsTable.PullAsync(null, UGbsTable.Where(u => (long)u.UserId == aUserid));

            Notify(aSilent, 0.3, "Syncing maps 6");
            // Unlike the maps pull, this one keeps only positive map types.
            await UMapGbaTable.PullAsync(null, UMapGbaTable.Where(u => (u.MapTypeId > 0) && (list.Contains(u.UserId))));

            Notify(aSilent, 0.35, "Syncing maps 7");
            // A named query id makes the pull incremental, tracked per id, and StaticSettings.GUID
            // is appended to each id.
            await UMapTypesDbTable.PullAsync("MapTypesDb" + StaticSettings.GUID, UMapTypesDbTable.CreateQuery());

            Notify(aSilent, 0.4, "Syncing maps 8");
            await WebLinksTable.PullAsync("WebLinks" + StaticSettings.GUID, WebLinksTable.CreateQuery());

            Notify(aSilent, 0.45, "Syncing maps 9");
            await CartographerTable.PullAsync("Cartographer" + StaticSettings.GUID, CartographerTable.CreateQuery());

            Notify(aSilent, 0.5, "Syncing maps 10");
            await GazetteerTable.PullAsync("Gazzetteer" + StaticSettings.GUID, GazetteerTable.CreateQuery());

            Notify(aSilent, 0.6, "Syncing maps 11");
             
            //don't need the gpx for desktop
            if (aUserid != 1)
            {
                Notify(aSilent, 0.65, "Synching GPX files. This may take a few moments depending on how many files you have.");
                await GpxTable.PullAsync("Gpx" + StaticSettings.GUID, GpxTable.Where(u => (long)u.UserId == aUserid));
                Notify(aSilent, 0.8, "Synching Estimated Time settings");
                await SyncAppState();
                await SyncStyles(aSilent);
                await SyncIcons(aSilent);
            } 

            Notify(aSilent, 1, "Sync Finished");
            // Reaching here always returns true. An exception from any awaited step other than the
            // push reaches the caller.
            return true;

        }
    }
}
