/*
 * Mutable struct: package point, map ID, streaming flag, status, failure count and source.
 */
using OMN2.Grids;
using OMN2.Models.MyMaps;


namespace OMN2.Utils
{
	public struct NMDPkgpoint
	{
		public PkgPoint PkgPoint;
		public int MapId;
		public bool Streaming;
		public DownloadStatus DownloadStatus;
		public int FailedCount;
		public DownloadedFrom DownloadedFrom;
	}
}
