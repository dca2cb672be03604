/*
 * Row type for a user's GPX file, kept as bytes under a folder and file name. Its id comes from a
 * constructor, the setter or Download; otherwise it is generated on first read.
 */
namespace OMN2Core.DataObject
{
    using Microsoft.WindowsAzure.MobileServices;
    using Newtonsoft.Json;
    using OMN2.Utils;
    using CALROREX.Azure;
    using System;
    public class GpxDb
    {
        private string _id;

        [JsonProperty(PropertyName = "id")]
        public string Id
        {
            get
            {
                // A null or empty folder or file name becomes empty text, so the format still
                // yields a four-part id. For example, user 7, folder "Hikes" and file "Ridge.gpx"
                // give "7-hikes-ridge.gpx-" plus the UTC tick count.
                if (String.IsNullOrEmpty(_id))
                {
                    string tFolderName = String.IsNullOrEmpty(Folder) ? "" : Folder;
                    string tFileName = String.IsNullOrEmpty(FileName) ? "" : FileName;
                    Id = String.Format("{0}-{1}-{2}-{3}", StaticSettings.UserId, tFolderName, tFileName, DateTime.UtcNow.Ticks).ToLower();
                }
                return _id;
            }

            set { _id = value; }
        }

        [Version]
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        public int UserId { get; set; }

        public string Folder { get; set; }

        public string FileName { get; set; }

        public byte[] GpxBytes { get; set; }


        public GpxDb()
        {
        }
        public GpxDb(string fileName, string folder, string aId)
        {
            _id = aId;
            FileName = fileName;
            Folder = folder;
        }
        /// <summary>
        /// Leaves _id unset, so the id is built from these names when it is first read.
        /// </summary>
        public GpxDb(string fileName, string folder)
        {
            FileName = fileName;
            Folder = folder;
        }
        public GpxDb(string version)
        {
            this.Version = version;
        }

        /// <summary>
        /// A GPX file published on a web host, as a row: the id is the file's name, the bytes are
        /// compressed as the table keeps them.
        /// </summary>
        public static async System.Threading.Tasks.Task<GpxDb> Download(string url)
        {
            using (var tClient = new System.Net.Http.HttpClient())
            {
                // Request failures and non-success responses surface as exceptions from
                // GetByteArrayAsync; nothing is caught here.
                var tBytes = await tClient.GetByteArrayAsync(url);
                // Setting _id directly skips the generated form, so the id is the bare file name
                // without a user prefix or tick count.
                return new GpxDb { _id = System.IO.Path.GetFileNameWithoutExtension(url), FileName = System.IO.Path.GetFileName(url), GpxBytes = OMN2Core.Utils.Zlib.ZlibBytes.Compress(tBytes) };
            }
        }
    }
}
