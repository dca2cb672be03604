using System;
using System.Linq;

using AppKit;
using Foundation;

namespace CALROREX.Mac
{
	[Register("FindPlaceWindow")]
	public class FindPlaceWindow : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public FindPlaceWindow(IntPtr handle) : base(handle)
		{
			Initialize();
		}
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public FindPlaceWindow(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		#endregion

		void Initialize()
		{
		}
	}
}
