/*
 * SQL reads and saves over the cloud tables' local store (AppDelegate.Store). The table is the
 * row type's own sync table; a read takes the plain form the program writes:
 * SELECT * FROM <table> WHERE <column> = <'text' or number> [AND ...] [LIMIT n].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace CALROREX.Azure
{
    public class LocalStore
    {
        public async Task<List<T>> ReadAsync<T>(string aSql)
        {
            var tMatch = Regex.Match(aSql, @"^\s*SELECT \* FROM \w+(?: WHERE (?<where>.+?))?(?: LIMIT (?<limit>\d+))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!tMatch.Success)
                throw new NotSupportedException(aSql);
            var tTerms = Regex.Matches(tMatch.Groups["where"].Value, @"(\w+)\s*=\s*(?:'((?:[^']|'')*)'|(-?[\d.]+))")
                .Cast<Match>().Select(m => Tuple.Create(m.Groups[1].Value, m.Groups[2].Success ? m.Groups[2].Value.Replace("''", "'") : m.Groups[3].Value)).ToList();

            await AzureCloud.OpenOrCreateLocalDb();
            var tRows = (await AzureCloud.MobileService.GetSyncTable<T>().CreateQuery().ToListAsync())
                .Where(r => tTerms.All(t => JObject.FromObject(r).GetValue(t.Item1, StringComparison.OrdinalIgnoreCase)?.ToString() == t.Item2));
            return tMatch.Groups["limit"].Success ? tRows.Take(int.Parse(tMatch.Groups["limit"].Value)).ToList() : tRows.ToList();
        }

        public async Task SaveItemAsync<T>(T aItem)
        {
            await AzureCloud.OpenOrCreateLocalDb();
            var tTable = AzureCloud.MobileService.GetSyncTable<T>();
            if (await tTable.LookupAsync((string)JObject.FromObject(aItem)["id"]) == null)
                await tTable.InsertAsync(aItem);
            else
                await tTable.UpdateAsync(aItem);
        }
    }
}
