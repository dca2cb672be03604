/*
 * Settings window contract: show, close, refresh, plus a handler for its Closing event.
 */
using System.ComponentModel;
namespace OMN2.CoreWindows
{
	public interface ISettingsWindow
	{
		void Show();
		void Close();
		void Window_Closing(object sender, CancelEventArgs e);
        void Refresh();
	}
}
