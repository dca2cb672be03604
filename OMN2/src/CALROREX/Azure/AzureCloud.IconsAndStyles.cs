using System;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json.Linq;

#if HOCKEY_APP
using HockeyApp;
#endif

using OMN2.Utils;
using OMN2Core.DataObject;
using BRATAVIA.Shared.ViewModels;

namespace CALROREX.Azure
{
	public static partial class AzureCloud
	{
		#region Main Methods
		public static async Task SyncTablesFromIconUser(bool aSilent = true)
		{
			if (StaticSettings.UserId != 1)
			{
				await AzureCloud.LoginIfNotLoggedIn();
				await AzureCloud.MobileService.SyncContext.PushAsync();

				AzureCloud.Notify(aSilent, 0.95, "Synching Icons. This may take a few moments.");
				await AzureCloud.IconTable.PullAsync("Icon" + StaticSettings.GUID, AzureCloud.IconTable.Where(u => (long)u.UserId == StaticSettings.UserId));
				await AzureCloud.RenameIconDuplicates();
				await AzureCloud.IconTable.PullAsync("Icon" + StaticSettings.GUID, AzureCloud.IconTable.Where(u => (long)u.UserId == StaticSettings.UserId));
			}
		}

		static async Task SyncAppState()
		{
			EstimatedTimeViewModel.Save();
			await AzureCloud.EstimatedTimeTable.PullAsync("EstimatedTime" + StaticSettings.GUID, AzureCloud.EstimatedTimeTable.Where(u => (long)u.UserId == StaticSettings.UserId));

			EstimatedTimeViewModel.Clear();
			await EstimatedTimeViewModel.Load();
		}

		static async Task RenameLineStyleDuplicates()
		{
            var queryResult = await AzureCloud.StyleLineTable.Where(u => (long)u.UserId == StaticSettings.UserId)
                                                      .Select(x => new Tuple<string, string>(x.Name, x.Id))
                                                      .ToListAsync();

            var lastName = "";
            var lastId = "";

            foreach (var item in (from i in queryResult orderby i.Item1 select i))
            {
                if (item.Item1 == lastName)
                {
                    await OMN2.Models.MelvatraStyleXMLHelper.RemoveDuplicateLineStyle (item.Item2, lastId);
                }

                lastName = item.Item1;
                lastId = item.Item2;
            }
		}

		static async Task RenameWpStyleDuplicates()
		{
            var queryResult = await AzureCloud.StyleWpTable.Where(u => (long)u.UserId == StaticSettings.UserId)
                                             .Select(x => new Tuple<string, string>(x.Name, x.Id))
                                             .ToListAsync();

			var lastName = "";
            var lastId = "";

            foreach (var item in (from i in queryResult orderby i.Item1 select i))
            {
                if (item.Item1 == lastName)
                {
                    await OMN2.Models.MelvatraStyleXMLHelper.RemoveDuplicateWpStyle(item.Item2, lastId);
                }

                lastName = item.Item1;
                lastId = item.Item2;
            }
		}
		#endregion
	}
}
