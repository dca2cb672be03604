/*
 * Working replacement for the Azure Mobile Services client: the client, its user, custom APIs and
 * the exception the program catches. Requests go to {service}/api/{name} and {service}/tables/{T}
 * as JSON (Newtonsoft; byte[] as base64), with the user's token in X-ZUMO-AUTH.
 * Only the members the program calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    /// <summary>Marks the row's version property (sent back as If-Match on update and delete).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class VersionAttribute : Attribute
    {
    }

    public class MobileServiceUser
    {
        public MobileServiceUser(string userId) { UserId = userId; }

        public string UserId { get; private set; }

        public string MobileServiceAuthenticationToken { get; set; }
    }

    /// <summary>Result of ToCollectionAsync.</summary>
    public class MobileServiceCollection<TTable, TCol> : List<TCol>
    {
        internal MobileServiceCollection(IEnumerable<TCol> items) : base(items) { }
    }

    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        readonly Func<JObject, Task> _cancelAndUpdate;

        internal MobileServiceInvalidOperationException(string message, HttpResponseMessage response, JObject value, Func<JObject, Task> cancelAndUpdate = null)
            : base(message)
        {
            Response = response;
            Value = value;
            _cancelAndUpdate = cancelAndUpdate;
        }

        public HttpResponseMessage Response { get; private set; }

        /// <summary>The server's copy of the item on a conflict (409, 412), else null.</summary>
        public JObject Value { get; private set; }

        /// <summary>Drops the failed pending operation and keeps the server's copy locally; returns that copy, or null when there is none.</summary>
        public async Task<JObject> CancelAndUpdateItemAsync()
        {
            if (_cancelAndUpdate == null)
                throw new InvalidOperationException("Not a table operation.");
            if (Value == null)
                return null;
            await _cancelAndUpdate(Value);
            return Value;
        }
    }

    public class MobileServiceClient : IDisposable
    {
        readonly string _url;
        readonly HttpClient _http = new HttpClient();

        public MobileServiceClient(string applicationUri)
        {
            _url = applicationUri.TrimEnd('/') + "/";
            SyncContext = new MobileServiceSyncContext(this);
        }

        public MobileServiceUser CurrentUser { get; set; }

        public MobileServiceSyncContext SyncContext { get; private set; }

        public IMobileServiceSyncTable<T> GetSyncTable<T>() { return new MobileServiceSyncTable<T>(SyncContext); }

        public IMobileServiceTable<T> GetTable<T>() { return new MobileServiceTable<T>(this, typeof(T).Name); }

        public Task<JToken> InvokeApiAsync(string apiName, CancellationToken cancellationToken = default(CancellationToken))
        {
            return InvokeApiAsync(apiName, null, HttpMethod.Post, null, cancellationToken);
        }

        public Task<JToken> InvokeApiAsync(string apiName, JToken body, CancellationToken cancellationToken = default(CancellationToken))
        {
            return InvokeApiAsync(apiName, body, HttpMethod.Post, null, cancellationToken);
        }

        public Task<JToken> InvokeApiAsync(string apiName, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken))
        {
            return InvokeApiAsync(apiName, null, method, parameters, cancellationToken);
        }

        public Task<JToken> InvokeApiAsync(string apiName, JToken body, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendJsonAsync(method, ApiPath(apiName, parameters), body, null, cancellationToken);
        }

        public Task<HttpResponseMessage> InvokeApiAsync(string apiName, HttpContent content, HttpMethod method, IDictionary<string, string> requestHeaders, IDictionary<string, string> parameters)
        {
            return InvokeApiAsync(apiName, content, method, requestHeaders, parameters, CancellationToken.None);
        }

        public async Task<HttpResponseMessage> InvokeApiAsync(string apiName, HttpContent content, HttpMethod method, IDictionary<string, string> requestHeaders, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken))
        {
            var tResponse = await SendAsync(method, ApiPath(apiName, parameters), content, requestHeaders, cancellationToken);
            if (!tResponse.IsSuccessStatusCode)
                throw Failure(tResponse, await tResponse.Content.ReadAsStringAsync(), null);
            return tResponse;
        }

        public Task<T> InvokeApiAsync<T>(string apiName, CancellationToken cancellationToken = default(CancellationToken))
        {
            return InvokeApiAsync<T>(apiName, HttpMethod.Post, null, cancellationToken);
        }

        public async Task<T> InvokeApiAsync<T>(string apiName, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken))
        {
            return ToObject<T>(await InvokeApiAsync(apiName, null, method, parameters, cancellationToken));
        }

        public Task<U> InvokeApiAsync<T, U>(string apiName, T body, CancellationToken cancellationToken = default(CancellationToken))
        {
            return InvokeApiAsync<T, U>(apiName, body, HttpMethod.Post, null, cancellationToken);
        }

        public async Task<U> InvokeApiAsync<T, U>(string apiName, T body, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken))
        {
            return ToObject<U>(await InvokeApiAsync(apiName, body == null ? null : JToken.FromObject(body), method, parameters, cancellationToken));
        }

        public void Dispose()
        {
            _http.Dispose();
        }

        static T ToObject<T>(JToken aToken)
        {
            return aToken == null || aToken.Type == JTokenType.Null ? default(T) : aToken.ToObject<T>();
        }

        static string ApiPath(string aApiName, IDictionary<string, string> aParameters)
        {
            return "api/" + Uri.EscapeDataString(aApiName) + Query(aParameters);
        }

        internal static string Query(IDictionary<string, string> aParameters)
        {
            if (aParameters == null || aParameters.Count == 0)
                return "";
            return "?" + string.Join("&", aParameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }

        /// <summary>JSON text to a token, leaving date strings as strings (the row classes convert them).</summary>
        internal static JToken Parse(string aText)
        {
            using (var tReader = new JsonTextReader(new StringReader(aText)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(tReader);
        }

        Task<HttpResponseMessage> SendAsync(HttpMethod aMethod, string aPathAndQuery, HttpContent aContent, IDictionary<string, string> aHeaders, CancellationToken aToken)
        {
            var tRequest = new HttpRequestMessage(aMethod, _url + aPathAndQuery) { Content = aContent };
            tRequest.Headers.Add("ZUMO-API-VERSION", "2.0.0");
            if (CurrentUser?.MobileServiceAuthenticationToken != null)
                tRequest.Headers.Add("X-ZUMO-AUTH", CurrentUser.MobileServiceAuthenticationToken);
            if (aHeaders != null)
                foreach (var tHeader in aHeaders)
                    tRequest.Headers.TryAddWithoutValidation(tHeader.Key, tHeader.Value);
            return _http.SendAsync(tRequest, aToken);
        }

        /// <summary>Sends a JSON body (or none) and returns the JSON answer; a failure status throws, carrying the server's item and the way to give in to it.</summary>
        internal async Task<JToken> SendJsonAsync(HttpMethod aMethod, string aPathAndQuery, JToken aBody, IDictionary<string, string> aHeaders, CancellationToken aToken, Func<JObject, Task> aCancelAndUpdate = null)
        {
            var tContent = aBody == null ? null : new StringContent(aBody.ToString(Formatting.None), Encoding.UTF8, "application/json");
            using (var tResponse = await SendAsync(aMethod, aPathAndQuery, tContent, aHeaders, aToken))
            {
                string tText = await tResponse.Content.ReadAsStringAsync();
                if (!tResponse.IsSuccessStatusCode)
                    throw Failure(tResponse, tText, aCancelAndUpdate);
                return tText.Trim().Length == 0 ? null : Parse(tText);
            }
        }

        static MobileServiceInvalidOperationException Failure(HttpResponseMessage aResponse, string aText, Func<JObject, Task> aCancelAndUpdate)
        {
            JObject tBody = null;
            try { tBody = Parse(aText) as JObject; } catch (JsonException) { }
            string tMessage = (string)tBody?["error"] ?? "The request could not be completed. (" + aResponse.ReasonPhrase + ")";
            bool tConflict = aResponse.StatusCode == System.Net.HttpStatusCode.Conflict || aResponse.StatusCode == System.Net.HttpStatusCode.PreconditionFailed;
            return new MobileServiceInvalidOperationException(tMessage, aResponse, tConflict ? tBody : null, aCancelAndUpdate);
        }
    }
}
