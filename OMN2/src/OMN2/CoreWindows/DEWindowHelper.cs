/*
 * Shows and closes a window through one controller, which the helper creates on first use and
 * keeps after closing for the next Show. Each Show subscribes the controller to three named
 * notifications before showing it. Close saves the visible columns and drops those subscriptions,
 * so the controller hears the notifications only while shown. Refresh and RefreshColumns pass
 * straight to the controller and need a prior Show.
 */
using System;
using System.ComponentModel;
using AppKit;
using Foundation;
using CALROREX.Mac;
using ObjCRuntime;
using OMN2.Services;

namespace OMN2.CoreWindows
{
	public class DEWindowHelper : IDEWindow
	{
		private DEWindowController _DEWindowController;

		private IntPtr _modalSessionId;

		public void Show ()
		{
			if (_DEWindowController == null) {
				_DEWindowController = new DEWindowController ();
			}
			// Dropping every observation first keeps repeated Show calls from registering the same
			// handlers twice.
			NSNotificationCenter.DefaultCenter.RemoveObserver (_DEWindowController);
			NSNotificationCenter.DefaultCenter.AddObserver (_DEWindowController, new Selector ("ResignAppNotification:"), 
				new Foundation.NSString ("AppResignActiveNotification"), null);
			NSNotificationCenter.DefaultCenter.AddObserver (_DEWindowController, new Selector ("ActiveAppNotification:"), 
				new Foundation.NSString ("AppBecomeActiveNotification"), null);
			NSNotificationCenter.DefaultCenter.AddObserver (_DEWindowController, new Selector ("MainWindowActiveNotification:"), 
				new Foundation.NSString ("MainWindowActiveNotification"), null);
			_DEWindowController.ShowWindow (NSApplication.SharedApplication);
		}

		public void Close ()
		{
			_DEWindowController.SaveVisibleColumns ();
			NSNotificationCenter.DefaultCenter.RemoveObserver (_DEWindowController);
			_DEWindowController.Close ();
		}

		public void Refresh ()
		{
			_DEWindowController.Refresh ();
		}

		public void RefreshColumns ()
		{
			_DEWindowController.RefreshColumns ();
		}

		public void Window_Closing (object sender, CancelEventArgs e)
		{
		}

		public bool Should_Closing_Window (NSObject sender)
		{
			this.Close ();
			return true;
		}
	}
}
