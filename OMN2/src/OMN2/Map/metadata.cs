/*
 * GPX 1.1 metadataType: the file's name, description, author, links, time, keywords and bounds,
 * in the schema's element order.
 */
using System;
using System.Xml.Serialization;
using OMN2Core.Utils;

namespace OMN2.Map
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.topografix.com/GPX/1/1")]
    public class metadata
    {
        public string name { get; set; }

        public string desc { get; set; }

        public person author { get; set; }

        [XmlElement("link")]
        public DirtyCollection<link> link { get; set; }

        public DateTime time { get; set; }

        [XmlIgnore]
        public bool timeSpecified { get; set; }

        public string keywords { get; set; }

        public bounds bounds { get; set; }
    }
}
