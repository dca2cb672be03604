using Foundation;
using ObjCRuntime;

namespace HockeySDK {
	// @interface BITCrashManager : NSObject
	[BaseType (typeof(NSObject))]
	interface BITCrashManager {
		// @property (assign, nonatomic) BOOL autoSubmitCrashReport;
		[Export ("autoSubmitCrashReport")]
		bool AutoSubmitCrashReport { get; set; }
	}
}
