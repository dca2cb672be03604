/*
 * Drives the login and sign-up window. WindowDidLoad wires the buttons, text fields and segmented
 * control, then creates a LoginViewModel whose ButtonText sets the main button's title. Login
 * copies the email into the view model and runs LoginCommand. Cancel runs SkipCommand, and the
 * segmented control runs LoginSigninCommand. Three buttons open web pages in the default browser,
 * and the login button is enabled only while both fields hold text.
 */
using System;
using OMN2.ViewModels;
using Foundation;
using AppKit;
using System.ComponentModel;
using System.Threading;

namespace CALROREX.Mac
{
	[Register("LoginWindowController")]
	public class LoginWindowController : NSWindowController
	{
		/// <summary>
		/// Created inside WindowDidLoad rather than in the constructors, so it stays null until the
		/// window has loaded; the handlers wired there read it only when the user acts.
		/// </summary>
		private LoginViewModel loginViewModel;

		[Outlet]
		private NSTextField LblTitle { get; set; }

		[Outlet]
		private NSSegmentedControl SegmentedControl { get; set; }

		[Outlet]
		private NSButton BtnLoginCancell { get; set; }

		[Outlet]
		private NSButton BtnSignupCancell { get; set; }

		[Outlet]
		private NSButton BtnLogin { get; set; }

		[Outlet]
		private NSButton BtnForgotPass { get; set; }

		[Outlet]
		private NSButton BtnPrivacy { get; set; }

		[Outlet]
		private NSButton BtnMelvatra { get; set; }

		[Outlet]
		private NSProgressIndicator ProgressIndicator { get; set; }

		[Outlet]
		private NSTextField TxtEmail { get; set; }

		[Outlet]
		private NSSecureTextField TxtPassword { get; set; }

		private void ReleaseDesignerOutlets ()
		{
			if (BtnLoginCancell != null) {
				BtnLoginCancell.Dispose ();
				BtnLoginCancell = null;
			}

			if (BtnForgotPass != null) {
				BtnForgotPass.Dispose ();
				BtnForgotPass = null;
			}

			if (BtnLogin != null) {
				BtnLogin.Dispose ();
				BtnLogin = null;
			}

			if (ProgressIndicator != null) {
				ProgressIndicator.Dispose ();
				ProgressIndicator = null;
			}

			if (TxtEmail != null) {
				TxtEmail.Dispose ();
				TxtEmail = null;
			}

			if (TxtPassword != null) {
				TxtPassword.Dispose ();
				TxtPassword = null;
			}
		}

		public LoginWindowController (IntPtr handle) : base(handle)
		{
			Initialize();
		}
		
		[Export("initWithCoder:")]
		public LoginWindowController (NSCoder coder) : base(coder)
		{
			Initialize();
		}
		
		public LoginWindowController () : base("LoginWindow")
		{
			Initialize();
		}
		
		void Initialize()
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		public override void WindowDidLoad()
		{
			this.Window.Title = "Outdoor Map Navigator";
			this.LblTitle.StringValue = "Outdoor Map Navigator";
			this.BtnLogin.KeyEquivalent = "\r";

			// Starts the spinner and disables the button before the command runs; here the button
			// is enabled again only by UpdateLoginButtonState after a later edit.
			this.BtnLogin.Activated += delegate(object sender, EventArgs e) {
				this.ProgressIndicator.StartAnimation(null);
				this.BtnLogin.Enabled = false;
				Thread.Sleep(100);

				loginViewModel.Email = this.TxtEmail.StringValue;
				// The password is passed as the secure field control itself, not copied into a
				// view model property as the email is.
				loginViewModel.LoginCommand.Execute(TxtPassword);
			};

			this.BtnLoginCancell.Activated += delegate(object sender, EventArgs e) {
				loginViewModel.SkipCommand.Execute(null);
			};

			// Opens the password reminder page through NSWorkspace in the default browser.
			this.BtnForgotPass.Activated += delegate(object sender, EventArgs e) {
				AppKit.NSWorkspace.SharedWorkspace.OpenUrl (new Foundation.NSUrl ("http://admin.mapvendor.example/ReminderPassword.aspx"));
			};

			this.BtnPrivacy.Activated += delegate(object sender, EventArgs e) {
				AppKit.NSWorkspace.SharedWorkspace.OpenUrl (new Foundation.NSUrl ("http://www.mapvendor.example/privacy-policy.html"));
			};

			this.BtnMelvatra.Activated += delegate(object sender, EventArgs e) {
				AppKit.NSWorkspace.SharedWorkspace.OpenUrl (new Foundation.NSUrl ("http://www.mapvendor.example"));
			};

			this.TxtEmail.Changed += delegate(object sender, EventArgs e) {
				UpdateLoginButtonState();
			};

			this.TxtPassword.Changed += delegate(object sender, EventArgs e) {
				UpdateLoginButtonState();
			};

			loginViewModel = new LoginViewModel ();

			// Only ButtonText is observed, so other view model changes leave the window untouched.
			// The title is also set once at the end, because the value present at creation raises
			// no event.
			loginViewModel.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e) {
				if(e.PropertyName.Equals("ButtonText"))
				{
					this.BtnLogin.Title = loginViewModel.ButtonText;
				}
			};

			this.SegmentedControl.Activated += delegate(object sender, EventArgs e) {
				loginViewModel.LoginSigninCommand.Execute(null);
			};

			this.BtnLogin.Title = loginViewModel.ButtonText;
		}

		// Strongly typed window accessor
		public new LoginWindow Window {
			get {
				return (LoginWindow)base.Window;
			}
		}

		/// <summary>
		/// Enables login only when both fields are non-empty; for example, a filled email with an
		/// empty password disables it. Whitespace counts as text.
		/// </summary>
		private void UpdateLoginButtonState()
		{
			if(!this.TxtEmail.StringValue.Equals("") && !this.TxtPassword.StringValue.Equals(""))
			{
				this.BtnLogin.Enabled = true;
			}
			else
			{
				this.BtnLogin.Enabled = false;
			}
		}
	}
}
