/*
 * GPX 1.0 trkseg: one unbroken run of track points.
 */
using System.Xml.Serialization;

namespace OMN2.Map
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.topografix.com/GPX/1/0")]
    public class GPX1_0TrackSegment
    {
        [XmlElement("trkpt")]
        public GPX1_0Waypoint[] trkpt { get; set; }
    }
}
