/*
 * Builds a GPX from its row in the cloud GPX table without adding it to the open files; the
 * caller adds it.
 */
using System.Linq;
using System.Threading.Tasks;
using CALROREX.Azure;
using Microsoft.WindowsAzure.MobileServices;

namespace OMN2.Map
{
    public static class GPXFromDatabase
    {
        public static async Task<GPX> GpxFromDatabase(string aID)
        {
            var tRows = await AzureCloud.GpxTable.Where(u => u.Id == aID).ToCollectionAsync();
            var tRow = tRows?.FirstOrDefault();
            if (tRow == null)
                return null;

            var tGpx = GPXManager.LoadGPXFileFromCompressedBytesPure(tRow.GpxBytes, tRow.FileName, tRow.Folder, tRow.Id, tRow.Version);
            await tGpx.LoadIcons();
            tGpx.IsDirty = false;
            return tGpx;
        }
    }
}
