/*
 * A table cell view whose PropertyChanged handler copies DisplayInformation from a MapViewModel or
 * ProductViewModel sender into the cell's text field.
 */
using System;
using AppKit;
using Foundation;
using System.ComponentModel;
using OMN2.ViewModels.MyMaps;

namespace CALROREX.Mac
{
	[Register("MyMapCellView")]
	public class MyMapCellView : NSTableCellView
	{
		public MyMapCellView (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Any sender that is not a MapViewModel is cast to ProductViewModel, so a sender of
		/// another type throws InvalidCastException.
		/// </summary>
		public void PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is MapViewModel)
			{
				MapViewModel mapViewModel = (MapViewModel)sender;
				this.TextField.StringValue = mapViewModel.DisplayInformation;

			}
			else
			{
				ProductViewModel productViewModel = (ProductViewModel)sender;
				this.TextField.StringValue = productViewModel.DisplayInformation;

			}
		}
	}
}
