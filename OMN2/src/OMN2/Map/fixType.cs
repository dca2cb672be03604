namespace OMN2.Map
{
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/0")]
	public enum fixType {
		
		/// <remarks/>
		none,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("2d")]
		Item2d,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("3d")]
		Item3d,
		
		/// <remarks/>
		dgps,
		
		/// <remarks/>
		pps,
	}
}
