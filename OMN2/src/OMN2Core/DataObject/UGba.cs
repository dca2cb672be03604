/*
 * Holds a user's GBA bytes for one map type as a mobile service table row, with Id and Version
 * columns mapped.
 */
using System;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;

namespace OMN2Core.DataObject
{
	public class UGba
	{
		[JsonProperty(PropertyName = "id")]
		public string Id { get; set; }
		[Version]
		[JsonProperty(PropertyName = "version")]
		public string Version { get; set; }
		//For updating gadd
		//MapsGBA fields
		public int UserId { get; set; }
		public int MapTypeId { get; set; }
		public byte[] Gba { get; set; }

	}
}
