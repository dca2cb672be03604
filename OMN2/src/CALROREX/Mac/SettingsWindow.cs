using System;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using OMN2.Utils;

namespace CALROREX.Mac {
	[Register("SettingsWindow")]
	public class SettingsWindow : NSWindow {
		#region Constructors

		// Called when created from unmanaged code
		public SettingsWindow(IntPtr handle) : base(handle) {
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public SettingsWindow(NSCoder coder) : base(coder) {
			Initialize();
		}

		void Initialize() {
		}

		#endregion
	}
}
