/*
 * NSWindow subclass registered for the modal status nib. Its constructors and AwakeFromNib only
 * defer to the base window.
 */
using System;

using Foundation;
using AppKit;

namespace CALROREX.Mac
{
    [Register ("ModalStatusWindow")]
    public class ModalStatusWindow : NSWindow
    {
        #region Constructors
        public ModalStatusWindow (IntPtr handle) : base (handle)
        {
        }
        [Export ("initWithCoder:")]
        public ModalStatusWindow (NSCoder coder) : base (coder)
        {
        }
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        #endregion
    }
}
