/*
 * Wraps calls to an Azure Mobile Services backend through one shared static client, created when
 * the type is first used. Signing in invokes the Auth API and stores the returned token as that
 * client's current user. Later calls on the same client then go out as that user.
 */
using System.Threading.Tasks;
using OMN2.Models;
using OMN2Core.DataObject;
using OMN2Core.Azure;
using Microsoft.WindowsAzure.MobileServices;
using System.Net.Http;
using System.Collections.Generic;

namespace OMN2.Services
{
	public static class WebService
	{
		// The Mobile Service client instance.
		public static MobileServiceClient MobileService = new MobileServiceClient (MobileServiceUrl.GetServiceURL ());

		/// <summary>
		/// Sends the email and password to the Auth API as parameters of a GET request and returns
		/// the user id from the reply.
		/// </summary>
		public static async Task<int> GetCustomerId (Credential userCredential)
		{
			// Attempt to log them in and retrieve the user id as a result.
            var result = await MobileService.InvokeApiAsync<LoginResult>("Auth",
                HttpMethod.Get,
                new Dictionary<string, string> { { "email", userCredential.Email }, { "password", userCredential.Password } });
			
			var user = new MobileServiceUser(result.UserId.ToString());

			// Storing the token on CurrentUser makes later calls through the same static client
			// carry it.
			user.MobileServiceAuthenticationToken = result.Token;
            MobileService.CurrentUser = user;
			// Return the user id that we were given
			return result.UserId;
		}

		public static async Task<ResponseContent<int>> RegisterNewAccount (Credential userCredential)
		{
			return new ResponseContent<int> ();
		}

		public static async Task<bool> SendIPPort (Credential userCredential, string ipport)
		{
			return true;
		}

		public static async Task<AzureCredential> GetAzureCredentials (string email, string password, 
        	int subplatform, int major, int minor)
		{
			return new AzureCredential ();
		}

		public static async void UpdateAccount (string tEmail, string tPassword)
		{
			return;
		}

		public static async Task<ProgressEntity> GetAccountUpdateProgress (string tEmail, string tPassword)
		{
			return new ProgressEntity();
		}
	}
}
