/*
 * Working replacement for the Azure Mobile Services client: offline sync. Each defined table is
 * kept in a JSON file beside the store's path, changes wait in an operations queue (kept in a
 * file too) until PushAsync sends them to the server, and PullAsync brings the server's rows
 * that match a query into the local table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public class PullOptions { }

    public class MobileServicePushCompletionResult { }

    public class MobileServicePushFailedException : Exception
    {
        public MobileServicePushFailedException(string message, Exception inner) : base(message, inner) { }
    }

    public interface IMobileServiceTableOperation
    {
        JObject Item { get; }
        IMobileServiceTable Table { get; }
        Task<JObject> ExecuteAsync();
    }

    public interface IMobileServiceSyncHandler
    {
        Task OnPushCompleteAsync(MobileServicePushCompletionResult result);
        Task<JObject> ExecuteTableOperationAsync(IMobileServiceTableOperation operation);
    }

    public interface IMobileServiceLocalStore { }

    public interface IMobileServiceSyncContext
    {
        bool IsInitialized { get; }
        Task InitializeAsync(IMobileServiceLocalStore store, IMobileServiceSyncHandler handler);
        Task PushAsync();
        Task PullAsync<T>(PullOptions options, IMobileServiceTableQuery<T> query);
    }

    public interface IMobileServiceSyncTable<T>
    {
        IMobileServiceTableQuery<T> CreateQuery();
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);
        Task<MobileServiceCollection<T, T>> ToCollectionAsync(int pageSize = 0);
        Task InsertAsync(T item);
        Task UpdateAsync(T item);
        Task DeleteAsync(T item);
        Task<T> LookupAsync(string id);
        Task PullAsync<U>(string queryId, IMobileServiceTableQuery<U> query);
        Task PurgeAsync();
        Task PurgeAsync(MobileServiceTableQueryDescription description);
        Task ExecuteQueryAsync(string sql, IDictionary<string, object> parameters);
    }

    internal class TableOperation : IMobileServiceTableOperation
    {
        [JsonProperty] internal string Kind;
        [JsonProperty] internal string TableName;
        [JsonProperty] public JObject Item { get; internal set; }
        [JsonIgnore] internal MobileServiceClient Client;
        [JsonIgnore] public IMobileServiceTable Table => new MobileServiceTable<JObject>(Client, TableName);

        public Task<JObject> ExecuteAsync()
        {
            var method = Kind == "insert" ? HttpMethod.Post : Kind == "update" ? new HttpMethod("PATCH") : HttpMethod.Delete;
            return new MobileServiceTable<JObject>(Client, TableName).SendAsync(method, Item);
        }
    }

    internal class MobileServiceSyncContext : IMobileServiceSyncContext
    {
        private readonly MobileServiceClient _client;
        private IMobileServiceSyncHandler _handler;

        internal MobileServiceSyncContext(MobileServiceClient client) { _client = client; }

        internal SQLiteStore.MobileServiceSQLiteStore Store { get; private set; }

        public bool IsInitialized => Store != null;

        public Task InitializeAsync(IMobileServiceLocalStore store, IMobileServiceSyncHandler handler)
        {
            Store = (SQLiteStore.MobileServiceSQLiteStore)store;
            Store.Open();
            _handler = handler;
            return Task.FromResult(0);
        }

        internal SQLiteStore.MobileServiceSQLiteStore CheckedStore
        {
            get
            {
                if (Store == null)
                    throw new InvalidOperationException("SyncContext is not yet initialized.");
                return Store;
            }
        }

        public async Task PushAsync()
        {
            var store = CheckedStore;
            Exception failure = null;
            foreach (var operation in store.PendingOperations())
            {
                operation.Client = _client;
                try
                {
                    var result = _handler != null ? await _handler.ExecuteTableOperationAsync(operation) : await operation.ExecuteAsync();
                    store.Completed(operation, result);
                }
                catch (Exception ex)
                {
                    failure = failure ?? ex;
                }
            }
            if (_handler != null)
                await _handler.OnPushCompleteAsync(new MobileServicePushCompletionResult());
            if (failure != null)
                throw new MobileServicePushFailedException("Push failed: " + failure.Message, failure);
        }

        public Task PullAsync<T>(PullOptions options, IMobileServiceTableQuery<T> query) { return PullAsync(typeof(T).Name, query); }

        internal async Task PullAsync<U>(string table, IMobileServiceTableQuery<U> query)
        {
            var store = CheckedStore;
            if (store.PendingOperations().Any(o => o.TableName == table))
                await PushAsync();
            var type = store.RowType(table);
            var serverRows = await _client.ReadTableAsync(table);
            var runner = (ITableQuery)query;
            var wanted = new HashSet<string>(runner.RunOver(serverRows.Select(r => r.ToObject(type)).ToList()).Cast<object>().Select(r => (string)JObject.FromObject(r)["id"]));
            var held = new HashSet<string>(runner.RunOver(store.Rows(table).Select(r => r.ToObject(type)).ToList()).Cast<object>().Select(r => (string)JObject.FromObject(r)["id"]));
            store.Merge(table, serverRows.Where(r => wanted.Contains((string)r["id"])), held.Where(id => !serverRows.Any(r => (string)r["id"] == id)));
        }
    }

    internal class MobileServiceSyncTable<T> : IMobileServiceSyncTable<T>
    {
        private readonly MobileServiceSyncContext _context;
        private readonly string _table = typeof(T).Name;

        internal MobileServiceSyncTable(MobileServiceSyncContext context) { _context = context; }

        private static JObject Row(T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            return JObject.FromObject(item);
        }

        public IMobileServiceTableQuery<T> CreateQuery()
        {
            return MobileServiceTableQuery<T>.Over(() => Task.FromResult(_context.CheckedStore.Rows(_table).Select(r => r.ToObject<T>())));
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate) { return CreateQuery().Where(predicate); }

        public Task<MobileServiceCollection<T, T>> ToCollectionAsync(int pageSize = 0) { return CreateQuery().ToCollectionAsync(pageSize); }

        public Task InsertAsync(T item)
        {
            var row = Row(item);
            if (string.IsNullOrEmpty((string)row["id"]))
                row["id"] = Guid.NewGuid().ToString();
            _context.CheckedStore.Change("insert", _table, row);
            JsonConvert.PopulateObject(row.ToString(), item);
            return Task.FromResult(0);
        }

        public Task UpdateAsync(T item) { _context.CheckedStore.Change("update", _table, Row(item)); return Task.FromResult(0); }

        public Task DeleteAsync(T item) { _context.CheckedStore.Change("delete", _table, Row(item)); return Task.FromResult(0); }

        public Task<T> LookupAsync(string id)
        {
            var row = _context.CheckedStore.Rows(_table).FirstOrDefault(r => (string)r["id"] == id);
            return Task.FromResult(row == null ? default(T) : row.ToObject<T>());
        }

        public Task PullAsync<U>(string queryId, IMobileServiceTableQuery<U> query) { return _context.PullAsync(_table, query); }

        public Task PurgeAsync() { _context.CheckedStore.Purge(_table, r => true); return Task.FromResult(0); }

        /// <summary>Purges the rows the description's "$filter=id eq X" names.</summary>
        public Task PurgeAsync(MobileServiceTableQueryDescription description)
        {
            var match = Regex.Match(description.QueryString ?? "", @"\$filter=id eq '?([^']*)'?");
            var id = match.Groups[1].Value;
            _context.CheckedStore.Purge(description.Table ?? _table, r => !match.Success || (string)r["id"] == id);
            return Task.FromResult(0);
        }

        /// <summary>Runs "update TABLE set col=@p[, ...] where id=@id" on the local rows; it queues nothing to push.</summary>
        public Task ExecuteQueryAsync(string sql, IDictionary<string, object> parameters)
        {
            var match = Regex.Match(sql, @"^\s*update\s+(\w+)\s+set\s+(.+?)\s+where\s+id\s*=\s*(@\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new NotSupportedException(sql);
            var sets = match.Groups[2].Value.Split(',').Select(s => s.Split('=')).ToDictionary(s => s[0].Trim(), s => parameters[s[1].Trim()]);
            _context.CheckedStore.Edit(match.Groups[1].Value, (string)parameters[match.Groups[3].Value], sets);
            return Task.FromResult(0);
        }
    }
}

namespace Microsoft.WindowsAzure.MobileServices.SQLiteStore
{
    using Microsoft.WindowsAzure.MobileServices.Sync;

    /// <summary>The local store: one JSON file per defined table beside the given path, and one for the
    /// operations waiting to be pushed.</summary>
    public class MobileServiceSQLiteStore : IMobileServiceLocalStore
    {
        private readonly string _path;
        private readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        private readonly Dictionary<string, Dictionary<string, JObject>> _tables = new Dictionary<string, Dictionary<string, JObject>>();
        private List<TableOperation> _operations = new List<TableOperation>();
        private readonly object _lock = new object();

        public MobileServiceSQLiteStore(string path) { _path = path; }

        public void DefineTable<T>() { _types[typeof(T).Name] = typeof(T); }

        private string TableFile(string table) { return _path + "." + table + ".json"; }
        private string OperationsFile => _path + ".operations.json";

        internal void Open()
        {
            lock (_lock)
            {
                foreach (var table in _types.Keys)
                {
                    var rows = File.Exists(TableFile(table)) ? JArray.Parse(File.ReadAllText(TableFile(table))).Cast<JObject>() : Enumerable.Empty<JObject>();
                    _tables[table] = rows.ToDictionary(r => (string)r["id"]);
                }
                if (File.Exists(OperationsFile))
                    _operations = JsonConvert.DeserializeObject<List<TableOperation>>(File.ReadAllText(OperationsFile));
            }
        }

        internal Type RowType(string table) { return _types[table]; }

        private Dictionary<string, JObject> Table(string table)
        {
            if (!_tables.TryGetValue(table, out var rows))
                throw new InvalidOperationException("Table '" + table + "' is not defined.");
            return rows;
        }

        private void Save(string table)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(TableFile(table), new JArray(Table(table).Values).ToString());
            File.WriteAllText(OperationsFile, JsonConvert.SerializeObject(_operations));
        }

        internal List<JObject> Rows(string table)
        {
            lock (_lock)
                return Table(table).Values.Select(r => (JObject)r.DeepClone()).ToList();
        }

        internal List<TableOperation> PendingOperations()
        {
            lock (_lock)
                return _operations.ToList();
        }

        /// <summary>A local insert, update or delete, queued for the next push (folded into a change already queued for the row).</summary>
        internal void Change(string kind, string table, JObject row)
        {
            lock (_lock)
            {
                var rows = Table(table);
                var id = (string)row["id"];
                if (kind == "insert" && rows.ContainsKey(id))
                    throw new InvalidOperationException("An insert operation on the item is already in the table: " + id);
                if (kind != "insert" && !rows.ContainsKey(id))
                    throw new InvalidOperationException("The item is not in the local table: " + id);
                var queued = _operations.FirstOrDefault(o => o.TableName == table && (string)o.Item["id"] == id);
                if (kind == "delete")
                {
                    rows.Remove(id);
                    _operations.Remove(queued);
                    if (queued?.Kind != "insert")
                        _operations.Add(new TableOperation { Kind = "delete", TableName = table, Item = row });
                }
                else
                {
                    rows[id] = row;
                    if (queued != null)
                        queued.Item = row;
                    else
                        _operations.Add(new TableOperation { Kind = kind, TableName = table, Item = row });
                }
                Save(table);
            }
        }

        /// <summary>An operation the server took: it leaves the queue, and the server's copy of the row is kept.</summary>
        internal void Completed(TableOperation operation, JObject result)
        {
            lock (_lock)
            {
                _operations.Remove(_operations.FirstOrDefault(o => o.TableName == operation.TableName && (string)o.Item["id"] == (string)operation.Item["id"]));
                if (result != null && operation.Kind != "delete")
                    Table(operation.TableName)[(string)result["id"]] = result;
                Save(operation.TableName);
            }
        }

        internal void Merge(string table, IEnumerable<JObject> serverRows, IEnumerable<string> goneIds)
        {
            lock (_lock)
            {
                var rows = Table(table);
                foreach (var row in serverRows)
                    rows[(string)row["id"]] = row;
                foreach (var id in goneIds)
                    if (!_operations.Any(o => o.TableName == table && (string)o.Item["id"] == id))
                        rows.Remove(id);
                Save(table);
            }
        }

        internal void Purge(string table, Func<JObject, bool> which)
        {
            lock (_lock)
            {
                var rows = Table(table);
                foreach (var id in rows.Where(r => which(r.Value)).Select(r => r.Key).ToList())
                {
                    rows.Remove(id);
                    _operations.RemoveAll(o => o.TableName == table && (string)o.Item["id"] == id);
                }
                Save(table);
            }
        }

        internal void Edit(string table, string id, IDictionary<string, object> values)
        {
            lock (_lock)
            {
                if (!Table(table).TryGetValue(id, out var row))
                    return;
                foreach (var value in values)
                {
                    var name = row.Properties().FirstOrDefault(p => string.Equals(p.Name, value.Key, StringComparison.OrdinalIgnoreCase))?.Name ?? value.Key;
                    row[name] = value.Value == null ? JValue.CreateNull() : JToken.FromObject(value.Value);
                }
                Save(table);
            }
        }
    }
}
