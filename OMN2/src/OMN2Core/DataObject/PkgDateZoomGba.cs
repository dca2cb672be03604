/*
 * Holds GBA package bytes for one map type zoom and date, keyed by MapTypeZoomId rather than by a
 * map type id.
 */
using System;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;

namespace OMN2Core.DataObject
{
	public class PkgDateZoomGba
	{
		[JsonProperty(PropertyName = "id")]
		public string Id { get; set; }
		[Version]
		[JsonProperty(PropertyName = "version")]
		public string Version { get; set; }
		//MapsDateGbTime fields
		public int MapTypeZoomId { get; set; }
		public DateTime Date { get; set; }
		public byte[] Gba { get; set; }



	}
}
