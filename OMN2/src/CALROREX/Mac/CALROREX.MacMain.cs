/*
 * macOS entry point that initializes AppKit, then runs the application's main loop.
 */
using AppKit;
using Foundation;

namespace CALROREX.Mac {
	class MainClass {
		static void Main (string [] args)
		{
			NSApplication.Init ();
			NSApplication.Main (args);
		}

	}
}
