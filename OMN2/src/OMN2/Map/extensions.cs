/*
 * GPX 1.1 extensionsType: the foreign elements of a file, route, track, segment or point. The
 * program keeps its own styles here in one q:style element (namespace http://www.melvatra.com)
 * whose text is "waypoint style$line style"; either side may be empty.
 */
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using OMN2.Models;

namespace OMN2.Map
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.topografix.com/GPX/1/1")]
    public class extensions
    {
        private const string StyleElementName = "q:style";

        [XmlAnyElement]
        public XmlElement[] Any { get; set; }

        public string GetWpStyleExtension()
        {
            return MelvatraStyleXMLHelper.GetWpStyleExtension(StyleText());
        }

        public string GetLineStyleExtension()
        {
            return MelvatraStyleXMLHelper.GetLineStyleExtension(StyleText());
        }

        public void addStyleExtension(string aStyle)
        {
            var element = new XmlDocument().CreateElement("q", "style", "http://www.melvatra.com");
            element.InnerText = aStyle;
            Any = (Any ?? new XmlElement[0]).Concat(new[] { element }).ToArray();
        }

        private string StyleText()
        {
            return Any?.FirstOrDefault(element => element.Name == StyleElementName)?.InnerText;
        }
    }
}
