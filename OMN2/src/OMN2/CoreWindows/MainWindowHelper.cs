/*
 * Shows the application's shared main window controller, makes its window the main window and
 * records that window on the app delegate. Close clears that record without closing the window.
 * Center, RootWindow and the zoom query read through the controller, so they need a prior Show;
 * RootWindow is null before it.
 */
using System;
using AppKit;
using Foundation;
using OMN2.CoreWindows;
using OMN2.Grids;
using OMN2.Services;
using CALROREX.Mac;

namespace OMN2.CoreWindows
{
	public class MainWindowHelper : IMainWindow
	{
		private MainWindowController mainWindowController;

		public void Show ()
		{
			if (mainWindowController == null) {
				mainWindowController = MainWindowController.SharedController;
			}
			mainWindowController.ShowWindow (NSApplication.SharedApplication);
            mainWindowController.Window.MakeMainWindow();
            ((AppDelegate)NSApplication.SharedApplication.Delegate).MainWindow = mainWindowController.Window;
        }

		public MainWindowController RootWindow
		{
			get
			{
				return mainWindowController;
			}
		}

        public PixelPoint Center
        {
			get{
				return mainWindowController.Center;
			} 
			set{
				mainWindowController.Center = value;
			} 
        }

		public int GetMapTypeZoomID(){
			return mainWindowController.GetMapTypeZoomID ();
		}

		public void Close(){
			((AppDelegate)NSApplication.SharedApplication.Delegate).MainWindow = null;
		}
	}
}
