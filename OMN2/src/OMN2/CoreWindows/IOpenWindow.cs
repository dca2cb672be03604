using System.ComponentModel;
namespace OMN2.CoreWindows
{
	public interface IOpenWindow
	{
		void Init();
		void Show();
		void Close();
		void Refresh();
		// These are only due to mac, destroys ms windows
		void Window_Closing(object sender, CancelEventArgs e);
	}
}
