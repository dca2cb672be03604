/*
 * Maps a DownloadStatus to the label shown for it, one fixed string for each listed case.
 */
namespace OMN2.Models.MyMaps
{
    public static class DownloadStatusHelper
    {
        public static string DownloadStatusString(DownloadStatus aDownloadStatus)
        {
            switch (aDownloadStatus)
            {
                case DownloadStatus.Downloading:
                    {
                        return "Downloading";
                    }
                case DownloadStatus.PendingDownload:
                    {
                        return "Pending Download";
                    }
                case DownloadStatus.PendingVerify:
                    {
                        return "Pending Verify";
                    }
                case DownloadStatus.PendingRemove:
                    return "Pending Removal";
                case DownloadStatus.Verifying:
                    {
                        return "Verifying";
                    }
                case DownloadStatus.Removing:
                    {
                        return "Removing";
                    }
                // Any value without a case, such as DownloadStatus.NoAction, gets an empty label,
                // which displays as nothing.
                default:
                    {
                        return "";
                    }
            }
        }
    }
}
