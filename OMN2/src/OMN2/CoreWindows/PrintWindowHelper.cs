/*
 * Opens a print window whose controller is created on Show and discarded on Close, so each
 * reopening starts with a fresh controller, and Instantiated reports whether one is live. Show
 * resubscribes the controller to three named notifications. Closing sets StaticData.ForceRepaint
 * so that the next draw repaints. PrintBoxes reads the boxes from the live controller.
 */
using System;
using System.Collections.Generic;
using ObjCRuntime;
using AppKit;
using Foundation;
using OMN2.Services;
using OMN2.Utils;
using OMN2.Grids;
using CALROREX.Mac;

namespace OMN2.CoreWindows
{
	public class PrintWindowHelper : IPrintWindow
	{
		private PrintWindowController _printWindowController;

		private IntPtr _modalSessionId;

		public void Show ()
		{
			if (_printWindowController == null) {
				_printWindowController = new PrintWindowController ();
			}
			// Removing the three named observations before adding them keeps a repeated Show from
			// subscribing twice.
			NSNotificationCenter.DefaultCenter.RemoveObserver (_printWindowController, "MainWindowActiveNotification", null);
			NSNotificationCenter.DefaultCenter.RemoveObserver (_printWindowController, "AppResignActiveNotification", null);
			NSNotificationCenter.DefaultCenter.RemoveObserver (_printWindowController, "AppBecomeActiveNotification", null);
			NSNotificationCenter.DefaultCenter.AddObserver (_printWindowController, new Selector ("MainWindowActiveNotification:"), 
				new Foundation.NSString ("MainWindowActiveNotification"), null);
			NSNotificationCenter.DefaultCenter.AddObserver (_printWindowController, new Selector ("ResignAppNotification:"), 
				new Foundation.NSString ("AppResignActiveNotification"), null);
			NSNotificationCenter.DefaultCenter.AddObserver (_printWindowController, new Selector ("ActiveAppNotification:"), 
				new Foundation.NSString ("AppBecomeActiveNotification"), null);

			_printWindowController.ShowWindow (NSApplication.SharedApplication);
		}

		public void Window_Closing (object sender, System.ComponentModel.CancelEventArgs eventArgs)
		{
            // Close sets this too, so a repaint is requested whichever path closes the window.
            StaticData.ForceRepaint = true;
		}

		public List<PixelRect> PrintBoxes()
		{
			// There is no null check, so call this only while the window is open, since Close sets
			// the controller to null.
			return _printWindowController.PrintBoxes();
		}

		public void Close ()
		{
			NSNotificationCenter.DefaultCenter.RemoveObserver (_printWindowController);
			_printWindowController.Close ();
            StaticData.ForceRepaint = true;
			_printWindowController = null;
		}

		public void Refresh ()
		{
			if (_printWindowController != null) {
				_printWindowController.Refresh ();
			}
		}

		public bool Instantiated ()
		{
			return _printWindowController != null;
		}
		
		public bool Should_Closing_Window (NSObject sender)
		{
			this.Close ();
			return true;
		}
	}
}
