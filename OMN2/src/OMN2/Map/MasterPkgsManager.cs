using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OMN2.Grids;
using OMN2.Utils;
using OMN2.Map;
using CALROREX.Azure;
using OMN2.Services;
#if __ANDROID__ || __MAC__
using DalviNia.CrossPlatform.Directory;
using IOPath = DalviNia.CrossPlatform;
#endif
#if __ANDROID__ || __MAC__
using Directory = DalviNia.CrossPlatform.Directory;
using Path = DalviNia.CrossPlatform.Path;
#endif

namespace OMN2.Map
{
	public static class MasterPkgsManager
	{
        static Object GBADictionaryLock = new Object();
		static ConcurrentDictionary<string, GBA> _LoadedGBAInstances;
		public static ConcurrentDictionary<string, GBA> LoadedGBAInstances { get { lock (GBADictionaryLock) { return _LoadedGBAInstances ?? (_LoadedGBAInstances = new ConcurrentDictionary<string, GBA>()); } } }

        static Object GBDDictionaryLock = new Object();
        static ConcurrentDictionary<string, GBD> _LoadedGBDInstances;
        static ConcurrentDictionary<string, GBD> _LoadedGBDDInstances;
        public static ConcurrentDictionary<string, GBD> LoadedGBDInstances { get { lock (GBDDictionaryLock) { return _LoadedGBDInstances ?? (_LoadedGBDInstances = new ConcurrentDictionary<string, GBD>()); } } }

        static Object GBDDDictionaryLock = new Object();
        public static ConcurrentDictionary<string, GBD> LoadedGBDDInstances { get { lock (GBDDictionaryLock) { return _LoadedGBDDInstances ?? (_LoadedGBDDInstances = new ConcurrentDictionary<string, GBD>()); } } }

        static readonly Object GBSDictionaryLock = new Object();
        static ConcurrentDictionary<string, GBS> _LoadedGBSInstances;
        public static ConcurrentDictionary<string, GBS> LoadedGBSInstances { get { lock (GBSDictionaryLock) { return _LoadedGBSInstances ?? (_LoadedGBSInstances = new ConcurrentDictionary<string, GBS>()); } } }
        static readonly Object saveLock = new Object();
		public static void SavePkgsGBA(string mapType)
		{
			var zooms = MapTypes.GetMapTypeZooms(mapType);
			if (zooms == null) return ;
			foreach (var zoom in zooms) SavePkgsGBA(mapType, zoom);
		}
		public static bool SavePkgsGBA(string mapType, float zoom)
		{
			var path = Path.Combine(StaticSettings.PackagesFolder, mapType, "1", zoom.ToString(CultureInfo.InvariantCulture));
			Directory.CreateDirectory(path);
			path = Path.Combine(path, "gba.gbaz");
			lock (saveLock)
			{
				var gba = GetPkgsGBA(mapType, zoom);
				if (gba != null) gba.Save(path);
			}
			return true;
		}

        static readonly Object updateLock = new Object();
        public static void UpdatePkgsGBA(PkgPoint aPkgPoint, bool aFound = true)
		{
            var mapType = MapTypes.GetMapTypeFromMTZI(aPkgPoint._MapTypeZoomID);
            var zoom = MapTypes.GetZoom(aPkgPoint._MapTypeZoomID);
            lock (updateLock)
            {
                var tGBA = GetPkgsGBA(mapType, zoom) ?? new GBA(aPkgPoint);
                var union = (PkgRect)tGBA.pkgRect.Clone();
                union = union.union(aPkgPoint);
                if (tGBA.pkgRect != union)
                    tGBA = tGBA.resize(union);
                int rx = tGBA.pkgRect.ArrayX(aPkgPoint);
                int ry = tGBA.pkgRect.ArrayY(aPkgPoint);
                tGBA.gba[rx, ry] = aFound;
                var tGBAPath = Path.Combine(StaticSettings.PackagesFolder, mapType, "1", zoom.ToString(CultureInfo.InvariantCulture), "gba.gbaz");
                if (tGBAPath != null)
                    LoadedGBAInstances.AddOrUpdate(tGBAPath, tGBA, (key, oldValue) => tGBA);
				
            }
		}
		public static void RemovePkgsGBA(PkgPoint aPkgPoint)
		{
			var mapType = MapTypes.GetMapTypeFromMTZI(aPkgPoint._MapTypeZoomID);
			var zoom = MapTypes.GetZoom(aPkgPoint._MapTypeZoomID);
		    lock (updateLock)
		    {
                var tGBA = GetPkgsGBA(mapType, zoom) ?? new GBA(aPkgPoint);
                var union = (PkgRect)tGBA.pkgRect.Clone();
                union = union.union(aPkgPoint);
                if (tGBA.pkgRect != union)
                    tGBA = tGBA.resize(union);
                int rx = tGBA.pkgRect.ArrayX(aPkgPoint);
                int ry = tGBA.pkgRect.ArrayY(aPkgPoint);
                tGBA.gba[rx, ry] = false;
                var tGBAPath = Path.Combine(StaticSettings.PackagesFolder, mapType, "1", zoom.ToString(CultureInfo.InvariantCulture), "gba.gbaz");
                if (tGBAPath != null)
                    LoadedGBAInstances.AddOrUpdate(tGBAPath, tGBA, (key, oldValue) => tGBA);
            }
		}

