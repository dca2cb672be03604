/*
 * Shows a find-place window whose controller sits in a static field, so all instances of this
 * helper share one controller created on the first Show. Show subscribes the controller to three
 * named notifications before showing the window. Close only drops those subscriptions and does not
 * close the window itself.
 */
using System.ComponentModel;
using AppKit;
using Foundation;
using ObjCRuntime;
using OMN2.Services;
using OMN2.Utils;
using CALROREX.Mac;

namespace OMN2.CoreWindows
{
    public class FindWindowHelper : IFindWindow
    {
        /// <summary>
        /// Static, so it outlives any single helper and every instance reuses it.
        /// </summary>
        static FindPlaceWindowController _findWindowController;
        public void Show()
        {
            if (_findWindowController == null)
            {
                _findWindowController = new FindPlaceWindowController();
            }
            // Removes the earlier subscriptions so that showing the window again does not register
            // each handler twice.
            Close();
            NSNotificationCenter.DefaultCenter.AddObserver(_findWindowController, new Selector("MainWindowActiveNotification:"),
                new Foundation.NSString("MainWindowActiveNotification"), null);
            NSNotificationCenter.DefaultCenter.AddObserver(_findWindowController, new Selector("ResignAppNotification:"),
                new Foundation.NSString("AppResignActiveNotification"), null);
            NSNotificationCenter.DefaultCenter.AddObserver(_findWindowController, new Selector("ActiveAppNotification:"),
                new Foundation.NSString("AppBecomeActiveNotification"), null);
            _findWindowController.ShowWindow(NSApplication.SharedApplication);
        }

        public void Refresh()
        {
            // Skipped until Show has created the controller.
            if (_findWindowController != null)
            {
                _findWindowController.Refresh();
            }
        }

        public void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        public void Close()
        {
            NSNotificationCenter.DefaultCenter.RemoveObserver(_findWindowController,
                "MainWindowActiveNotification", null);
            NSNotificationCenter.DefaultCenter.RemoveObserver(_findWindowController,
                "AppResignActiveNotification", null);
            NSNotificationCenter.DefaultCenter.RemoveObserver(_findWindowController,
                "AppBecomeActiveNotification", null);
        }

        /// <summary>
        /// Drops the subscriptions and returns true to let the window close.
        /// </summary>
        public bool Should_Closing_Window(NSObject sender)
        {
            this.Close();
            return true;
        }
    }
}
