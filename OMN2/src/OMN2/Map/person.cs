/*
 * GPX 1.1 personType: the author's name and e-mail address.
 */
namespace OMN2.Map
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.topografix.com/GPX/1/1")]
    public class person
    {
        public string name { get; set; }

        public email email { get; set; }
    }
}
