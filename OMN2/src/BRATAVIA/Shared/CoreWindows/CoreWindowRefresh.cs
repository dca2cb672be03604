/*
 * Asks each core window front to refresh in the listed order, ending with the icon manager, so one
 * call updates every open tool window.
 */
using OMN2.CoreWindows;

namespace BRATAVIA.Shared.CoreWindows
{
    public static class CoreWindowRefresh
    {
        public static void Refresh()
        {
            CoreMyMapsWindow.Refresh();
            CoreDEWindow.Refresh();
            CoreOpenWindow.Refresh();
            CoreDEWindow.Refresh();
            CoreFindWindow.Refresh();
            CoreSMLineWindow.Refresh();
            CoreSMWpWindow.Refresh();
            CoreIconManagerWindow.Refresh();
        }
    }
}
