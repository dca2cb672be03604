/*
 * Outline view that tracks which row the mouse is over and exposes it as MouseOverRow, which is -1
 * when there is none. A tracking area reports when the pointer enters and leaves the view, and
 * mouse-moved events recompute the row in between. Only the previously hovered row and the new one
 * are reloaded, so just those cells redraw.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace CALROREX.Mac
{
    [Register("HoverOutlineView")]
    public class HoverOutlineView : NSOutlineView
    {
        /// <summary>
        /// Row under the pointer, or -1 when the pointer is outside the view or not over any row.
        /// </summary>
        public int MouseOverRow { get;set; }
        bool _mouseOverView;

        public HoverOutlineView(IntPtr handle) : base(handle)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // The window delivers mouse-moved events only when this is on, and they go to the
            // first responder.
            this.Window.AcceptsMouseMovedEvents = true;
            this.Window.MakeFirstResponder(this);
            // InVisibleRect makes the tracking area follow the visible rectangle, so the Bounds
            // passed here need no update on scroll or resize.
            this.AddTrackingArea(new NSTrackingArea(this.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null));
            MouseOverRow = -1;
        }

        public override Boolean AcceptsFirstResponder()
        {
            return true;
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            // After the outline view has handled the click, it is also forwarded to the next
            // responder.
            this.NextResponder.MouseDown(theEvent);
        }

        public override void RightMouseDown(NSEvent theEvent)
        {
            base.RightMouseDown(theEvent);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            this.Window.MakeFirstResponder(this);
            _mouseOverView = true;
        }

        public override void MouseMoved(NSEvent theEvent)
        {
            base.MouseMoved(theEvent);

            if (_mouseOverView == true)
            {
                // Converts from window coordinates. GetRow returns -1 when the point is past the
                // last row.
                CGPoint p = ConvertPointFromView(theEvent.LocationInWindow, null);
                int oldRow = MouseOverRow;
                MouseOverRow = (int)GetRow(p);

                // The old row is reloaded on every move, even when it has not changed: moving
                // within row 3 reloads row 3 on each event. The new row is reloaded only when it
                // differs from the old one.
                if (oldRow != -1)
                {
                    var rowSet = new NSIndexSet((nuint)oldRow);
                    var colSet = new NSIndexSet(0);
                    this.ReloadData(rowSet, colSet);
                }

                if (MouseOverRow != -1 && MouseOverRow != oldRow)
                {
                    this.ReloadData(new NSIndexSet((nuint)MouseOverRow), new NSIndexSet(0));
                }
            }
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            int oldRow = MouseOverRow;
            MouseOverRow = -1;

            if (oldRow != -1)
            {
                var rowSet = new NSIndexSet((nuint)oldRow);
                var colSet = new NSIndexSet(0);
                this.ReloadData(rowSet, colSet);
            }
        }
    }
}
