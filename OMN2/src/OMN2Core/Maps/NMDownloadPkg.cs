/*
 * Fetches or removes map package files and records each result in the GBA and GBS tables of
 * MasterPkgsManager. DownloadPackage tries four sources in turn: an existing file of the expected
 * size, a copy in the local network folder, a packages archive on a removable drive, and finally
 * the server. Every outcome sets DownloadedFrom and is reported through the shared static
 * callback. One counter, shared by removals and server downloads, triggers a save of the tables on
 * every 25th package.
 */
using System;
using VeldeLia;
using OMN2.Map;
using OMN2.Map.Pkgs;
using OMN2.Models.Legacy;
using OMN2.Models.MyMaps;
using OMN2.Utils;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using OMN2.Grids;

namespace OMN2Core.Maps
{
	public static class NMDownloadPkg
	{
		public delegate void MapPkgDownloadedDelegate(NMDPkgpoint aPkgPoint);
		/// <summary>
		/// One package can be reported more than once: a full disk reports DiskFull, and the
		/// exception that follows then reports Failed.
		/// </summary>
		public static MapPkgDownloadedDelegate MapPkgDownloadedCallBack;

		/// <summary>
		/// Not reset. It saves on the 25th, 50th, 75th increment, and so on.
		/// </summary>
		private static int _PkgDownloadCount;

		public static void RemovePackage(NMDPkgpoint aNMDPkgpoint)
		{
			var tMapType = MapTypes.GetMapTypeFromMTZI(aNMDPkgpoint.PkgPoint._MapTypeZoomID);
			var tPkgSize = MapTypes.PkgSize(aNMDPkgpoint.PkgPoint._MapTypeZoomID);
			var tZoom = MapTypes.GetZoom(aNMDPkgpoint.PkgPoint._MapTypeZoomID);
			// The layout is PackagesFolder/<mapType>/1/<zoom>/<pkgSize>/<x>/<x>_<y>.pkg. For
			// example, zoom 14, size 4, x 12 and y 7 give .../1/14/4/12/12_7.pkg.
			var tFolder = Path.Combine(StaticSettings.PackagesFolder, tMapType, "1", tZoom.ToString(CultureInfo.InvariantCulture));
			var tChildFolder = Path.Combine(tPkgSize.ToString(CultureInfo.InvariantCulture), aNMDPkgpoint.PkgPoint.x.ToString(CultureInfo.InvariantCulture));
			// Creates the folder if it is absent, even though this method only deletes a file.
			var tFullFolder = Directory.CreateDirectory(Path.Combine(tFolder, tChildFolder)).FullName;
			var tFileName = string.Format("{0}_{1}.pkg", aNMDPkgpoint.PkgPoint.x, aNMDPkgpoint.PkgPoint.y);
			var tFilePath = Path.Combine(tFullFolder, tFileName);

			if(File.Exists(tFilePath)) File.Delete(tFilePath);

			MasterPkgsManager.RemovePkgsGBA(aNMDPkgpoint.PkgPoint);
			// A GBS size of 0 means a later DownloadPackage cannot treat any file as already
			// present.
			MasterPkgsManager.UpdatePkgsGBS(aNMDPkgpoint.PkgPoint, 0);

			_PkgDownloadCount++;
			// Removal saves both tables, while a server download saves only GBA.
			if (_PkgDownloadCount%25 == 0)
			{
				var tMapTypeName = MapTypes.GetMapTypeFromMTZI(aNMDPkgpoint.PkgPoint._MapTypeZoomID);
				MasterPkgsManager.SavePkgsGBA(tMapTypeName);
				MasterPkgsManager.SavePkgsGBS(tMapTypeName);
			}
			aNMDPkgpoint.DownloadedFrom = DownloadedFrom.Removed;
			MapPkgDownloadedCallBack?.Invoke(aNMDPkgpoint);
		}

