/*
 * Holds the screen size and a TilesForMap created at construction, which only this class can
 * replace.
 */
using OMN2.Services;
using OMN2.Grids;

namespace OMN2.Utils
{
	public class MapMovementControl
	{
		public PixelRect ScreenSize { get; set; }
		public virtual TilesForMap TilesForMapInstance { get; private set;}

		public MapMovementControl()
		{
			TilesForMapInstance = new TilesForMap ();
		}
	}
}
