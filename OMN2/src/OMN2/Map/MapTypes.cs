/*
 * Keeps a shared in-memory list of map-type/zoom rows and answers lookups against it, such as zoom
 * IDs, names, tile formats, scales and package geometry. The list is filled either from a remote
 * mobile-service table through LoadLocalDb or from XML through Load, which replaces the
 * mapTypeZooms DataTable and rebuilds the list in PopulateList. Both paths also collect every
 * zoom-1 row into AllowedMapTypes. All values are kept as invariant-culture strings, so each
 * lookup formats its numeric arguments the same way and compares text. A load has to run before
 * the lookups, or they fall back to -1, 0, "" or null. MapDatum is the only lookup that triggers a
 * load itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Concurrent;
using Microsoft.WindowsAzure.MobileServices;
using OMN2.Services;
using OMN2.Helpers;
using OMN2Core.DataObject;
using OMN2;
using CALROREX.Azure;

namespace OMN2.Map
{
	/// <summary>
	/// A static data class that provides convenient functions to access the map type and zoom data.
	/// </summary>
	public static class MapTypes
	{

		//==========================================================================================
			
		public static List<Tuple<int, int, string, string>> AllowedMapTypes = new List<Tuple<int, int, string, string>>();

		//==========================================================================================
		public static void LoadDB()
		{
			var isLoaded = mapTypeZoomslist.Any();
		}

		//==========================================================================================
		static void CheckDbIsLoaded()
		{
			// Returns at once when any row is present, so a partly filled list counts as loaded.
			if (mapTypeZoomslist.Any())
				return;

			// Runs the async load on a pool thread and blocks until it ends, so a synchronous
			// caller can wait without its own context having to resume the awaited continuation.
			Task.Run(async () =>
		    {
				await LoadLocalDb();
			}).GetAwaiter().GetResult();
		}

		//==========================================================================================
		public static async Task LoadLocalDb()
		{
            // Re-entry guard: a second caller arriving while a load is running returns
            // immediately, before the rows exist, so it may still see an empty list.
            if (_loading)
                return;
			
            _loading = true;
			
            // Clears the flag before leaving, because it would otherwise stay set and block every
            // later load.
            if (mapTypeZoomslist.Any())
            {
                _loading = false;
                return;
            }

            MobileServiceCollection<MapTypesDb, MapTypesDb> mtzis = null;
			try
			{
                // Any failure here is written to the console and swallowed, which leaves mtzis
                // null, so no rows are added but the preload and the flag reset below still run.
                mtzis = await AzureCloud.UMapTypesDbTable.ToCollectionAsync(0);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}

            if (mtzis != null)
			{
				foreach (MapTypesDb mtzi in mtzis)
				{
					MtzDataDb newMtzData = new MtzDataDb();
						
					// Numbers are written in invariant culture so they match the strings the
					// lookups build, e.g. 2.5 becomes "2.5" and never "2,5".
					newMtzData.MapTypeID = mtzi.mapTypeID.ToString(CultureInfo.InvariantCulture);
					newMtzData.Name = mtzi.name;
					newMtzData.Scale = mtzi.scale.ToString(CultureInfo.InvariantCulture);
					newMtzData.TileFormat = mtzi.tileFormat.ToString(CultureInfo.InvariantCulture);
					newMtzData.MapDatum = mtzi.mapDatum.ToString(CultureInfo.InvariantCulture);
					newMtzData.ShortName = mtzi.shortName;
					newMtzData.countryID = mtzi.countryID.ToString(CultureInfo.InvariantCulture);
						
					newMtzData.MapTypeZoomID = mtzi.Id;
					newMtzData.MapTypeID1 = mtzi.mapTypeID.ToString(CultureInfo.InvariantCulture);
					newMtzData.Zoom = mtzi.zoom.ToString(CultureInfo.InvariantCulture);
					newMtzData.TileSide = mtzi.tileSide.ToString(CultureInfo.InvariantCulture);
					newMtzData.CmPerPixel = mtzi.cmPerPixel.ToString(CultureInfo.InvariantCulture);
					newMtzData.PkgSize = mtzi.pkgSize.ToString(CultureInfo.InvariantCulture);
					newMtzData.CmTileSide = mtzi.cmTileSide.ToString(CultureInfo.InvariantCulture);
					newMtzData.Cartographer = mtzi.cartographer.ToString(CultureInfo.InvariantCulture);
					
					mapTypeZoomslist.Add(newMtzData);

					// Uses a tolerance rather than exact float equality, so a stored zoom of 0.995
					// or 1.005 also counts as the base zoom 1.
					if (Math.Abs(mtzi.zoom - 1.0f) < 0.01)
					{
						AllowedMapTypes.Add(new Tuple<int, int, string, string>
							(
								Convert.ToInt32(mtzi.mapTypeID.ToString(CultureInfo.InvariantCulture)),  
								Convert.ToInt32(mtzi.Id, CultureInfo.InvariantCulture), 
								mtzi.name, 
								mtzi.shortName
							)
						);
					}
				}
			}

			MapTypesHelper.PreLoadUserGBAs();

            _loading = false;
	    }
	/// <summary>
	/// Maps the zoom ID to its map type first. An unknown zoom ID gives -1, which is not in the
	/// set, so the result is false.
	/// </summary>
	public static bool IsSubscriptionMapTypeZoomId(int aMapTypeZoomId)
	{
		return IsSubscriptionMapTypeId(MapTypeID(aMapTypeZoomId));
	}

	/// <summary>
	/// An unknown short name resolves to -1 and so gives false.
	/// </summary>
	public static bool IsSubscriptionMapType(string aMapType)
	{
		return IsSubscriptionMapTypeId(MapTypeIDFromShortName(aMapType));
	}
	public static bool IsSubscriptionMapTypeId(int aMapTypeId)
	{
		// True only for these six map type IDs.
		if (aMapTypeId == 1 || aMapTypeId == 2 || aMapTypeId == 13 || aMapTypeId == 14 || aMapTypeId == 39 || aMapTypeId == 62)
			return true;

		return false;
	}




		//==========================================================================================
		public static void Load(string filePath)
		{
			// Only the first table of the XML is used. It replaces mapTypeZooms, and PopulateList
			// then rebuilds the list from it.
			var mapTypeZoomsXDS = new DataSet();
			mapTypeZoomsXDS.ReadXml(filePath);
			mapTypeZooms = mapTypeZoomsXDS.Tables[0];

			PopulateList();
		}

		//==========================================================================================
		public static async Task LoadIfNotAlreadyLoaded()
		{
			// Tests the DataTable, which only Load fills, while LoadLocalDb fills the list and
			// itself returns early when the list already has rows.
			if (mapTypeZooms.Rows.Count != 0)
				return;

			await LoadLocalDb();
		}

		//==========================================================================================
		public static void Load(byte[] data)
		{
			var mapTypeZoomsXDS = new DataSet();
			// Byte-array counterpart of Load(string): the same parsing, but from memory, for data
			// produced by LoadBytes.
			var s = new MemoryStream(data);
			mapTypeZoomsXDS.ReadXml(s);
			s.Close();
			mapTypeZooms = mapTypeZoomsXDS.Tables[0];

			PopulateList();
		}

		//==========================================================================================
		public static void Save(string filePath)
		{
			// DataTable.WriteXml throws when the table has no name, and the DataTable created by
			// the field initializer starts unnamed.
			mapTypeZooms.TableName = "mapTypeZooms";
			mapTypeZooms.WriteXml(filePath);
		}

		//==========================================================================================
		public static byte[] LoadBytes()
		{
			// Returns null only if the field has been set to null; an empty table still produces
			// XML bytes.
			if (mapTypeZooms == null)
				return null;

			var s = new MemoryStream();
			mapTypeZooms.TableName = "mapTypeZooms";
			mapTypeZooms.WriteXml(s);
			return s.ToArray();
		}

		//==========================================================================================
		static void PopulateList()
		{
			MtzDataDb d;

			// Drains the bag one item at a time, so rows from any earlier load are removed before
			// the rebuild.
			while (!mapTypeZoomslist.IsEmpty)
				mapTypeZoomslist.TryTake(out d);

			AllowedMapTypes.Clear();
			// A column missing from the XML makes the row indexer throw, which stops the rebuild
			// partway through.
			foreach (DataRow r in mapTypeZooms.Rows)
			{
				var newMtzData = new MtzDataDb
				{
					MapTypeID = r["mapTypeID"].ToString(),
					Name = r["name"].ToString(),
					Scale = r["scale"].ToString(),
					TileFormat = r["tileFormat"].ToString(),
					MapDatum = r["mapDatum"].ToString(),
					ShortName = r["shortName"].ToString()
				};

				// countryID is optional. Without the column it stays unassigned, and
				// MapTypeCountryID then converts a null string, which gives 0.
				if (r.Table.Columns.Contains("countryID"))
					newMtzData.countryID = r["countryID"].ToString();

				newMtzData.MapTypeZoomID = r["mapTypeZoomID"].ToString();
				newMtzData.MapTypeID1 = r["mapTypeID1"].ToString();
				newMtzData.Zoom = r["zoom"].ToString();
				newMtzData.TileSide = r["tileSide"].ToString();
				newMtzData.CmPerPixel = r["cmPerPixel"].ToString();
				newMtzData.PkgSize = r["pkgSize"].ToString();
				// DataRow name lookup falls back to case-insensitive matching, so "CmTileSide" and
				// "shortname" still find columns spelled in another case.
				newMtzData.CmTileSide = r["CmTileSide"].ToString();
				newMtzData.Cartographer = r["cartographer"].ToString();

				mapTypeZoomslist.Add(newMtzData);

				// An exact text match, unlike the tolerance used in LoadLocalDb: only "1"
				// qualifies here, and "1.0" does not.
				if (newMtzData.Zoom == "1")
				{
					AllowedMapTypes.Add(new Tuple<int, int, string, string>
						(
							Convert.ToInt32(r["mapTypeID"].ToString(), CultureInfo.InvariantCulture), 
							Convert.ToInt32(r["mapTypeZoomID"].ToString(), CultureInfo.InvariantCulture), 
							r["name"].ToString(), 
							r["shortname"].ToString()
						)
					);
                }
            }
		}

		//==========================================================================================
		public static MtzData GetMtzData(int aMapTypeZoomID)
		{
            // Finds the first row whose ID text matches and wraps it; when none matches, the
            // MtzData constructor receives null.
            return  new MtzData(mapTypeZoomslist.FirstOrDefault(t => t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture)));
		}

		//==========================================================================================
		public static int MapTypeZoomID(string aName, float aZoom, bool isLongName = false) // Short name or long name.
		{
            // -1 means no match or an ID that would not convert.
            var mapTypeZoomID = -1;

			try
			{
				// The zoom has to match as invariant text, e.g. 2.5f is "2.5", so a stored "2.50"
				// would not match. A ConcurrentBag has no fixed order, so among duplicate rows the
				// one returned is not defined.
				var mtzData = 
					!isLongName ? 
						mapTypeZoomslist.FirstOrDefault(t => t.ShortName == aName && t.Zoom == aZoom.ToString(CultureInfo.InvariantCulture)) :
						mapTypeZoomslist.FirstOrDefault(t => t.Name == aName && t.Zoom == aZoom.ToString(CultureInfo.InvariantCulture))
				;

				if (mtzData != null)
					mapTypeZoomID = Convert.ToInt32(mtzData.MapTypeZoomID);
			}
			catch (Exception)
				{ }

			return mapTypeZoomID;
		}

		//==========================================================================================
		public static int MapTypeZoomID(int mapTypeID, float aZoom)
		{
			var mapTypeZoomID = -1;

			try
			{
				// Rounds to two decimals before formatting, e.g. 0.3333f becomes 0.33 and then
				// "0.33", so float noise does not spoil the text match.
				aZoom = (float)Math.Round((double)aZoom, 2);
				var mtzData =	mapTypeZoomslist.
								FirstOrDefault(t => t.MapTypeID == mapTypeID.ToString(CultureInfo.InvariantCulture) && t.Zoom == aZoom.ToString(CultureInfo.InvariantCulture));

				if (mtzData == null)
					return -1;
				
				mapTypeZoomID = Convert.ToInt32(mtzData.MapTypeZoomID, CultureInfo.InvariantCulture);
			}
			catch (Exception)
				{ }

			return mapTypeZoomID;
		}

		//==========================================================================================
		public static TileFormat TileFormatFromMapTypeId(int aMapTypeID)
		{
			// Uses the zoom-1 row of the map type. When the type has no such row the ID is -1, and
			// that falls to the TileStdImg default.
			return TileFormat(MapTypeZoomID(aMapTypeID, 1));
		}

		//==========================================================================================
		public static TileFormat TileFormat(int aMapTypeZoomID)
		{
			if (aMapTypeZoomID < 0)
				return OMN2.Map.TileFormat.TileStdImg;

			var mtzData =   mapTypeZoomslist.
				            FirstOrDefault(t => t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

			if (mtzData == null)
				return OMN2.Map.TileFormat.TileStdImg;

			// Enum.Parse accepts either a member name or a numeric string, and the loaders store
			// the tile format as a number converted to text. Text that is neither makes it throw.
			return (TileFormat) Enum.Parse(typeof(TileFormat), mtzData.TileFormat);
		}

		//==========================================================================================
		public static string MapTypeShortName(int aMapTypeZoomID)
		{
			// Returns "" on a miss. GetMinMapTypeZoom relies on that empty string, while the Get*
			// methods below return null instead.
			var mtzData =  mapTypeZoomslist.
						   FirstOrDefault(t => t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

			if (mtzData == null)
				return "";

			return mtzData.ShortName;
		}

		//==========================================================================================
		public static int Cartographer(int aMapTypeZoomID)
		{
			var mtzData =   mapTypeZoomslist.
							FirstOrDefault(t => t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

			if (mtzData == null)
				return -1;

			// -1 on a miss; a null Cartographer string converts to 0.
			return Convert.ToInt32(mtzData.Cartographer, CultureInfo.InvariantCulture);
		}

		//==========================================================================================
		public static int MapTypeCountryID(int aMapTypeZoomID)
		{
			var mtzData =	mapTypeZoomslist.
							FirstOrDefault(t => t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

			if (mtzData == null)
				return -1;

			return Convert.ToInt32(mtzData.countryID, CultureInfo.InvariantCulture);
		}

		//==========================================================================================
		public static string MapTypeLongName(int aMapTypeZoomID)
		{
			var mtzData =   mapTypeZoomslist.
							FirstOrDefault(t => t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

			if (mtzData == null)
				return "";

			return mtzData.Name;
		}

		//==========================================================================================
		public static int MapTypeZoomID(string aShortName, float aZoom, float aPkgSize)
		{
			int mapTypeZoomID;
			try
			{
				// When nothing matches, FirstOrDefault returns null and reading MapTypeZoomID
				// throws. The catch turns that into -1. The package size must also match as text,
				// e.g. 10f is "10".
				mapTypeZoomID = Convert.ToInt32(mapTypeZoomslist.FirstOrDefault(t => t.ShortName == aShortName && t.Zoom == aZoom.ToString(CultureInfo.InvariantCulture)
							&& t.PkgSize == aPkgSize.ToString(CultureInfo.InvariantCulture)).MapTypeZoomID, CultureInfo.InvariantCulture);
			}
			catch (Exception)
				{ return -1; }

			return mapTypeZoomID;
		}

		//==========================================================================================
		public static int MapTypeZoomIDName(string aName, float aZoom, float aPkgSize)
		{
			int mapTypeZoomID;
			try
			{
				// Same as the short-name overload, but it matches the long name.
				mapTypeZoomID = Convert.ToInt32(mapTypeZoomslist.FirstOrDefault(t => t.Name == aName && t.Zoom == aZoom.ToString(CultureInfo.InvariantCulture)
							&& t.PkgSize == aPkgSize.ToString(CultureInfo.InvariantCulture)).MapTypeZoomID, CultureInfo.InvariantCulture);
			}
			catch (Exception)
				{ return -1; }

			return mapTypeZoomID;
		}

		//==========================================================================================
		public static List<int> PkgSizes(string aName, double aZoom)
		{
			var tmp = new List<int>();
			try
			{
			    // Double zoom formatting gives 1.0 as "1", which matches rows stored as "1".
			    var sizes = mapTypeZoomslist.Where(mType => mType.Name == aName && mType.Zoom == aZoom.ToString(CultureInfo.InvariantCulture));
			    // int.Parse rejects a fractional size such as "2.5"; the catch then returns the
			    // list as it stands.
			    var sizesI = sizes.Select(mType => int.Parse(mType.PkgSize));
			    tmp.AddRange(sizesI);
			}
			catch (Exception)
				{ return tmp; }
			
			return tmp;
		}

		//==========================================================================================
		public static int MapTypeIDFromShortName(string aShortName)
		{
            // Count() runs the whole query, parsing every match, and FirstOrDefault runs it again.
            // A non-numeric MapTypeID throws here because nothing catches it. The query is never
            // null.
            var mapTypeIDs = mapTypeZoomslist.Where(mType => mType.ShortName == aShortName).Select(mType => int.Parse(mType.MapTypeID));

            if (mapTypeIDs != null && mapTypeIDs.Count() > 0)
                return mapTypeIDs.FirstOrDefault();

            return -1;
		}

		//==========================================================================================
		public static int MapTypeIDFromLongName(string aLongName)
		{
            var mapTypeIDs = mapTypeZoomslist.Where(mType => mType.Name == aLongName).Select(mType => int.Parse(mType.MapTypeID));
            if (mapTypeIDs != null && mapTypeIDs.Count() > 0)
                return mapTypeIDs.FirstOrDefault();

            return -1;
		}

		//==========================================================================================
		public static int MapTypeID(int mtzi)
		{
            // Each zoom ID is expected to appear once, so this normally resolves to a single map
            // type; -1 when the ID is unknown.
            var mapTypeIDs = mapTypeZoomslist.Where(mType => mType.MapTypeZoomID == mtzi.ToString(CultureInfo.InvariantCulture)).Select(mType => int.Parse(mType.MapTypeID));
            if (mapTypeIDs != null && mapTypeIDs.Count() > 0)
                return mapTypeIDs.FirstOrDefault();

            return -1;
		}

		//==========================================================================================
		public static int Scale(int aMapTypeZoomID)
		{
			var mtzData =   mapTypeZoomslist.
							FirstOrDefault(t => t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

			if (mtzData != null)
                return Convert.ToInt32(mtzData.Scale, CultureInfo.InvariantCulture);
			
			return -1;
		}

		//==========================================================================================
		public static int MapDatum(int aMapTypeZoomID)
		{
			// Can block the calling thread while the rows are fetched.
			CheckDbIsLoaded();

			var mtzData =   mapTypeZoomslist.FirstOrDefault(t => t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

			if (mtzData != null)
                return Convert.ToInt32(mtzData.MapDatum, CultureInfo.InvariantCulture);
			
			return -1;
		}

		//==========================================================================================
		public static float CMPerPixel(int aMapTypeZoomID, int zoom)
		{
			// Swaps the given zoom ID for the zoom-1 ID of the same map type, so the result is the
			// base zoom's cm per pixel. For example, a zoom-4 ID of some type returns that type's
			// zoom-1 value.
			var id = MapTypeZoomID(MapTypeID(aMapTypeZoomID), 1);
			return CMPerPixelFromMTZI(id);
		}
		public static float CMPerPixelFromMTZI(int aMapTypeZoomID)
		{
			var mtzData =   mapTypeZoomslist.
							FirstOrDefault(t => t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

			if (mtzData != null)
                return Convert.ToSingle(mtzData.CmPerPixel, CultureInfo.InvariantCulture);

			// -1 on a miss, which callers can tell apart from a real positive scale.
			return -1;
		}

		//==========================================================================================
		public static float CMTileSide(int aMapTypeZoomID)
		{
			var mtzData =   mapTypeZoomslist.
							FirstOrDefault(t => t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

			if (mtzData != null)
                return Convert.ToSingle(mtzData.CmTileSide, CultureInfo.InvariantCulture);

			return -1;
		}

		//==========================================================================================
		public static int TilesPerSideOfPkg(int aMapTypeZoomID)
		{
			// Package size is multiplied by 100000 to get centimetres, e.g. 10 × 100000 / 50000 cm
			// per tile = 20 tiles. The cast truncates, so 10 × 100000 / 30000 gives 33.
			float pkgSideM = PkgSize(aMapTypeZoomID);
			float tileSideCM = CMTileSide(aMapTypeZoomID);

			// Guards against a zero tile side. An unknown ID gives a package size of 0 and a tile
			// side of -1, so the result is 0.
			if (tileSideCM == 0)
				return 0;

			return (int) (pkgSideM * 100000 / tileSideCM);
		}

		//==========================================================================================
		public static double TileSideKm(int aMapTypeZoomID)
		{
			float pkgSideKM = PkgSize(aMapTypeZoomID);
			var tilesOnSideOfPkg = TilesPerSideOfPkg(aMapTypeZoomID);

			// Float division by the tile count, e.g. 10 / 20 = 0.5. A count of 0 gives infinity,
			// or NaN when the package size is also 0, rather than throwing.
			return pkgSideKM / tilesOnSideOfPkg;
		}

		//==========================================================================================
		public static int SizeOfPackageInPixels(int aMapTypeZoomID)
		{
			int tilesOnSideOfPkg = TilesPerSideOfPkg(aMapTypeZoomID);
			int pixelsPerSideOfTile = (int) tileSide(aMapTypeZoomID);

			// Tiles per side times pixels per tile side, e.g. 20 × 256 = 5120. An unknown ID
			// yields 0.
			return tilesOnSideOfPkg * pixelsPerSideOfTile;

		}

		//==========================================================================================
		public static float PkgSize(int aMapTypeZoomID)
		{
			var mtzData =   mapTypeZoomslist.
							FirstOrDefault(t => t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

			if (mtzData == null)
				return 0;

			// 0 on a miss, which TilesPerSideOfPkg and TileSideKm carry into their results.
			return Convert.ToSingle(mtzData.PkgSize, CultureInfo.InvariantCulture);
		}

		//==========================================================================================
		public static float tileSide(int aMapTypeZoomID)
		{
			var mtzData =   mapTypeZoomslist.
							FirstOrDefault(t => t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

			if (mtzData == null)
				return 0;

			// Pixel width of one tile; 0 on a miss.
			return Convert.ToSingle(mtzData.TileSide, CultureInfo.InvariantCulture);
		}

		//==========================================================================================
		public static float GetZoom(int aMapTypeZoomID)
		{
			var mtzData =   mapTypeZoomslist.FirstOrDefault(t => t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

			if (mtzData == null)
				return 0;

            // 0 on a miss, which is not a valid zoom, so callers can detect it.
            return Convert.ToSingle(mtzData.Zoom, CultureInfo.InvariantCulture);
		}

		// ================================================================================
		public static string GetShortName(int mapTypeID)
		{
            // Matches any zoom row of the map type, so only fields shared by all its zooms are
            // meaningful here.
            var mtzData =   mapTypeZoomslist.FirstOrDefault(t => t.MapTypeID == mapTypeID.ToString(CultureInfo.InvariantCulture));

			if (mtzData == null)
				return null;

			return mtzData.ShortName;
		}

		// ================================================================================
		public static string GetName(int mapTypeID)
		{
            // Same row search as GetShortName, returning the long name; null when the map type is
            // unknown.
            var mtzData =   mapTypeZoomslist.FirstOrDefault(t => t.MapTypeID == mapTypeID.ToString(CultureInfo.InvariantCulture));

			if (mtzData == null)
				return null;

			return mtzData.Name;
		}

        // ================================================================================
        public static string GetMapType(int mapTypeID)
        {
            // Returns the same value as GetShortName.
            var mtzData = mapTypeZoomslist.FirstOrDefault(t => t.MapTypeID == mapTypeID.ToString(CultureInfo.InvariantCulture));

            if (mtzData == null)
                return null;

            return mtzData.ShortName;
        }

        // ================================================================================
        public static string GetMapTypeFromMTZI(int mapTypeZoomID)
        {
            // Keyed by zoom ID. Unlike MapTypeShortName, a miss returns null rather than "".
            var mtzData = mapTypeZoomslist.FirstOrDefault(t => t.MapTypeZoomID == mapTypeZoomID.ToString(CultureInfo.InvariantCulture));

            if (mtzData == null)
                return null;

            return mtzData.ShortName;
        }

        // ================================================================================
        public static string GetMapTypeNameFromMTZI(int mapTypeZoomID)
        {
            // Long-name counterpart of GetMapTypeFromMTZI; also null on a miss.
            var mtzData = mapTypeZoomslist.FirstOrDefault(t => t.MapTypeZoomID == mapTypeZoomID.ToString(CultureInfo.InvariantCulture));

            if (mtzData == null)
                return null;

            return mtzData.Name;
        }

		// ================================================================================
		public static float[] GetMapTypeZooms(string mapType)
		{
            // Sorts numerically, not as text, so 10 comes after 2. An unknown short name gives an
            // empty array.
            return mapTypeZoomslist.Where(mType => mType.ShortName == mapType).OrderBy(mType => Convert.ToSingle(mType.Zoom, CultureInfo.InvariantCulture))
																		   .Select(mType => Convert.ToSingle(mType.Zoom, CultureInfo.InvariantCulture))
																		   .ToArray();
        }

		// ================================================================================
		public static float[] GetMapTypeZooms(int mapTypeZoomID)
		{
			// An unknown zoom ID resolves to "", so only rows with an empty short name would
			// match.
			return GetMapTypeZooms(MapTypeShortName(mapTypeZoomID));
		}

		// ================================================================================
		public static float GetMinMapTypeZoom(int mapTypeZoomID)
		{
			var shortName = MapTypeShortName(mapTypeZoomID);

			// Returns the base zoom 1 when the ID is negative or unknown.
			if (mapTypeZoomID < 0 || shortName == "")
				return 1.0f;

			// The array already comes back sorted; a non-empty short name means at least the row
			// for this ID matches, so First() has an element.
			var zs = GetMapTypeZooms(shortName).ToList();
			zs.Sort();

            return zs.First();
		}

		// ================================================================================
		public static int[] GetMapTypeZoomIDs(string mapType)
		{
			// Highest ID first; the sort is numeric, so ID 100 comes before ID 99.
			return mapTypeZoomslist.Where(mType => mType.ShortName == mapType).OrderByDescending(mType => Convert.ToInt32(mType.MapTypeZoomID, CultureInfo.InvariantCulture))
                                                                   .Select(mType => Convert.ToInt32(mType.MapTypeZoomID, CultureInfo.InvariantCulture))
                                                                   .ToArray();

		}

		// ================================================================================
		public static int[] GetMapTypeZoomIDs(int mapTypeZoomID)
		{
			return GetMapTypeZoomIDs(MapTypeShortName(mapTypeZoomID));
		}

		// ================================================================================
		public static int[] GetMapTypeZoomIDsFromMapTypeID(int mapTypeID)
		{
			// An unknown map type makes GetShortName return null, and the search then matches only
			// rows whose short name is null.
			return GetMapTypeZoomIDs(GetShortName(mapTypeID));
		}

		// ================================================================================
		public static string[] GetMapTypeShortNames()
		{
                // One entry per short name, even when that name has several zoom rows.
                return mapTypeZoomslist.Select(mType => mType.ShortName).Distinct().ToArray();
		}

		public static bool IsVisible(int mtzi)
		{
            // False only for these two zoom IDs.
            if (mtzi == 1060 || mtzi == 1069)
                return false;

            return true;
		}

		/// <summary>
		/// Filled only by Load, and it is the source that Save and LoadBytes write out. LoadLocalDb
		/// does not touch it.
		/// </summary>
		public static System.Data.DataTable mapTypeZooms = new DataTable();
		/// <summary>
		/// The row list shared by every lookup. It is filled by LoadLocalDb or PopulateList and
		/// scanned linearly with string comparisons.
		/// </summary>
		static ConcurrentBag<MtzDataDb> mapTypeZoomslist = new ConcurrentBag<MtzDataDb>();
        
        /// <summary>
        /// Set while LoadLocalDb runs, so overlapping calls return instead of adding the rows
        /// twice.
        /// </summary>
        static bool _loading = false;
	}
}
