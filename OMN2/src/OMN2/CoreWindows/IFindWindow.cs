/*
 * Find window contract: show, close, refresh and closing handler.
 */
using System.ComponentModel;

namespace OMN2.CoreWindows
{
    public interface IFindWindow
    {
        void Show();
        void Close();
        void Refresh();
        void Window_Closing(object sender, CancelEventArgs e);
    }
}
