using OMN2.Utils;
using System.IO;
using OMN2.Grids;
using OMN2.Services;
using OMN2.Map;
#if __ANDROID__ || __MAC__
using Directory = DalviNia.CrossPlatform.Directory;
using Path = DalviNia.CrossPlatform.Path;
#endif

namespace OMN2.Models
{
    public class DownloadItem
    {
    }
}
