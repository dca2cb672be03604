/*
 * Registers an NSWindow subclass under the name native code resolves.
 */
using System;
using Foundation;
using AppKit;

namespace CALROREX.Mac
{
	[Register ("MelvatraCloudWindow")]
	public class MelvatraCloudWindow : NSWindow
	{
		public MelvatraCloudWindow (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		/// <summary>
		/// Invoked when AppKit unarchives the window from a nib or storyboard.
		/// </summary>
		[Export ("initWithCoder:")]
		public MelvatraCloudWindow (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
	}
}
