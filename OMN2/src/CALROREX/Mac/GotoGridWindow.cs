/*
 * Declares an NSWindow subclass that nib loading can create; both constructors call an empty
 * Initialize.
 */
using System;
using Foundation;
using AppKit;

namespace CALROREX.Mac
{
	[Register("GotoGridWindow")]
	public class GotoGridWindow : NSWindow
	{
		public GotoGridWindow(IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public GotoGridWindow(NSCoder coder) : base(coder)
		{
			Initialize ();
		}

		void Initialize(){
			
		}
	}
}
