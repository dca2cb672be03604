/*
 * Rebuilds every open GPX as a fresh object from the database, and loads a single GPX by id from
 * the cloud table. ReLoad first records the tracklog selection as a database id plus track and
 * segment positions. It then saves each open file, closes it and reopens it by id. Finally it
 * points the tracklog back at the matching new objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using OMN2.Utils;
using OMN2Core;
using OMN2Core.DataObject;
using OMN2Core.Utils;
using CALROREX.Azure;

namespace OMN2.Map
{
    public static partial class GPXManager
    {
        #region Events

        /// <summary>
        /// The selection update
        /// </summary>
        public delegate void GPXSelectionUpdate();

        /// <summary>
        /// The GPX selected item updated waypoint style
        /// </summary>
        /// <param name="aWpStyle">a wp style.</param>
        public delegate void GPXSelectedItemUpdatedWpStyle(Models.WpStyle aWpStyle);

        /// <summary>
        /// The GPX selected item updated line colour
        /// </summary>
        /// <param name="aLineStyle">a line style.</param>
        public delegate void GPXSelectedItemUpdatedLineStyle(Models.LineStyle aLineStyle);

        #endregion

        /// <summary>Loads the files from DB.</summary>
        public static async Task ReLoad()
        {
            // Unload and add the gpx's again. With new Obj.

            var tTracklogGpxDbId = "";
            // Both counters start at -1 and are incremented before each comparison, so a match on
            // the third entry leaves 2, a zero-based index.
            var tTrackCount = -1;
            var tTrackSegCount = -1;

            // The old object references are replaced by the reload, so the selection is kept as an
            // id and positions instead.
            if (StaticData.TracklogGpx != null)
            {
                tTracklogGpxDbId = StaticData.TracklogGpx?.DatabaseID;
                if (StaticData.TracklogGpx?.Tracks != null && StaticData.TracklogTrk != null)
                {
                    foreach (var t1 in StaticData.TracklogGpx?.Tracks)
                    {
                        tTrackCount++;
                        if (t1.Id == StaticData.TracklogTrk?.Id)
                        {
                            break;
                        }
                    }
                }

                if (StaticData.TracklogTrk != null)
                {
                    foreach (var t2 in StaticData.TracklogTrk.trkseg)
                    {
                        tTrackSegCount++;
                        if (t2.Id == StaticData.TracklogTrkseg.Id)
                        {
                            break;
                        }
                    }
                }
            }

            // The second loop iterates this id list rather than GPXS, which is being closed and
            // reopened during that loop.
            var tIdList = new List<string>();

            foreach (var gpx in GPXS)
            {
                // Each file is saved before it is closed, because it is reopened from the database
                // by its id.
                await Save(gpx);
                tIdList.Add(gpx.DatabaseID);
            }

            foreach (var tID in tIdList)
            {
                await CloseFileId(tID);

                // This blocks until the reopen finishes, so files are reopened one at a time in
                // the original order.
                Task.Run(async () =>
                {
                    await OpenGpxFromDb(tID);
                }).GetAwaiter().GetResult();
            }

            if (!string.IsNullOrEmpty(tTracklogGpxDbId))
            {
                foreach (var gpx1 in GPXS)
                {
                    // The new object is found by DatabaseID. The track and segment are then taken
                    // by the stored positions, which assumes the reopened file keeps the same
                    // order.
                    if (gpx1.DatabaseID == tTracklogGpxDbId)
                    {
                        // Found it, reload tracklog
                        StaticData.TracklogGpx = gpx1;
                        // A value of -1 means no track position was recorded, so the track and
                        // segment are left as they are.
                        if (tTrackCount >= 0)
                        {
                            StaticData.TracklogTrk = StaticData.TracklogGpx.Tracks[tTrackCount];
                            if (tTrackSegCount >= 0)
                            {
                                StaticData.TracklogTrkseg = StaticData.TracklogGpx.Tracks[tTrackCount].trkseg[tTrackSegCount];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This queries GpxTable for the row with this Id and decodes its compressed bytes along
        /// with its name, folder and version. It returns null if no row is found or decoding yields
        /// nothing.
        /// </summary>
        public static async Task<GPX> LoadGPXFileFromDb(string aID)
        {
            try
            {
                var tList1 = await AzureCloud.GpxTable
                    .Where(u => u.Id == aID)
                    .ToCollectionAsync();

                var tGpx1 = tList1?.FirstOrDefault();
                if (tGpx1 == null)
                {
                    return null;
                }

                var tMemStream1 = await LoadGPXFileFromCompressedBytes(tGpx1.GpxBytes, tGpx1.FileName, tGpx1.Folder, tGpx1.Id, tGpx1.Version);

                if (tMemStream1 == null)
                {
                    return null;
                }

                return tMemStream1;
            }
            catch (Exception)
            {
                // Any exception from the query or decoding is reported to the user, and the method
                // then falls through to return null.
                MessageBoxShared.ShowNonAsync("File failed to load.", "Error");
            }
            return null;
        }
    }
}
