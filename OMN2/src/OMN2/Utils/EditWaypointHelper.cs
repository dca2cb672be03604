/*
 * Shows the waypoint editing window and keeps its controller subscribed to three app-wide
 * notifications. Show creates the controller on first use and reuses that instance afterwards.
 * Before adding observers, Show calls Close, so repeated Show calls leave one registration per
 * notification. Close only unregisters those notifications and leaves the window itself alone.
 */
using AppKit;
using Foundation;
using OMN2.CoreWindows;
using CALROREX.Mac;
using ObjCRuntime;
using System.ComponentModel;

namespace OMN2.Utils
{
    public class EditWaypointHelper : IEditWaypoint
    {
        /// <summary>
        /// Created lazily by Show and kept afterwards, so later Show calls reopen the same
        /// controller.
        /// </summary>
        private EditWaypointWindowController _editWaypointWindowController;

        public void Close()
        {
            //no longer Main window
            NSNotificationCenter.DefaultCenter.RemoveObserver(_editWaypointWindowController,
                "MainWindowActiveNotification", null);
            //now background
            NSNotificationCenter.DefaultCenter.RemoveObserver(_editWaypointWindowController,
                "AppResignActiveNotification", null);
            //app active again
            NSNotificationCenter.DefaultCenter.RemoveObserver(_editWaypointWindowController,
                "AppBecomeActiveNotification", null);
        }

        public void Refresh()
        {
        }

        public void Show()
        {
            if (_editWaypointWindowController == null)
            {
                _editWaypointWindowController = new EditWaypointWindowController();
            }

            // Removing earlier registrations first stops a second Show from making the controller
            // receive each notification twice.
            Close();

            // Each selector names a controller method that the notification center calls with the
            // notification as its single argument.
            NSNotificationCenter.DefaultCenter.AddObserver(_editWaypointWindowController,
                new Selector("ResignAppNotification:"),
                new NSString("AppResignActiveNotification"), null);
            NSNotificationCenter.DefaultCenter.AddObserver(_editWaypointWindowController,
                new Selector("ActiveAppNotification:"), new NSString("AppBecomeActiveNotification"), null);
            NSNotificationCenter.DefaultCenter.AddObserver(_editWaypointWindowController,
                new Selector("MainWindowActiveNotification:"),
                new NSString("MainWindowActiveNotification"), null);

            _editWaypointWindowController.ShowWindow(NSApplication.SharedApplication);
        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {
        }
    }
}
