/*
 * Finds map tiles in package files on disk. A package path is built from the map type, zoom,
 * package size and the package's column and row under the packages folder, then the .pkg file is
 * opened and the tile's index entry is looked up. DoesTileExistOnDisk(Stream, ...) parses the
 * header and the compressed index block itself, shifting its byte offsets by an amount chosen from
 * a creator marker in the header. PackageIndex uses MapPackage loaders and keeps parsed index
 * tables in a static cache shared by all callers. An entry that is missing or has Offset -1 means
 * the tile is absent. GetAvaliableLocalMapFolder lists the drives that hold a copy of the map data
 * folder.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using OMN2.Grids;
using OMN2.Map;
using OMN2.Utils;
using ICSharpCode.SharpZipLib.Zip.Compression;
using OMN2.Models.MyMaps;
using OMN2.Models.Legacy;
using System.Collections.Concurrent;
using System.Collections.Generic;
using VeldeLia;
using System.Globalization;

namespace OMN2.ViewModels
{
    public class PackagesViewModel
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static PackagesViewModel _instance;

        /// <summary>
        /// Parsed index tables keyed by PkgPoint.HashString(). PackageIndex fills it and empties
        /// all of it once it holds more than 15 entries.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Indices> PackageIndexes
            = new ConcurrentDictionary<string, Indices>();

		/// <summary>
		/// Protected, so outside code reaches the object through Instance.
		/// </summary>
		protected PackagesViewModel() {
		}

        /// <summary>
        /// Moves the root of MapDataPath onto each ready drive that is not a CD-ROM or network
        /// drive, and keeps that drive if the moved folder exists. For example, "C:\Maps\Data"
        /// checked on drive "D:\" becomes "D:\Maps\Data".
        /// </summary>
        public static ObservableCollection<string> GetAvaliableLocalMapFolder() {
			var localMapFolder = new ObservableCollection<string>();
			var drives = DriveInfo.GetDrives().Where(drive => drive.IsReady && drive.DriveType != DriveType.CDRom && drive.DriveType != DriveType.Network).ToList();
			localMapFolder.Clear();
			foreach (DriveInfo drive in drives) {
				string dir = StaticSettings.MapDataPath.Replace(Path.GetPathRoot(StaticSettings.MapDataPath), drive.Name);
				if (Directory.Exists(dir)) {
					localMapFolder.Add(drive.Name);
				}
			}
			return localMapFolder;
		}

        public static PackagesViewModel Instance
        {
            get { return _instance ?? (_instance = new PackagesViewModel()); }
        }

        /// <summary>
        /// An unknown map type gives false without touching the disk.
        /// </summary>
        public bool DoesTileExistOnDisk(PixelPoint pixelPoint)
        {
            var mapType = MapTypes.GetMapTypeFromMTZI(pixelPoint._MapTypeZoomID);

            if (mapType == null)
            {
                return false;
            }

            var mapTile = new MapTilePoint(pixelPoint);

            return DoesTileExistOnDisk(mapTile, mapType);
        }

        public bool DoesTileExistOnDisk(MapTilePoint mapTile)
        {
            var mapType = MapTypes.GetMapTypeFromMTZI(mapTile._MapTypeZoomID);
            return mapType != null && DoesTileExistOnDisk(mapTile, mapType);
        }

        /// <summary>
        /// Returns false if the package file is missing. If reading it throws, the message is
        /// written to the console and the result is false.
        /// </summary>
        private bool DoesTileExistOnDisk(MapTilePoint mapTile, string mapType)
        {


            bool tileExists = false;
            var zoom = MapTypes.GetZoom(mapTile._MapTypeZoomID);
            var pkgSize = MapTypes.PkgSize(mapTile._MapTypeZoomID);
            var pkgPoint = new PkgPoint(mapTile);

            var mapTypeAndZoom = Path.Combine(StaticSettings.PackagesFolder,
                mapType, "1", zoom.ToString(CultureInfo.InvariantCulture));

            // CreateDirectory makes any missing folders in the chain and returns their info. This
            // existence check can therefore leave empty directories behind.
            var packageFilePathInfo = Directory.CreateDirectory(Path.Combine(mapTypeAndZoom,
                pkgSize.ToString(CultureInfo.InvariantCulture), ((int)pkgPoint.x).ToString(CultureInfo.InvariantCulture)));

			String packageFilePath = Path.Combine(packageFilePathInfo.FullName, string.Format("{0}_{1}.pkg",
				(int)pkgPoint.x, (int)pkgPoint.y));
			if (!File.Exists(packageFilePath)) {
				return false;
			}
			try
            {
                using (var packageStream = new FileStream(packageFilePath,
                    FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The tile's position inside the package is truncated to int for the index
                    // lookup.
                    var pkgTileP = new PkgTilePoint(mapTile);

                    tileExists = DoesTileExistOnDisk(packageStream, (int)pkgTileP.x, (int)pkgTileP.y);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error " + ex.Message);
            }

            return tileExists;
        }

        public static bool DoesPkgExistOnDisk(MapTilePoint mapTile)
        {
            var mapType = MapTypes.GetMapTypeFromMTZI(mapTile._MapTypeZoomID);
            var zoom = MapTypes.GetZoom(mapTile._MapTypeZoomID);
            var pkgPoint = new PkgPoint(mapTile);

            return DoesPkgExistOnDisk(mapTile, pkgPoint, mapType, zoom);
        }

        public static bool DoesPkgExistOnDisk(MapTilePoint mapTile, PkgPoint pkgPoint, string mapType, float zoom)
        {
            var pkgSize = MapTypes.PkgSize(mapTile._MapTypeZoomID);
            var packageFilePath = PackageFilePath(pkgPoint, mapType, zoom, pkgSize);
            return File.Exists(packageFilePath);
        }

        /// <summary>
        /// Uses the same layout as the private DoesTileExistOnDisk. For example, pkgPoint (12.7,
        /// 5.2) at zoom 14 with package size 2 gives PackagesFolder/type/1/14/2/12/12_5.pkg,
        /// because the int casts truncate.
        /// </summary>
        public static string PackageFilePath(PkgPoint pkgPoint, string mapType, float zoom, float pkgSize)
        {
            return Path.Combine(
                StaticSettings.PackagesFolder,
                mapType,
                "1",
                zoom.ToString(CultureInfo.InvariantCulture),
                pkgSize.ToString(CultureInfo.InvariantCulture),
                ((int)pkgPoint.x).ToString(CultureInfo.InvariantCulture),
                string.Format("{0}_{1}.pkg",
                (int)pkgPoint.x, (int)pkgPoint.y));
        }

        /// <summary>
        /// Disposing the BinaryReader also closes the stream it was given, so the caller cannot
        /// reuse that stream afterward.
        /// </summary>
        public static bool DoesTileExistOnDisk(Stream packagestream, int x, int y)
        {
            bool tileExists = false;

            if (packagestream == null)
            {
                return false;
            }

            using (var b = new BinaryReader(packagestream))
            {
                //We have 16 bytes headers common
                b.ReadBytes(16);

                // GetDiffFromOriginal puts the position back, so the next read continues right
                // after the 16 common header bytes.
                int different_from_original = GetDiffFromOriginal(b);

                //Remain Header Bytes
                var mapPackageHeader = ReadHeader(b.ReadBytes(863 + different_from_original), different_from_original);

                // Indices and tile bytes
                var indices = b.ReadBytes(mapPackageHeader.IndicesSize);

                var indices2 = ReadIndices(mapPackageHeader, indices, different_from_original);
                var indexConception = new Index { X = x, Y = y };
                // Contains returns the matching Index or null. Both null and Offset -1 count as
                // "no tile".
                var output = indices2.Contains(indexConception);

                if (output != null && output.Offset != -1)
                {
                    tileExists = true;
                }
            }

            return tileExists;
        }

        /// <summary>
        /// Returns the tile bytes, or null when the tile is absent. It also returns null when the
        /// package has expired and the subscription date for its map type has passed; an Expires
        /// value of DateTime.MinValue means the package never expires.
        /// </summary>
        public static byte[] PackageIndex(string aPackageFilePath, float x, float y, PkgPoint aPkgPoint)
        {
            byte[] fileContents;
            Indices indices = new Indices();
            // indicesFound is true only on a cache hit. When it is true, indices holds the cached
            // table.
            var indicesFound = PackageIndexes?.TryGetValue(aPkgPoint.HashString(), out indices);
            using (var packageStream = new FileStream(aPackageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                packageStream.Seek(16, SeekOrigin.Begin);
                var mapPackageHeader = MapPackage.LoadHeader(packageStream);
                // This check runs before the indices are loaded, so an expired package never
                // enters the cache.
                if (mapPackageHeader.Expires != DateTime.MinValue &&
                    mapPackageHeader.Expires < DateTime.UtcNow &&
                    Maps.GetDateTimeOfSub(MapTypes.MapTypeID(aPkgPoint._MapTypeZoomID))
                    < DateTime.UtcNow) {
                    return null;
                }
                if (indicesFound != true) {
                    indices = MapPackage.LoadIndices(mapPackageHeader, packageStream);
                }
                // TryAdd does nothing if the key is already there. Adding a 16th entry clears the
                // whole cache, including the new entry. The lookup below still uses the local
                // indices.
                PackageIndexes?.TryAdd(aPkgPoint.HashString(), indices);
                if (PackageIndexes?.Count > 15) {
                    PackageIndexes.Clear();
                }
                var index = indices.Contains(new Index { X = x, Y = y });
                if (index == null || index.Offset == -1) {
                    return null;
                }
                fileContents = MapPackage.LoadJustTile(packageStream, index);

            }
            return fileContents;
        }

        /// <summary>
        /// Unlike PackageIndex, this throws for an absent tile instead of returning null.
        /// </summary>
        public static byte[] GetPackageTile(Stream packagestream, Index outputIndex)
        {
            if (outputIndex == null || outputIndex.Offset == -1)
            {
                throw new Exception("Tile not found in package");
            }

            return MapPackage.LoadTile(packagestream, outputIndex).Binary;
        }

        /// <summary>
        /// Looks at 16 bytes starting 23 bytes past the current position and compares them as UTF-8
        /// with known markers to pick an offset shift. An unmatched marker gives 0. The caller has
        /// already skipped 16 bytes, so the marker spans absolute bytes 39 to 54.
        /// </summary>
        private static int GetDiffFromOriginal(BinaryReader binaryReader)
        {
            int different_from_original = 0;

            // Diff specified inside the first 40 bytes
            var current_position = binaryReader.BaseStream.Position;
            binaryReader.ReadBytes(23);
            var creator_marker = Encoding.UTF8.GetString(binaryReader.ReadBytes(16));

            if (creator_marker == "Convert Gazeeter")
            {
                different_from_original = -3;
            }
            else if (creator_marker == "Convert az gazee")
            {
                different_from_original = 2;
            }
            else if (creator_marker == "Cut_IGN_Gazeeter")
            {
                different_from_original = -6;
            }
            else if (creator_marker == "SimpleConversion")
            {
                different_from_original = -3;
            }
            else if (creator_marker == "PackageBuilderEn")
            {
                different_from_original = -2;
            }

            binaryReader.BaseStream.Position = current_position;
            return different_from_original;
        }

        /// <summary>
        /// The offsets count from the start of the array, which starts at absolute byte 16. With a
        /// shift of -3, Format is read at 734 and IndicesSize at 762 + 8 = 770.
        /// </summary>
        public static MapPackageHeader ReadHeader(byte[] bytes, int different_offset)
        {
            var output = new MapPackageHeader
            {
                Format = (PackageFormat)ReadInt(bytes, 737 + different_offset)
            };

            // Base offset - 765
            var offset = 765 + different_offset;

            output.IndicesSize = ReadInt(bytes, offset + 8);
            output.UncompressedIndicesSize = ReadInt(bytes, offset + 12);
            output.ZoomLevel = ReadInt(bytes, offset + 16);
            output.TileSizeKM = ReadFloat(bytes, offset + 20);
            output.PackageTileSizeKM = ReadFloat(bytes, offset + 24);
            return output;
        }

        /// <summary>
        /// The stored Int64 is read as a tick count.
        /// </summary>
        private static DateTime ReadDateTime(byte[] bytes, int offset)
        {
            return new DateTime(BitConverter.ToInt64(bytes, offset));
        }

        private static int ReadInt(byte[] bytes, int offset)
        {
            return BitConverter.ToInt32(bytes, offset);
        }

        private static float ReadFloat(byte[] bytes, int offset)
        {
            return BitConverter.ToSingle(bytes, offset);
        }

        /// <summary>
        /// Inflates the first IndicesSize compressed bytes into a buffer of UncompressedIndicesSize
        /// bytes, then parses that buffer.
        /// </summary>
        public static Indices ReadIndices(MapPackageHeader header, byte[] indicesCompressed, int diff_from_original)
        {
            var indicesBinarySerialized = new byte[header.UncompressedIndicesSize];

            var inflater = new Inflater();
            inflater.SetInput(indicesCompressed, 0, header.IndicesSize);
            inflater.Inflate(indicesBinarySerialized);

            return ReadIndicesFromBinary(indicesBinarySerialized, diff_from_original);
        }

        /// <summary>
        /// Reads the row and column counts, then reads numrow × numcol entries of 29 bytes each,
        /// stored row after row. With a shift of 0 and 2×3 entries, offset3 = 40 and totalOffset =
        /// 262 + 40 + 116 + 3 = 421. Entry (1,2) is then at 421 + 5 × 29 = 566.
        /// </summary>
        public static Indices ReadIndicesFromBinary(byte[] indicesBinarySerialized, int diff_from_original)
        {
            var offset = 201 + diff_from_original;
            var offset_from_base_date = 23;
            var offset_from_base_num_row = 27;

            var numrow = ReadInt(indicesBinarySerialized, offset + offset_from_base_date);
            var numcol = ReadInt(indicesBinarySerialized, offset + offset_from_base_num_row);

            var output = new Indices(numrow, numcol);

            var offset2 = 262 + diff_from_original;
            var offset3 = 5 * numrow * numcol + 10;
            var offset4 = 116;
            var totalOffset = offset2 + offset3 + offset4 + 3;
            var rowLength = 29;

            for (var i = 0; i < numrow; i++)
            {
                for (var j = 0; j < numcol; j++)
                {
                    // each Index occupies 29 byte in memory 28 + 1
                    var index = totalOffset + (i * numcol + j) * rowLength;
                    output.AllIndices[i, j] = ReadIndex(indicesBinarySerialized, index);
                }
            }

            return output;
        }

        /// <summary>
        /// Within one entry, X is at +9, Y at +13, the date ticks at +17 and Offset at +25.
        /// Offset's four bytes end at +29, which matches rowLength.
        /// </summary>
        private static Index ReadIndex(byte[] indicesBinarySerialized, int startOffset)
        {
            return new Index
            {
                X = ReadFloat(indicesBinarySerialized, startOffset + 9),
                Y = ReadFloat(indicesBinarySerialized, startOffset + 13),
                Date = ReadDateTime(indicesBinarySerialized, startOffset + 17),
                Offset = ReadInt(indicesBinarySerialized, startOffset + 25)
            };
        }
    }
}
