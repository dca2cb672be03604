/*
 * Opens a settings window. The controller is created and subscribed to three named notifications
 * only when none exists, so repeated Show calls reuse both the controller and its subscriptions.
 * Close drops the subscriptions, closes the window and discards the controller, so the next Show
 * builds and subscribes a new one.
 */
using System.ComponentModel;
using ObjCRuntime;
using AppKit;
using Foundation;
using CALROREX.Mac;
using OMN2.Services;
using OMN2.Utils;

namespace OMN2.CoreWindows
{
	public class SettingsWindowHelper : ISettingsWindow
	{
		private SettingsWindowController _settingsWindowController;

		#region ISettingsWindow implementation

		public void Show ()
		{
			if (_settingsWindowController == null) {
				_settingsWindowController = new SettingsWindowController ();
				// Subscribing here rather than on every Show registers each handler once per
				// controller.
				NSNotificationCenter.DefaultCenter.AddObserver (_settingsWindowController, new Selector ("MainWindowActiveNotification:"), 
					new Foundation.NSString ("MainWindowActiveNotification"), null);
				NSNotificationCenter.DefaultCenter.AddObserver (_settingsWindowController, new Selector ("ResignAppNotification:"), 
					new Foundation.NSString ("AppResignActiveNotification"), null);
				NSNotificationCenter.DefaultCenter.AddObserver (_settingsWindowController, new Selector ("ActiveAppNotification:"), 
					new Foundation.NSString ("AppBecomeActiveNotification"), null);
			}
			_settingsWindowController.ShowWindow (NSApplication.SharedApplication);
		}

		public void Close ()
		{
			NSNotificationCenter.DefaultCenter.RemoveObserver (_settingsWindowController);
			_settingsWindowController.Close ();
			_settingsWindowController = null;
		}

		public void Refresh ()
		{
			// There is no null check, so this works only between Show and Close, while the
			// controller exists.
			_settingsWindowController.Refresh ();
		}

		public void Window_Closing (object sender, CancelEventArgs e)
		{
		}

		#endregion

		bool ShouldClosingWindow (NSObject sender)
		{
			this.Close ();
			return true;
		}
	}
}
