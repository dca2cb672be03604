/*
 * Internal edit-waypoint window contract: show, close, refresh and closing handler.
 */
using System.ComponentModel;

namespace OMN2.CoreWindows
{
    internal interface IEditWaypoint
    {
        void Show();
        void Close();
        void Refresh();
        void Window_Closing(object sender, CancelEventArgs e);
    }
}
