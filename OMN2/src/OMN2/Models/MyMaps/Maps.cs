/*
 * The user's maps: the UMaps rows of the local cloud store marked as My Maps (those of the user,
 * of the demo user and of the user's subscriptions, as the sync pulls them), kept as Map objects
 * so that their download state lasts between loads; and the end of the subscription that covers
 * a map type, which the package expiry checks use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BRATAVIA.Shared.Models;
using CALROREX.Azure;
using OMN2.Utils;

namespace OMN2.Models.MyMaps
{
    public static class Maps
    {
        private static readonly List<Map> _maps = new List<Map>();

        public static List<Map> All
        {
            get { lock (_maps) return _maps.ToList(); }
        }

        public static void Load()
        {
            List<OMN2Core.DataObject.UMaps> rows;
            try
            {
                rows = Task.Run(async () => await AzureCloud.UMapsTable.Where(u => u.MyMaps).ToListAsync()).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return;
            }
            lock (_maps)
            {
                var old = _maps.ToList();
                _maps.Clear();
                foreach (var row in rows.GroupBy(r => r.MapId).Select(g => g.First()))
                {
                    var map = old.FirstOrDefault(m => m.ID == row.MapId) ?? new Map(row.MapId);
                    map.UserId = row.UserId;
                    map.MapTypeID = row.MapTypeId;
                    map.PurchasedDate = row.PurchasedDate;
                    map.ProductName = row.ProductName;
                    map.UserMapName = row.MapName;
                    _maps.Add(map);
                }
            }
        }

        public static Map GetMap(int aMapId)
        {
            if (All.Count == 0)
                Load();
            return All.FirstOrDefault(m => m.ID == aMapId);
        }

        /// <summary>
        /// The latest end of the subscriptions whose products hold maps of this map type;
        /// DateTime.MinValue when no subscription covers it.
        /// </summary>
        public static DateTime GetDateTimeOfSub(int aMapTypeId)
        {
            var productUserIds = All.Where(m => m.MapTypeID == aMapTypeId).Select(m => m.UserId).ToList();
            return MySubscriptions.Subscriptions.Where(s => productUserIds.Contains(s.ProductUserId))
                .Select(s => s.Expires).DefaultIfEmpty(DateTime.MinValue).Max();
        }

        public static void ClearMapStatus()
        {
            foreach (var map in All)
                map.Status = MapStatus.UnKnown;
        }

        /// <summary>
        /// The gazetteers listed by the cloud that are not on disk at their full size: path on the
        /// file server, size, and download size in kilobytes.
        /// </summary>
        public static List<Tuple<string, int, int>> GazMapsNotInstalled()
        {
            List<OMN2Core.DataObject.GazetteerDb> rows;
            try
            {
                rows = Task.Run(async () => await AzureCloud.GazetteerTable.CreateQuery().ToListAsync()).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return new List<Tuple<string, int, int>>();
            }
            return rows.Where(r => !string.IsNullOrEmpty(r.Url)).Where(r =>
            {
                var file = new FileInfo(Path.Combine(StaticSettings.GazetteersFolder, Path.GetFileName(r.Url).Replace("gazx", "gaz")));
                return !file.Exists || file.Length != r.Size;
            }).Select(r => Tuple.Create(r.Url, r.Size, r.Compressed)).ToList();
        }
    }
}
