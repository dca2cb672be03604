/*
 * Sync window contract; Show is awaitable, unlike Close and the closing handler.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace OMN2.CoreWindows
{
	public interface ISyncWindow
	{
		Task Show();
		void Close();
		void Window_Closing(object sender, CancelEventArgs e);
	}
}
