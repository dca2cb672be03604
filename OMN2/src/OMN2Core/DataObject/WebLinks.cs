/*
 * Holds a single URL as a mobile service table row with mapped Id and Version columns.
 */
using System;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using OMN2.Map;

namespace OMN2Core.DataObject
{
    public class WebLinks
    {
		[JsonProperty(PropertyName = "id")]
		public string Id { get; set; }
		[Version]
		[JsonProperty(PropertyName = "version")]
		public string Version { get; set; }

		public string Url { get; set; }
    }
}
