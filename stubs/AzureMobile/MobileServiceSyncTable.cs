/*
 * Working replacement for the Azure Mobile Services client: offline sync. A sync table reads and
 * writes the rows of the local store and queues each change as a pending operation; PushAsync sends
 * the queue to the server (POST, PATCH or DELETE on {service}/tables/{T}, through the program's sync
 * handler) and PullAsync fetches the server's rows (deleted ones included), keeps those the query
 * selects and removes the ones the server has deleted. Table name = class name.
 * Only the members the program calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public class PullOptions
    {
    }

    public class MobileServicePushCompletionResult
    {
    }

    public class MobileServicePushFailedException : InvalidOperationException
    {
        internal MobileServicePushFailedException(Exception aFirstError)
            : base("Push failed: " + aFirstError.Message, aFirstError)
        {
        }
    }

    /// <summary>Names rows to purge: Table, and QueryString "$filter=id eq X".</summary>
    public class MobileServiceTableQueryDescription
    {
        public string Table { get; set; }
        public string QueryString { get; set; }
    }

    public interface IMobileServiceTableOperation
    {
        IMobileServiceTable Table { get; }
        JObject Item { get; }
        Task<JObject> ExecuteAsync();
    }

    public interface IMobileServiceSyncHandler
    {
        Task OnPushCompleteAsync(MobileServicePushCompletionResult result);
        Task<JObject> ExecuteTableOperationAsync(IMobileServiceTableOperation operation);
    }

    public interface IMobileServiceSyncTable<T>
    {
        IMobileServiceTableQuery<T> CreateQuery();
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);
        Task<MobileServiceCollection<T, T>> ToCollectionAsync(int bufferSize = 0);
        Task InsertAsync(T instance);
        Task UpdateAsync(T instance);
        Task DeleteAsync(T instance);
        Task<T> LookupAsync(string id);
        Task PullAsync<U>(string queryId, IMobileServiceTableQuery<U> query);
        Task PurgeAsync();
        Task PurgeAsync(MobileServiceTableQueryDescription query);
        Task<IList<JObject>> ExecuteQueryAsync(string sql, IDictionary<string, object> parameters);
    }

    internal interface IPullableQuery
    {
        Task PullAsync();
    }

    public sealed class MobileServiceSyncContext
    {
        internal readonly MobileServiceClient Client;
        MobileServiceSQLiteStore _store;
        IMobileServiceSyncHandler _handler;

        internal MobileServiceSyncContext(MobileServiceClient aClient) { Client = aClient; }

        public bool IsInitialized => _store != null;

        public Task InitializeAsync(MobileServiceSQLiteStore store, IMobileServiceSyncHandler handler)
        {
            lock (store)
                store.Open();
            _handler = handler;
            _store = store;
            return Task.FromResult(0);
        }

        internal MobileServiceSQLiteStore Store => _store ?? throw new InvalidOperationException("SyncContext is not yet initialized.");

        /// <summary>Pulls into the sync table the query was made on.</summary>
        public Task PullAsync<T>(PullOptions options, IMobileServiceTableQuery<T> query)
        {
            return ((IPullableQuery)query).PullAsync();
        }

        /// <summary>Sends every pending operation in order. Failed ones stay queued; the first failure is thrown once all were tried.</summary>
        public async Task PushAsync()
        {
            var tStore = Store;
            List<PendingOperation> tOperations;
            lock (tStore)
                tOperations = tStore.Operations.ToList();
            Exception tError = null;
            foreach (var tPending in tOperations)
            {
                lock (tStore)
                    if (!tStore.Operations.Contains(tPending))
                        continue;       // folded away meanwhile
                var tOperation = new TableOperation(new MobileServiceTable<JObject>(Client, tPending.Table), tPending,
                    v => { lock (tStore) Done(tPending, v); return Task.FromResult(0); });
                try
                {
                    var tResult = _handler == null ? await tOperation.ExecuteAsync() : await _handler.ExecuteTableOperationAsync(tOperation);
                    lock (tStore)
                        Done(tPending, tResult);
                }
                catch (Exception tEx)
                {
                    tError = tError ?? tEx;
                }
            }
            if (_handler != null)
                await _handler.OnPushCompleteAsync(new MobileServicePushCompletionResult());
            if (tError != null)
                throw new MobileServicePushFailedException(tError);
        }

        /// <summary>Drops a sent (or given up) operation and keeps the server's copy of the item. Under the store's lock.</summary>
        void Done(PendingOperation aOperation, JObject aServerItem)
        {
            if (!_store.Operations.Remove(aOperation))
                return;
            var tRows = _store.Rows[aOperation.Table];
            if (aServerItem != null && (bool?)aServerItem["deleted"] == true)
                tRows.Remove(aOperation.Id);
            else if (aServerItem != null)
                tRows[aOperation.Id] = aServerItem;     // the server's version (after a conflict, the server's copy)
            _store.Save(aOperation.Table);
        }

        /// <summary>Queues a change, folding it into the item's queued one. Under the store's lock.</summary>
        internal void Enqueue(string aTable, string aId, string aKind, JObject aItem)
        {
            var tOld = _store.Operations.FirstOrDefault(o => o.Table == aTable && o.Id == aId);
            if (tOld == null)
                _store.Operations.Add(new PendingOperation { Table = aTable, Id = aId, Kind = aKind, Item = aItem });
            else if (aKind == PendingOperation.Delete && tOld.Kind == PendingOperation.Insert)
                _store.Operations.Remove(tOld);     // the server never had it
            else
            {
                if (aKind == PendingOperation.Delete || tOld.Kind == PendingOperation.Delete)
                    tOld.Kind = aKind == PendingOperation.Delete ? PendingOperation.Delete : PendingOperation.Update;
                tOld.Item = aItem;
            }
            _store.Save(aTable);
        }

        sealed class TableOperation : IMobileServiceTableOperation
        {
            readonly MobileServiceTable<JObject> _table;
            readonly PendingOperation _pending;
            readonly Func<JObject, Task> _cancelAndUpdate;

            internal TableOperation(MobileServiceTable<JObject> aTable, PendingOperation aPending, Func<JObject, Task> aCancelAndUpdate)
            {
                _table = aTable;
                _pending = aPending;
                _cancelAndUpdate = aCancelAndUpdate;
                Item = (JObject)aPending.Item.DeepClone();
            }

            public IMobileServiceTable Table => _table;

            public JObject Item { get; private set; }

            public Task<JObject> ExecuteAsync()
            {
                var tMethod = _pending.Kind == PendingOperation.Insert ? HttpMethod.Post
                    : _pending.Kind == PendingOperation.Update ? new HttpMethod("PATCH") : HttpMethod.Delete;
                return _table.SendAsync(tMethod, Item, _cancelAndUpdate);
            }
        }
    }

    internal sealed class MobileServiceSyncTable<T> : IMobileServiceSyncTable<T>, IRowSource<T>
    {
        readonly MobileServiceSyncContext _context;
        readonly string _name = typeof(T).Name;

        internal MobileServiceSyncTable(MobileServiceSyncContext aContext) { _context = aContext; }

        /// <summary>The table's rows by id; the caller holds the store's lock.</summary>
        Dictionary<string, JObject> Rows
        {
            get
            {
                Dictionary<string, JObject> tRows;
                if (!_context.Store.Rows.TryGetValue(_name, out tRows))
                    throw new InvalidOperationException("Table '" + _name + "' is not defined.");
                return tRows;
            }
        }

        public IMobileServiceTableQuery<T> CreateQuery() { return new TableQuery<T, T>(this, q => q, new Dictionary<string, string>(), true, false); }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate) { return CreateQuery().Where(predicate); }

        public Task<MobileServiceCollection<T, T>> ToCollectionAsync(int bufferSize = 0) { return CreateQuery().ToCollectionAsync(bufferSize); }

        public Task<IEnumerable<T>> ReadAsync(IDictionary<string, string> aFilters, bool aWithDeleted)
        {
            lock (_context.Store)
                return Task.FromResult<IEnumerable<T>>(Rows.Values.Select(r => r.ToObject<T>()).ToList());
        }

        public Task<T> LookupAsync(string id)
        {
            JObject tRow;
            lock (_context.Store)
                return Task.FromResult(id != null && Rows.TryGetValue(id, out tRow) ? tRow.ToObject<T>() : default(T));
        }

        public Task InsertAsync(T instance) { return Change(instance, PendingOperation.Insert); }

        public Task UpdateAsync(T instance) { return Change(instance, PendingOperation.Update); }

        public Task DeleteAsync(T instance) { return Change(instance, PendingOperation.Delete); }

        Task Change(T aItem, string aKind)
        {
            if (aItem == null)
                throw new ArgumentNullException(nameof(aItem));
            var tRow = JObject.FromObject(aItem);
            var tId = (string)tRow["id"];
            if (string.IsNullOrEmpty(tId) && aKind == PendingOperation.Insert)
            {
                tId = Guid.NewGuid().ToString();
                tRow["id"] = tId;
                var tContract = (JsonObjectContract)JsonSerializer.CreateDefault().ContractResolver.ResolveContract(typeof(T));
                tContract.Properties.GetClosestMatchProperty("id")?.ValueProvider.SetValue(aItem, tId);
            }
            lock (_context.Store)
            {
                var tRows = Rows;
                bool tExists = tId != null && tRows.ContainsKey(tId);
                if (aKind == PendingOperation.Insert ? tExists : !tExists)
                    throw new InvalidOperationException(aKind == PendingOperation.Insert ? "An item with id '" + tId + "' already exists." : "No item with id '" + tId + "' in table '" + _name + "'.");
                if (aKind == PendingOperation.Delete)
                    tRows.Remove(tId);
                else
                    tRows[tId] = tRow;
                _context.Enqueue(_name, tId, aKind, tRow);
            }
            return Task.FromResult(0);
        }

        public Task PullAsync<U>(string queryId, IMobileServiceTableQuery<U> query) { return ((IPullableQuery)query).PullAsync(); }

        /// <summary>Pushes first when this table has pending operations (as the service needs), then fetches and merges.</summary>
        public async Task PullAsync<U>(TableQuery<T, U> aQuery)
        {
            if (typeof(U) != typeof(T))
                throw new NotSupportedException("A pull query selects whole rows.");
            bool tPending;
            lock (_context.Store)
                tPending = _context.Store.Operations.Any(o => o.Table == _name);
            if (tPending)
                await _context.PushAsync();
            var tJson = await new MobileServiceTable<T>(_context.Client, _name).ReadJsonAsync(aQuery.Filters, true);
            var tItems = tJson.Select(r => r.ToObject<T>()).ToList();
            var tWanted = new HashSet<object>(aQuery.Apply(tItems.AsQueryable()).Cast<object>());
            lock (_context.Store)
            {
                var tRows = Rows;
                for (int i = 0; i < tItems.Count; i++)
                {
                    if (!tWanted.Contains(tItems[i]))
                        continue;
                    var tId = (string)tJson[i]["id"];
                    if ((bool?)tJson[i]["deleted"] == true)
                        tRows.Remove(tId);
                    else
                        tRows[tId] = JObject.FromObject(tItems[i]);
                }
                _context.Store.Save(_name);
            }
        }

        public Task PurgeAsync() { return Purge(id => true); }

        public Task PurgeAsync(MobileServiceTableQueryDescription query)
        {
            var tMatch = Regex.Match(query.QueryString ?? "", @"^\$filter=id eq '?(.*?)'?$");
            if (query.Table != _name || !tMatch.Success)
                throw new NotSupportedException("Only \"$filter=id eq X\" on this table purges.");
            return Purge(id => id == tMatch.Groups[1].Value);
        }

        /// <summary>Removes rows locally only; refused while any of them has a pending operation.</summary>
        Task Purge(Func<string, bool> aWhich)
        {
            lock (_context.Store)
            {
                if (_context.Store.Operations.Any(o => o.Table == _name && aWhich(o.Id)))
                    throw new InvalidOperationException("The table cannot be purged because it has pending operations.");
                var tRows = Rows;
                foreach (var tId in tRows.Keys.Where(aWhich).ToList())
                    tRows.Remove(tId);
                _context.Store.Save(_name);
            }
            return Task.FromResult(0);
        }

        /// <summary>Runs the one statement form the program sends: "update {table} set col=@p[, ...] where id=X" on the local rows.</summary>
        public Task<IList<JObject>> ExecuteQueryAsync(string sql, IDictionary<string, object> parameters)
        {
            var tMatch = Regex.Match(sql, @"^\s*update\s+(\w+)\s+set\s+(.+?)\s+where\s+id\s*=\s*(.+?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!tMatch.Success || !string.Equals(tMatch.Groups[1].Value, _name, StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only \"update " + _name + " set column=@value where id=...\" runs here.");
            Func<string, object> tValue = s => s.StartsWith("@") ? parameters[s]
                : s.StartsWith("'") && s.EndsWith("'") && s.Length > 1 ? s.Substring(1, s.Length - 2).Replace("''", "'") : s;
            var tId = Convert.ToString(tValue(tMatch.Groups[3].Value));
            lock (_context.Store)
            {
                JObject tRow;
                if (Rows.TryGetValue(tId, out tRow))
                {
                    foreach (var tSet in tMatch.Groups[2].Value.Split(',').Select(s => s.Split(new[] { '=' }, 2)))
                    {
                        var tColumn = tSet[0].Trim();
                        var tName = tRow.Properties().FirstOrDefault(p => string.Equals(p.Name, tColumn, StringComparison.OrdinalIgnoreCase))?.Name ?? tColumn;
                        var tNew = tValue(tSet[1].Trim());
                        tRow[tName] = tNew == null ? JValue.CreateNull() : JToken.FromObject(tNew);
                    }
                    _context.Store.Save(_name);
                }
            }
            return Task.FromResult<IList<JObject>>(new List<JObject>());
        }
    }
}
