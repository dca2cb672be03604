using System.Collections.Generic;
using System.Threading.Tasks;
using OMN2Core.Maps;
using OMN2.Grids;
using OMN2.Models.MyMaps;
using OMN2.Utils;
using CALROREX.Azure;

namespace OMN2Core.Maps
{
	public static class NMDownload
	{
		private static List<int> SubsProductUserIds;

		public static bool DownloadFromServerNotEnabled=false;

		public static async Task AddToMapQueue(List<int> aMapIds, DownloadStatus aDownloadStatus)
		{
			var tList = new List<int>();
			foreach (var tMapId in aMapIds)
			{
				if (await DownloadOrVerifyMapCheckStatus(tMapId, aDownloadStatus))
				{
					tList.Add(tMapId);
				}
			}

			if (tList.Count < 1) return;

			NMDownloadService.AddToMapQueue(tList, aDownloadStatus);
			await NMDownloadService.StartDownloads();
		}

		public static async Task AddToMapQueue(int aMapId, DownloadStatus aDownloadStatus)
		{
			if (await DownloadOrVerifyMapCheckStatus(aMapId, aDownloadStatus))
			{
				NMDownloadService.AddToMapQueue(aMapId, aDownloadStatus);
				await NMDownloadService.StartDownloads();
			}
		}

		private static async Task<bool> DownloadOrVerifyMapCheckStatus(int aMapId, DownloadStatus aDownloadStatus)
		{
			bool tAllowConnection;
			if (aDownloadStatus == DownloadStatus.Removing)
			{
				tAllowConnection = true;
			}
			else
			{
				var tMap = OMN2.Models.MyMaps.Maps.GetMap(aMapId);
				if (tMap == null)
				{
					return false;
				}
				if (SubsProductUserIds == null)
				{
					SubsProductUserIds = new List<int>();
					SubsProductUserIds = await AzureCloud.GetSubsProductUserIds((int) StaticSettings.UserId);
					SubsProductUserIds.Add((int) StaticSettings.UserId);
					SubsProductUserIds.Add(StaticData.DemoUserId);
				}
				tAllowConnection = SubsProductUserIds.Contains(tMap.UserId);
			}

			if (tAllowConnection)
			{
				StartService("DownloadMap");
				return true;
			}
			return false;
		}

		public static async Task DownloadPkg(PkgPoint aPkgPoint)
		{
			StartService("DownloadPkg");
			await NMDownloadService.DownloadPkg(aPkgPoint);
		}

		public static async Task StopDownloads()
		{
			await NMDownloadService.ClearDownloads();
		}

		public static void ClearStreaming()
		{
#if ANDROID
			NMState.StreamingUrlNeedsClearing = true;
#endif
		}

		private static void StartService(string aStringAndroidNeeds)
		{
			NMDownloadService.Init(DownloadFromServerNotEnabled);
			NMDownloadService.MapPkgDownloaded = MapPkgDownloadedDelegate;
		}

		public static void MapPkgDownloadedDelegate(NMDPkgpoint aNMDPkgpoint)
		{
			try
			{
				if (aNMDPkgpoint.DownloadedFrom == DownloadedFrom.DiskFull)
				{
					Task.Run(async () =>
					{ 
						await MessageBoxShared.ShowAsync("The map download failed due to insufficient storage.", "Disk full."); 
					}).GetAwaiter().GetResult();
					return;
				}
				Map tMap = null;
				switch (aNMDPkgpoint.DownloadedFrom)
				{

					case DownloadedFrom.Download:
					case DownloadedFrom.Network:
					case DownloadedFrom.Usb:
					case DownloadedFrom.AlreadyPresent:
					case DownloadedFrom.Removed:
						if (aNMDPkgpoint.Streaming)
						{
							OMN2.TileCache.PackageDownloadComplete(aNMDPkgpoint.PkgPoint);
						}
						else
						{
							if (aNMDPkgpoint.MapId > 0)
							{
								tMap = OMN2.Models.MyMaps.Maps.GetMap(aNMDPkgpoint.MapId);
							}
							if (tMap != null)
							{
								if (tMap.DownloadStatus == DownloadStatus.NoAction)
								{
									OMN2.TileCache.RefreshCachePostDownload();
									tMap.MapDownloaded?.Invoke();
								}
								tMap.MapProgress?.Invoke();
							}
						}
						break;

					case DownloadedFrom.Failed:
						if (aNMDPkgpoint.MapId > 0)
						{
							tMap = OMN2.Models.MyMaps.Maps.GetMap(aNMDPkgpoint.MapId);
						}
						if (tMap != null)
						{
							tMap.MapDownloaded?.Invoke();
						}
						break;

				}

			}
			catch (System.Exception e)
			{
				System.Console.WriteLine(e);
			}
		}

	}
}
