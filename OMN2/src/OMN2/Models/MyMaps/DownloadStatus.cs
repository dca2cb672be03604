/*
 * Download states: three active, three pending, plus NoAction as the default.
 */
namespace OMN2.Models.MyMaps
{
	public enum DownloadStatus
	{
		NoAction,
		Downloading,
		Verifying,
		Removing,
		PendingDownload,
		PendingVerify,
		PendingRemove
	}
}
