/*
 * Returns the "omn" folder of the first ready removable drive whose "omn" folder holds
 * maptypezooms.xml in either of two spellings. Returns an empty string when no drive qualifies.
 * Drives that are not ready are skipped before any file is checked.
 */
using System.Linq;
using System.IO;

namespace OMN2.Helpers
{
    public static class RemovableDriveHelper
    {
        public static string GetOMNRemovableDrive()
        {
            DriveType type = DriveType.Removable;

            var drives = from drive in DriveInfo.GetDrives()
                         where drive.IsReady && drive.DriveType == type
                         select drive;

            string spot = "";

            foreach (var d in drives)
            {
                if (File.Exists(Path.Combine(d.RootDirectory.ToString(), "omn", "maptypezooms.xml")) || File.Exists(Path.Combine(d.RootDirectory.ToString(), "omn", "mapTypeZooms.xml")))
                {
                    spot = d.RootDirectory.ToString();
                    break;
                }
            }

            if (spot != "")
            {
                return Path.Combine(spot, "omn");
            }
            return "";
        }
    }
}
