/*
 * Binds an Objective-C protocol with one optional method, which returns a nullable log string for
 * a given BITCrashManager.
 */
using Foundation;
using ObjCRuntime;

namespace HockeySDK {
	/// <summary>
	/// Protocol with Model gives managed code a base class whose method can be overridden, and null
	/// is an allowed return value.
	/// </summary>
	[Protocol, Model]
	[BaseType (typeof(NSObject))]
	interface UIAccelerometerDelegate {
		// @optional -(NSString * _Nullable)applicationLogForCrashManager:(BITCrashManager * _Nonnull)crashManager;
		[NullAllowed, Export ("applicationLogForCrashManager:")]
		NSString ApplicationLog (BITCrashManager crashManager);
	}
}
