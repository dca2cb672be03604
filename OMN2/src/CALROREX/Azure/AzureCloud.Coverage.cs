/*
 * Reads records from Azure Mobile Services tables and folds them into single objects. The GBA, GBD
 * and GBS getters turn a map-type id into a table key, build one object from each matching row's
 * payload, and merge them in order with GBADSHelpers.Combine, returning null when no row matches.
 * The current user's icons are deduplicated by one part of their names.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using OMN2.Services;
using OMN2.Utils;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using OMN2Core.DataObject;
using Newtonsoft.Json.Linq;
using OMN2.Map;

namespace CALROREX.Azure
{
	public static partial class AzureCloud
	{

		public static async Task RemoveDupIcon()
		{
			var icons = await IconTable
				.Where(u => u.UserId == (long)StaticSettings.UserId)
				.Select(x => new Tuple<string, string>(SplitIconName.SplitName(x.Name)[2], x.Id))
				.ToListAsync();
			
			var temp = "";
			var tempId = "";
			// Sorting puts equal name parts next to each other, so each icon is compared only with
			// the one before it. For parts a,a,b, the second a is passed with the first a's id.
			foreach (var x in icons.OrderBy(i => i.Item1))
			{
				if (x.Item1 == temp)
					await IconManager.RemoveDuplicateIcon(x.Item2, tempId);
				temp = x.Item1;
				tempId = x.Item2;
			}
		}
		
		public static async Task<AccountUpdateProgress> GetAccountUpdateProgress(string aId)
		{
			// The pull copies the server row into the local sync store, under a query id built
			// from aId, before the local read below.
			await AccountUpdateProgressTable.PullAsync("AccountUpdateProgress" + aId, AccountUpdateProgressTable.Where(u => u.Id == aId));

			var x = await AccountUpdateProgressTable.Where(u => u.Id == aId).ToListAsync();

			// Unlike the other getters, this one returns an empty object, not null, when no row
			// exists.
			var y = new AccountUpdateProgress ();

			if (x.Any ()) {
				y.Id = x [0].Id;
				y.Percent = x [0].Percent;
				y.Status = x [0].Status;
				y.UserId = x [0].UserId;
			}

			return y;
		}
		
		// GBA
		public static async Task<GBA> GetGBAFromAzureWithID(string id)
		{
			var x = MapTypes.MapTypeIDFromShortName(id);
			var i = await UGbaTable.Where(u => u.MapTypeId == x).ToListAsync();
			
			if(!i.Any())
				return null;
			
			var y = new GBA ();
			foreach (var gba in i.Select(l=>new GBA (l.Gba)))
				y = GBADSHelpers.Combine (y, gba);

			return y;
		}
		
		// GBD
		public static async Task<GBD> GetGbdFromAzureWithID(string id)
		{
			var x = MapTypes.MapTypeIDFromShortName(id);
			// Descending UserId sets the merge order, so rows with the highest UserId are combined
			// first.
			var g = await UGbdTable.Where(u => u.MapTypeId == x).OrderByDescending(u=>u.UserId).ToListAsync();

			if(!g.Any())
				return null;
			
			var y = new GBD ();
			foreach (var gbd in g.Select(l=>new GBD (l.Gbd)))
				y = GBADSHelpers.Combine (y, gbd);

			return y;
		}
		
		public static async Task<GBD> GetGbddFromAzureWithID(string id)
		{
			var x = MapTypes.MapTypeIDFromShortName(id);
			var g = await UGbddTable.Where(u => u.MapTypeId == x).OrderByDescending(u=>u.UserId).ToListAsync();

			if(!g.Any())
				return null;
			
			var y = new GBD ();
			foreach (var gbd in g.Select(l=>new GBD (l.Gbdd)))
				y = GBADSHelpers.Combine (y, gbd);

			return y;
		}
		
		//Gbs

		public static async Task<GBS> GetGBSFromAzureWithTypeAsync(string mapType, float zoom)
		{
			// The key also depends on zoom, so each zoom level reads its own rows.
			var x = MapTypes.MapTypeZoomID(mapType, zoom, false);
			var gbs = await UGbsTable.Where(u => u.MapTypeZoomId == x).ToListAsync();

			if (!gbs.Any())
				return null;

			var gb = new GBS();
			foreach (var x1 in gbs.Select(u => new GBS(u.Gbs)))
				gb = GBADSHelpers.Combine(gb, x1);
			return gb;

		}
	}
}
