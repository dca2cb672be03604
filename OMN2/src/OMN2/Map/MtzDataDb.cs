/*
 * Holds one map-type-and-zoom record as strings in MtzDataDb, which MtzData parses into floats for
 * tile side, zoom, package size and centimetres per pixel, taking ShortName as its map type.
 */
using System;
using System.Globalization;
using System.Timers;
using OMN2.Grids;
using OMN2.Map.Pkgs;

namespace OMN2.Map
{
	/// <summary>
	/// Every field stays text here; nothing is checked or converted until an MtzData is built from
	/// it.
	/// </summary>
	public class MtzDataDb
	{
		public string MapTypeID { get; set; }
		public string Name { get; set; }
		public string Scale { get; set; }
		public string TileFormat { get; set; }
		public string MapDatum { get; set; }
		public string ShortName { get; set; }
		public string countryID { get; set; }
		public string MapTypeZoomID { get; set; }
		public string MapTypeID1 { get; set; }
		public string Zoom { get; set; }
		public string TileSide { get; set; }
		public string CmPerPixel { get; set; }
		public string PkgSize { get; set; }
		public string CmTileSide { get; set; }
		public string Cartographer { get; set; }
	}

	public struct MtzData
	{
		public MtzData(MtzDataDb aMtzDataDb)
		{
			// Invariant culture makes "2.5" read as 2.5 under any locale; Convert.ToSingle gives 0
			// for null and throws FormatException on non-numeric text.
			TileSide = Convert.ToSingle(aMtzDataDb.TileSide, CultureInfo.InvariantCulture);
			MapType = aMtzDataDb.ShortName;
			Zoom = Convert.ToSingle(aMtzDataDb.Zoom, CultureInfo.InvariantCulture);
			PkgSize = Convert.ToSingle(aMtzDataDb.PkgSize, CultureInfo.InvariantCulture);
			CmPerPixel = Convert.ToSingle(aMtzDataDb.CmPerPixel, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Getter-only, so each value is fixed once the constructor sets it.
		/// </summary>
		public float TileSide{ get; }
		public string MapType{get;}
		public float Zoom{get;}
		public float PkgSize{get;}
		public float CmPerPixel{get;}
	}
}
