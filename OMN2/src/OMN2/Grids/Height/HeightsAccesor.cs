/*
 * Looks up terrain height for a waypoint, pixel point or GP by finding the package file that
 * covers the point, reading the bytes of its first tile and interpolating inside them from the
 * fractional parts of the WGS84 coordinates. Package bytes are held in a small static cache keyed
 * by file path, with the oldest entry dropped once it holds eight. When no package file exists, a
 * download is awaited synchronously and the file is then read through the same cache. Null is
 * returned when no bytes are obtained or interpolation throws.
 */
using OMN2.Grids.GPs;
using OMN2.Map;
using OMN2.Models.Legacy;
using OMN2.Utils;
using OMN2Core.Grids;
using OMN2Core.Maps;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CoreGraphics;

namespace OMN2.Grids.Height
{
    public static class HeightsAccesor
    {
        public static double? GetHeight(Waypoint aWaypoint)
        {
            return HeightsAccesor.GetHeight(new GP(aWaypoint.wgs84));
        }

        public static double? GetHeight(PixelPoint pixelPoint)
        {
            GP curP = new GP(pixelPoint);
            curP.ConvertTo(GPDatum.WGS84);
            return HeightsAccesor.GetHeight(curP);
        }

        public static double? GetHeight(GPs.GP aGp)
        {
         

            PixelPoint pixP = new PixelPoint(aGp, 1060);
            PkgPoint curP = new PkgPoint(pixP, false);

            	float SIDE = MapTypes.PkgSize(pixP._MapTypeZoomID);
                float zoom = MapTypes.GetZoom(pixP._MapTypeZoomID);
                string maptype = MapTypes.GetMapTypeFromMTZI(pixP._MapTypeZoomID);

            var folder =  System.IO.Path.Combine(StaticSettings.PackagesFolder, maptype, "1", zoom.ToString());
      
            var package = System.IO.Path.Combine(folder , SIDE.ToString() , ((int)curP.x).ToString());

            // The path is PackagesFolder/maptype/1/zoom/SIDE/x/x_y.pkg; CreateDirectory makes sure
            // the folder exists and gives its full path, even when no package is there yet.
            var packagename = System.IO.Path.Combine(System.IO.Directory.CreateDirectory(package).FullName, string.Format("{0}_{1}.pkg", (int)curP.x, (int)curP.y));
            var bytes = GetNasaBytesFromCache(packagename,curP);
            if(bytes == null) return null;
            try
            {
                aGp.ConvertTo(GPDatum.WGS84);
                // Only the fractional parts are used: xValue 45.73 gives dLat 0.73, and a yValue
                // fraction of 0.2 becomes 0.8 after the flip below.
                var dLat = aGp.xValue - Math.Floor(aGp.xValue);
                var dLong = aGp.yValue - Math.Floor(aGp.yValue);

                dLong = 1 - dLong;

                return HeightsHelper.Interpolate(dLong, dLat, bytes);
            }
            catch (Exception e)
            {
                return null;
            }

        }



        private static byte[] GetNasaBytesFromCache(string packagename, PkgPoint aPkgPoint)
        {
            if (dicNasaHeights.TryGetValue(packagename, out byte[] value))
            {
                return value;
            }

            if (System.IO.File.Exists(packagename))
            {
                try
                {
                    byte[] bytes;
                    using (System.IO.FileStream stream = System.IO.File.OpenRead(packagename))
                    {
                        bytes = MapPackage.ReadAllTiles(stream).First().Binary;
                    }  

                    // Once eight paths are cached, the oldest one is dequeued and dropped from the
                    // dictionary before the new one is added, so the cache never holds more than
                    // eight.
                    if (cacheFiFoNasaHeights.Count >= cacheSizeHeights)
                    {
                        var file = cacheFiFoNasaHeights.Dequeue();
                        dicNasaHeights.Remove(file);
                    }

                    dicNasaHeights.Add(packagename, bytes);
                    cacheFiFoNasaHeights.Enqueue(packagename);
                    return bytes;      
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
            else
            {
                var task = System.Threading.Tasks.Task.Run(async () => {
                    await NMDownload.DownloadPkg(aPkgPoint);

                });
                // Blocks the caller until the download task ends; the method recurses only when
                // the file now exists, so a failed download returns null instead of looping.
                task.GetAwaiter().GetResult();

                if (System.IO.File.Exists(packagename)) return GetNasaBytesFromCache(packagename, aPkgPoint);
                return null;
            }


        }


        private static int _downloadingCount = 0;
        /// <summary>
        /// Holds the same paths as dicNasaHeights, in insertion order, which sets the eviction
        /// order.
        /// </summary>
        private static Queue<string> cacheFiFoNasaHeights = new Queue<string>();
        private static Dictionary<string, byte[]> dicNasaHeights = new Dictionary<string, byte[]>();
        private static readonly int cacheSizeHeights = 8;
        private static int cacheSizeUk = 8;

    }
}
