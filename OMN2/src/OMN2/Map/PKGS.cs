using OMN2.Grids;
using OMN2.Utils;
using System.IO;
#if __ANDROID__ || __MAC__
using Directory = DalviNia.CrossPlatform.Directory;
using Path = DalviNia.CrossPlatform.Path;
#endif

namespace OMN2.Map
{
    public class PKGS
    {
        public static GBA GetGBA(string path)
        {
            return File.Exists(path) ? new GBA(path) : null;
        }
        public static GBD GetGBD(string path)
        {
            return File.Exists(path) ? new GBD(path) : null;
        }
        public static GBS GetGBS(string path)
        {
            return File.Exists(path) ? new GBS(path) : null;
        }
    }
}
