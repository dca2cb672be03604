/*
 * Window contract: show, close, refresh, refresh columns, and a closing handler.
 */
using System.ComponentModel;

namespace OMN2.CoreWindows
{
    public interface IDEWindow
    {
        void Show();
        void Close();
        void Refresh();
        void RefreshColumns();

        void Window_Closing(object sender, CancelEventArgs e);
    }
}