		public static GBA GetPkgsGBA(string mapType)
		{
			var zooms = MapTypes.GetMapTypeZooms(mapType);
			GBA result = null;
			foreach (var zoom in zooms)
			{
				GBA gba = GetPkgsGBA(mapType, zoom);
                if (gba == null || gba.gba == null)
                    return null;
				result = result == null ? gba : GBADSHelpers.Intersection(result, gba);
			}
            if (result == null || result.gba == null)
                return result;
            var tGba = GetDownloadGBA(mapType);
            if (tGba != null)
            {
                result = result.Intersect(tGba);
            }
			return result;
		}
        public static GBA GetPkgsGBA(int aMtzi)
        {
            var mapType = MapTypes.GetMapTypeFromMTZI(aMtzi);
            float zoomLevel = MapTypes.GetZoom(aMtzi);
            return GetPkgsGBA(mapType, zoomLevel);
        }
        public static GBA GetPkgsGBA(string mapType, float zoom)
		{
			var path = Path.Combine(StaticSettings.PackagesFolder, mapType, "1", zoom.ToString(CultureInfo.InvariantCulture), "gba.gbaz");

            GBA result;
            lock (LoadedGBAInstances)
		    {
		        if (LoadedGBAInstances.TryGetValue(path, out result))
		            return result;
		        try
		        {
		            result = PKGS.GetGBA(path);
		        }
		        catch (Exception)
		        {
		            ProcessMapDirectoryGBAS(mapType);
		        }
		        try
		        {
                    if (result == null)
		                result = PKGS.GetGBA(path);
		        }
		        catch (Exception e)
		        {
		            Console.WriteLine(e);
		            throw;
		        }
		        result = LoadedGBAInstances.GetOrAdd(path, result);
                if (result != null && result.gba != null)
                {
                    var tGba = GetDownloadGBA(mapType);
                    if (tGba != null)
                    {
                        result = result.Intersect(tGba);
                    }
                }
            }
			return result;
		}

        public static GBA GetDownloadGBA(int aMtzi)
        {
            return GetDownloadGBA(MapTypes.GetMapTypeFromMTZI(aMtzi));
        }
        public static GBA GetDownloadGBA(string mapType)
        {
            var path = "DownloadFolder" + mapType + ".gbaz";
            GBA result;
            lock (LoadedGBAInstances)
            {
                if (LoadedGBAInstances.TryGetValue(path, out result))
                    return result;
                Task.Run(async () => { result = await AzureCloud.GetUGba(mapType); }).GetAwaiter().GetResult();
                result = LoadedGBAInstances.GetOrAdd(path, result);
            }
            return result;
        }

