/*
 * Pulls a user's map data from the mobile service into a local directory tree. ExtractTo signs in
 * and stores the session on the shared static client, then awaits each extraction step in turn, so
 * an exception in one step skips every later step. ExtractServer writes the map type zoom table
 * and one .gbaz package per allowed map type under "server". ExtractMyMaps writes mymaps.xml under
 * "user", listing the My Maps entries of both the given user and the demo user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.WindowsAzure.MobileServices;
using OMN2.Map;
using OMN2.Utils;
using OMN2Core.DataObject;
using OMN2Core.Utils;
using OMN2Core.Utils.Zlib;
using CALROREX.Azure;

namespace OMN2Core.Azure
{
    public static class MobileServiceUrl
    {
        /// <summary>
        /// Reads the service address from the "MobileServiceUrl" web setting on each call.
        /// </summary>
        public static string GetServiceURL()
        {
            return OMN2.Services.WebSettings.Instance.GetSettings("MobileServiceUrl");
        }
    }
    
    public static partial class Extract
    {
        /// <summary>
        /// One client is shared by all extraction methods and is built when the class is first
        /// used. ExtractTo replaces its CurrentUser, so every later call on it carries that login.
        /// </summary>
        public static MelvatraMobileServiceClient MobileService = new MelvatraMobileServiceClient(MobileServiceUrl.GetServiceURL());

        public static async Task ExtractTo(string aDirectory, int aUserId)
        {
			// Signs in through the Auth custom API with a GET whose parameters go in the query
			// string; the result supplies the user id and token used below.
			var loginResult = await MobileService.InvokeApiAsync<DataObject.LoginResult>("Auth", HttpMethod.Get, new Dictionary<string, string>
			{
				{"email", "demo.user@mail.example"},
				{"password", "<PASSWORD>"}
			});

	        var user = new MobileServiceUser(loginResult.UserId.ToString());
	        user.MobileServiceAuthenticationToken = loginResult.Token;

	        // Setting CurrentUser makes the client send the token with later table and API
	        // requests, so this must happen before any extraction step.
	        MobileService.CurrentUser = user;

			await ExtractUserDownload(aDirectory, aUserId);
			await ExtractUserGba(aDirectory, StaticData.DemoUserId);
			await ExtractUserGba(aDirectory, aUserId);
            await ExtractServer(aDirectory);
			await ExtractMyMaps(aDirectory, aUserId);
        }

        private static async Task ExtractMyMaps(string aDirectory, int userId)
        {
            string tCreateUploadDirectory = Path.Combine(aDirectory, "user");
            if (!Directory.Exists(tCreateUploadDirectory))
            {
                Directory.CreateDirectory(tCreateUploadDirectory);
            }

            var mapsTable = Extract.MobileService.GetTable<UMaps>();

            // Keeps rows that belong to either the given user or the demo user and are flagged
            // MyMaps; the filter is sent to the server as part of the table query.
            var mapsDbList = await mapsTable.Where
                (
                    t => (t.UserId == userId || t.UserId == StaticData.DemoUserId) && t.MyMaps
                ).ToListAsync();

            // With a null or empty result no file is written, and any existing mymaps.xml is left
            // untouched.
            if(mapsDbList != null)
                if (mapsDbList.Count > 0)
                {
                
                    // Sorts by product, then by map name; rows (B, a), (A, z), (A, b) come out as
                    // (A, b), (A, z), (B, a).
                    var prodList = from m in mapsDbList orderby m.ProductName, m.MapName select m;

                    XmlWriterSettings tXmlWriterSettings = new XmlWriterSettings();
                    tXmlWriterSettings.Indent = true;

                    // File.Create replaces any existing mymaps.xml.
                    using (var tStream = File.Create(Path.Combine(tCreateUploadDirectory, "mymaps.xml")))
                    {
                        XmlWriter tXmlWriter = XmlWriter.Create(tStream, tXmlWriterSettings);
                        tXmlWriter.WriteStartDocument();
                        tXmlWriter.WriteComment("mymaps.xml file to populate Map Manager on client.");

                        tXmlWriter.WriteStartElement("Maps");

                        foreach (var tMap in prodList)
                        {
                            // Only the three tile formats below produce a Map element; a map of
                            // any other format is left out of the file.
                            switch(OMN2.Map.MapTypes.TileFormatFromMapTypeId(tMap.MapTypeId))
                            {
                                case TileFormat.TileStdImg:
                                case TileFormat.TileZiped8BitBmp:
                                case TileFormat.TileZipedStdImg:

                                    tXmlWriter.WriteStartElement("Map");

                                    tXmlWriter.WriteAttributeString("ID", tMap.MapId.ToString());
                                    tXmlWriter.WriteAttributeString("ProductName", tMap.ProductName);
                                    tXmlWriter.WriteAttributeString("UserMapName", tMap.MapName);
                                    tXmlWriter.WriteAttributeString("MapTypeID", tMap.MapTypeId.ToString());

                                    tXmlWriter.WriteEndElement();

                                    break;
                            }
                        }
                        
                        tXmlWriter.WriteEndElement();
                            
                        tXmlWriter.WriteEndDocument();

                        // Flush pushes the writer's buffered output into the stream before the
                        // stream is closed, because the writer itself is never disposed.
                        tXmlWriter.Flush();
                        tStream.Close();
                    }
                }
        }

        public static async Task ExtractServer(string aDirectory)
        {
            string tCreateServerDirectory = Path.Combine(aDirectory, "server");
            if (!Directory.Exists(tCreateServerDirectory))
            {
                Directory.CreateDirectory(tCreateServerDirectory);
            }
                    
            // Downloads the zoom table as zlib-compressed bytes, inflates them and loads them into
            // the static MapTypes data, which is then saved as maptypezooms.xml.
            MapTypes.Load(ZlibBytes.Uncompress(await Extract.MobileService.InvokeApiAsync<byte[]>("MapTypeZooms", HttpMethod.Get, null)));

            MapTypes.Save(Path.Combine(tCreateServerDirectory, "maptypezooms.xml"));

            var tUGbaTable = MobileService.GetTable<PkgDateGba>();

            // Uses the first tuple item of each allowed map type as the id to fetch.
            var tMapTypeIds = (from t in OMN2.Map.MapTypes.AllowedMapTypes select t.Item1).ToList();

            foreach (var tMapTypeId in tMapTypeIds)
            {
                // Any exception for one map type skips only that type, so no .gbaz file is written
                // for it, and the loop continues.
                try
                {
                    var tGbaDateTime = await MapDataDateTimeCache.MapDataDateTime(MobileService, tMapTypeId, DateTime.MaxValue);

                    // The record id is the map type id and the package date joined by a hyphen,
                    // with the date converted to UTC and formatted as dd-MM-yyyy. For map type 12
                    // this gives 12- followed by a two-digit day, two-digit month and four-digit
                    // year. InvariantCulture keeps the digits and separators independent of the
                    // machine culture.
                    GBA tGba = new GBA((await tUGbaTable.LookupAsync(string.Format("{0}-{1}", tMapTypeId, tGbaDateTime.ToUniversalTime().ToString(@"dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture)))).Gba);
                    // Each package is written as the map type's short name plus .gbaz in the
                    // server directory.
                    tGba.Save(Path.Combine(tCreateServerDirectory, OMN2.Map.MapTypes.GetShortName(tMapTypeId) + ".gbaz"));

                }
                catch (Exception)
                {
                    //Sometimes the server returns a datetime but the file does not exist
                    //Just ignore.
                }
            }
        }
    }
}
