/*
 * GPX 1.1 emailType: an address split into the part before the @ (id) and the domain.
 */
using System.Xml.Serialization;

namespace OMN2.Map
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.topografix.com/GPX/1/1")]
    public class email
    {
        [XmlAttribute]
        public string id { get; set; }

        [XmlAttribute]
        public string domain { get; set; }
    }
}
