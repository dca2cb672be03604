/*
 * Background helpers that sync GPX data, styles and the user's subscription records with the Azure
 * cloud. CheckSubs calls CheckSubsChange, which reads the stored version strings for
 * StaticSettings.UserId, logs in, syncs subscriptions and reads the versions again. If they
 * differ, CheckSubs sets ForceSync, tells the user and shuts the app down. SubExpires and
 * CheckSubsAndShowMessages read the same per-user SubDbTable rows and decode each SubBytes blob
 * into a SubscriptionObject.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using OMN2; using OMN2.Utils;
using OMN2Core.DataObject;
using BRATAVIA.Shared.Utils;

namespace CALROREX.Azure
{
	public static class BackgroundSync
	{
		/// <summary>
		/// Any exception from login or sync gives false; the result is true only when both steps
		/// complete.
		/// </summary>
		public static async Task<bool> SyncGpxAndStylesBackground()
		{
			try
			{
				await AzureCloud.LoginIfNotLoggedIn();
				await AzureCloud.SyncDbGpxAndStyles(true);
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns true when the sync adds or removes a version, meaning the counts differ or a
		/// version present after sync is missing from the earlier list. Errors are written to the
		/// console and give false.
		/// </summary>
		public static async Task<bool> CheckSubsChange()
		{
			try
			{
				var subs1 = await GetSubsVersions();

				await AzureCloud.LoginIfNotLoggedIn();
				await AzureCloud.SyncSubs();

				var subs2 = await GetSubsVersions();
				if (subs2.Count != subs1.Count) return true;

				foreach (string sub in subs2)
				{
					if (!subs1.Contains(sub)) return true;
				}
			}
			catch(System.Exception ex)
			{
				System.Console.WriteLine(ex);
			}

			return false;
		}

		static async Task<List<string>> GetSubsVersions()
		{
			return (await AzureCloud.SubDbTable.Where(u => u.UserId == StaticSettings.UserId).Select(u => u.Version).ToListAsync());
		}

		/// <summary>
		/// Both window bounds are exclusive. With aBefore 3 and aAfter 7 on the 10th, only
		/// unexpired subscriptions expiring from the 8th through the 16th count. Rows whose bytes
		/// fail to load are skipped.
		/// </summary>
		public static async Task<bool> SubExpires(int aBefore, int aAfter)
		{
			var subs = await AzureCloud.SubDbTable.Where(u => u.UserId == StaticSettings.UserId).ToListAsync();
			foreach (SubDb sub0 in subs)
			{
				var sub = new SubscriptionObject();
				sub = sub.Load(sub0.SubBytes);
				if (sub != null && !sub.Expired && sub.Expires.Date > System.DateTime.Today.Date.AddDays(-aBefore) && sub.Expires.Date < System.DateTime.Today.Date.AddDays(aAfter))
				{
					return true;
				}
			}
			return false;
		}

		public static async Task CheckSubsAndShowMessages()
		{
			List<SubDb> subs = await AzureCloud.SubDbTable.Where(u => u.UserId == StaticSettings.UserId).ToListAsync();
			foreach (SubDb subDb in subs)
			{
				SubscriptionObject sub = new SubscriptionObject();
				sub = sub.Load(subDb.SubBytes);
				if (sub != null)
					await ShowSubMessage(sub);
            }
		}

		/// <summary>
		/// A non-renewing subscription warns within the 13 days before its expiry date, as long as
		/// it is not yet marked expired. An auto-renewing one warns within the 13 days after its
		/// expiry date.
		/// </summary>
		private static async Task ShowSubMessage(SubscriptionObject sub)
		{
			if (!sub.IsAutoRenewing)
			{
				if (!sub.Expired && sub.Expires.Date.Subtract(System.TimeSpan.FromDays(14)) < System.DateTime.UtcNow.Date)
				{
					await MessageBoxShared.ShowAsync(string.Format("Your subscription {0} expires on {1:dd-MM-yyyy}", sub.Name, sub.Expires), "Subscription Expiring Soon");
				}
			}
			else
			{
				if (System.DateTime.Today.Date > sub.Expires.Date && System.DateTime.UtcNow.Date < sub.Expires.Date.AddDays(14))
				{
					await MessageBoxShared.ShowAsync(string.Format("Your subscription {0} expired {1:dd-MM-yyyy}. To renew, please see Settings->Subscriptions", sub.Name, sub.Expires), "Subscription Expired");
				}
			}
		}

		public static async Task CheckSubs()
		{
			if (await CheckSubsChange())
			{
				OMN2.Utils.StaticSettings.ForceSync = true;
				await MessageBoxShared.ShowAsync("New subscription updates have been detected. OMN will now shut down. Please restart OMN to allow OMN to process the subscription updates.", "Subscription Updates Available");
				ApplicationHelpers.FastShutDown();
            }
		}
	}
}