		public static void DownloadPackage(NMDPkgpoint aNMDPkgpoint, bool aDownloadFromServerNotEnabled)
		{
			try
			{

				var tMapType = MapTypes.GetMapTypeFromMTZI(aNMDPkgpoint.PkgPoint._MapTypeZoomID);
				var tMapTypeId = MapTypes.MapTypeID(aNMDPkgpoint.PkgPoint._MapTypeZoomID);
				var tPkgSize = MapTypes.PkgSize(aNMDPkgpoint.PkgPoint._MapTypeZoomID);
				var tZoom = MapTypes.GetZoom(aNMDPkgpoint.PkgPoint._MapTypeZoomID);

				var tApplicationFolder = StaticSettings.PackagesFolder;

				var tGBD = MasterPkgsManager.GetLoadedGBD(tMapType);
				Point tGBDXY = tGBD.pkgRect.ArrayXY(aNMDPkgpoint.PkgPoint, tPkgSize);
				// The GBD timestamp is turned into a dd-MM-yyyy string and parsed back. A value
				// before year 1000 means there is no data. The same string becomes part of the
				// server and archive path.
				var tGBDPkgTS = tGBD.gbd[(int)tGBDXY.x, (int)tGBDXY.y].ToString("dd-MM-yyyy", CultureInfo.CreateSpecificCulture("en-GB"));
				if (DateTime.Parse(tGBDPkgTS, CultureInfo.CreateSpecificCulture("en-GB")) < new DateTime(1000, 1, 1))
				{
					//No data for package: reported once as failed, never retried
					aNMDPkgpoint.DownloadedFrom = DownloadedFrom.Failed;
					aNMDPkgpoint.FailedCount = int.MaxValue - 1;
					MapPkgDownloadedCallBack?.Invoke(aNMDPkgpoint);
					return;
				};

				var tGBS = MasterPkgsManager.GetDownloadGBS(tMapType, tZoom);
				Point tGBSXY = tGBS.pkgRect.ArrayXY(aNMDPkgpoint.PkgPoint, tPkgSize);
				var tFolder = Path.Combine(tApplicationFolder, tMapType, "1", tZoom.ToString(CultureInfo.InvariantCulture));
				var tChildFolder = Path.Combine(tPkgSize.ToString(CultureInfo.InvariantCulture), aNMDPkgpoint.PkgPoint.x.ToString(CultureInfo.InvariantCulture));
				var tFullFolder = Directory.CreateDirectory(Path.Combine(tFolder, tChildFolder)).FullName;
				var tFileName = string.Format("{0}_{1}.pkg", aNMDPkgpoint.PkgPoint.x, aNMDPkgpoint.PkgPoint.y);
				var tFilePath = Path.Combine(tFullFolder, tFileName);
				var tMNFileName = Path.Combine(
					tMapType, "1", tZoom.ToString(CultureInfo.InvariantCulture),
					tChildFolder, tFileName);

				StaticData.PkgDownloadedMapIds.Add(MapTypes.MapTypeID(aNMDPkgpoint.PkgPoint._MapTypeZoomID));

				var tSuccess = false;
				var tExists = File.Exists(tFilePath);
				// This parses as (gbs != null & exists) && sizeMatch, so the array is indexed only
				// when it is non-null and the file exists.
				if (tGBS.gbs != null & tExists && new FileInfo(tFilePath).Length == tGBS.gbs[(int)tGBSXY.x, (int)tGBSXY.y])
				{
					//Downloaded from existing file
					aNMDPkgpoint.DownloadedFrom = DownloadedFrom.AlreadyPresent;
					MasterPkgsManager.UpdatePkgsGBA(aNMDPkgpoint.PkgPoint, true);
					MapPkgDownloadedCallBack?.Invoke(aNMDPkgpoint);
					tSuccess = true;
				};

				var tNMDownloadPath = Path.Combine(StaticSettings.LocalNetworkPkgsDir, tMNFileName);
				// The network copy keeps the same relative layout, rooted at LocalNetworkPkgsDir.
				if (!tSuccess && StaticSettings.LocalNetworkUsePkgs && File.Exists(tNMDownloadPath))
				{
					File.Copy(tNMDownloadPath, tFilePath, true);
					//Downloaded from Network
					aNMDPkgpoint.DownloadedFrom = DownloadedFrom.Network;
					MasterPkgsManager.UpdatePkgsGBA(aNMDPkgpoint.PkgPoint, true);
					MapPkgDownloadedCallBack?.Invoke(aNMDPkgpoint);
					tSuccess = true;
				};

				// The path has the form 1/<date>/<zoom>/<pkgSize>/<x>/<x>_<y>.pkg, for example
				// 1/<date>/14/4/12/12_7.pkg. The archive lookup prefixes it with the map type, and
				// the server URL puts the map type before it.
				var tPackagePath = @"1/" + tGBDPkgTS + "/" + tZoom.ToString(CultureInfo.InvariantCulture) + "/" + tPkgSize + "/" + aNMDPkgpoint.PkgPoint.x + "/" + aNMDPkgpoint.PkgPoint.x + "_" + aNMDPkgpoint.PkgPoint.y + ".pkg";
				PackagesFile tOMNFile = null;
				if (!tSuccess && StaticData.OMNRemovableDrivePath != "" && StaticData.OMNRemovableDrivePath != null)
				{
					// There is one archive per map type and package size, named
					// <mapType>_1_<pkgSize>.pkgs at the drive root.
					var tPackagesFilename = Path.Combine(StaticData.OMNRemovableDrivePath, tMapType + "_1_" + tPkgSize + ".pkgs");
					if (File.Exists(tPackagesFilename))
					{
						tOMNFile = new PackagesFile();
						tOMNFile.Load(tPackagesFilename);
					}
				}
				if (!tSuccess && tOMNFile?.FileName != null)
				{
					if (tOMNFile.ExtractPackage(tMapType + "/" + tPackagePath, tFilePath))
					{
						//Downloaded from drive
						aNMDPkgpoint.DownloadedFrom = DownloadedFrom.Usb;
						MasterPkgsManager.UpdatePkgsGBA(aNMDPkgpoint.PkgPoint, true);
						MapPkgDownloadedCallBack?.Invoke(aNMDPkgpoint);
						tSuccess = true;
					}
				}
				// Disposed whether or not the extraction succeeded.
				tOMNFile?.Dispose();

				// When server downloads are disabled, a package missing from every local source
				// fails here.
				if (!tSuccess & aDownloadFromServerNotEnabled)
				{
					aNMDPkgpoint.DownloadedFrom = DownloadedFrom.Failed;
					MapPkgDownloadedCallBack?.Invoke(aNMDPkgpoint);
					return;
				}

				if (!tSuccess)
				{
					// On success, DownloadPkgData has already written the file and marked GBA. On
					// a full disk it throws, so the catch below reports Failed.
					tSuccess = DownloadPkgData(
						aNMDPkgpoint,
						tMapType,
						tPackagePath,
						tGBS,
						tGBSXY,
						tMapTypeId,
						tFilePath
					);
					if (tSuccess)
					{
						aNMDPkgpoint.DownloadedFrom = DownloadedFrom.Download;
						_PkgDownloadCount++;
						if (_PkgDownloadCount%25 == 0)
						{
							MasterPkgsManager.SavePkgsGBA(MapTypes.GetMapTypeFromMTZI(aNMDPkgpoint.PkgPoint._MapTypeZoomID));
						}
						MapPkgDownloadedCallBack?.Invoke(aNMDPkgpoint);
					}
					else
					{
						aNMDPkgpoint.DownloadedFrom = DownloadedFrom.Failed;
						MapPkgDownloadedCallBack?.Invoke(aNMDPkgpoint);
					}
				}

				if (!tSuccess)
					return;

				// A package obtained from any source is copied into the network folder, so the
				// network branch can find it on a later call.
				if (StaticSettings.LocalNetworkUsePkgs)
				{
					if (!Directory.Exists(Path.GetDirectoryName(tNMDownloadPath))) Directory.CreateDirectory(Path.GetDirectoryName(tNMDownloadPath));
					File.Copy(tFilePath, tNMDownloadPath, true);
				}
			}
			catch (Exception)
			{
				// Any exception, including one from a copy or an archive read, ends as a single
				// Failed report.
				aNMDPkgpoint.DownloadedFrom = DownloadedFrom.Failed;
				MapPkgDownloadedCallBack?.Invoke(aNMDPkgpoint);
			}
		}

