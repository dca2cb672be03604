/*
 * An NSWindow subclass registered with Objective-C as PrintWindow; both nib constructors call an
 * empty Initialize.
 */
using System;
using Foundation;
using AppKit;

namespace CALROREX.Mac
{
	[Register ("PrintWindow")]
	public class PrintWindow : NSWindow
	{
		public PrintWindow (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public PrintWindow (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
	}
}
