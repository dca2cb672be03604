using OMN2.Grids;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
#if __ANDROID__ || __MAC__
using DalviNia.CrossPlatform.Directory;
using IOPath = DalviNia.CrossPlatform;
#endif
#if __ANDROID__ || __MAC__
using Directory = DalviNia.CrossPlatform.Directory;
using Path = DalviNia.CrossPlatform.Path;
#endif

#if __IOS__ || __ANDROID__ || __MAC__
using Microsoft.Xml.Serialization.GeneratedAssembly;
#endif
namespace OMN2.Map.Pkgs
{
	public class PackagesFile : IDisposable
	{
		static readonly Object extractFileLock = new Object();

        protected float packageSize;
        protected float PackageSize { get { return packageSize; } }
        protected int format;
        protected int Format { get { return format; } }
        protected int version;
        public int Version { get { return version; } }
        protected int zoomLength;
        protected float[] zooms;
        public List<GBO> gbos;
        protected GBD gbd;
        public GBD GBD { get { return gbd; } }
        public string FileName { get; set; }
        public DateTime Date { get; set; }

        protected string mapType;
        protected FileStream fs;
        protected BinaryReader r;
        public bool Load(string fileName)
        {
            var result = false;

            FileName = fileName;
            string seperator = "/";
            var fileBase = fileName.Substring(fileName.LastIndexOf(seperator) + 1);
            fileBase = fileBase.Substring(0, fileBase.Length - 5);
            var tokens = fileBase.Split(new char[] { '_' });
            mapType = tokens[0];

            Dispose();
            fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            r = new BinaryReader(fs);
            try
            {
            format = r.ReadInt32();
            version = r.ReadInt32();
            packageSize = r.ReadSingle();
            zoomLength = r.ReadInt32();
            zooms = new float[zoomLength];
            for (int z = 0; z < zoomLength; z++)
            {
                zooms[z] = r.ReadSingle();
            }

            gbd = new GBD();
            gbd.Load(r);
            gbos = new List<GBO>();
            for (int i = 0; i < zoomLength; i++)
            {
                GBO gbo = new GBO();
                gbo.Load(r);
                gbos.Add(gbo);
            }
            }
            catch
            {
                Dispose();
                throw;
            }
            result = true;
            return result;
        }
        public void SaveHeader(string fileName)
        {
            FileName = fileName;
            string seperator = "/";
            var fileBase = fileName.Substring(fileName.LastIndexOf(seperator) + 1);
            fileBase = fileBase.Substring(0, fileBase.Length - 5);
            var tokens = fileBase.Split(new char[] { '_' });
            mapType = tokens[0];

            using (FileStream fs = File.Create(fileName))
            {
                BinaryWriter binWriter = new BinaryWriter(fs);
                binWriter.Write(Format);
                binWriter.Write(Version);
                binWriter.Write(PackageSize);
                binWriter.Write(zoomLength);
                for (int z = 0; z < zoomLength; z++)
                {
                    binWriter.Write(zooms[z]);
                }
                gbd.Save(binWriter);
                foreach (var gbo in gbos)
                    gbo.Save(binWriter);
            }
        }

        public bool ExtractPackage(string packageName, string outputPackageName)
        {
            if (!packageName.ToUpper().EndsWith(".PKG"))
                return false;
            var spacesPackageName = packageName.Split(new char[] { '/' });
            var zoom = Convert.ToSingle(spacesPackageName[spacesPackageName.Count() - 4], CultureInfo.InvariantCulture);
            var date = DateTime.Parse(spacesPackageName[spacesPackageName.Count() - 5], CultureInfo.CreateSpecificCulture("en-GB"));
            int mtzi = PkgHelper.MapTypeZoomIDFromPkgNameWebStyle(packageName);
            if (!HasZoom(zoom)) return false;
            PkgPoint tempPoint;
            PkgHelper.toXY(Path.GetFileName(packageName), out tempPoint, mtzi);
            var rx = gbd.pkgRect.ArrayX(tempPoint);
            var ry = gbd.pkgRect.ArrayY(tempPoint);

            if (gbd.gbd[rx, ry] > date.AddDays(180)) return false;
            var tGBO = GetGBO(zoom);
            if (tGBO == null) return false;
            var offset = tGBO.offsets[rx, ry];
            if (offset <= 0) return false;
            lock (extractFileLock)
            {
                fs.Seek(offset, SeekOrigin.Begin);
                var size = r.ReadInt32();
                var buffer = r.ReadBytes(size);
                if (buffer == null)
                    return false;
                if (File.Exists(outputPackageName))
                    return false;
                using (FileStream binFS = new FileStream(outputPackageName, FileMode.Create))
                {
                    using (BinaryWriter binWriter = new BinaryWriter(binFS))
                    {
                        binWriter.Write(buffer);
                    }
                }
            }
            return true;
        }

        protected bool HasZoom(float zoom)
        {
            foreach (var z in zooms)
                if (zoom == z) return true;
            return false;
        }
        protected GBO GetGBO(float zoom)
        {
            if (gbos != null && gbos.Count > 0)
                foreach (var gbo in gbos)
                    if (gbo.zoom == zoom) return gbo;
            return null;
        }
        protected long GetOffset(int x, int y, float zoom)
        {
            long result = 0;
            foreach (var gbo in gbos)
                if (gbo.zoom == zoom)
                {
                    result = gbo.offsets[x, y];
                    break;
                }
            return result;
        }
        public void Dispose()
        {
            if (fs != null)
               fs.Close();
            fs = null;
        }
    }
}