        public static GBA GetUserMapGBA(string id)
        {
            var path = "GBAFolder" + id + ".gbaz";
            GBA result;
            lock (LoadedGBAInstances)
            {
                if (LoadedGBAInstances.TryGetValue(path, out result))
                    return result;
                Task.Run(async () => { result = await AzureCloud.GetUMapGba(id); }).GetAwaiter().GetResult();
                result = LoadedGBAInstances.GetOrAdd(path, result);
            }
            return result;
        }
        public static GBD GetLoadedGBD(string mapType)
        {
            var path = "DownloadFolder" + mapType + ".gbdz";
            GBD result;
            lock (LoadedGBDInstances)
            {
                if (LoadedGBDInstances.TryGetValue(path, out result))
                    return result;
                Task.Run(async () => { result = await AzureCloud.GetUGbd(mapType); }).GetAwaiter().GetResult();
                result = LoadedGBDInstances.GetOrAdd(path, result);
            }
            return result;
        }
        public static GBD GetLoadedGBDD(string mapType)
        {
            var path = "DownloadFolder" + mapType + ".gbddz";
            GBD result;
            lock (LoadedGBDDInstances)
            {
                if (LoadedGBDDInstances.TryGetValue(path, out result))
                    return result;
                Task.Run(async () => { result = await AzureCloud.GetUGbdd(mapType); }).GetAwaiter().GetResult();
                result = LoadedGBDDInstances.GetOrAdd(path, result);
            }
            return result;
        }
        public static GBS GetDownloadGBS(string mapType, float zoom)
        {
            var path = "DownloadFolder" + mapType + "_" + zoom + ".gbsz";
            GBS result;
            lock (LoadedGBSInstances)
            {
                if (LoadedGBSInstances.TryGetValue(path, out result))
                    return result;
                Task.Run(async () => { result = await AzureCloud.GetUGbs(mapType, zoom); }).GetAwaiter().GetResult();
                result = LoadedGBSInstances.GetOrAdd(path, result);
            }
            return result;
        }
        public static GBS GetPkgsGBS(string mapType, float zoom)
		{
			var path = Path.Combine(StaticSettings.PackagesFolder, mapType, "1", zoom.ToString(CultureInfo.InvariantCulture), "gbs.gbsz");
            GBS result;
            lock (LoadedGBSInstances)
            {
                if (LoadedGBSInstances.TryGetValue(path, out result))
                    return result;
                try
                {
                    result = PKGS.GetGBS(path);
                }
                catch (Exception)
                {
                    ProcessMapDirectoryGBAS(mapType);
                }
                try
                {
                    if (result == null)
                        result = PKGS.GetGBS(path);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    throw;
                }
                result = LoadedGBSInstances.GetOrAdd(path, result);
            }
		    return result;
		}
        public static void SavePkgsGBS(string mapType)
        {
            var zooms = MapTypes.GetMapTypeZooms(mapType);
            if (zooms == null) return;
            foreach (var zoom in zooms) SavePkgsGBS(mapType, zoom);
        }
        public static bool SavePkgsGBS(string mapType, float zoom)
        {
            var path = Path.Combine(StaticSettings.PackagesFolder, mapType, "1", zoom.ToString(CultureInfo.InvariantCulture));
            Directory.CreateDirectory(path);
            path = Path.Combine(path, "gbs.gbsz");
            lock (saveLock)
            {
                var gbs = GetPkgsGBS(mapType, zoom);
                if (gbs != null) gbs.Save(path);
            }
            return true;
        }
        public static void UpdatePkgsGBS(PkgPoint aPkgPoint, int aSize)
        {
            var mapType = MapTypes.GetMapTypeFromMTZI(aPkgPoint._MapTypeZoomID);
            var zoom = MapTypes.GetZoom(aPkgPoint._MapTypeZoomID);
            lock (updateLock)
            {
                var tGBS = GetPkgsGBS(mapType, zoom);
                if (tGBS == null)
                    tGBS = new GBS(aPkgPoint);
                var union = (PkgRect)tGBS.pkgRect.Clone();
                union = union.union(aPkgPoint);
                if (tGBS.pkgRect != union)
                    tGBS = tGBS.resize(union);
                int rx = tGBS.pkgRect.ArrayX(aPkgPoint);
                int ry = tGBS.pkgRect.ArrayY(aPkgPoint);
                tGBS.gbs[rx, ry] = aSize;
                var tGBSPath = Path.Combine(StaticSettings.PackagesFolder, mapType, "1", zoom.ToString(CultureInfo.InvariantCulture), "gbs.gbsz");
                if (tGBSPath != null)
                    LoadedGBSInstances.AddOrUpdate(tGBSPath, tGBS, (key, oldValue) => tGBS);
            }
		}

        public static void Clear()
        {
            if (_LoadedGBAInstances != null)
                _LoadedGBAInstances.Clear();

            if (_LoadedGBDInstances != null)
                _LoadedGBDInstances.Clear();

            if (_LoadedGBDDInstances != null)
                _LoadedGBDDInstances.Clear();

            if (_LoadedGBSInstances != null)
                _LoadedGBSInstances.Clear();
        }
        public static void SaveAll()
        {
            lock (StaticData.PkgDownloadedMapIds)
            {
                foreach (var id in StaticData.PkgDownloadedMapIds.ToList())
                {
                    var mapType = MapTypes.GetMapType(id);

                    SavePkgsGBA(mapType);
                    SavePkgsGBS(mapType);
                }
            }
        }

        public static bool ProcessMapDirectoryGBAS(string mapType)
		{
			var zooms = MapTypes.GetMapTypeZooms(mapType);
			if (zooms == null || zooms.Length == 0) return true;
			foreach (var zoom in zooms)
			{
				string dirPath = Path.Combine(StaticSettings.PackagesFolder, mapType, "1", zoom.ToString(CultureInfo.InvariantCulture));
				if (!Directory.Exists(dirPath))
					Directory.CreateDirectory(dirPath);
				GBA gba;
				GBS gbs;
				if (GBADSHelpers.CreateGBAS(MapTypes.MapTypeZoomID(mapType, zoom), dirPath, out gba, out gbs))
				{
					if (gba.gba != null)
						gba.Save(Path.Combine(dirPath, "gba.gbaz"));
					if (gbs.gbs != null)
						gbs.Save(Path.Combine(dirPath, "gbs.gbsz"));
				}
			}
            return false;
		}

        static GBA _25khdgba = null;
        public static GBA GetStatic25kHdGba
        {
            get
            {
                var path = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Resources"), "25khd.gba");
                if (_25khdgba == null && File.Exists(path))
                    _25khdgba = new GBA(path);
                return _25khdgba;
            }
        }
    }
}
