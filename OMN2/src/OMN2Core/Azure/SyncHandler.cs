/*
 * Pushes offline-sync table operations to Azure Mobile Services. When the server rejects an
 * operation, it recovers through a cancel-and-update call, returns the server copy on a conflict,
 * or falls back to a direct table update. Push completion does nothing.
 */
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json.Linq;
using System;
using CALROREX.Azure;
using Microsoft.WindowsAzure.MobileServices;
using OMN2.Utils;
using System.Collections.Generic;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using System.IO;
using OMN2.Models;
using VeldeLia;
using OMN2.Map;
using OMN2Core.DataObject;

namespace OMN2Core.Azure
{
	class SyncHandler : IMobileServiceSyncHandler
	{
		public static IMobileServiceTableQuery<T> ToQuery<T>(IMobileServiceTableQuery<T> aQuery)
		{
			return aQuery;
		}

		public Task OnPushCompleteAsync(MobileServicePushCompletionResult result)
		{
			return Task.FromResult(0);
		}

		public async Task<JObject> ExecuteTableOperationAsync(IMobileServiceTableOperation operation)
		{
			try
			{
				return await operation.ExecuteAsync() as JObject;
			}
			catch (MobileServiceInvalidOperationException ex)
			{
				try
				{
					// If the recovery call yields a JObject, the server value carried by the
					// exception replaces the local item.
					if (await ex.CancelAndUpdateItemAsync() is JObject)
					{
						return ex.Value;
					}
				}
				catch (Exception ex2)
				{
                    Console.WriteLine(ex2);
					if (ex.Response?.StatusCode == System.Net.HttpStatusCode.Conflict)
					{
						return ex.Value;
					}
					try
					{
						return await operation.Table.UpdateAsync(operation.Item) as JObject;
					}
					catch (Exception ex3)
					{
                        Console.WriteLine(ex3);
						return null;
					}


				}
				// This is reached only when the recovery call returned a non-JObject without
				// throwing.
				throw;
			}
		}
	}
}
