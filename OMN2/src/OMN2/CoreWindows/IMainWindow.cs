/*
 * Main window contract: show, close, read or set centre, and get a zoom ID.
 */
using OMN2.Grids;

namespace OMN2.CoreWindows
{
	public interface IMainWindow
	{
		void Show();
		PixelPoint Center
		{
			get;
			set;
		}

		void Close();

		int GetMapTypeZoomID();
	}
}
