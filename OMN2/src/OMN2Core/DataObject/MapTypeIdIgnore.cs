/*
 * Row type for a Mobile Services table that holds one map type id per row, plus id and version
 * columns.
 */
namespace OMN2Core.DataObject
{
    using System;
    using Microsoft.WindowsAzure.MobileServices;
    using Newtonsoft.Json;

    public class MapTypeIdIgnore
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Version]
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
        public int MapTypeId { get; set; }
    }
}
