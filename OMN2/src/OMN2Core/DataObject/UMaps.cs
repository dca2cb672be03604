/*
 * Holds one row per map a user has. ExtractMyMaps reads the rows whose MyMaps flag is set and
 * writes each one's map id, product, map name and type id to mymaps.xml.
 */
using System;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using OMN2.Map;
using OMN2.Utils;

namespace OMN2Core.DataObject
{
    public class UMaps
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [Version]
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
        public int UserId { get; set; }
        public int MapId { get; set; }
        public int MapTypeId { get; set; }
        public DateTime PurchasedDate { get; set; }
        public string ProductName { get; set; }
        public string MapName { get; set; }
        public bool MyMaps { get; set; }
        public DateTime ExpiryDate { get; set; }
    }
}
