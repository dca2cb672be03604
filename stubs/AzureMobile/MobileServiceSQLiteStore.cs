/*
 * Working replacement for the Azure Mobile Services client: the local store. No SQLite: the file at
 * the given path holds the pending operations (JSON), and each defined table is a JSON array of rows
 * in "{path}.{Table}.json" beside it. A missing or empty file at the path (a deleted database) starts
 * every table empty. Only the members the program calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.SQLiteStore
{
    public class MobileServiceSQLiteStore
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        readonly string _path;

        internal readonly Dictionary<string, Dictionary<string, JObject>> Rows = new Dictionary<string, Dictionary<string, JObject>>();
        internal List<PendingOperation> Operations = new List<PendingOperation>();

        public MobileServiceSQLiteStore(string path) { _path = path; }

        public void DefineTable<T>()
        {
            if (!Rows.ContainsKey(typeof(T).Name))
                Rows[typeof(T).Name] = new Dictionary<string, JObject>();
        }

        string TableFile(string aTable) { return _path + "." + aTable + ".json"; }

        /// <summary>Reads the pending operations and the defined tables; under the store's lock.</summary>
        internal void Open()
        {
            bool tFresh = !File.Exists(_path) || new FileInfo(_path).Length == 0;
            if (!tFresh)
                Operations = JsonConvert.DeserializeObject<List<PendingOperation>>(File.ReadAllText(_path), Settings) ?? new List<PendingOperation>();
            foreach (var tTable in Rows.Keys.ToList())
            {
                var tRows = Rows[tTable] = new Dictionary<string, JObject>();
                if (tFresh)
                    File.Delete(TableFile(tTable));     // left by a deleted database
                else if (File.Exists(TableFile(tTable)))
                    foreach (var tRow in JsonConvert.DeserializeObject<List<JObject>>(File.ReadAllText(TableFile(tTable)), Settings))
                        tRows[(string)tRow["id"]] = tRow;
            }
            File.WriteAllText(_path, JsonConvert.SerializeObject(Operations));
        }

        /// <summary>Writes a table and the pending operations; under the store's lock.</summary>
        internal void Save(string aTable)
        {
            File.WriteAllText(TableFile(aTable), JsonConvert.SerializeObject(Rows[aTable].Values, Formatting.Indented));
            File.WriteAllText(_path, JsonConvert.SerializeObject(Operations));
        }
    }

    internal sealed class PendingOperation
    {
        internal const string Insert = "insert", Update = "update", Delete = "delete";

        public string Table { get; set; }
        public string Id { get; set; }
        public string Kind { get; set; }
        public JObject Item { get; set; }
    }
}
