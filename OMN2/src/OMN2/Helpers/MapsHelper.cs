/*
 * Counts the maps in a list that are in a given download or map status. Some variants count
 * several download states together, and one leaves out maps that have a gazetteer URL. Each method
 * is a single LINQ Count, so a null list throws ArgumentNullException.
 */
using OMN2.Models.MyMaps;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OMN2.Helpers
{
    using Map = OMN2.Models.MyMaps.Map;

    public static class MapsHelper
    {
        /// <summary>
        /// Only a GazUrl exactly equal to "" is counted, so maps whose GazUrl is null are left out.
        /// </summary>
        public static Int32 GetMapCountExcludingGazetteer(List<Map> aMaps, DownloadStatus aDownloadStatus)
        {
            return (aMaps.Count(o => (o.DownloadStatus == aDownloadStatus) && (o.GazUrl == "")));
        }

        public static Int32 GetMapCount(List<Map> aMaps, DownloadStatus aDownloadStatus)
        {
            return (aMaps.Count(o => o.DownloadStatus == aDownloadStatus));
        }

        public static Int32 Downloading(List<Map> aMaps)
        {
            return (aMaps.Count(o => o.DownloadStatus == DownloadStatus.Downloading));
        }
        public static Int32 DownloadingOrVerifying(List<Map> aMaps)
        {
            return (aMaps.Count(o => (o.DownloadStatus == DownloadStatus.Downloading) || (o.DownloadStatus == DownloadStatus.Verifying)));
        }
        public static Int32 DownloadingOrVerifyingOrRemoving(List<Map> aMaps)
        {
            return (aMaps.Count(o => (o.DownloadStatus == DownloadStatus.Downloading) || (o.DownloadStatus == DownloadStatus.Verifying) || (o.DownloadStatus == DownloadStatus.Removing)));
        }

        public static Int32 GetMapCount(List<Map> aMaps, MapStatus aStatus)
        {
            return (aMaps.Count(o => o.Status == aStatus));
        }
    }
}