		static bool DownloadPkgData(NMDPkgpoint aNMDPkgpoint, string mapType, string packageName, GBS gbs, Point gbsXY, int mapTypeId, string packageFilePath)
		{
			byte[] tData = null;
			try
			{
				// The loop runs at most ten times and continues only while no data has arrived. A
				// response of the wrong length ends the loop and is not retried.
				for (int i = 0; tData == null && i < 10; i++)
				{
					string tDownloadUrl = "";
					using (var webClient = new WebClient())
					{
						webClient.Proxy = null;
						// Streaming packages use a separate base URL. The final URL is base +
						// mapType + "/" + packageName.
						var tUrl = aNMDPkgpoint.Streaming
							? StaticData.StreamingUrl
							: StaticData.DownloadUrl;
						tDownloadUrl = string.Format("{0}{1}/{2}", tUrl, mapType, packageName);
						try
						{
							tData = webClient.DownloadData(tDownloadUrl);
						}
						catch (Exception)
						{
							tData = null;
						}
					}

					// The data is accepted only when its byte count equals the size GBS expects
					// for this package.
					if (tData != null && tData.Length == gbs.gbs[(int)gbsXY.x, (int)gbsXY.y])
					{
						SaveDataToPkg(mapTypeId, tData, packageFilePath);
						//Downloaded from server
                        MasterPkgsManager.UpdatePkgsGBA(aNMDPkgpoint.PkgPoint, true);
						return true;
					}
					// While the device is offline, the method waits up to five seconds, checking
					// once per second. When connectivity is present, the next attempt follows at
					// once.
					var tNow = DateTime.UtcNow.AddSeconds(5);
					while (!CoreDeviceServices.Connectivity && DateTime.UtcNow < tNow)
					{
						Thread.Sleep(1000);
					}
				}

				// GBA is marked false only when all ten requests returned nothing, not when the
				// length was wrong.
				if (tData == null)
				{
					MasterPkgsManager.UpdatePkgsGBA(aNMDPkgpoint.PkgPoint, false);
				}
			}
			catch (Exception r)
			{
				// Disk space errors
				if (IsDiskFull(r))
				{
					// Reports DiskFull before rethrowing. The caller's catch then reports Failed
					// as well.
					aNMDPkgpoint.DownloadedFrom = DownloadedFrom.DiskFull;
					MapPkgDownloadedCallBack?.Invoke(aNMDPkgpoint);
				}
				throw;
			}

			return false;

		}

