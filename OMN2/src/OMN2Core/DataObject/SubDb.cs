/*
 * Stores SubBytes under a name as a mobile service record, generating its id on first read when
 * none was set.
 */
using System;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using OMN2.Utils;

namespace OMN2Core.DataObject
{
	public class SubDb 
	{
		[JsonProperty(PropertyName = "id")]
		public string Id
		{
			get
			{
				// The generated id uses StaticSettings.UserId, not the UserId property. With
				// either constructor Name stays null, so the middle part is empty, as in 7--
				// followed by the ticks.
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

		[Version]
		[JsonProperty(PropertyName = "version")]
		public string Version { get; set; }

		public string Name { get; set; }

		public int UserId { get; set; }

		public Byte[] SubBytes { get; set; }

		public SubDb()
		{
			
		}

        public SubDb(string version)
        {
            Version = version;
        }
    }
}
