/*
 * Shows the shared MyMaps window controller and subscribes it to three app-wide notifications
 * while it is in use. Show displays the window, then clears and re-adds the observers, so repeated
 * calls leave a single registration for each notification. Hide and Close only remove those
 * observers; this code neither closes nor hides the window. Refresh forwards to the same singleton
 * controller.
 */
#region Using

using System;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using Foundation;
using OMN2;
using OMN2.CoreWindows;
using OMN2.Map;
using OMN2.Models.MyMaps;
using OMN2.Services;
using OMN2Core.Utils;
using OMN2.ViewModels;
using CALROREX.Mac;
using ObjCRuntime;

#endregion


namespace OMN2.Utils
{
    public class MyMapsWindowHelper : IMyMapsWindow
    {
        private IntPtr _modalSessionId;

        public MyMapsWindowHelper()
        {
        }

        public void Show()
        {
            MyMapsWindowController.Instance.ShowWindow(NSApplication.SharedApplication);

            // Clearing earlier registrations before adding them again keeps one delivery per
            // notification, even if Show is called more than once.
            Close();
            NSNotificationCenter.DefaultCenter.AddObserver(MyMapsWindowController.Instance,
                new Selector("MainWindowActiveNotification:"),
                new NSString("MainWindowActiveNotification"), null);
            NSNotificationCenter.DefaultCenter.AddObserver(MyMapsWindowController.Instance,
                new Selector("ResignAppNotification:"),
                new NSString("AppResignActiveNotification"), null);
            NSNotificationCenter.DefaultCenter.AddObserver(MyMapsWindowController.Instance,
                new Selector("ActiveAppNotification:"), new NSString("AppBecomeActiveNotification"), null);
        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Only stops notification delivery to the controller; the window is not closed or hidden
        /// here.
        /// </summary>
        public void Hide()
        {
            Close();
        }

        public void Close()
        {
            //no longer Main window
            NSNotificationCenter.DefaultCenter.RemoveObserver(MyMapsWindowController.Instance,
                "MainWindowActiveNotification", null);
            //now background
            NSNotificationCenter.DefaultCenter.RemoveObserver(MyMapsWindowController.Instance,
                "AppResignActiveNotification", null);
            //app active again
            NSNotificationCenter.DefaultCenter.RemoveObserver(MyMapsWindowController.Instance,
                "AppBecomeActiveNotification", null);
        }

        public void Refresh()
        {
            MyMapsWindowController.Instance.Refresh();
        }


    }
}