		private static bool IsDiskFull(Exception ex)
		{
			// These are the HRESULT forms of the Win32 disk-full errors named here. They are
			// matched against Exception.HResult.
			const int HR_ERROR_DISK_FULL = unchecked((int)0x80070070);
			const int HR_ERROR_HANDLE_DISK_FULL = unchecked((int)0x80070027);

			return (ex.HResult == HR_ERROR_HANDLE_DISK_FULL)
				   || (ex.HResult == HR_ERROR_DISK_FULL);
		}

		public static void SaveDataToPkg(int mapTypeId, byte[] data, string packageFilePath)
		{
			//Need to update with latest sub end date
			var tSubDate = OMN2.Models.MyMaps.Maps.GetDateTimeOfSub(mapTypeId);
			// The expiry is rewritten only when a subscription date exists. The MemoryStream wraps
			// the downloaded array, so the header and indices are rewritten in place and then
			// saved.
			if (tSubDate > DateTime.MinValue)
			{
				using (var tMS = new MemoryStream(data))
				{
					// The package header starts 16 bytes into the data.
					tMS.Seek(16, SeekOrigin.Begin);
					var tMapPackageHeader = MapPackage.LoadHeader(tMS);
					var tIndices = MapPackage.LoadIndices(tMapPackageHeader, tMS);
					tMapPackageHeader.Expires = tSubDate;
					MapPackage.WriteheaderAndIndices(tMS, tMapPackageHeader, tIndices);
				}
			}
			// Any old file is deleted before the new bytes are written.
			if (File.Exists(packageFilePath)) File.Delete(packageFilePath);
			File.WriteAllBytes(packageFilePath, data);
		}

		/// <summary>
		/// A public entry point that lets other code raise the same callback.
		/// </summary>
		public static void MapPkgDownloadCallback(NMDPkgpoint aPkgPoint)
		{
			MapPkgDownloadedCallBack?.Invoke(aPkgPoint);
		}

	}
}
