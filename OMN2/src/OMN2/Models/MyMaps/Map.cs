/*
 * Describes one purchased map and works out how much of it is installed. Status is computed on
 * first read through GetMapStatus: a map with a GazUrl is installed when its gazetteer file
 * exists, and any other map compares the packages present at each zoom with the packages the map
 * covers, filling Downloaded and Total on the way. DownloadString and Count turn those counts into
 * progress text, and CountVerifyRemove does the same for TotalProcessed and TotalToProcess.
 * GetMapStartPoint picks a package near the middle of the map's locally available area.
 */
using System;
using System.Linq;
using System.Globalization;
using OMN2.Map;
using OMN2.Grids;
using OMN2.Utils;
using System.IO;
using System.ComponentModel;

namespace OMN2.Models.MyMaps
{
    public class Map
    {
        /// <summary>
        /// Counts for a verify or remove pass, formatted by CountVerifyRemove.
        /// </summary>
        public int TotalToProcess = 0;
        public int TotalProcessed = 0;

        private BackgroundWorker iBackgroundWorker;

        public delegate void MapPkgDownloadedDelegate();
        public delegate void MapDownloadedDelegate();

        public MapPkgDownloadedDelegate MapProgress;
        public MapDownloadedDelegate MapDownloaded;

        public Map(int id)
        {
            ID = id;
        }

        /// <summary>
        /// Cached result for Status; setting Status to UnKnown makes the next read recompute it.
        /// </summary>
        private MapStatus status = MapStatus.UnKnown;

        public int UserId { get; set; }
        public DateTime PurchasedDate { get; set; }
        public int ID { get; set; }
        public int MapTypeID { get; set; }

        public string ProductName { get; set; }
        public string UserMapName { get; set; }

        //Information needed to display Custom Installation Status
        public int Downloaded { get; set; }
        /// <summary>
        /// Total and Downloaded are package counts filled in by GetMapItemStatus.
        /// </summary>
        public int Total { get; set; }
        public bool IsVerifying { get; set; }
        public DownloadStatus DownloadStatus { get; set; }
        public DownloadedFrom DownloadedFromWhere { get; set; }
        public bool DownloadFromServerNotEnabled { get; set; }

        /// <summary>
        /// Custom Map Installation Status
        /// </summary>
        public MapStatus Status
        {
            get
            {
                // GetMapItemStatus can itself return UnKnown, in which case every read recomputes.
                if (status == MapStatus.UnKnown)
                {
                    status = GetMapStatus();
                }
                return status;
            }
            set { status = value; }
        }

        public string GazUrl { get; set; }

        /// <summary>
        /// Get overall status of custom map (are all pkgs installed)
        /// </summary>
        public MapStatus GetMapStatus()
        {
            // One count at a time, so that an earlier count (downloads stopping) cannot overwrite a later one (a package landing meanwhile).
            lock (this)
            {
                if (!string.IsNullOrEmpty(GazUrl))
                {
                    status = GetGazItemStatus();
                }
                else
                {
                    status = GetMapItemStatus();
                }
                return status;
            }
        }

        public bool IsGaz()
        {
            return !string.IsNullOrEmpty(GazUrl);
        }

        /// <summary>
        /// String representation of url friendly map short name
        /// </summary>
        private string _mapType;
        public string MapType
        {
            get
            {
                if (_mapType == null)
                    _mapType = MapTypes.GetShortName(MapTypeID);
                return _mapType;
            }
        }

        private float[] _zooms;
        public float[] Zooms
        {
            get
            {
                if (_zooms == null)
                    _zooms = MapTypes.GetMapTypeZooms(MapType);
                return _zooms;
            }
        }

        /// <summary>
        /// Returns the status of the gazetter custom map
        /// </summary>
        MapStatus GetGazItemStatus()
        {
            // Example: a GazUrl ending in area.gazx looks for area.gaz in the gazetteers folder;
            // Replace changes every occurrence of gazx in the name.
            string fileName = Path.GetFileName(GazUrl);
            if (!File.Exists(Path.Combine(StaticSettings.GazetteersFolder, fileName.Replace("gazx", "gaz"))))
            {
                return MapStatus.Downloadable;
            }
            else
            {
                return MapStatus.Installed;
            }
        }

        /// <summary>
        /// Get overall status of custom map (are all pkgs installed)
        /// </summary>
        MapStatus GetMapItemStatus()
        {
            // Total is the packages of the user map that can be downloaded, times the number of
            // zooms; Downloaded adds up, zoom by zoom, the stored packages inside that area. Any
            // exception is swallowed, leaving Total and Downloaded as they were, and the status is
            // decided from those values.
            var userMapGBA = new GBA();
            try
            {
                GBA userMapGBA1 = MasterPkgsManager.GetUserMapGBA(ID.ToString());
                GBA mapTypeGBA = MasterPkgsManager.GetDownloadGBA(MapType);

                userMapGBA = userMapGBA1.Intersect(mapTypeGBA);

                Total = userMapGBA.GetCount() * Zooms.Count();

                int countPkgs = 0;
                foreach (float zoom in Zooms)
                {
                    // When GetPkgsGBA returns null for a zoom, that zoom adds nothing.
                    GBA intersection = MasterPkgsManager.GetPkgsGBA(MapType, zoom)?.Intersect(userMapGBA);
                    if (intersection != null)
                    {
                        countPkgs += intersection.GetCount();
                    }
                }
                Downloaded = countPkgs;
            }
            catch (Exception)
            {
            }

            // Examples: Total 20 with Downloaded 20 is Installed, with 5 is Partial, with 0 is
            // Downloadable; Total 0 is Downloadable or Partial by whether anything was found;
            // Downloaded above a nonzero Total falls through to UnKnown.
            if (Total == 0 && Downloaded == 0)
            {
                return MapStatus.Downloadable;
            }
            if (Total == 0 && Downloaded > 0)
            {
                return MapStatus.Partial;
            }
            if (Total == Downloaded)
            {
                return MapStatus.Installed;
            }
            if (Total > Downloaded && Downloaded == 0)
            {
                return MapStatus.Downloadable;
            }
            if (Total > Downloaded && Downloaded > 0)
            {
                return MapStatus.Partial;
            }

            return MapStatus.UnKnown;
        }

