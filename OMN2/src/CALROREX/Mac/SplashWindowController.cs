/*
 * Controller that loads the SplashWindow nib, exposes the window typed as SplashWindow and
 * declares a SplashImageView outlet.
 */
using System;

using Foundation;
using AppKit;

namespace CALROREX.Mac
{
    [Register ("SplashWindowController")]
    public class SplashWindowController : NSWindowController
    {
        #region Constructors
        public SplashWindowController (IntPtr handle) : base (handle)
        {
        }
        [Export ("initWithCoder:")]
        public SplashWindowController (NSCoder coder) : base (coder)
        {
        }
        /// <summary>
        /// Nib-name constructor for creating the splash controller in code.
        /// </summary>
        public SplashWindowController () : base ("SplashWindow")
        {
        }
        #endregion
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        public override void WindowDidLoad ()
        {
            base.WindowDidLoad ();
        }
        //strongly typed window accessor
        public new SplashWindow Window {
            // The cast throws if the nib's window is not a SplashWindow.
            get {
                return (SplashWindow)base.Window;
            }
        }
        [Outlet]
        NSImageView SplashImageView {get; set;}
    }
}
