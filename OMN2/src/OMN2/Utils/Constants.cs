/*
 * Named string constants for user-facing messages. Some values are short identifiers and others
 * are full English sentences, and callers receive the value itself, so changing a value changes
 * what is looked up or shown.
 */
using Newtonsoft.Json;

namespace OMN2.Utils
{
	public class Constants
		{
			public const string KEY_INVALID_EMAIL = "InvalidEmail";
			/// <summary>
			/// Unlike most entries, this value is the message text itself.
			/// </summary>
			public const string KEY_FILL_ALL_FIELDS = "All fields are required.";
			public const string KEY_INVALID_EMAIL_PASSWORD_TRY_AGAIN = "InvalidEmailPassTryAgain";
			public const string KEY_WAIT_CONTACTING_MELVATRA_CLOUD = "WaitContactingMelvatraCloud";
			public const string KEY_SIDE_LOAD_RUNNING_ON = "SideLoadRunningOn";
			public const string KEY_SIDE_LOAD_MAPS_FROM = "SideLoadMapsFrom";
			public const string KEY_MAP_NOT_FOUND_LOCALLY_TRY_MAP_SYNC = "MapNotFoundLocallyTryMapSync";
			public const string KEY_PLACE_NAME = "EnterPlaceName";
			public const string KEY_PLACE_STRING = "FindPlaceString";
			public const string KEY_PASSWORDS_NO_MATCH = "Password and confirm password do not match.";
			public const string KEY_CHECK_USER_NAME_PASSWORD = "CheckUserNamePassword";
		}
}
