/*
 * Mobile service client that makes sure a user is logged in before any custom API call. Each
 * InvokeApiAsync overload hides the base method with new. When CurrentUser is null, it first runs
 * CreateMobileUser, which blocks until AzureCloud.Login finishes and then copies the user from
 * AzureCloud.MobileService. Because these methods hide the base rather than override it, the check
 * runs only when the call is made through a MelvatraMobileServiceClient reference. A call through
 * a MobileServiceClient reference goes straight to the base. InvokeApiAsyncNoCheck skips the
 * check.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json.Linq;

namespace CALROREX.Azure
{
	public class MelvatraMobileServiceClient : MobileServiceClient
	{
		public MelvatraMobileServiceClient(string aString)
			: base(aString)
		{
		}

		/// <summary>
		/// Login is async, but the overloads do their work synchronously up to returning the task,
		/// so the login runs on the thread pool and is waited on here. Any exception from Login is
		/// rethrown to the caller by GetResult.
		/// </summary>
		void CreateMobileUser()
		{
			var t2 = Task.Run(async () =>
			{
				await AzureCloud.Login();
			});
			t2.GetAwaiter().GetResult();
			CurrentUser = AzureCloud.MobileService.CurrentUser;
		}

		/// <summary>
		/// The null check runs before the base call. A login failure therefore comes out as a
		/// thrown exception at the call site rather than as a faulted task.
		/// </summary>
		public new Task<JToken> InvokeApiAsync(string apiName, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (CurrentUser == null) CreateMobileUser();
			return base.InvokeApiAsync(apiName, cancellationToken);
		}

		public new Task<JToken> InvokeApiAsync(string apiName, JToken body, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (CurrentUser == null) CreateMobileUser();
			return base.InvokeApiAsync(apiName, body, cancellationToken);
		}

		public new Task<JToken> InvokeApiAsync(string apiName, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (CurrentUser == null) CreateMobileUser();
			return base.InvokeApiAsync(apiName, method, parameters, cancellationToken);
		}

		public new Task<JToken> InvokeApiAsync(string apiName, JToken body, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (CurrentUser == null) CreateMobileUser();
			return base.InvokeApiAsync(apiName, body, method, parameters, cancellationToken);
		}

		/// <summary>
		/// Unlike its neighbours, this overload takes no cancellation token, matching the base
		/// signature it hides.
		/// </summary>
		public new Task<HttpResponseMessage> InvokeApiAsync(string apiName, HttpContent content, HttpMethod method, IDictionary<string, string> requestHeaders, IDictionary<string, string> parameters)
		{
			if (CurrentUser == null) CreateMobileUser();
			return base.InvokeApiAsync(apiName, content, method, requestHeaders, parameters);
		}

		public new Task<HttpResponseMessage> InvokeApiAsync(string apiName, HttpContent content, HttpMethod method, IDictionary<string, string> requestHeaders, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (CurrentUser == null) CreateMobileUser();
			return base.InvokeApiAsync(apiName, content, method, requestHeaders, parameters, cancellationToken);
		}

		public new Task<T> InvokeApiAsync<T>(string apiName, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (CurrentUser == null) CreateMobileUser();
			return base.InvokeApiAsync<T>(apiName, cancellationToken);
		}

		public new Task<T> InvokeApiAsync<T>(string apiName, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (CurrentUser == null) CreateMobileUser();
			return base.InvokeApiAsync<T>(apiName, method, parameters, cancellationToken);
		}

		public new Task<U> InvokeApiAsync<T, U>(string apiName, T body, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (CurrentUser == null) CreateMobileUser();
			return base.InvokeApiAsync<T, U>(apiName, body, cancellationToken);
		}

		public new Task<U> InvokeApiAsync<T, U>(string apiName, T body, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (CurrentUser == null) CreateMobileUser();
			return base.InvokeApiAsync<T, U>(apiName, body, method, parameters, cancellationToken);
		}

		/// <summary>
		/// Calls the base directly without the CurrentUser check. It never triggers a login and
		/// sends the request with whatever user is currently set, including none.
		/// </summary>
		public Task<T> InvokeApiAsyncNoCheck<T>(string apiName, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken))
		{
			return base.InvokeApiAsync<T>(apiName, method, parameters, cancellationToken);
		}
	}
}
