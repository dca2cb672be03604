/*
 * Map sources, plus the DiskFull, Removed and Failed outcomes.
 */
namespace OMN2.Models.MyMaps
{
	public enum DownloadedFrom
	{
		Download,
		Network,
		Usb,
		AlreadyPresent,
		DiskFull,
		Removed,
		Failed
	}
}
