/*
 * Working replacement for the Azure Mobile Services client (not served by any registry): the
 * client, its user, custom API calls (GET {service}/api/{name}?k=v, JSON answer) and the remote
 * tables ({service}/tables/{Table}). The server it talks to is the replacement in stubs/OMNServer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    /// <summary>Marks the row property that carries the server's version.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class VersionAttribute : Attribute { }

    public class MobileServiceUser
    {
        public MobileServiceUser(string userId) { UserId = userId; }
        public string UserId { get; }
        public string MobileServiceAuthenticationToken { get; set; }
    }

    public class MobileServiceCollection<TTable, TCol> : List<TCol>
    {
        public MobileServiceCollection(IEnumerable<TCol> items) : base(items) { }
    }

    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message, HttpResponseMessage response, JObject value) : base(message)
        {
            Response = response;
            Value = value;
        }
        public HttpResponseMessage Response { get; }
        /// <summary>The server's copy of the row, on a conflict.</summary>
        public JObject Value { get; }
        /// <summary>Gives up the local change; the server's copy (Value) is what the local table keeps.</summary>
        public Task<JObject> CancelAndUpdateItemAsync() { return Task.FromResult(Value); }
    }

    public class MobileServiceTableQueryDescription
    {
        public string Table { get; set; }
        public string QueryString { get; set; }
    }

    public interface IMobileServiceTable
    {
        string TableName { get; }
        Task<JToken> UpdateAsync(JObject item);
    }

    public interface IMobileServiceTable<T> : IMobileServiceTable
    {
        IMobileServiceTableQuery<T> CreateQuery();
        IMobileServiceTableQuery<T> Where(System.Linq.Expressions.Expression<Func<T, bool>> predicate);
        Task<T> LookupAsync(string id);
    }

    public class MobileServiceClient : IDisposable
    {
        private readonly HttpClient _http = new HttpClient();

        public MobileServiceClient(string mobileAppUri)
        {
            MobileAppUri = new Uri(mobileAppUri.EndsWith("/") ? mobileAppUri : mobileAppUri + "/");
            SyncContext = new MobileServiceSyncContext(this);
        }

        public Uri MobileAppUri { get; }
        public MobileServiceUser CurrentUser { get; set; }
        public IMobileServiceSyncContext SyncContext { get; }

        public IMobileServiceSyncTable<T> GetSyncTable<T>() { return new MobileServiceSyncTable<T>((MobileServiceSyncContext)SyncContext); }

        public IMobileServiceTable<T> GetTable<T>() { return new MobileServiceTable<T>(this, typeof(T).Name); }

        public Task<JToken> InvokeApiAsync(string apiName, CancellationToken cancellationToken = default(CancellationToken))
            => InvokeApiAsync(apiName, null, HttpMethod.Post, null, cancellationToken);
        public Task<JToken> InvokeApiAsync(string apiName, JToken body, CancellationToken cancellationToken = default(CancellationToken))
            => InvokeApiAsync(apiName, body, HttpMethod.Post, null, cancellationToken);
        public Task<JToken> InvokeApiAsync(string apiName, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken))
            => InvokeApiAsync(apiName, null, method, parameters, cancellationToken);
        public async Task<JToken> InvokeApiAsync(string apiName, JToken body, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken))
        {
            var text = await ReadAsync(await InvokeApiAsync(apiName, body == null ? null : Json(body), method, null, parameters, cancellationToken));
            return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }
        public Task<HttpResponseMessage> InvokeApiAsync(string apiName, HttpContent content, HttpMethod method, IDictionary<string, string> requestHeaders, IDictionary<string, string> parameters)
            => InvokeApiAsync(apiName, content, method, requestHeaders, parameters, CancellationToken.None);
        public Task<HttpResponseMessage> InvokeApiAsync(string apiName, HttpContent content, HttpMethod method, IDictionary<string, string> requestHeaders, IDictionary<string, string> parameters, CancellationToken cancellationToken)
        {
            var query = parameters == null ? "" : "?" + string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            return SendAsync(method, "api/" + apiName + query, content, requestHeaders, cancellationToken);
        }
        public Task<T> InvokeApiAsync<T>(string apiName, CancellationToken cancellationToken = default(CancellationToken))
            => InvokeApiAsync<T>(apiName, HttpMethod.Post, null, cancellationToken);
        public async Task<T> InvokeApiAsync<T>(string apiName, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken))
        {
            var token = await InvokeApiAsync(apiName, null, method, parameters, cancellationToken);
            return token == null ? default(T) : token.ToObject<T>();
        }
        public Task<U> InvokeApiAsync<T, U>(string apiName, T body, CancellationToken cancellationToken = default(CancellationToken))
            => InvokeApiAsync<T, U>(apiName, body, HttpMethod.Post, null, cancellationToken);
        public async Task<U> InvokeApiAsync<T, U>(string apiName, T body, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken))
        {
            var token = await InvokeApiAsync(apiName, JToken.FromObject(body), method, parameters, cancellationToken);
            return token == null ? default(U) : token.ToObject<U>();
        }

        public void Dispose() { _http.Dispose(); }

        internal static HttpContent Json(JToken body) { return new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json"); }

        internal static async Task<string> ReadAsync(HttpResponseMessage response)
        {
            return response.Content == null ? null : await response.Content.ReadAsStringAsync();
        }

        /// <summary>Sends a request; an answer that is not a success becomes a MobileServiceInvalidOperationException
        /// carrying the server's row when the body is one.</summary>
        internal async Task<HttpResponseMessage> SendAsync(HttpMethod method, string relativeUri, HttpContent content, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = new HttpRequestMessage(method, new Uri(MobileAppUri, relativeUri)) { Content = content };
            request.Headers.Add("ZUMO-API-VERSION", "2.0.0");
            if (CurrentUser?.MobileServiceAuthenticationToken != null)
                request.Headers.Add("X-ZUMO-AUTH", CurrentUser.MobileServiceAuthenticationToken);
            if (headers != null)
                foreach (var header in headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            var response = await _http.SendAsync(request, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                var text = await ReadAsync(response);
                JObject value = null;
                try { value = string.IsNullOrEmpty(text) ? null : JToken.Parse(text) as JObject; } catch (JsonException) { }
                throw new MobileServiceInvalidOperationException(string.Format("{0} {1}: {2} {3}", method, relativeUri, (int)response.StatusCode, text), response, value);
            }
            return response;
        }

        internal async Task<List<JObject>> ReadTableAsync(string table)
        {
            var text = await ReadAsync(await SendAsync(HttpMethod.Get, "tables/" + table, null));
            return JArray.Parse(text).Cast<JObject>().ToList();
        }
    }

    /// <summary>A table on the server; queries read its rows and run over them here.</summary>
    internal class MobileServiceTable<T> : IMobileServiceTable<T>
    {
        private readonly MobileServiceClient _client;

        internal MobileServiceTable(MobileServiceClient client, string tableName)
        {
            _client = client;
            TableName = tableName;
        }

        public string TableName { get; }

        public IMobileServiceTableQuery<T> CreateQuery()
        {
            return MobileServiceTableQuery<T>.Over(async () => (await _client.ReadTableAsync(TableName)).Select(r => r.ToObject<T>()));
        }

        public IMobileServiceTableQuery<T> Where(System.Linq.Expressions.Expression<Func<T, bool>> predicate) { return CreateQuery().Where(predicate); }

        public async Task<T> LookupAsync(string id)
        {
            try
            {
                var text = await MobileServiceClient.ReadAsync(await _client.SendAsync(HttpMethod.Get, "tables/" + TableName + "/" + Uri.EscapeDataString(id), null));
                return JObject.Parse(text).ToObject<T>();
            }
            catch (MobileServiceInvalidOperationException ex) when (ex.Response.StatusCode == HttpStatusCode.NotFound)
            {
                return default(T);
            }
        }

        /// <summary>Writes the row over the server's copy, whatever version that has.</summary>
        public async Task<JToken> UpdateAsync(JObject item)
        {
            var row = (JObject)item.DeepClone();
            row.Remove("version");
            var text = await MobileServiceClient.ReadAsync(await _client.SendAsync(new HttpMethod("PATCH"), "tables/" + TableName + "/" + Uri.EscapeDataString((string)row["id"]), MobileServiceClient.Json(row)));
            return JObject.Parse(text);
        }

        internal async Task<JObject> SendAsync(HttpMethod method, JObject item)
        {
            var id = (string)item["id"];
            var uri = "tables/" + TableName + (method == HttpMethod.Post ? "" : "/" + Uri.EscapeDataString(id));
            var headers = item["version"] != null && method != HttpMethod.Post ? new Dictionary<string, string> { { "If-Match", "\"" + (string)item["version"] + "\"" } } : null;
            var response = await _client.SendAsync(method, uri, method == HttpMethod.Delete ? null : MobileServiceClient.Json(item), headers);
            var text = await MobileServiceClient.ReadAsync(response);
            return string.IsNullOrEmpty(text) ? null : JObject.Parse(text);
        }
    }
}
