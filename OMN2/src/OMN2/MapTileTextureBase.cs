/*
 * Pairs a map tile position with a tick count; it has no behavior.
 */
using Microsoft.Xna.Framework.Graphics;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2.Helpers;
using OMN2.Map;
using OMN2.Utils;

namespace OMN2
{
	public class MapTileTextureBase
	{
		public long Ticks;
		public MapTilePoint MapTilePoint;
	}
}
