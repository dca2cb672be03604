/*
 * Holds one row of the map type zoom table from the mobile service. Id and Version map to the id
 * and version columns, and Version carries the concurrency version; the lower-case properties keep
 * their own names in JSON.
 */
using System;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;

namespace OMN2Core.DataObject
{
	public class MapTypesDb
	{
		[JsonProperty(PropertyName = "id")]
		public string Id { get; set; }
		[Version]
		[JsonProperty(PropertyName = "version")]
		public string Version { get; set; }

		//MapTypeZooms fields
		public int mapTypeID { get; set; }
		public string name { get; set; }

		public float scale { get; set; }

		public int tileFormat { get; set; }

		public int mapDatum { get; set; }

		public string shortName { get; set; }

		public int countryID { get; set; }

		public float zoom { get; set; }

		public int tileSide { get; set; }

		public float cmPerPixel { get; set; }

		public int pkgSize { get; set; }

		public float cmTileSide { get; set; }

		public int cartographer { get; set; }
	}
}
