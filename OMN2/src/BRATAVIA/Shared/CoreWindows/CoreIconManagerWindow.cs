/*
 * Static entry point for the icon manager window. Show creates one shared IconManagerWindowHelper
 * on first use and passes the chosen select command to it, and the other calls forward to that
 * same helper. Close drops the helper, so the next Show builds a new one. Refresh and Sync do
 * nothing while no helper exists.
 */
using System.ComponentModel;
using BRATAVIA.Shared.ViewModels;

namespace BRATAVIA.Shared.CoreWindows
{
    public static class CoreIconManagerWindow
    {
        private static IconManagerWindowHelper _iconManagerWindowHelper;

        public static void Show(IconManagerViewModel.SelectCommandEnum aSelectCommandEnum)
        {
            if (_iconManagerWindowHelper == null)
            {
                _iconManagerWindowHelper = new IconManagerWindowHelper();
            }
            _iconManagerWindowHelper?.Show(aSelectCommandEnum);
        }

        public static void Close()
        {
            _iconManagerWindowHelper.Close();
            _iconManagerWindowHelper = null;
        }

        public static void Window_Closing(object sender, CancelEventArgs e)
        {
            _iconManagerWindowHelper.Window_Closing(sender, e);
        }

        public static void Refresh()
        {
            _iconManagerWindowHelper?.Refresh();
        }

        public static void Sync()
        {
            _iconManagerWindowHelper?.Sync();
        }
    }
}
