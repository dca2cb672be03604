/*
 * NSWindow subclass registered as MainWindow for its nib, with both native construction paths and
 * empty Initialize and ReleaseDesignerOutlets hooks.
 */
using System;

using Foundation;
using AppKit;

namespace CALROREX.Mac
{
	[Register("MainWindow")]
	public class MainWindow : NSWindow
	{
		public MainWindow (IntPtr handle) : base(handle)
		{
			Initialize();
		}
		
		[Export("initWithCoder:")]
		public MainWindow (NSCoder coder) : base(coder)
		{
			Initialize();
		}
		
		void Initialize ()
		{
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
