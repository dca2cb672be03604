// Stand-in for the HockeyApp SDK binding's generated classes (a crash-reporting service): the program configures
// and starts the shared manager; nothing is collected or sent.
using Foundation;

namespace HockeySDK
{
    public class BITCrashManager : NSObject
    {
        public bool AutoSubmitCrashReport { get; set; }
    }

    public class BITHockeyManager : NSObject
    {
        public static BITHockeyManager SharedHockeyManager { get; } = new BITHockeyManager();

        public BITCrashManager CrashManager { get; } = new BITCrashManager();

        public void Configure(string identifier, NSObject aDelegate) { }

        public void StartManager() { }
    }
}
