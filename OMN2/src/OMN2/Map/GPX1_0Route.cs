/*
 * GPX 1.0 rte: a route of a 1.0 file with its route points.
 */
using System.Xml;
using System.Xml.Serialization;

namespace OMN2.Map
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.topografix.com/GPX/1/0")]
    public class GPX1_0Route
    {
        public string name { get; set; }

        public string cmt { get; set; }

        public string desc { get; set; }

        public string src { get; set; }

        [XmlElement(DataType = "anyURI")]
        public string url { get; set; }

        public string urlname { get; set; }

        [XmlElement(DataType = "nonNegativeInteger")]
        public string number { get; set; }

        [XmlAnyElement]
        public XmlElement[] Any { get; set; }

        [XmlElement("rtept")]
        public GPX1_0Waypoint[] rtept { get; set; }
    }
}
