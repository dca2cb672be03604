using System;
using System.Collections.Generic;
using OMN2.Grids;

namespace OMN2.Services
{
	/// <summary>
	/// Used for bound checking via memory mapped files
	/// Used for retireving cached data from memory mapped files
	/// </summary>
	public  class TilesForMap
	{
		public TilesForMap ()
		{
			Tiles = new Dictionary<Tuple<double, double>, MapTileCache> ();
		}

		public virtual Dictionary<Tuple<double, double>, MapTileCache> Tiles
        {
            get;
            set;
        }
	}
}
