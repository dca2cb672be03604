/*
 * Reads an optional Web.config next to the running assembly into an XML document, once, through a
 * lazily created single instance. GetSettings returns the value of an appSettings key
 * (<add key="..." value="..."/>), or null; MobileServiceUrl is the service address, ConnectivityUrl the
 * address the connectivity probe opens and FunctionsUrl the host of the reset functions.
 */
using System.Xml;
using System.Reflection;
using System.IO;

namespace OMN2.Services
{
	public class WebSettings
	{
		private static WebSettings _Instance;
		private const string webSettingsFileName = "Web.config";
		private XmlDataDocument xmldoc;

		public static string WebSettingsFileName
		{
			get
			{
				return webSettingsFileName;
			}
		}

		private WebSettings ()
		{       
            string path = System.IO.Path.Combine (System.IO.Path.GetDirectoryName (System.Reflection.Assembly.GetExecutingAssembly ().Location), webSettingsFileName);
            // A missing file is not an error; xmldoc stays null.
            if (System.IO.File.Exists (path)) {
                Load (path);
            }
		}
			
		public static WebSettings Instance 
		{
			get
			{ 
				if (_Instance == null) {
					_Instance = new WebSettings ();                
				} 
				return _Instance; 
			}
		}
			
		public string GetSettings (string key)
		{
			return (xmldoc?.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']") as XmlElement)?.GetAttribute("value");
		}

        public void Load(string path)
        {
            this.xmldoc = new XmlDataDocument ();
            // With no resolver set, external DTDs or entities that the file refers to are not
            // fetched during loading.
            this.xmldoc.XmlResolver = null;
            // The stream is opened read-only and is closed once Load has read it.
            using (FileStream fs = new FileStream (path, FileMode.Open, FileAccess.Read)) {
                this.xmldoc.Load (fs);
            }
        }

	}
}
