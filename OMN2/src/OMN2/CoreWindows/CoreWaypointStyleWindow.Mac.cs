/*
 * Wraps the CALROREX.Mac waypoint style window controller behind ISMWindow. The helper creates the
 * controller on the first Show and sets it to null on Close, so the next Show starts from a new
 * controller. Each Show removes the controller's existing notification registrations and adds
 * three before showing the window. Refresh and Save forward to the controller, so a live
 * controller must exist when they are called.
 */
using System.Threading.Tasks;
using CALROREX.Mac;
using Foundation;
using AppKit;
using ObjCRuntime;
using System.ComponentModel;
using OMN2.Utils;

namespace OMN2.CoreWindows
{
	public class SMWpWindowHelper : ISMWindow
	{
		private CALROREX.Mac.WaypointStyleWindowController _WaypointStyleWindowController; 

		public SMWpWindowHelper ()
		{

		}

		public void Show()
		{
			if(_WaypointStyleWindowController == null)
			{
				_WaypointStyleWindowController = new CALROREX.Mac.WaypointStyleWindowController (); 
			}

			// Removing first keeps the count at three registrations however often Show runs;
			// otherwise each notification would reach the controller once per Show.
			NSNotificationCenter.DefaultCenter.RemoveObserver (_WaypointStyleWindowController);
			NSNotificationCenter.DefaultCenter.AddObserver (_WaypointStyleWindowController, new Selector ("MainWindowActiveNotification:"), (NSString)"MainWindowActiveNotification", null);
			NSNotificationCenter.DefaultCenter.AddObserver (_WaypointStyleWindowController, new Selector ("ResignAppNotification:"), (NSString)"AppResignActiveNotification", null);
			NSNotificationCenter.DefaultCenter.AddObserver (_WaypointStyleWindowController, new Selector ("ActiveAppNotification:"), (NSString)"AppBecomeActiveNotification", null);	
			this._WaypointStyleWindowController.ShowWindow(NSApplication.SharedApplication); 
		}

		public void Close()
		{
			NSNotificationCenter.DefaultCenter.RemoveObserver (_WaypointStyleWindowController);
			this._WaypointStyleWindowController.Close();
			// Observers are removed before the reference is dropped, so the notification center no
			// longer targets the closed controller.
			this._WaypointStyleWindowController = null;
		}

		public void Refresh()
		{
			this._WaypointStyleWindowController.Refresh();
		}

		public void Window_Closing(object sender, CancelEventArgs e)
		{
		}

		public void Sync()
		{

		}

		public Task Save()
		{
			return _WaypointStyleWindowController.Save ();
		}
	}
}
