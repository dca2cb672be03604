/*
 * Contract for an icon manager window: show with a select command, close, refresh, sync and handle
 * closing.
 */
using BRATAVIA.Shared.ViewModels;
using System.ComponentModel;

namespace BRATAVIA.Shared.CoreWindows
{
    public interface IIconManager
    {
        void Show(IconManagerViewModel.SelectCommandEnum aSelectCommandEnum);
        void Close();
        void Refresh();
        void Window_Closing(object sender, CancelEventArgs e);
        void Sync();
    }
}
