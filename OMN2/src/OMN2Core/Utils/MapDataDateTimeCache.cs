using System;
using System.Collections.Generic;
using System.Linq;
using CALROREX.Azure;
using System.Threading.Tasks;

namespace OMN2Core.Utils
{
    public static class MapDataDateTimeCache
    {
        public async static Task<DateTime> MapDataDateTime (MelvatraMobileServiceClient aMobileServiceClient, int aMapTypeId, DateTime aMapPurchased)
        {
            List<DateTime> lMapData;
            if (_dates.ContainsKey(aMapTypeId)) {
                lMapData = _dates[aMapTypeId];
            } else {
                 lMapData = await aMobileServiceClient.GetTable<DataObject.PkgDateGba>()
                            .Where(x => x.MapTypeId == aMapTypeId)
                            .Select(x => x.Date).ToListAsync();

                try {
                    if (!_dates.ContainsKey (aMapTypeId)) {
                        _dates.Add (aMapTypeId, lMapData);
                    }
                } catch (Exception e) {
                }

            }

            List<DateTime> lMapDataSorted = lMapData
                                        .Where(x => x.Date<= aMapPurchased)
                                         .OrderBy (x => x.Date).ToList();
            return lMapDataSorted.Count > 0 ? lMapDataSorted.Last () : lMapData.OrderBy (x => x.Date).ToList().First ();
        }

        private static Dictionary<int, List<DateTime>> _dates = new Dictionary<int, List<DateTime>>();

    }
}
