/*
 * GPX 1.1 boundsType: the file's extent in degrees (the 1.0 file's is boundsType).
 */
using System.Xml.Serialization;

namespace OMN2.Map
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.topografix.com/GPX/1/1")]
    public class bounds
    {
        [XmlAttribute]
        public decimal minlat { get; set; }

        [XmlAttribute]
        public decimal minlon { get; set; }

        [XmlAttribute]
        public decimal maxlat { get; set; }

        [XmlAttribute]
        public decimal maxlon { get; set; }
    }
}