        /// <summary>
        /// Uses the locally stored packages, falling back to the downloadable ones only while
        /// streaming, and throws if neither exists; it then scans squares of growing radius around
        /// the middle of their intersection with the user map.
        /// </summary>
        public PixelPoint GetMapStartPoint()
        {
            PixelPoint startPoint = null;
            GBA mapGBA = MasterPkgsManager.GetUserMapGBA(ID.ToString(CultureInfo.InvariantCulture));
            string mapType = MapTypes.GetMapType(MapTypeID);
            GBA intersection;
            GBA localtilesgba = MasterPkgsManager.GetPkgsGBA(mapType);
            if (localtilesgba == null && StaticSettings.StreamingNow(MapTypes.MapTypeID(mapGBA.pkgRect._MapTypeZoomID)))
            {
                localtilesgba = MasterPkgsManager.GetDownloadGBA(mapType);
            }
            if (localtilesgba == null)
            {
                throw new FileNotFoundException(@"Pkgs\" + mapType);
            }

            intersection = localtilesgba.Intersect(mapGBA);


            if (intersection != null && intersection.gba != null && intersection.gba.Length > 0)
            {
                var xMax = intersection.gba.GetLength(0);
                var yMax = intersection.gba.GetLength(1);
                // Ceiling rounds the middle up: xMax 5 gives centerX 3, xMax 4 gives 2. The loop's
                // last radius is the smaller of centerX and centerY, which keeps centerX - radius
                // at zero or above.
                var centerX = (int)Math.Ceiling(xMax / 2d);
                var centerY = (int)Math.Ceiling(yMax / 2d);
                var counter = 0;
                do
                {
                    startPoint = GetCenterPoint(centerX, centerY, counter++, xMax, yMax, intersection);
                }
                while (startPoint == null && counter <= centerX && counter <= centerY);

            }
            // The fallback is the rectangle's centre package point with a BottomLeft corner,
            // unlike the Centre corner of a found package.
            return startPoint ?? new PixelPoint(mapGBA.pkgRect.CentrePkgPoint, CornerCentre.BottomLeft);
        }

        /// <summary>
        /// Scans x from centerX - radius up to but not including centerX + radius, the same for y,
        /// clipped at the grid size, and returns the first set cell. Radius 0 scans nothing; with
        /// centerX 3 and centerY 2, radius 1 scans x 2 to 3 and y 1 to 2. The cell at (centerX -
        /// radius + 1, centerY - radius + 1) is passed over.
        /// </summary>
        static PixelPoint GetCenterPoint(int centerX, int centerY, int radius, int xMax, int yMax, GBA intersection)
        {
            for (int x = centerX - radius; x < centerX + radius && x < xMax; x++)
            {
                for (int y = centerY - radius; y < centerY + radius && y < yMax; y++)
                {
                    if ((x == (centerX - radius) + 1) && (y == (centerY - radius) + 1))
                    {
                        continue;
                    }
                    if (intersection.gba[x, y])
                    {
                        return new PixelPoint(intersection.ToPkgPoint(x, y, 1), CornerCentre.Centre);
                    }

                }
            }
            return null;
        }

        public GBA GetGba()
        {
            return MasterPkgsManager.GetUserMapGBA(ID.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Especially for downloaded custom map
        /// </summary>
        public string DownloadString()
        {
            string extra = "";
            // && binds tighter than ||: text appears for a Partial map with both counts above
            // zero, or an Installed map still verifying. Reading Status can trigger the status
            // computation.
            if (Status == MapStatus.Partial && Total > 0 && Downloaded > 0 ||
                (Status == MapStatus.Installed && DownloadStatus == DownloadStatus.Verifying))
            {
                if (DownloadStatus != DownloadStatus.NoAction)
                {
                    switch (DownloadedFromWhere)
                    {
                        case DownloadedFrom.Network:
                            extra = "(Network)";
                            break;
                        case DownloadedFrom.Usb:
                            extra = "(USB)";
                            break;
                        case DownloadedFrom.Download:
                            extra = "(Cloud)";
                            break;
                        case DownloadedFrom.AlreadyPresent:
                            extra = "";
                            break;
                    }
                }

                // Example: 5 of 20 from USB gives " (5/20) - 25% (USB)".
                return Count() + extra;
            }

            return "";
        }

        public string Count()
        {
            // Dividing doubles by zero gives NaN or infinity rather than an exception, and the
            // next line turns those into 0. The cap means a complete map still shows 99%: 20 of 20
            // gives " (20/20) - 99% ".
            var per = ((double)Downloaded / (double)Total) * 100;
            per = (Downloaded == 0 || Total == 0) ? 0 : per;
            per = per < 99 ? per : 99;
            return " (" + Downloaded + "/" + Total + ") - " + string.Format("{0:0}% ", per);
        }

        public string CountVerifyRemove()
        {
            // Same as Count but without the 99 cap, so a finished pass shows 100%.
            var per = ((double)TotalProcessed / (double)TotalToProcess) * 100;
            per = (TotalProcessed == 0 || TotalToProcess == 0) ? 0 : per;
            return " (" + TotalProcessed + "/" + TotalToProcess + ") - " + string.Format("{0:0}% ", per);
        }
    }
}
