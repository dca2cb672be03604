using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Net.Http;
using OMN2.Models;
using OMN2.Utils;
using CALROREX.Azure;


namespace OMN2.ViewModels
{
    public class AzureViewModel
    {
        static Storage cloudClientAccountUserData;
        static Storage cloudClientAccount;

        static async System.Threading.Tasks.Task GetCredentials()
        {
            if (cloudClientAccountUserData == null || cloudClientAccount == null)
            {
                var cred = StaticSettings.Credentials;
            }
        }

        public static async Task<AzureCredential> GetAzureCredentials(string email, string password, int subplatform, int major, int minor)
        {
            var parameters = new Dictionary<string, string> { { "email", email }, { "password", password }, { "subplatform", subplatform.ToString() }, { "major", major.ToString() }, { "minor", minor.ToString() } };
            var azureCredentials = await AzureCloud.MobileService.InvokeApiAsync<AzureCredential>("AzureCredentials", HttpMethod.Get, parameters);
            return azureCredentials;
        }

        static void Init(string accountName, string accessKey, bool userDataServer)
        {
            try
            {
                if (userDataServer)
                {
                    if (cloudClientAccountUserData == null)
                    {
                        cloudClientAccountUserData = new Storage();
                        cloudClientAccountUserData.Account = accountName;
                        cloudClientAccountUserData.BlobEndPoint = ("https://" + accountName + ".blob.core.windows.net/");
                        cloudClientAccountUserData.Key = accessKey;
                    }
                }
                else
                {
                    if (cloudClientAccount == null)
                    {
                        cloudClientAccount = new Storage();
                        cloudClientAccount.Account = accountName;
                        cloudClientAccount.BlobEndPoint = ("https://" + accountName + ".blob.core.windows.net/");
                        cloudClientAccount.Key = accessKey;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// List azure cloud blobs
        /// See http://msdn.microsoft.com/en-us/library/azure/dd135734.aspx (Enumerate Blob REST API)
        /// </summary>
        /// <param name="containerName">Container name</param>
        /// <param name="prefix">Partial name to scan for</param>
        /// <param name="isUserDataServer">Type of blob storage to use</param>
        /// <returns>Task, result list of blob URLs</returns>
        public static async Task<List<string>> ListBlobs(string containerName, string prefix, bool isUserDataServer)
        {
            await GetCredentials();
            List<string> cloudBlobs = null;
            try
            {
                if (containerName.IndexOf("/") != -1)
                {
                    containerName = containerName.Substring(0, containerName.IndexOf("/"));
                }

                EnumerationResults blobs;
                if (isUserDataServer)
                {
                    blobs = await cloudClientAccountUserData.ListBlobs(containerName, prefix);
                }
                else
                {
                    blobs = await cloudClientAccount.ListBlobs(containerName, prefix);
                }
                if (blobs != null)
                {
                    foreach (Blob blob in blobs.Blobs)
                    {
                        if (cloudBlobs == null) cloudBlobs = new List<string>();
                        if (prefix == null)
                        {
                            cloudBlobs.Add(blob.Url.ToString().Substring(blob.Url.ToString().LastIndexOf("/") + 1));
                        }
                        else
                        {
                            var name = blob.Url.ToString().Substring(blob.Url.ToString().LastIndexOf(prefix) + prefix.Length);
                            cloudBlobs.Add(name.StartsWith("/") ? name.Substring(1) : name);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }

            return cloudBlobs;
        }

        /// <summary>
        /// Get a blob from azure cloud storage
        /// See http://msdn.microsoft.com/en-us/library/azure/dd179440.aspx (Get Blob REST API)
        /// </summary>
        /// <param name="containerName">Container name</param>
        /// <param name="blobName">Blob name</param>
        /// <param name="isUserDataServer">Type of blob storage to use</param>
        /// <returns>Task, result blob</returns>
        public static async Task<Blob> GetBlob(string containerName, string blobName, bool isUserDataServer)
        {
            await GetCredentials();
            try
            {
                if (containerName.IndexOf("/") != -1)
                {
                    containerName = containerName.Substring(0, containerName.IndexOf("/"));
                }

                Blob blob;
                if (isUserDataServer)
                {
                    blob = await cloudClientAccountUserData.GetBlob(containerName, blobName);
                }
                else
                {
                    blob = await cloudClientAccount.GetBlob(containerName, blobName);
                }
                return blob;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Get a blob reference from azure cloud storage
        /// See http://msdn.microsoft.com/en-us/library/azure/dd179451.aspx (Get Blob Properties REST API)
        /// </summary>
        /// <param name="containerName">Container name</param>
        /// <param name="blobName">Blob name</param>
        /// <param name="isUserDataServer">Type of blob storage to use</param>
        /// <returns>Task, result blob</returns>
        public static async Task<Blob> GetBlobReference(string containerName, string blobName, bool isUserDataServer)
        {
            await GetCredentials();
            try
            {
                if (containerName.IndexOf("/") != -1)
                {
                    containerName = containerName.Substring(0, containerName.IndexOf("/"));
                }

                Blob blob;
                if (isUserDataServer)
                {
                    blob = await cloudClientAccountUserData.GetBlobReference(containerName, blobName);
                }
                else
                {
                    blob = await cloudClientAccount.GetBlobReference(containerName, blobName);
                }
                return blob;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Download the content of a blob
        /// </summary>
        /// <param name="containerName">Container name</param>
        /// <param name="blobName">Blob reference</param>
        /// <param name="isUserDataServer">Type of blob storage to use</param>
        /// <returns>Task, result blob content or null</returns>
        public static async Task<byte[]> DownloadBlob(string containerName, string blobName, bool isUserDataServer)
        {
            try
            {
                var blob = await AzureViewModel.GetBlob(containerName, blobName, isUserDataServer);
                if (blob != null && blob.Content != null)
                {
                    return blob.Content;
                }
                return null;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Download a blob directly to a local file if newer (nice forServerDotControl call)
        /// </summary>
        /// <param name="containerName">Container name</param>
        /// <param name="blobName">Blob reference</param>
        /// <param name="outputFilePath">Output file</param>
        /// <param name="isUserDataServer">Type of blob storage to use</param>
        /// <returns>Task, bool success</returns>
        public static async Task<bool> DownloadControlFileBinaryIfNewer(string containerName, string blobName, string outputFilePath, DateTime dateTime, long fileSize, bool isUserDataServer)
        {
            try
            {
                bool update = false;
                var blob = await AzureViewModel.GetBlob(containerName, blobName, isUserDataServer);
                if (blob == null) return false;
                if (blob.Properties.ContentLength != fileSize)
                {
                    update = true;
                }
                else if (DateTime.Parse(blob.Properties.LastModified).ToUniversalTime() > dateTime.ToUniversalTime())
                {
                    update = true;
                }

                if (blob != null && blob.Content != null)
                {
                    if (update) File.WriteAllBytes(outputFilePath, blob.Content);
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Put a blob to azure cloud storage
        /// See http://msdn.microsoft.com/en-us/library/azure/dd179451.aspx (Put Blob REST API)
        /// </summary>
        /// <param name="containerName">Container name</param>
        /// <param name="blobName">Blob name</param>
        /// <param name="filePath">Local file to upload</param>
        /// <param name="isUserDataServer">Type of blob storage to use</param>
        /// <returns>Task, result true success</returns>
        public static async Task<bool> UploadBlob(string containerName, string blobName, string filePath, bool isUserDataServer)
        {
            bool uploaded = false;
            try
            {
                byte[] data = null;
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    data = new byte[fs.Length];
                    int numBytesToRead = (int)fs.Length;
                    int numBytesRead = 0;
                    while (numBytesToRead > 0)
                    {
                        int n = (int)fs.Read(data, numBytesRead, numBytesToRead);
                        if (n == 0)
                            break;

                        numBytesRead += n;
                        numBytesToRead -= n;
                    }
                    numBytesToRead = data.Length;
                }

                uploaded = await UploadBlob(containerName, blobName, data, isUserDataServer);
                return uploaded;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }

            return uploaded;
        }

        /// <summary>
        /// Put a blob to azure cloud storage
        /// See http://msdn.microsoft.com/en-us/library/azure/dd179451.aspx (Put Blob REST API)
        /// </summary>
        /// <param name="containerName">Container name</param>
        /// <param name="blobName">Blob name</param>
        /// <param name="data">byte[]</param>
        /// <param name="isUserDataServer">Type of blob storage to use</param>
        /// <returns>Task, result true success</returns>
        public static async Task<bool> UploadBlob(string containerName, string blobName, byte[] data, bool isUserDataServer)
        {
            await GetCredentials();
            bool uploaded = false;
            try
            {
                if (containerName.IndexOf("/") != -1)
                {
                    containerName = containerName.Substring(0, containerName.IndexOf("/"));
                }

                if (isUserDataServer)
                {
                    uploaded = await cloudClientAccountUserData.PutBlob(containerName, blobName, data);
                }
                else
                {
                    uploaded = await cloudClientAccount.PutBlob(containerName, blobName, data);
                }
                return uploaded;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }

            return uploaded;
        }

        /// <summary>
        /// Check blob exists to azure cloud storage
        /// See http://msdn.microsoft.com/en-us/library/azure/dd179451.aspx (Get Blob Properties request)
        /// </summary>
        /// <param name="containerName">Container name</param>
        /// <param name="blobName">Blob name</param>
        /// <param name="isUserDataServer">Type of blob storage to use</param>
        /// <returns>Task, result true success</returns>
        public static async Task<bool> BlobExists(string containerName, string blobName, bool isUserDataServer)
        {
            try
            {
                var blob = await AzureViewModel.GetBlob(containerName, blobName, isUserDataServer);
                if (blob != null && blob.Content != null)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Delete a azure cloud blob
        /// See http://msdn.microsoft.com/en-us/library/azure/dd179440.aspx (Delete Blob REST API)
        /// </summary>
        /// <param name="containerName">Container name</param>
        /// <param name="blobName">Blob name</param>
        /// <param name="isUserDataServer">Type of blob storage to use</param>
        /// <returns>Task, result true success</returns>
        public static async Task<bool> DeleteBlob(string containerName, string blobName, bool isUserDataServer)
        {
            await GetCredentials();
            bool deleted = false;
            try
            {
                if (containerName.IndexOf("/") != -1)
                {
                    containerName = containerName.Substring(0, containerName.IndexOf("/"));
                }

                if (isUserDataServer)
                {
                    deleted = await cloudClientAccountUserData.DeleteBlob(containerName, blobName);
                }
                else
                {
                    deleted = await cloudClientAccount.DeleteBlob(containerName, blobName);
                }

                return deleted;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }

            return deleted;
        }
    }

    public struct StatsCols
    {
        public StatsCols(string heading, string value)
        {
            StatHeading = heading;
            StatValue = value;
        }

        public string StatHeading { get; set; }
        public string StatValue { get; set; }
    }
}
