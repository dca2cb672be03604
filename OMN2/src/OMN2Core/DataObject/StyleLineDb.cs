/*
 * Stores a named line style's bytes as a mobile service record, with an id that is generated on
 * first read when none was supplied.
 */
using System;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using OMN2.Utils;

namespace OMN2Core.DataObject
{
    public class StyleLineDb
    {
        [JsonProperty(PropertyName = "id")]
        public string Id
        {
            get
            {
                // When the id is empty, it becomes StaticSettings.UserId, Name and the UTC ticks
                // joined by hyphens and lower-cased, and it is kept for later reads.
                if (string.IsNullOrEmpty(_id))
                {
                    //Record Id = UserId + SubName created on time by UTC
                    Id = string.Format("{0}-{1}-{2}", StaticSettings.UserId, Name, DateTime.UtcNow.Ticks).ToLower();
                }
                return _id;
            }
            set { _id = value; }
        }

        private string _id;
        
        public int UserId { get; set; }

        public string Name { get; set; }

        public Byte[] StyleLineBytes { get; set; }

        [Version]
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        public StyleLineDb()
		{
			
		}

        /// <summary>
        /// Writes the backing field directly, so a null or empty aId still produces a generated id,
        /// built from aName, on first read.
        /// </summary>
        public StyleLineDb(string aName, string aId)
        {
            _id = aId;
			Name = aName;
        }

        public StyleLineDb(string version)
        {
            Version = version;
        }
    }
}
