/*
 * Row type for a Mobile Services table that holds a cartographer's name, licence text and logo
 * image bytes, plus id and version columns.
 */
namespace OMN2Core.DataObject
{
    using System;
    using Microsoft.WindowsAzure.MobileServices;
    using Newtonsoft.Json;

    public class CartographerDb
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Version]
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
        public string Name { get; set; }
        public string LicenseText { get; set; }
        public byte[] Logo { get; set; }
    }
}
