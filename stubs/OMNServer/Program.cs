/*
 * Working replacement for the maker's servers: the mobile-app backend (tables and custom APIs) and
 * the file host behind UHost, DownloadUrl, StreamingUrl and the WebLinks rows. It listens on
 * http://127.0.0.1:{port}/ and serves from a data folder:
 *   accounts.json      [{"Email": "...", "Password": "...", "UserId": 2}]          (Auth, AzureCredentials)
 *   purchases.json     {"Subscriptions": [{"DbId", "SubId", "Name", "UserId", "ProductUserId", "Created",
 *                      "Expires"}], "Maps": [UMaps rows]}: none when missing     (GetSubs, SubDb, UMaps)
 *   tables/{T}.json    the rows of table T, a JSON array (missing = empty)
 *   tables/WebLinks.json  optional; when missing, rows UHost, DownloadUrl and StreamingUrl point here
 *   storage.json       {"Url", "Username", "Key"}                                  (AzureCredentials)
 *   maptypezooms.xml   the map-type/zoom data set, sent zlib-compressed            (MapTypeZooms)
 *   files/...          plain files: files/Maps/Gbas/{id}.gba, files/Estimates/Gbs/..., packages, ...
 * UMaps, SubDb and WebLinks are read-only. The root answers the connectivity probe; the reset functions
 * api/OMN2IconsReset and api/OMN2StyleReset (?email=&password=) delete the account's IconDb rows, or its
 * StyleLineDb and StyleWpDb rows. Usage: OMNServer PORT DATAFOLDER
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OMNServer
{
    public static class Program
    {
        static readonly object Gate = new object();
        static readonly string[] ReadOnlyTables = { "UMaps", "SubDb", "WebLinks" };
        static string _data, _files, _base;

        public static int Main(string[] args)
        {
            int tPort;
            if (args.Length != 2 || !int.TryParse(args[0], out tPort))
            {
                Console.Error.WriteLine("Usage: OMNServer PORT DATAFOLDER");
                return 1;
            }
            _data = Path.GetFullPath(args[1]);
            _files = Path.Combine(_data, "files") + Path.DirectorySeparatorChar;
            _base = "http://127.0.0.1:" + tPort + "/";
            Directory.CreateDirectory(Path.Combine(_data, "tables"));
            var tListener = new HttpListener();
            tListener.Prefixes.Add(_base);
            tListener.Start();
            Console.WriteLine("Listening on " + _base + " with data from " + _data);
            while (true)
            {
                var tContext = tListener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(tContext));
            }
        }

        static void Handle(HttpListenerContext aContext)
        {
            try
            {
                var tPath = aContext.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                if (tPath[0] == "tables" && (tPath.Length == 2 || tPath.Length == 3) && Regex.IsMatch(tPath[1], @"^\w+$"))
                    lock (Gate)
                        Table(aContext, tPath[1], tPath.Length == 3 ? tPath[2] : null);
                else if (tPath[0] == "api" && tPath.Length == 2)
                    Api(aContext, tPath[1]);
                else if (tPath[0] == "")
                    Reply(aContext, 200, new JObject());
                else
                    StaticFile(aContext, string.Join("/", tPath));
            }
            catch (Exception tEx)
            {
                Reply(aContext, 500, Error(tEx.Message));
            }
        }

        static JObject Error(string aMessage) { return new JObject { ["error"] = aMessage }; }

        static void Reply(HttpListenerContext aContext, int aStatus, JToken aBody)
        {
            var tBytes = Encoding.UTF8.GetBytes(aBody.ToString(Formatting.None));
            aContext.Response.StatusCode = aStatus;
            aContext.Response.ContentType = "application/json; charset=utf-8";
            aContext.Response.ContentLength64 = tBytes.Length;
            aContext.Response.OutputStream.Write(tBytes, 0, tBytes.Length);
            aContext.Response.Close();
        }

        static JToken Parse(string aText)
        {
            using (var tReader = new JsonTextReader(new StringReader(aText)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(tReader);
        }

        static JToken ReadJson(string aFile, JToken aDefault)
        {
            return File.Exists(aFile) ? Parse(File.ReadAllText(aFile)) : aDefault;
        }

        static string TableFile(string aTable) { return Path.Combine(_data, "tables", aTable + ".json"); }

        static JObject Purchases() { return (JObject)ReadJson(Path.Combine(_data, "purchases.json"), new JObject()); }

        static IEnumerable<JObject> Subscriptions() { return (Purchases()["Subscriptions"] as JArray ?? new JArray()).Cast<JObject>(); }

        /// <summary>A table's rows: from its file, or made from the purchases and the server's own address.</summary>
        static List<JObject> Rows(string aTable)
        {
            if (aTable == "UMaps")
                return Numbered((Purchases()["Maps"] as JArray ?? new JArray()).Cast<JObject>());
            if (aTable == "SubDb")
                return Numbered(Subscriptions().Select(s => new JObject
                {
                    ["id"] = s["DbId"], ["Name"] = s["Name"], ["UserId"] = s["UserId"], ["SubBytes"] = Zlib(SubscriptionXml(s))
                }));
            if (aTable == "WebLinks" && !File.Exists(TableFile(aTable)))
                return Numbered(new[] { "UHost", "DownloadUrl", "StreamingUrl" }.Select(n => new JObject
                {
                    ["id"] = n, ["Url"] = n == "UHost" ? _base.TrimEnd('/') : _base
                }));
            return ReadJson(TableFile(aTable), new JArray()).Cast<JObject>().ToList();
        }

        /// <summary>Gives rows without an id their position as id, and a version.</summary>
        static List<JObject> Numbered(IEnumerable<JObject> aRows)
        {
            var tRows = aRows.Select(r => (JObject)r.DeepClone()).ToList();
            for (int i = 0; i < tRows.Count; i++)
            {
                if (string.IsNullOrEmpty((string)tRows[i]["id"]))
                    tRows[i]["id"] = (i + 1).ToString(CultureInfo.InvariantCulture);
                if (tRows[i]["version"] == null)
                    tRows[i]["version"] = "1";
            }
            return tRows;
        }

        static bool Deleted(JObject aRow) { return (bool?)aRow["deleted"] == true; }

        static string Text(JToken aToken)
        {
            return aToken == null ? null : aToken.Type == JTokenType.String ? (string)aToken : aToken.ToString(Formatting.None);
        }

        /// <summary>Gives a changed row a new version and time and writes its table.</summary>
        static void Save(string aTable, IEnumerable<JObject> aRows, JObject aRow)
        {
            aRow["version"] = Guid.NewGuid().ToString("N");
            aRow["updatedAt"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            aRow["deleted"] = Deleted(aRow);
            File.WriteAllText(TableFile(aTable), new JArray(aRows).ToString());
        }

        static bool Expired(JObject aSub) { return (bool?)aSub["Expired"] == true || Date(aSub["Expires"]) <= DateTime.UtcNow; }

        /// <summary>GET (with ?member=value filters and __includeDeleted), POST, PATCH and DELETE (soft: the row stays, marked deleted).</summary>
        static void Table(HttpListenerContext aContext, string aTable, string aId)
        {
            var tRequest = aContext.Request;
            var tRows = Rows(aTable);
            var tRow = aId == null ? null : tRows.FirstOrDefault(r => (string)r["id"] == aId);
            if (tRequest.HttpMethod == "GET")
            {
                if (aId != null)
                {
                    Reply(aContext, tRow == null || Deleted(tRow) ? 404 : 200, tRow == null || Deleted(tRow) ? Error("Not found") : tRow);
                    return;
                }
                var tQuery = tRequest.QueryString;
                var tFilters = tQuery.AllKeys.Where(k => k != null && !k.StartsWith("__") && !k.StartsWith("$")).ToList();
                Reply(aContext, 200, new JArray(tRows.Where(r =>
                    (tQuery["__includeDeleted"] == "true" || !Deleted(r)) && tFilters.All(k => Text(r[k]) == tQuery[k]))));
                return;
            }
            if (ReadOnlyTables.Contains(aTable))
            {
                Reply(aContext, 405, Error(aTable + " is read-only"));
                return;
            }
            JObject tBody;
            using (var tReader = new StreamReader(tRequest.InputStream, Encoding.UTF8))
                tBody = tRequest.HttpMethod == "DELETE" ? new JObject() : (JObject)Parse(tReader.ReadToEnd());
            var tIfMatch = tRequest.Headers["If-Match"]?.Trim('"');
            if (tRequest.HttpMethod == "POST" && aId == null)
            {
                if (string.IsNullOrEmpty((string)tBody["id"]))
                    tBody["id"] = Guid.NewGuid().ToString();
                var tOld = tRows.FirstOrDefault(r => (string)r["id"] == (string)tBody["id"]);
                if (tOld != null)
                {
                    Reply(aContext, 409, tOld);
                    return;
                }
                tBody.Remove("deleted");
                tRows.Add(tRow = tBody);
            }
            else if ((tRequest.HttpMethod == "PATCH" || tRequest.HttpMethod == "DELETE") && aId != null)
            {
                if (tRow == null || Deleted(tRow))
                {
                    Reply(aContext, 404, Error("Not found"));
                    return;
                }
                if (tIfMatch != null && tRow["version"] != null && tIfMatch != (string)tRow["version"])
                {
                    Reply(aContext, 412, tRow);
                    return;
                }
                foreach (var tProperty in tBody.Properties().Where(p => p.Name != "id" && p.Name != "version" && p.Name != "updatedAt" && p.Name != "deleted"))
                    tRow[tProperty.Name] = tProperty.Value;
                if (tRequest.HttpMethod == "DELETE")
                    tRow["deleted"] = true;
            }
            else
            {
                Reply(aContext, 405, Error("Not allowed"));
                return;
            }
            Save(aTable, tRows, tRow);
            Reply(aContext, tRequest.HttpMethod == "POST" ? 201 : 200, tRow);
        }

        /// <summary>The account with this e-mail and password, or null.</summary>
        static JObject Account(string aEmail, string aPassword)
        {
            return ReadJson(Path.Combine(_data, "accounts.json"), new JArray()).Cast<JObject>().FirstOrDefault(a =>
                string.Equals((string)a["Email"], aEmail, StringComparison.OrdinalIgnoreCase) && (string)a["Password"] == aPassword && aPassword != null);
        }

        static void Api(HttpListenerContext aContext, string aName)
        {
            var tQuery = aContext.Request.QueryString;
            switch (aName)
            {
                case "Auth":
                {
                    var tAccount = Account(tQuery["email"], tQuery["password"]);
                    Reply(aContext, tAccount == null ? 401 : 200, tAccount == null ? Error("Wrong e-mail or password")
                        : new JObject { ["Token"] = Guid.NewGuid().ToString("N"), ["UserId"] = tAccount["UserId"] });
                    return;
                }
                case "ReadyToSync":
                    lock (Gate)
                        Reply(aContext, 200, !Rows("AccountUpdateProgress").Any(r => !Deleted(r)
                            && Text(r["UserId"]) == tQuery["aUserId"] && ((double?)r["Percent"] ?? 0) < 1));
                    return;
                case "GetSubs":
                    Reply(aContext, 200, new JArray(Subscriptions().Where(s => Text(s["UserId"]) == tQuery["aUserId"]).Select(s =>
                    {
                        var tSub = (JObject)s.DeepClone();
                        tSub["Expired"] = Expired(s);
                        return tSub;
                    })));
                    return;
                case "GpxDbUnDelete":
                    lock (Gate)
                    {
                        var tRows = Rows("GpxDb");
                        var tRow = tRows.FirstOrDefault(r => (string)r["id"] == tQuery["aId"] && Deleted(r));
                        if (tRow != null)
                        {
                            tRow["deleted"] = false;
                            Save("GpxDb", tRows, tRow);
                        }
                        Reply(aContext, 200, tRow != null);
                    }
                    return;
                case "AzureCredentials":
                {
                    var tFile = Path.Combine(_data, "storage.json");
                    if (Account(tQuery["email"], tQuery["password"]) == null)
                        Reply(aContext, 401, Error("Wrong e-mail or password"));
                    else
                        Reply(aContext, File.Exists(tFile) ? 200 : 404, ReadJson(tFile, Error("No storage account")));
                    return;
                }
                case "OMN2IconsReset":
                case "OMN2StyleReset":
                {
                    var tAccount = Account(tQuery["email"], tQuery["password"]);
                    if (tAccount == null)
                    {
                        Reply(aContext, 401, Error("Wrong e-mail or password"));
                        return;
                    }
                    lock (Gate)
                        foreach (var tTable in aName == "OMN2IconsReset" ? new[] { "IconDb" } : new[] { "StyleLineDb", "StyleWpDb" })
                        {
                            var tRows = Rows(tTable);
                            foreach (var tRow in tRows.Where(r => !Deleted(r) && Text(r["UserId"]) == Text(tAccount["UserId"])))
                            {
                                tRow["deleted"] = true;
                                Save(tTable, tRows, tRow);
                            }
                        }
                    Reply(aContext, 200, true);
                    return;
                }
                case "MapTypeZooms":
                {
                    var tFile = Path.Combine(_data, "maptypezooms.xml");
                    Reply(aContext, File.Exists(tFile) ? 200 : 404, File.Exists(tFile) ? (JToken)Zlib(File.ReadAllBytes(tFile)) : Error("No map types"));
                    return;
                }
                default:
                    Reply(aContext, 404, Error("No API " + aName));
                    return;
            }
        }

        static DateTime Date(JToken aToken)
        {
            return DateTime.Parse((string)aToken, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeLocal);
        }

        /// <summary>A subscription as the program stores it in SubDb: XmlSerializer-style XML of SubscriptionObject, UTF-8.</summary>
        static byte[] SubscriptionXml(JObject aSub)
        {
            var tXml = new XElement("SubscriptionObject",
                aSub["DbId"] == null ? null : new XElement("DbId", (string)aSub["DbId"]),
                new XElement("SubId", Text(aSub["SubId"]) ?? "0"),
                new XElement("Name", (string)aSub["Name"]),
                new XElement("UserId", Text(aSub["UserId"]) ?? "0"),
                new XElement("ProductUserId", Text(aSub["ProductUserId"]) ?? "0"),
                new XElement("Created", System.Xml.XmlConvert.ToString(Date(aSub["Created"]), System.Xml.XmlDateTimeSerializationMode.Utc)),
                new XElement("Expires", System.Xml.XmlConvert.ToString(Date(aSub["Expires"]), System.Xml.XmlDateTimeSerializationMode.Utc)),
                new XElement("Expired", Expired(aSub) ? "true" : "false"));
            return Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + tXml);
        }

        static byte[] Zlib(byte[] aBytes)
        {
            var tOutput = new MemoryStream();
            using (var tDeflater = new DeflaterOutputStream(tOutput))
                tDeflater.Write(aBytes, 0, aBytes.Length);
            return tOutput.ToArray();
        }

        /// <summary>A file under files/ of the data folder.</summary>
        static void StaticFile(HttpListenerContext aContext, string aPath)
        {
            var tFile = Path.GetFullPath(Path.Combine(_files, aPath));
            if (!tFile.StartsWith(_files) || !File.Exists(tFile) || aContext.Request.HttpMethod != "GET")
            {
                Reply(aContext, 404, Error("Not found"));
                return;
            }
            aContext.Response.ContentType = "application/octet-stream";
            using (var tStream = File.OpenRead(tFile))
            {
                aContext.Response.ContentLength64 = tStream.Length;
                tStream.CopyTo(aContext.Response.OutputStream);
            }
            aContext.Response.Close();
        }
    }
}
