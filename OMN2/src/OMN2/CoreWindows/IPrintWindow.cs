using System.Collections.Generic;
using System.ComponentModel;
using OMN2.Grids;

namespace OMN2.CoreWindows
{
	public interface IPrintWindow
	{
		void Show();
		void Close();
		void Refresh();
		// These are only due to mac, destroys ms windows
		void Window_Closing(object sender, CancelEventArgs e);
		List<PixelRect> PrintBoxes();
		bool Instantiated();
	}
}
