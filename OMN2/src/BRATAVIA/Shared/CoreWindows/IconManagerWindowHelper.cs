/*
 * Mac-side icon manager that owns one IconManagerWindowController. The first Show builds the
 * controller and registers it for three named notifications. Every Show then sets the requested
 * select command and shows the window. The controller is kept for the helper's whole life, so
 * later Show calls reuse the same window and its observers. Close, Refresh, Window_Closing and
 * Sync do nothing in this class.
 */
using System.ComponentModel;
using AppKit;
using Foundation;
using ObjCRuntime;
using OMN2.CoreWindows;
using BRATAVIA.Shared.ViewModels;
using CALROREX.Mac;

namespace BRATAVIA.Shared.CoreWindows
{
    public class IconManagerWindowHelper : IIconManager
    {
        private IconManagerWindowController _iconManagerWindowController;

        public void Show(IconManagerViewModel.SelectCommandEnum aSelectCommandEnum)
        {
            if (_iconManagerWindowController == null)
            {
                _iconManagerWindowController = new IconManagerWindowController();
                // The observers are added only inside the null check, so repeated Show calls don't
                // register the same controller twice. Passing null as the object lets the
                // controller receive these notifications from any sender.
                NSNotificationCenter.DefaultCenter.AddObserver (_iconManagerWindowController,
                    new Selector ("MainWindowActiveNotification:"),
                    new NSString ("MainWindowActiveNotification"), null);
                NSNotificationCenter.DefaultCenter.AddObserver (_iconManagerWindowController,
                    new Selector ("ResignAppNotification:"),
                    new NSString ("AppResignActiveNotification"), null);
                NSNotificationCenter.DefaultCenter.AddObserver (_iconManagerWindowController,
                    new Selector ("ActiveAppNotification:"),
                    new NSString ("AppBecomeActiveNotification"), null);
            }
            // The command is set before ShowWindow so the window already has the requested choice
            // when it appears.
            _iconManagerWindowController.SelectedCommandChoice = aSelectCommandEnum;
            _iconManagerWindowController.ShowWindow(NSApplication.SharedApplication);
        }

        public void Close()
        {
        }

        public void Refresh()
        {
        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        public void Sync()
        {
        }
    }
}
