/*
 * Mutable value pairing a map ID with its download status.
 */
using OMN2.Models.MyMaps;

namespace OMN2.Utils
{
	public struct MapQueueItem
	{
		public int MapId;
		public DownloadStatus DownloadStatus;
	}
}
