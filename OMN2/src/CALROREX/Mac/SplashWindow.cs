/*
 * NSWindow subclass registered for the splash nib. Its constructors and AwakeFromNib only defer to
 * the base window.
 */
using System;

using Foundation;
using AppKit;

namespace CALROREX.Mac
{
    [Register ("SplashWindow")]
    public class SplashWindow : NSWindow
    {
        #region Constructors
        public SplashWindow (IntPtr handle) : base (handle)
        {
        }
        [Export ("initWithCoder:")]
        public SplashWindow (NSCoder coder) : base (coder)
        {
        }
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        #endregion
    }
}
