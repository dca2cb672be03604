/*
 * Keeps one shared observable list of the subscriptions for the user id in StaticSettings.UserId.
 * Refresh empties the list, queries the Azure SubDb table for that user's rows, rebuilds a
 * SubscriptionObject from each row's bytes, keeps those that load, and then resets Plugins.
 * SubExpiry and JustStandardServices read the list as it stands, so their answers depend on the
 * last Refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using OMN2.Utils;
using OMN2Core.DataObject;
using CALROREX.Azure;
using BRATAVIA.Shared.Utils;

namespace BRATAVIA.Shared.Models
{
    public static class MySubscriptions
    {
        private static ObservableCollection<SubscriptionObject> _Subscriptions = new ObservableCollection<SubscriptionObject>();
        public static ObservableCollection<SubscriptionObject> Subscriptions
        {
            get { return _Subscriptions; }
        }

        public static DateTime SubExpiry(int aSubId)
        {
            var xSub = _Subscriptions.Where(x => x.ProductUserId == aSubId).ToList();
            if (!xSub.Any())
            {
                // DateTime.MinValue means that no subscription with this ProductUserId is in the
                // list.
                return DateTime.MinValue;
            }

            // If several subscriptions share the id, the first one in list order decides the
            // expiry.
            return xSub.First().Expires;
        }

        public static bool JustStandardServices()
        {
            // True only for exactly one subscription named "Standard". An empty list, or
            // "Standard" plus any other subscription, gives false.
            return Subscriptions.Count == 1 && Subscriptions[0].Name == "Standard";
        }

        public static async Task Refresh()
        {

            // The list is cleared before the await, so bound views see it empty until the query
            // returns. If the query fails, the list stays empty.
            _Subscriptions.Clear();
            List<SubDb> xSubList = new List<SubDb>();
            try
            {
                xSubList = await AzureCloud.SubDbTable.Where(u => u.UserId == StaticSettings.UserId).ToListAsync();
            }
            catch (Exception exception)
            {
                // A failed query is only written to the console. xSubList stays the empty list
                // created above, so the loop adds nothing and Plugins.Reset still runs.
                Console.WriteLine(exception);
            }

            foreach (var xSubDb in xSubList)
            {
                var xSubObject = new SubscriptionObject();
                // Load's return value replaces the new object. A null result means the row's bytes
                // didn't load, and that row is skipped.
                xSubObject = xSubObject.Load(xSubDb.SubBytes);

                if (xSubObject != null)
                {
                    _Subscriptions.Add(xSubObject);
                }
            }

            Plugins.Reset();
        }

    }

}
