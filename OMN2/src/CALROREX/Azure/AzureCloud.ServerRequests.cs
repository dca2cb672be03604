/*
 * Downloads map and cartographer resources from StaticData.UHost, stores GPX files in the local
 * GPX database, resolves server GPX downloads through the WebLinks sync table, and logs in to the
 * mobile service. Each download method builds a URL from a fixed path pattern and sends one GET on
 * its own HttpClient with a fresh cookie container and a per-call timeout. For the demo user, the
 * GBS and cartographer methods first call LoginIfNotLoggedIn, which calls Login only while
 * StaticData.LoggedIn is false. Login records the user id, sets that flag, saves settings and
 * attaches the returned token to MobileService.CurrentUser, which GetServerGpx later clears after
 * its refresh pull.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WindowsAzure.MobileServices;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.IO.Compression;
using OMN2.Models;
using OMN2Core.DataObject;
using OMN2.Utils;
using Newtonsoft.Json.Linq;
using OMN2.Map;

namespace CALROREX.Azure
{
public static partial class AzureCloud
    {


        /// <summary>
        /// Fetches the GBS for a map type and zoom level; the zoom is truncated by the int cast, so
        /// mapType "topo" with zoom 12.7 requests "topo-12.gbs". Returns null on a failed demo
        /// login, a non-success status or any exception raised inside the try.
        /// </summary>
        public static async Task<GBS> GetUGbs(string mapType, float zoom)
        {


            string name = StaticData.UHost + "/Estimates/Gbs/" + mapType + "-" + ((int)zoom).ToString() + ".gbs";

            // For the demo user, a failed login returns null before any request is sent, and the
            // extension switches to .gbsgpx.
            if (StaticSettings.UserId == StaticData.DemoUserId)         // include unencrypted .gpx and json data with the demo data
            {

                if (!await LoginIfNotLoggedIn ())
                    return null;

                name = StaticData.UHost + "/Estimates/Gbs/" + mapType + "-" + ((int)zoom).ToString() + ".gbsgpx";
    
            }

            // use seperate client - Client.ServiceClient is the timeout that's used to timeout the blob download
            HttpClientHandler handler = new HttpClientHandler()
            {
                CookieContainer = new CookieContainer()
            };

            string result = "";


            HttpClient tClient = new HttpClient(handler);

            try
            {

                // Every call waits five seconds before sending its request.
                await Task.Delay(5000);
                Uri tUri = new Uri(name);

                // The 40-second limit covers the whole request; when it is exceeded, HttpClient
                // raises a TaskCanceledException, which the first catch handles.
                tClient.Timeout = TimeSpan.FromSeconds(40.0);
                HttpResponseMessage response = await tClient.GetAsync(tUri);


                // A non-success status such as 404 shows a notification and returns null without a
                // crash report.
                if (response.IsSuccessStatusCode)
                {

                    result = await response.Content.ReadAsStringAsync();
                    // The body can be read a second time because GetAsync buffers the full
                    // response content by default; GBS is built from the raw bytes.
                    return new GBS(await response.Content.ReadAsByteArrayAsync());

                }
                else
                {
                    App.ShowNotification("An error has occured - No gbs available");
                    return null;
                }



            }
            catch (OperationCanceledException gbse)
            {

                // Timeouts and cancellations land here rather than in the general catch because
                // this exception type is more specific. Both paths report the crash and return
                // null; only the notification text differs.
                App.ShowNotification("An error has occured - No gbs available");

                CrashManager.ReportCrash(gbse, "unhandled GetUGbs");

                // don't let it hanlge other exceptions
                return null;

            }
            catch (Exception e)
            {

                // Other failures, such as a malformed URI from an unexpected mapType, show the
                // exception's own message.
                App.ShowNotification(e.Message);

                CrashManager.ReportCrash(e, "unhandled GetUGbs");
                return null;

            }


        }


        /// <summary>
        /// Follows the same request pattern as GetUGbs, but with no demo login, no initial delay
        /// and the path /Maps/Gbas/{id}.gba. Returns null on any failure.
        /// </summary>
        public static async Task<GBA> GetUMapGba(string id)
        {


            string name = StaticData.UHost + "/Maps/Gbas/" + id + ".gba";

            // use seperate client - Client.ServiceClient is the timeout that's used to timeout the blob download
            HttpClientHandler handler = new HttpClientHandler()
            {
                CookieContainer = new CookieContainer()
            };
            string result = "";
            HttpClient tClient = new HttpClient(handler);

            try
            {


                Uri tUri = new Uri(name);

                tClient.Timeout = TimeSpan.FromSeconds(40.0);
                HttpResponseMessage response = await tClient.GetAsync(tUri);


                if (response.IsSuccessStatusCode)
                {

                    result = await response.Content.ReadAsStringAsync();
                    return new GBA(await response.Content.ReadAsByteArrayAsync());

                }
                else
                {
                    App.ShowNotification("An error has occured - No gba available");
                    return null;
                }



            }
            catch (OperationCanceledException gbae)
            {

                App.ShowNotification("An error has occured - No gba available");

                CrashManager.ReportCrash(gbae, "unhandled GetUMapGba");

                // don't let it hanlge other exceptions
                return null;

            }
            catch (Exception e)
            {

                App.ShowNotification(e.Message);

                CrashManager.ReportCrash(e, "unhandled GetUMapGba");
                return null;

            }



        }



        /// <summary>
        /// Returns the text of cartographer aMtzi's .rtfx file; for example, 7 requests
        /// /Cartographers/Text/7.rtfx. Null is returned only when the demo login fails. Other
        /// failures return a fixed error sentence, so callers receive it as if it were the file's
        /// text.
        /// </summary>
        public static async Task<string> CartographerText(int aMtzi)
        {

            string name = StaticData.UHost + "/Cartographers/Text/" + aMtzi.ToString() + ".rtfx";

            if (StaticSettings.UserId == StaticData.DemoUserId)         // include unencrypted .gpx and json data with the demo data
            {
                if (!await LoginIfNotLoggedIn ())
                    return null;

            }

            // use seperate client - Client.ServiceClient is the timeout that's used to timeout the blob download
            HttpClientHandler handler = new HttpClientHandler()
            {
                CookieContainer = new CookieContainer()
            };

            string result = "";


            HttpClient tClient = new HttpClient(handler);

            try
            {

                await Task.Delay(5000);
                Uri tUri = new Uri(name);

                tClient.Timeout = TimeSpan.FromSeconds(40.0);
                HttpResponseMessage response = await tClient.GetAsync(tUri);


                if (response.IsSuccessStatusCode)
                {

                    result = await response.Content.ReadAsStringAsync();
                    return result;

                }
                else
                {

                    // Unlike the GBS and GBA downloads, this shows no notification and makes no
                    // crash report for a non-success status.
                    return "An error has occured - Text file available";
                }



            }
            catch (OperationCanceledException gbse)
            {

                CrashManager.ReportCrash(gbse, "unhandled CartographerText");

                // don't let it hanlge other exceptions
                return "An error has occured - Text file available";

            }
            catch (Exception e)
            {

                CrashManager.ReportCrash(e, "unhandled CartographerText");
                return "An error has occured - Text file available";

            }


        }


        /// <summary>
        /// Fetches cartographer aMtzi's logo as JPEG bytes, using a shorter one-second delay and a
        /// ten-second timeout than the text download.
        /// </summary>
        public static async Task<byte[]> CartographerLogo(int aMtzi)
        {

            string name = StaticData.UHost + "/Cartographers/Logos/" + aMtzi.ToString() + ".jpg";

            if (StaticSettings.UserId == StaticData.DemoUserId)         // include unencrypted .gpx and json data with the demo data
            {
                if (!await LoginIfNotLoggedIn ())
                    return null;

            }

            // use seperate client - Client.ServiceClient is the timeout that's used to timeout the blob download
            HttpClientHandler handler = new HttpClientHandler()
            {
                CookieContainer = new CookieContainer()
            };

            byte[] result = null;


            HttpClient tClient = new HttpClient(handler);

            try
            {

                await Task.Delay(1000);
                Uri tUri = new Uri(name);

                tClient.Timeout = TimeSpan.FromSeconds(10.0);
                HttpResponseMessage response = await tClient.GetAsync(tUri);


                if (response.IsSuccessStatusCode)
                {

                    result = await response.Content.ReadAsByteArrayAsync();
                    return result;

                }
                else
                {
                    App.ShowNotification("An error has occured - Image file unavailable");

                    // result is still null here, so a non-success status returns null after the
                    // notification.
                    return result;
                }



            }
            catch
            {
                // Any exception, timeouts included, is dropped silently with no notification or
                // crash report.
                return null;
            }



        }


        /// <summary>
        /// Saves aGpx under the current user, folder and file name. It inserts a new record when
        /// none matches, or overwrites the first match. Returns the record id, or an empty string
        /// when the user declines to overwrite.
        /// </summary>
        public static async Task<string> SaveGpxToDatabase(GPX aGpx, string aFolder, string aFileName = "")
        {



            // Styles are copied into extensions before serializing, so the stored compressed bytes
            // carry them.
            aGpx.SetMelvatraExtensionsFromStyles();

            byte[] bytes = aGpx.SaveToCompressedBytes();
            GpxDb tGpx = new GpxDb { UserId = (int)StaticSettings.UserId, Folder = aFolder, FileName = aFileName, GpxBytes = bytes};
            
            List<string> tList = new List<string>();

            // Fills tList with the ids matching user, folder and file name; the call is run on the
            // thread pool and blocked on synchronously, so its exceptions propagate to the caller.
            Task.Run(() => StaticData.GpxDatabase.GetGpxIds(tList, StaticSettings.UserId, aFolder, aFileName)).GetAwaiter().GetResult();

            if (tList == null || tList.Count == 0)
            {
                Task.Run(() => StaticData.GpxDatabase.InsertGpx(tGpx)).GetAwaiter().GetResult();
            }
            else
            {

                // A match that is a different record prompts the user. For example, DatabaseID "A"
                // against an existing "B" asks, while resaving record "B" overwrites without
                // asking.
                if (aGpx.DatabaseID != tList.FirstOrDefault())
                {

                    if (!await MessageBoxShared.ShowQuestionAsync(String.Format("A file of this name: {0} already exists in this folder. Overwrite?", aFileName), "Overwrite ?"))
                        return "";
                    
                }

                // Taking the existing id makes SaveGpx replace that record instead of adding a
                // duplicate.
                tGpx.Id = tList.FirstOrDefault();
                Task.Run(() => StaticData.GpxDatabase.SaveGpx(tGpx)).GetAwaiter().GetResult();

            }

            return tGpx.Id;


            
        }




        /// <summary>
        /// Looks the id up in the local WebLinks table and downloads the GPX from the record's Url
        /// host under /Maps/Gpxs/{id}.gpx. It logs in and pulls the table once when the id is
        /// missing, and returns null when it is still absent or on any exception.
        /// </summary>
        public async static Task<GpxDb> GetServerGpx(string id)
        {

            try
            {

                var query = WebLinksTable.Where(u => u.Id == id);

                var todoitems = await query.ToListAsync();

                if (todoitems.Any())
                {
                    string name = @"http://" + todoitems[0].Url + @"/Maps/Gpxs/" + id + ".gpx";

                    return await GpxDb.Download(name);
                }
                else
                {

                    // refresh weblinks
                    if (!await Login(StaticSettings.Credentials))
                        return null;

                    // The query id "WebLinks" plus GUID names this pull, so the sync SDK can track
                    // it incrementally across calls.
                    await WebLinksTable.PullAsync("WebLinks" + StaticSettings.GUID, WebLinksTable.CreateQuery());

                    var query2 = WebLinksTable.Where(u => u.Id == id);

                    var todoitems2 = await query2.ToListAsync();

                    // Clearing CurrentUser makes later service calls unauthenticated, but
                    // StaticData.LoggedIn stays true, so LoginIfNotLoggedIn will not log in again.
                    MobileService.CurrentUser = null;

                    if (todoitems2.Any())
                    {
                        string name2 = @"http://" + todoitems2[0].Url + @"/Maps/Gpxs/" + id + ".gpx";

                        return await GpxDb.Download(name2);
                    }



                    return null;

                }



            }
            catch
            {
                return null;

            }

        }


        /// <summary>
        /// Calls the GpxDbUnDelete API with a GET that carries aId as a query parameter. Returns
        /// the server's bool, or false on any exception.
        /// </summary>
        public async static Task<bool> UndeleteGpxDb(string aId)

        {

            try
            {

                return await MobileService.InvokeApiAsync<bool>("GpxDbUnDelete", HttpMethod.Get, new Dictionary<string, string> { { "aId", aId } });


            }
            catch
            {

                return false;

            }

        }



        /// <summary>
        /// Relies only on the LoggedIn flag; no token or CurrentUser check is made.
        /// </summary>
        public async static Task<bool> LoginIfNotLoggedIn()
        {
            
            if (StaticData.LoggedIn)
                return true;
            else
                return await Login(StaticSettings.Credentials);

        }


        /// <summary>
        /// Sends the email and password as query parameters of a GET to the Auth API and returns
        /// false on any exception, leaving the earlier login state unchanged.
        /// </summary>
        public async static Task<bool> Login(Credential aCredential)

        {

            LoginResult response;

            try
            {    

                response = await MobileService.InvokeApiAsyncNoCheck<LoginResult>("Auth", HttpMethod.Get, new Dictionary<string, string> { { "email", aCredential.Email }, { "password", aCredential.Password } });


            }
            catch
            {
                return false;
            }

            // On success, state is updated in order: user id, logged-in flag, persisted settings,
            // then a MobileServiceUser carrying the token, so later MobileService calls are
            // authenticated as this user.
            StaticSettings.UserId = response.UserId;
            StaticData.LoggedIn = true;

            StaticSettings.Save();


            MobileServiceUser loginResult = new MobileServiceUser(StaticSettings.UserId.ToString());
            loginResult.MobileServiceAuthenticationToken = response.Token;
            MobileService.CurrentUser = loginResult;

            return true;


        }



    }
}
