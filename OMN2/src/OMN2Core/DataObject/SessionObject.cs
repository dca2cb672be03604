/*
 * Records a session's start and finish times, GUID and platform, and round-trips the session
 * through zlib-compressed XML.
 */
using System;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using OMN2.Utils;
using OMN2Core.Utils.Zlib;

namespace OMN2Core.DataObject
{
    public class SessionObject
    {
        public DateTime Started { get; set; }
        public DateTime Finished { get; set; }
        public string GUID { get; set; }

        public SessionObjectPlatform SessionObjectPlatform { get; set; }

        public SessionObject()
        {
            Started = DateTime.UtcNow;
			SessionObjectPlatform = SessionObjectPlatform.NotSet;
        }

        /// <summary>
        /// Returns a new deserialized instance; the instance this is called on is not changed.
        /// </summary>
        public SessionObject Load(byte[] aBytes)
        {
            return SerializationHelper.XmlDeserialize<SessionObject>(ZlibBytes.Unzip(aBytes));
        }

        /// <summary>
        /// GUID and Finished are stamped before serializing, so the saved bytes carry the moment of
        /// saving as the finish time.
        /// </summary>
        public byte[] Save()
        {
            GUID = StaticSettings.GUID;
            Finished = DateTime.UtcNow;
            return ZlibBytes.Zip(SerializationHelper.XmlSerialize(this));
        }
    }
}
