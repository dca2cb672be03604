/*
 * Runs the missing-files window as a modal session. Show creates the controller when needed and
 * begins the session. Close ends the session on the UI thread and closes the window.
 * Window_Closing drops the controller, so the next Show builds a fresh one.
 */
#region Using

using System;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using OMN2.CoreWindows;
using OMN2.Services;
using CALROREX.Mac;

#endregion

namespace OMN2.Utils
{
    public class SyncWindowHelper : ISyncWindow
    {
        private MissingFilesWindowController _missingFilesWindowController;
        /// <summary>
        /// Handle from BeginModalSession, which Close passes back to EndModalSession.
        /// </summary>
        private IntPtr modelSession;

        public Task Show()
        {
            if (_missingFilesWindowController == null)
            {
                _missingFilesWindowController = new MissingFilesWindowController();
            }

            modelSession = NSApplication.SharedApplication.BeginModalSession(_missingFilesWindowController.Window);
            return Task.FromResult(0);
        }

        public void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _missingFilesWindowController = null;
        }

        public void Close()
        {
            if (_missingFilesWindowController != null)
                NSNotificationCenter.DefaultCenter.RemoveObserver(_missingFilesWindowController);

            // The null check sits inside the dispatched action, so it sees the controller as it is
            // when the UI thread runs, not when Close was called.
            ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke(() =>
            {
                if (_missingFilesWindowController != null)
                {
                    NSApplication.SharedApplication.EndModalSession(modelSession);
                    _missingFilesWindowController.Close();
                }
            });
        }
    }
}
