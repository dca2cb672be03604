using Foundation;
using ObjCRuntime;

namespace HockeySDK {
	// @interface BITHockeyManager : NSObject
	[BaseType (typeof(NSObject))]
	interface BITHockeyManager {
		
		// @property (readonly, nonatomic, strong) BITCrashManager * _Nullable crashManager;
		[NullAllowed, Export ("crashManager", ArgumentSemantic.Strong)]
		BITCrashManager CrashManager { get; }
		
		// -(void)configureWithIdentifier:(NSString * _Nonnull)identifier;
		[Export ("configureWithIdentifier:")]
		void Configure (string identifier);
		
		// -(void)configureWithIdentifier:(NSString * _Nonnull)identifier delegate:(id /* <BITHockeyManagerDelegate> */ _Nullable)delegate;
		[Export ("configureWithIdentifier:delegate:")]
		void Configure (string identifier, [NullAllowed] NSObject aDelegate);
		
		// -(void)startManager;
		[Export ("startManager")]
		void StartManager ();
		
		// +(BITHockeyManager * _Nonnull)sharedHockeyManager;
		[Static]
		[Export ("sharedHockeyManager")]
		BITHockeyManager SharedHockeyManager { get; }
	}
}
