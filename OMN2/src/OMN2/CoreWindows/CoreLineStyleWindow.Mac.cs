/*
 * Wraps the CALROREX.Mac line style window controller behind ISMWindow. The controller is created
 * on the first Show and dropped on Close, so the next Show builds a new one. Each Show clears the
 * controller's notification registrations and then adds three, for main window activation and for
 * the application resigning or becoming active. Refresh and Save forward to the controller and
 * need Show to have run since the last Close.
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
	public class SMLineWindowHelper : ISMWindow
	{
		private CALROREX.Mac.LineStyleWindowController _LineStyleWindowController;

		public SMLineWindowHelper ()
		{

		}

		public void Show()
		{
			if(_LineStyleWindowController == null)
			{
				_LineStyleWindowController = new CALROREX.Mac.LineStyleWindowController ();
			}

			// Clearing first means repeated Show calls leave exactly three registrations instead
			// of stacking duplicates that would deliver each notification more than once.
			NSNotificationCenter.DefaultCenter.RemoveObserver (_LineStyleWindowController);
			NSNotificationCenter.DefaultCenter.AddObserver (_LineStyleWindowController, new Selector ("MainWindowActiveNotification:"), (NSString)"MainWindowActiveNotification", null);
			NSNotificationCenter.DefaultCenter.AddObserver (_LineStyleWindowController, new Selector ("ResignAppNotification:"), (NSString)"AppResignActiveNotification", null);
			NSNotificationCenter.DefaultCenter.AddObserver (_LineStyleWindowController, new Selector ("ActiveAppNotification:"), (NSString)"AppBecomeActiveNotification", null);	

			this._LineStyleWindowController.ShowWindow(NSApplication.SharedApplication); 
		}

		public void Close()
		{
			NSNotificationCenter.DefaultCenter.RemoveObserver (_LineStyleWindowController);
			this._LineStyleWindowController.Close();
			this._LineStyleWindowController = null;
		}

		public void Refresh()
		{
			this._LineStyleWindowController.Refresh();
		}

		public void Window_Closing(object sender, CancelEventArgs e)
		{
		}

		public void Sync()
		{

		}

		public Task Save()
		{
			return _LineStyleWindowController.Save ();
		}
	}
}
