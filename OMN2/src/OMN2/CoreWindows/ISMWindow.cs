using System.ComponentModel;
using System.Threading.Tasks;
namespace OMN2.CoreWindows
{
	public interface ISMWindow
	{
		void Show();
		void Close();
		void Refresh();
		// These are only due to mac, destroys ms windows
		void Window_Closing(object sender, CancelEventArgs e);

		Task Save();
	}
}
