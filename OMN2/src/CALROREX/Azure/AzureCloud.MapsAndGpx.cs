/*
 * Reads and writes rows in cloud tables through the Azure Mobile Services client: GBA values per
 * map, merged GBS values per map type and zoom, GPX records per user, and cartographer license
 * text and logos. Each method runs a query, awaits it as a list, and returns the first row or a
 * fallback when nothing matches. UpdateGpx does not throw; it passes any exception to
 * StaticData.Log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OMN2.Utils;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using OMN2.Map;
using OMN2Core.DataObject;

namespace CALROREX.Azure
{
    public static partial class AzureCloud
    {
        public delegate void SyncUpdateHandler(double aPct, string aMessage);

        public static async System.Threading.Tasks.Task<GBA?> CloudGbaForMap(string id)
        {
            // Parsed with the invariant culture; a non-numeric id throws before the query runs.
            var mapGbaId = Convert.ToInt32(id, System.Globalization.CultureInfo.InvariantCulture);
            var result = await UMapGbaTable.Where(u => u.MapId == mapGbaId).ToListAsync();
            return result.Any() ? new GBA(result[0].Gba) : (GBA?)null;
        }

        public static async System.Threading.Tasks.Task<GBS?> CloudGbsForMap(string mapType, float zoom)
        {
            var x = MapTypes.MapTypeZoomID(mapType, zoom, false);
            // Every row for this map type and zoom is returned, ordered by UserId descending,
            // which sets the order in which they are merged.
            var result = await UGbsTable.Where(u => u.MapTypeZoomId == x).OrderByDescending(u => u.UserId).ToListAsync();
            if (!result.Any())
            {
                return null;
            }
            // The merge starts from an empty GBS, and Combine folds in each row in turn.
            var gbs = new GBS();
            foreach (var ugba in result)
            {
                var gba2 = new GBS((ugba.Gbs));
                gbs = GBADSHelpers.Combine(gbs, gba2);
            }
            return gbs;
        }

        #region Gpx

        public static async System.Threading.Tasks.Task UpdateGpx(GpxDb aGpx, string aFolder, string aFileName)
        {
            try
            {
                List<string> tList;
                // Matches the current user's rows on folder and file name, ignoring case.
                tList = await GpxTable
                    .Where(u => u.UserId == StaticSettings.UserId && u.Folder.ToLowerInvariant() == aFolder.ToLowerInvariant() &&
                                u.FileName.ToLowerInvariant() == aFileName.ToLowerInvariant())
                    .Select(x => x.Id).ToListAsync();
                // If there is no match, the record is inserted. Otherwise it takes the first
                // match's Id, so the update overwrites that row instead of adding a duplicate.
                if (tList.Count == 0)
                    await GpxTable.InsertAsync(aGpx);
                else
                {
                    aGpx.Id = tList[0];
                    await GpxTable.UpdateAsync(aGpx);
                }
            }
            catch (Exception lException)
            {
                await StaticData.Log(lException);
            }
        }

        public static async System.Threading.Tasks.Task<GpxDb?> GetGpxById(string id)
        {
            // IncludeDeleted makes soft-deleted rows findable by id as well.
            var tList = await MobileService.GetTable<GpxDb>().CreateQuery().Where(u => u.Id == id).IncludeDeleted()
                .ToListAsync();
            return tList.FirstOrDefault();
        }

        #endregion

        #region BSP

        public static async System.Threading.Tasks.Task<string> GetLicenseText(int aMtzi)
        {
            var cartId = MapTypes.Cartographer(aMtzi);
            // The table Id is a string, so the cartographer number is compared as text. The method
            // returns an empty string when no row matches.
            var result = await CartographerTable.Where(u => u.Id == cartId.ToString()).ToListAsync();
            return result.Any() ? result[0].LicenseText : "";
        }

        public static async System.Threading.Tasks.Task<byte[]?> GetLicenseImage(int aMtzi)
        {
            var cartId = MapTypes.Cartographer(aMtzi);
            var result = await CartographerTable.Where(u => u.Id == cartId.ToString()).ToListAsync();
            return !result.Any() ? null : result[0].Logo;
        }

        #endregion
    }
}
