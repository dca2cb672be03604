/*
 * Holds GBS bytes for one of a user's maps, keyed by map id and map type zoom rather than by map
 * type, as a mobile service row with concurrency version.
 */
using System;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;

namespace OMN2Core.DataObject
{
        public class UMapGbs
        {
                [JsonProperty(PropertyName = "id")]
                public string Id { get; set; }
                [Version]
                [JsonProperty(PropertyName = "version")]
                public string Version { get; set; }
                //MapsGBS fields
                public int UserId { get; set; }
                public int MapId { get; set; }
                public int MapTypeZoomId { get; set; }
                public byte[] Gbs { get; set; }

        }
}
