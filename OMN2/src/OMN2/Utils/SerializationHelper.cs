/*
 * XML text of an object and back, through XmlSerializer. The text declares utf-8, the encoding
 * the callers store it in (files and zlib bytes).
 */
using System.IO;
using System.Xml.Serialization;

namespace OMN2.Utils
{
    public static class SerializationHelper
    {
        public static string XmlSerialize<T>(T aObject)
        {
            using (var tWriter = new Utf8StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(tWriter, aObject);
                return tWriter.ToString();
            }
        }

        public static T XmlDeserialize<T>(string aXml)
        {
            using (var tReader = new StringReader(aXml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(tReader);
        }
    }
}
