/*
 * Row type for a Mobile Services table listing gazetteer entries: a match string, a URL and the
 * Size and Compressed integers, plus id and version columns.
 */
namespace OMN2Core.DataObject
{
    using System;
    using Microsoft.WindowsAzure.MobileServices;
    using Newtonsoft.Json;

    public class GazetteerDb
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Version]
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
        public string Match { get; set; }
        public string Url { get; set; }
        public int Size { get; set; }
        public int Compressed { get; set; }
    }
}
