/*
 * Declares the Objective-C-registered NSWindow subclass for the edit-waypoint nib. Its
 * constructors and AwakeFromNib only defer to the base window.
 */
using System;

using Foundation;
using AppKit;

namespace CALROREX.Mac
{
    [Register ("EditWaypointWindow")]
    public class EditWaypointWindow : NSWindow
    {
        #region Constructors
        public EditWaypointWindow (IntPtr handle) : base (handle)
        {
        }
        [Export ("initWithCoder:")]
        public EditWaypointWindow (NSCoder coder) : base (coder)
        {
        }
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        #endregion
    }
}
