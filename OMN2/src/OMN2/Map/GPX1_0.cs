namespace OMN2.Map
{
    using System.Xml.Serialization;
    using OMN2.Utils;
    using System;
    using System.IO;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.topografix.com/GPX/1/0")]
    [XmlRootAttribute("gpx", Namespace="http://www.topografix.com/GPX/1/0", IsNullable=false)]
	public class GPX1_0 {
        
        private string nameField;
        
        private string descField;
        
        private string authorField;
        
        private string emailField;
        
        private string urlField;
        
        private string urlnameField;
        
        private System.DateTime timeField;
        private bool timeFieldSpecified;
        
        private string keywordsField;
        
        private boundsType boundsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("wpt")]
        public GPX1_0Waypoint[] wpt {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("rte")]
        public GPX1_0Route[] rte {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("trk")]
        public GPX1_0Track[] trk {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any {
            get;
            set;
        }
		public bool ShouldSerializeemail() {
			return !string.IsNullOrEmpty(email);
		}
		
		public bool ShouldSerializeurl() {
			return !string.IsNullOrEmpty(url);
		}
		
		public bool ShouldSerializeurlname() {
			return !string.IsNullOrEmpty(urlname);
		}
		
		public bool ShouldSerializename() {
			return !string.IsNullOrEmpty(name);
		}

		public bool ShouldSerializedesc() {
			return !string.IsNullOrEmpty(desc);
		}
		
		
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string version {
			get {
				return this.versionField;
			}
			set {
				this.versionField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string creator {
			get {
				return this.creatorField;
			}
			set {
				this.creatorField = value;
			}
		}
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool timeSpecified {
			get {
				return this.timeFieldSpecified;
			}
			set {
				this.timeFieldSpecified = value;
			}
		}
		private string versionField;
		
		private string creatorField;

		/// <remarks/>
		public string name {
			get {
				return this.nameField;
			}
			set {
				this.nameField = value;
			}
		}
		
		/// <remarks/>
		public string desc {
			get {
				return this.descField;
			}
			set {
				this.descField = value;
			}
		}
		
		/// <remarks/>
		public string author {
			get {
				return this.authorField;
			}
			set {
				this.authorField = value;
			}
		}
		
		/// <remarks/>
		public string email {
			get {
				return this.emailField;
			}
			set {
				this.emailField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
		public string url {
			get {
				return this.urlField;
			}
			set {
				this.urlField = value;
			}
		}
		
		/// <remarks/>
		public string urlname {
			get {
				return this.urlnameField;
			}
			set {
				this.urlnameField = value;
			}
		}
		
		/// <remarks/>
		public System.DateTime time {
			get {
				return this.timeField;
			}
			set {
				this.timeField = value;
			}
		}

		/// <remarks/>
		public string keywords {
			get {
				return this.keywordsField;
			}
			set {
				this.keywordsField = value;
			}
		}


		/// <remarks/>
		public boundsType bounds {
			get {
				return this.boundsField;
			}
			set {
				this.boundsField = value;
			}
		}

        public GPX1_0() {
            this.versionField = "1.0";
        }


        public static  bool Save(string filePath, GPX1_0 serializingObject)
        {
            var result = SerializationHelper.XmlSerialize<GPX1_0>(serializingObject);
            
            File.WriteAllText(filePath, result);

            return true;
        }

        public static GPX1_0 Load(string fileName)
        {
            var result = SerializationHelper.XmlDeserialize<GPX1_0>(File.ReadAllText(fileName));
            return result;
        }
	}
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/0")]
    public class boundsType {
        
        private decimal minlatField;
        
        private decimal minlonField;
        
        private decimal maxlatField;
        
        private decimal maxlonField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal minlat {
            get {
                return this.minlatField;
            }
            set {
                this.minlatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal minlon {
            get {
                return this.minlonField;
            }
            set {
                this.minlonField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal maxlat {
            get {
                return this.maxlatField;
            }
            set {
                this.maxlatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal maxlon {
            get {
                return this.maxlonField;
            }
            set {
                this.maxlonField = value;
            }
        }
    }
}
