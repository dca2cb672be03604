/*
 * Wraps a modal status window controller behind IModalStatus. The controller is created on the
 * first Show and kept afterwards. Show sets the window title through Refresh before displaying it,
 * and Close hides the window without discarding the controller.
 */
using OMN2.Utils;
using CALROREX.Mac;
using Foundation;
using AppKit;
using ObjCRuntime;

namespace OMN2.CoreWindows
{
	public class ModalStatusHelper : IModalStatus
	{
		private ModalStatusWindowController _modalStatusWindowController;

		public void Show(string aTitle, string aMessage, bool aEnableOk)
		{
			if (_modalStatusWindowController == null) { _modalStatusWindowController = new ModalStatusWindowController(); }
			Refresh(aTitle, aMessage, aEnableOk);
			_modalStatusWindowController.ShowWindow(NSApplication.SharedApplication);
		}

		public void Close()
		{
			_modalStatusWindowController?.Close();
		}

		public void Refresh(string aTitle, string aMessage, bool aEnableOk)
		{
			if (_modalStatusWindowController != null) { _modalStatusWindowController.Window.Title = aTitle; }
		}
	}
}
