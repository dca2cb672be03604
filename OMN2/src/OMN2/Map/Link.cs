using System.Xml.Serialization;
using System;
using System.ComponentModel;

namespace OMN2.Map
{
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.topografix.com/GPX/1/1")]
    public class link : INotifyPropertyChanged
    {
        private string textField;
        private string typeField;
        private string hrefField;

        public bool ShouldSerializetext()
        {
            return !string.IsNullOrEmpty(text);
        }
        public bool ShouldSerializetype()
        {
            return !string.IsNullOrEmpty(type);
        }
        public bool ShouldSerializehref()
        {
            return !string.IsNullOrEmpty(href);
        }
        public string text
        {
            get
            {
                return textField;
            }
            set
            {
                textField = value;
            }
        }

        public string type
        {
            get
            {
                return typeField;
            }
            set
            {
                typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "anyURI")]
        public string href
        {
            get
            {
                return this.hrefField;
            }
            set
            {
                this.hrefField = value;
            }
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberNameAttribute()]string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion
}
}
