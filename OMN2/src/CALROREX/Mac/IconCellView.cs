/*
 * Icon table cell that adds a FavouriteImageView outlet beside the standard text and image views.
 */
using System;
using Foundation;
using AppKit;

namespace CALROREX.Mac
{
    [Register ("IconCellView")]
    public class IconCellView : NSTableCellView
    {
        [Outlet]
        public NSImageView FavouriteImageView { get; set;}
        #region Constructors
        public IconCellView (IntPtr handle) : base(handle)
        {
        }
        #endregion
    }
}
