/*
 * Keeps one cloud window controller, created lazily through the UI-thread dispatch service that
 * the service locator provides. Show registers the controller for three app notifications and then
 * shows its window. Close unregisters it and drops the reference, so the next Init or Show builds
 * a fresh controller.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;
using OMN2.Utils;
using OMN2.Services;

namespace OMN2.CoreWindows
{
    public class OpenWindowHelper : IOpenWindow
    {
        CALROREX.Mac.MelvatraCloudWindowController _MelvatraCloudWindowController;
        private IntPtr _modalSessionId;

        public void Init()
        {
            CreateIfRequired();
        }

        public void Show()
        {
            CreateIfRequired();
            // Removing before adding keeps repeated Show calls from registering the same observer
            // twice, which would deliver each notification twice.
            NSNotificationCenter.DefaultCenter.RemoveObserver(_MelvatraCloudWindowController, "MainWindowActiveNotification", null);
            NSNotificationCenter.DefaultCenter.RemoveObserver(_MelvatraCloudWindowController, "AppResignActiveNotification", null);
            NSNotificationCenter.DefaultCenter.RemoveObserver(_MelvatraCloudWindowController, "AppBecomeActiveNotification", null);
            NSNotificationCenter.DefaultCenter.AddObserver(_MelvatraCloudWindowController, new Selector("MainWindowActiveNotification:"),
                new Foundation.NSString("MainWindowActiveNotification"), null);
            NSNotificationCenter.DefaultCenter.AddObserver(_MelvatraCloudWindowController, new Selector("ResignAppNotification:"),
                new Foundation.NSString("AppResignActiveNotification"), null);
            NSNotificationCenter.DefaultCenter.AddObserver(_MelvatraCloudWindowController, new Selector("ActiveAppNotification:"),
                new Foundation.NSString("AppBecomeActiveNotification"), null);
            _MelvatraCloudWindowController.ShowWindow(NSApplication.SharedApplication);
        }

        private void CreateIfRequired()
        {
            var lDispatchService = OMN2.Services.ServiceLocator.Instance.GetService<IDispatchOnUIThread>();
            lDispatchService.Invoke(() =>
            {
                // The null check lets Init and Show reuse an existing controller instead of
                // replacing it.
                if (_MelvatraCloudWindowController == null)
                {
                    _MelvatraCloudWindowController = new CALROREX.Mac.MelvatraCloudWindowController();
                    }
             });
        }

        public void Close()
        {
            // Calling RemoveObserver without a name clears all three registrations made in Show.
            NSNotificationCenter.DefaultCenter.RemoveObserver(_MelvatraCloudWindowController);
            _MelvatraCloudWindowController.Close();
            // Clearing the field makes CreateIfRequired build a new controller on the next Show.
            _MelvatraCloudWindowController = null;
        }

        public void Refresh()
        {
            // Refresh does nothing before the first Init or Show, or after Close.
            if (_MelvatraCloudWindowController != null)
            {
                _MelvatraCloudWindowController.Refresh();
            }
        }

        public void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        public bool Should_Closing_Window(NSObject sender)
        {
            // Returning true lets the window finish closing after cleanup.
            Close();
            return true;
        }
    }
}
