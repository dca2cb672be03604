/*
 * Controller that loads the ModalStatusWindow nib and exposes its window typed as
 * ModalStatusWindow, with no behaviour of its own.
 */
using System;

using Foundation;
using AppKit;

namespace CALROREX.Mac
{
    [Register ("ModalStatusWindowController")]
    public class ModalStatusWindowController : NSWindowController
    {
        #region Constructors
        public ModalStatusWindowController (IntPtr handle) : base (handle)
        {
        }
        [Export ("initWithCoder:")]
        public ModalStatusWindowController (NSCoder coder) : base (coder)
        {
        }
        /// <summary>
        /// Nib-name constructor for creating the controller in code.
        /// </summary>
        public ModalStatusWindowController () : base ("ModalStatusWindow")
        {
        }
        #endregion
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        //strongly typed window accessor
        public new ModalStatusWindow Window {
            // The cast throws if the nib's window is of another class.
            get {
                return (ModalStatusWindow)base.Window;
            }
        }
    }
}
