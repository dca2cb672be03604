/*
 * The user's GPX files in the cloud GPX table, by user, folder and file name: the ids of a
 * file's rows, adding a new row and replacing a row's contents.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CALROREX.Azure;
using Microsoft.WindowsAzure.MobileServices;
using OMN2Core.DataObject;

namespace OMN2.Utils
{
    public class GpxDatabase
    {
        public async Task GetGpxIds(List<string> aIds, long aUserId, string aFolder, string aFileName)
        {
            aIds.AddRange(await AzureCloud.GpxTable
                .Where(g => g.UserId == aUserId && g.Folder == aFolder && g.FileName == aFileName)
                .Select(g => g.Id)
                .ToListAsync());
        }

        public Task InsertGpx(GpxDb aGpx)
        {
            return AzureCloud.GpxTable.InsertAsync(aGpx);
        }

        public Task SaveGpx(GpxDb aGpx)
        {
            return AzureCloud.GpxTable.UpdateAsync(aGpx);
        }
    }
}
