/*
 * NSWindow subclass registered as LoginWindow so the login nib can create it; both constructors
 * call an empty Initialize.
 */
using System;

using Foundation;
using AppKit;

namespace CALROREX.Mac
{
	[Register("LoginWindow")]
	public class LoginWindow : NSWindow
	{
		public LoginWindow (IntPtr handle) : base(handle)
		{
			Initialize();
		}
		
		[Export("initWithCoder:")]
		public LoginWindow (NSCoder coder) : base(coder)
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
