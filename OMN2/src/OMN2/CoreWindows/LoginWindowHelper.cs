/*
 * Runs a login window modally: Show blocks in the modal loop until Close stops it, and closing the
 * window any other way quits the application.
 */
using System.Threading.Tasks;
using AppKit;
using Foundation;
using OMN2.CoreWindows;
using OMN2.Services;
using CALROREX.Mac;

namespace OMN2.CoreWindows
{
	public class LoginWindowHelper : ILoginWindow
	{
		private LoginWindowController loginWindowController;

		public LoginWindowHelper ()
		{
			loginWindowController = new LoginWindowController ();
		}

		public async Task Show ()
		{
			// Blocks until StopModal is called, so the returned task is already complete when it
			// comes back.
			NSApplication.SharedApplication.RunModalForWindow (loginWindowController.Window);
		}

		public void Window_Closing (object sender, System.ComponentModel.CancelEventArgs e)
		{
            NSApplication.SharedApplication.Terminate (null);
           
		}

		public void Close ()
		{
			NSApplication.SharedApplication.StopModal ();
			loginWindowController.Close ();
		}
	}
}
