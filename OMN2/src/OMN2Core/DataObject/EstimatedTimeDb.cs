/*
 * Row type for a named record of speed, ascent and descent values. Its id is created on first read
 * unless a constructor or the setter has already supplied one.
 */
namespace OMN2Core.DataObject
{
    using Microsoft.WindowsAzure.MobileServices;
    using Newtonsoft.Json;
    using OMN2.Utils;
    using CALROREX.Azure;
    using System;

    public class EstimatedTimeDb
    {
        private string _id;

        [JsonProperty(PropertyName = "id")]
        public string Id
        {
            get
            {
                // The generated id is stored through the setter, so later reads return the same
                // value. For example, user 7 with name "Walk" gives "7-walk-" followed by the
                // current UTC tick count, all lowercased.
                if (String.IsNullOrEmpty(_id))
                    Id = String.Format("{0}-{1}-{2}", StaticSettings.UserId, Name, DateTime.UtcNow.Ticks).ToLower();
                return _id;
            }

            set { _id = value; }
        }

        public int UserId { get; set; }

        public string Name { get; set; }

        public double Speed { get; set; }

        public double Ascent { get; set; }

        public double Descent { get; set; }

        [Version]
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        public EstimatedTimeDb()
        {
        }
        public EstimatedTimeDb(string aName, string aId)
        {
            _id = aId;
            Name = aName;
        }
        public EstimatedTimeDb(string version)
        {
            this.Version = version;
        }
    }
}
