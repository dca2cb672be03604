/*
 * Registers an NSWindow subclass with the Objective-C runtime.
 */
using System;
using Foundation;
using AppKit;

namespace CALROREX.Mac
{
		[Register ("DEWindow")]
		public class DEWindow : NSWindow
		{
				public DEWindow (IntPtr handle) : base (handle)
				{
						Initialize ();
				}

				[Export ("initWithCoder:")]
				public DEWindow (NSCoder coder) : base (coder)
				{
						Initialize ();
				}

				/// <summary>
				/// Both constructors call this, so setup placed here runs either way.
				/// </summary>
				void Initialize ()
				{
				}
		}
}
