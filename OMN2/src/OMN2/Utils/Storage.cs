/*
 * Talks to cloud blob storage over its REST interface with hand-built HTTP requests: upload,
 * delete, download, fetch headers only, and list a container by name prefix. Account, BlobEndPoint
 * and Key must be set before any call. Signed requests build a string-to-sign from the verb,
 * content length, x-ms headers and account-qualified resource, and CreateAuthorizationHeader signs
 * it with HMAC-SHA256 over the decoded Key. Every method catches only WebException, reads and
 * discards any error body, and reports failure as false or null; other exceptions reach the
 * caller.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Threading.Tasks;
using OMN2.Models;



namespace OMN2.Utils
{
    /// <summary>
    /// Storage provides access to blobs in Windows Azure Blob storage through the REST API.
    /// </summary>
    /// 
	internal class Storage
    {
        /// <summary>
        /// Required credentials for the uploaded blob
        /// </summary>
        /// 
        public string Account { get; set; } //blob storage account
        /// <summary>
        /// Sent as the x-ms-blob-type header and also written into the string-to-sign; the
        /// constructor sets it to BlockBlob.
        /// </summary>
        public string BlobType { get; set; }
        /// <summary>
        /// The resource path is appended with no separator, so this must end in a slash; an
        /// endpoint ending in / followed by "photos/a.xml" then forms the blob's address.
        /// </summary>
        public string BlobEndPoint { get; set; } //uri
        /// <summary>
        /// Base64-encoded account key, decoded by CreateAuthorizationHeader on every signed call,
        /// so a value that is not base64 throws FormatException there.
        /// </summary>
        public string Key { get; set; }
        public string SharedKeyAuthorizationScheme { get; set; }

        public Storage()
        {
           
            BlobType = "BlockBlob";
            SharedKeyAuthorizationScheme = "SharedKey";
        }

        /// <summary>
        /// PUT Blob, uploads a new file to the Windows Azure BlobService. 
        /// </summary>
        /// <param name="containerName">the container in which the file is to be uploaded.</param>
        /// <param name="blobName">the name to call the file as once it's uploaded i.e. registerInfo.xml </param>
        /// <param name="blobContent">the content of the file to be uploaded.</param>
        public async Task<bool> PutBlob(string containerName, string blobName, byte[] blobContent)
        {
            //the http verb (in this case) to be performed against the resource
            string verb = "PUT";
            // Container and blob joined with a slash, e.g. "backups" and "info.xml" give
            // "backups/info.xml"; this forms both the tail of the request URL and the signed
            // resource.
            string resource = string.Format("{0}/{1}", containerName, blobName);
            //required version header for the REST API call
            string msVersion = "2009-09-19";
            // RFC 1123 format in invariant culture; the same string goes into both the signature
            // and the x-ms-date header, so the two cannot drift apart.
            string msDate = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
            // The length fills the Content-Length slot of the string-to-sign and is also sent as
            // ContentLength, and the two must agree or the service rejects the signature. In the
            // message the empty lines are the other standard header slots, the x-ms headers follow
            // in alphabetical order, and the resource is prefixed with the account, e.g.
            // "/acct/backups/info.xml".
            int blobLength = (int)blobContent.Length;

            //this is the raw representation of the message which is used when creating the signature
            string message = String.Format("{0}\n\n\n{1}\n\n\n\n\n\n\n\n\n{2}\n{3}", verb, blobLength, "x-ms-blob-type:" + BlobType + "\nx-ms-date:" + msDate + "\nx-ms-version:" + msVersion, string.Format("/{0}/{1}", Account, resource));

            //authorization header
            string authorizationHeader = CreateAuthorizationHeader(message);

            Uri uri = new Uri(BlobEndPoint + resource);

            //create and initialize the web request to be made to the Windows Azure Blob Service
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = verb;
            request.Headers["x-ms-blob-type"] = BlobType;
            request.Headers["x-ms-date"] = msDate;
            request.Headers["x-ms-version"] = msVersion;
            // Every header signed above must be sent with the identical value, so adding or
            // changing an x-ms header here means editing the message as well.
            request.Headers["Authorization"] = authorizationHeader;
            request.ContentLength = blobLength;

            try
            {
                //send the request and get a response back from the server
                using (var stream = await request.GetRequestStreamAsync())
                    stream.Write(blobContent, 0, blobLength);

                // The response is awaited only to confirm success; any non-success status surfaces
                // as a WebException from GetResponseAsync.
                using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                {
                    string etag = response.Headers["ETag"];

                }
                return true;

            }
            catch (WebException ex)
            {
                // The service's error body is read and dropped, so callers learn only that the
                // call failed.
                if(ex.Response != null)
                    using (Stream responseStream = ex.Response.GetResponseStream())
                    using (StreamReader sr = new StreamReader(responseStream))
                    {
                        string str = sr.ReadToEnd();
                    }

                // Only WebException lands here. A null blobContent throws earlier, before the
                // request is built, and is not caught.
                return false;
            }
        }

        /// <summary>
        /// DELETE Blob, removes a file on the Windows Azure BlobService. 
        /// </summary>
        /// <param name="containerName">the container in which the file to be deleted resides.</param>
        /// <param name="blobName">the name of the blob to be deleted. </param>
        public async Task<bool> DeleteBlob(string containerName, string blobName)
        {
            //the http verb (in this case) to be performed against the resource
            string verb = "DELETE";
            string resource = string.Format("{0}/{1}", containerName, blobName);
            //required version header for the REST API call
            string msVersion = "2009-09-19";
            string msDate = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
            // DELETE sends no body, so a length of 0 is both signed and sent.
            int blobLength = 0;

            //this is the raw representation of the message which is used when creating the signature
            string message = String.Format("{0}\n\n\n{1}\n\n\n\n\n\n\n\n\n{2}\n{3}", verb, blobLength, "x-ms-blob-type:" + BlobType + "\nx-ms-date:" + msDate + "\nx-ms-version:" + msVersion, string.Format("/{0}/{1}", Account, resource));

            //authorization header
            string authorizationHeader = CreateAuthorizationHeader(message);

            //create and initialize the web request to be made to the Windows Azure Blob Service
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(BlobEndPoint + resource));
            request.Method = verb;
            request.Headers["x-ms-blob-type"] = BlobType;
            request.Headers["x-ms-date"] = msDate;
            request.Headers["x-ms-version"] = msVersion;
            request.Headers["Authorization"] = authorizationHeader;
            request.ContentLength = blobLength;

            try
            {
                //send the request and get a response back from the server
                using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                {
                    string etag = response.Headers["ETag"];
                    return true;
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                    using (Stream responseStream = ex.Response.GetResponseStream())
                    using (StreamReader sr = new StreamReader(responseStream))
                    {
                        string str = sr.ReadToEnd();
                    }
                return false;
            }
        }

		/// <summary>
		/// Gets the blob.
		/// Blob's fetched in this way have a lifetime of 30 days.
		/// An alternative is to create a shared access signature via the azure portal
		/// </summary>
		/// <returns>The blob.</returns>
		/// <param name="containerName">Container name.</param>
		/// <param name="blobName">Blob name.</param>
		public async Task<Blob> GetBlob(string containerName, string blobName)
		{
			// Properties is created up front so the header values can be stored on it as soon as
			// the response arrives.
			Blob returnedBlob = new Blob();
			returnedBlob.Properties = new BlobProperties ();

			//the http verb (in this case) to be performed against the resource
			string verb = "GET";
			string resource = string.Format("{0}/{1}", containerName, blobName);
			//required version header for the REST API call
			string msVersion = "2009-09-19";
			string msDate = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
			int blobLength = 0;

			Uri uri = new Uri(BlobEndPoint + resource);

			//create and initialize the web request to be made to the Windows Azure Blob Service
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
			// No string-to-sign or Authorization header is built for this request; it carries only
			// the blob-type, date and version headers.
			request.Method = verb;
			request.Headers["x-ms-blob-type"] = BlobType;
			request.Headers["x-ms-date"] = msDate;
			request.Headers["x-ms-version"] = msVersion;

			request.ContentLength = blobLength;
            
			try
			{
				//send the request and get a response back from the server
				using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync ())
				{
					var lastModified = response.Headers ["Last-Modified"];
					returnedBlob.Properties.LastModified = lastModified;
					var cLength = response.Headers ["Content-Length"];
					// Int64.Parse needs the Content-Length header. If that header is absent or is
					// not a number, the exception raised is not a WebException and escapes this
					// method.
					returnedBlob.Properties.ContentLength = Int64.Parse (cLength);
					// read the response stream into memory

					using (var responseStream = response.GetResponseStream())
					using (var memoryStream = new MemoryStream())
					{
						byte[] blobContent;
						// Copies the body in chunks until Read returns 0. Each read returns at
						// most 4096 bytes, so a 10000-byte blob needs at least three reads plus
						// the final empty one, and ToArray then yields exactly the bytes received.
						var buffer = new byte[4096];
						var length = returnedBlob.Properties.ContentLength;
						int bytesRead;
						do
						{
							bytesRead = responseStream.Read (buffer, 0, buffer.Length);
							memoryStream.Write (buffer, 0, bytesRead);
						} while (bytesRead != 0);
						blobContent = memoryStream.ToArray ();
						returnedBlob.Content = blobContent;
						return returnedBlob;
					}
				}

			}
			catch (WebException ex)
			{
				if (ex.Response != null)
					using (Stream responseStream = ex.Response.GetResponseStream())
					using (StreamReader sr = new StreamReader(responseStream))
					{
						string str = sr.ReadToEnd();
					}
				// Null on failure, so callers must check the result before using Properties or
				// Content.
				return null;
			}
		}

		/// <summary>
		/// Sends the same GET as GetBlob but copies only the Last-Modified and Content-Length
		/// headers. The response is disposed without reading the body, and Content stays unset.
		/// </summary>
		public async Task<Blob> GetBlobReference(string containerName, string blobName)
		{
			Blob returnedBlob = new Blob();
			returnedBlob.Properties = new BlobProperties ();

			//the http verb (in this case) to be performed against the resource
			string verb = "GET";
			string resource = string.Format("{0}/{1}", containerName, blobName);
			//required version header for the REST API call
			string msVersion = "2009-09-19";
			string msDate = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
			int blobLength = 0;

			Uri uri = new Uri(BlobEndPoint + resource);

			//create and initialize the web request to be made to the Windows Azure Blob Service
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
			request.Method = verb;
			request.Headers["x-ms-blob-type"] = BlobType;
			request.Headers["x-ms-date"] = msDate;
			request.Headers["x-ms-version"] = msVersion;

			request.ContentLength = blobLength;

			try
			{
				//send the request and get a response back from the server
				using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync ())
				{
					var lastModified = response.Headers ["Last-Modified"];
					returnedBlob.Properties.LastModified = lastModified;
					var cLength = response.Headers ["Content-Length"];
					returnedBlob.Properties.ContentLength = Int64.Parse (cLength);
					return returnedBlob;
				}

			}
			catch (WebException ex)
			{
				if (ex.Response != null)
					using (Stream responseStream = ex.Response.GetResponseStream())
					using (StreamReader sr = new StreamReader(responseStream))
					{
						string str = sr.ReadToEnd();
					}
				return null;
			}
		}


		/// <summary>
		/// Lists the blobs in a container.
		/// </summary>
		/// <returns>The blobs.</returns>
		/// <param name="containerName">Container name.</param>
		/// <param name="prefix">Prefix of the blob names.</param>
		public async Task<EnumerationResults> ListBlobs(string containerName, string prefix)
		{
			// Stays null if the request fails, and the catch block returns that null.
			EnumerationResults returnValue = null;

			//the http verb (in this case) to be performed against the resource
			string verb = "GET";
			string resource = "";
			if (prefix != "") {
				// The container name and prefix go into the query string as given; e.g.
				// "backups" and "user1" give
				// "backups?restype=container&comp=list&prefix=user1".
				resource = string.Format ("{0}?restype=container&comp=list&prefix={1}", containerName, prefix);
			} else {
				resource = string.Format ("{0}?restype=container&comp=list&prefix={1}", containerName, prefix);
			}
			//required version header for the REST API call
			string msVersion = "2009-09-19";
			string msDate = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
			int blobLength = 0;

			//this is the raw representation of the message which is used when creating the signature
			string message = String.Format("{0}\n\n\n{1}\n\n\n\n\n\n\n\n\n{2}\n{3}", verb, blobLength, "x-ms-blob-type:" + BlobType + "\nx-ms-date:" + msDate + "\nx-ms-version:" + msVersion, string.Format("/{0}/{1}\ncomp:list\nprefix:{2}\nrestype:container", Account, containerName, prefix));

			//authorization header
			string authorizationHeader = CreateAuthorizationHeader(message);

			//create and initialize the web request to be made to the Windows Azure Blob Service
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(BlobEndPoint + resource));
			request.Method = verb;
			request.Headers["x-ms-blob-type"] = BlobType;
			request.Headers["x-ms-date"] = msDate;
			request.Headers["x-ms-version"] = msVersion;
			request.Headers["Authorization"] = authorizationHeader;
			request.ContentLength = blobLength;

			try
			{
				//send the request and get a response back from the server
				using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync ())
				{
					string etag = response.Headers["ETag"];

					//parse the response back from the service to a string
					using (Stream responseStream = response.GetResponseStream())
					using (StreamReader sr = new StreamReader(responseStream))
					using (XmlReader xr = XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
					{
						// The XML body is deserialized straight into EnumerationResults by a
						// reader that prohibits DTDs and resolves no external entities.
						XmlSerializer xs = new XmlSerializer(typeof(EnumerationResults));
						returnValue = (EnumerationResults)xs.Deserialize(xr);
					}
					return returnValue;
				}

			}
			catch (WebException ex)
			{
				if (ex.Response != null)
					using (Stream responseStream = ex.Response.GetResponseStream())
					using (StreamReader sr = new StreamReader(responseStream))
					{
						string str = sr.ReadToEnd();
					}
				return returnValue;
			}
		}


        /// <summary>
        /// Using the account key, generate the signature required to call the REST APIs
        /// </summary>
        /// <param name="canonicalizedstring">The string to be signed</param>
        private string CreateAuthorizationHeader(string canonicalizedstring)
        {
            string signature = string.Empty;
            // HMAC-SHA256 keyed with the decoded account key, computed over the UTF-8 bytes of the
            // string-to-sign, then base64-encoded.
            using (HMACSHA256 hmacSha256 = new HMACSHA256(Convert.FromBase64String(Key)))
            {
                Byte[] dataToHmac = System.Text.Encoding.UTF8.GetBytes(canonicalizedstring);
                signature = Convert.ToBase64String(hmacSha256.ComputeHash(dataToHmac));
            }

            // Produces "SharedKey <account>:<signature>", the value sent as the Authorization
            // header.
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}:{2}", SharedKeyAuthorizationScheme, Account, signature);
        }
	}
}
