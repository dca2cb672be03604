/*
 * Looks up user-facing text by key from one lazily created instance, whose table Load fills once.
 */
using System.Collections.Generic;

namespace OMN2.Services

{
	public class MessagesService
    {        
		private static MessagesService _instance;
		
		public static MessagesService GetInstance()
		{
			if (_instance != null) {
				return _instance;
			}
			_instance = new MessagesService ();
			// Load uses Dictionary.Add, so a second call on the same instance throws on the first
			// duplicate key.
			_instance.Load ();
			return _instance;
		}

		public virtual void Load()
		{
			_stringResource.Add("InvalidEmail", "Invalid Email.");
			_stringResource.Add("FillAllFields", "All fields are required.");
			_stringResource.Add("InvalidEmailPassTryAgain", "Invalid Email or Password. Please try again.");
			_stringResource.Add ("WaitContactingMelvatraCloud", "Please wait while contacting Melvatra Cloud.");
            _stringResource.Add("SideLoadRunningOn", "Running On");
            _stringResource.Add("SideLoadMapsFrom", "SideLoadMapsFrom");
            _stringResource.Add("MapNotFoundLocallyTryMapSync", "MapNotFoundLocallyTryMapSync");
			_stringResource.Add ("EnterPlaceName","Find Place");
			_stringResource.Add ("FindPlaceString","Please enter a place name to search for.");
		}

		public virtual string GetMessage(string key)
		{
			string value =string.Empty;
			_stringResource.TryGetValue(key, out value);
			 // A missing or empty entry falls back to the key itself, so GetMessage("Unknown")
			 // returns Unknown.
			 if (string.IsNullOrEmpty(value)){
				return key;
			}
			return value;
		}

		private readonly Dictionary<string, string> _stringResource = new Dictionary<string, string>();
	}
}
