/*
 * The rest of Extract: a user's own coverage data. ExtractUserGba writes the user's coverage
 * (UGba rows, combined per map type) as {short name}.gbaz into the "user" folder; ExtractUserDownload
 * writes the coverage of each map the user bought (UMapGba rows) as {map id}.gbaz into "download".
 */
using System.IO;
using System.Threading.Tasks;
using OMN2.Map;
using OMN2Core.DataObject;

namespace OMN2Core.Azure
{
    public static partial class Extract
    {
        private static async Task ExtractUserGba(string aDirectory, int aUserId)
        {
            string tDirectory = Directory.CreateDirectory(Path.Combine(aDirectory, "user")).FullName;
            foreach (var tRow in await MobileService.GetTable<UGba>().Where(u => u.UserId == aUserId).ToListAsync())
            {
                string tFile = Path.Combine(tDirectory, MapTypes.GetShortName(tRow.MapTypeId) + ".gbaz");
                GBA tGba = new GBA(tRow.Gba);
                if (File.Exists(tFile))
                    tGba = GBADSHelpers.Combine(new GBA(tFile), tGba);
                tGba.Save(tFile);
            }
        }

        private static async Task ExtractUserDownload(string aDirectory, int aUserId)
        {
            string tDirectory = Directory.CreateDirectory(Path.Combine(aDirectory, "download")).FullName;
            foreach (var tRow in await MobileService.GetTable<UMapGba>().Where(u => u.UserId == aUserId).ToListAsync())
                new GBA(tRow.Gba).Save(Path.Combine(tDirectory, tRow.MapId + ".gbaz"));
        }
    }
}
