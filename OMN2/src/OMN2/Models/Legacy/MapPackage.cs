/*
 * Reads and writes map packages laid out as a 16-byte checksum, a BinaryFormatter-serialized
 * MapPackageHeader, a block holding the deflated Indices, and then tile records one after another.
 * WriteheaderAndIndices writes the first three parts from the start of the stream, and
 * AddToPackage appends one tile record and returns the offset an Index stores for it. The ReadAll
 * methods step past the checksum and read header then indices from the current position, and tiles
 * are loaded by seeking to each Index.Offset, where -1 marks an index with no tile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using VeldeLia;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace OMN2.Models.Legacy
{

    public static class MapPackage
    {
        /// <summary>
        /// Each record's name field holds this many chars padded with '\0'; LoadJustTile skips it
        /// as this many bytes, which holds when each char is written as one byte.
        /// </summary>
        public const int MaxFileNameSize = 256;

        /// <summary>
        /// Reads from the current position, so the stream must already be past the 16 checksum
        /// bytes.
        /// </summary>
        public static MapPackageHeader LoadHeader(Stream stream)
        {
            var deserialize = BinarySerializerHelper.GetFormatterIgnoreAssembly().Deserialize(stream);
            return (MapPackageHeader)deserialize;
        }

        /// <summary>
        /// The block on disk is UncompressedIndicesSize bytes long, so all of it is read, but only
        /// the first IndicesSize bytes go to the inflater. Example: indices serializing to 1000
        /// bytes that deflate to 300 take 1000 bytes on disk, 300 of data then 700 zero bytes.
        /// </summary>
        public static Indices LoadIndices(MapPackageHeader header, Stream stream)
        {
            var bytes = new BinaryReader(stream).ReadBytes((int)header.UncompressedIndicesSize);
            var sysArr = new byte[header.UncompressedIndicesSize];

            var inf = new Inflater();
            inf.SetInput(bytes, 0, header.IndicesSize);
            inf.Inflate(sysArr);
            using (var memStream = new MemoryStream(sysArr))
            {
                memStream.Seek(0, SeekOrigin.Begin);
                var deserialize = BinarySerializerHelper.GetFormatterIgnoreAssembly().Deserialize(memStream);
                return (Indices)deserialize;
            }
        }

        /// <summary>
        /// Serializes the indices to memory so their length is known, deflates them at level 1, and
        /// stores both lengths in the header before serializing it, since LoadIndices takes them
        /// from there; the full uncompressed-length buffer follows the header.
        /// </summary>
        public static void WriteheaderAndIndices(Stream stream, MapPackageHeader header, Indices indices)
        {
            Checksum.ReserveChecksum(stream);
            using (var indicesStream = new MemoryStream())
            {

                var formatter = BinarySerializerHelper.GetFormatterIgnoreAssembly();
                formatter.Serialize(indicesStream, indices);
                indicesStream.Seek(0, SeekOrigin.Begin);
                var indicesBytes = new BinaryReader(indicesStream).ReadBytes((int)indicesStream.Length);
                var serialize = new byte[indicesBytes.Length];

                header.UncompressedIndicesSize = (int)indicesBytes.Length;
                var def = new Deflater(1);
                def.SetInput(indicesBytes);
                def.Finish();
                header.IndicesSize = def.Deflate(serialize);

                formatter.Serialize(stream, header);
                new BinaryWriter(stream).Write(serialize, 0, header.UncompressedIndicesSize);
            }
        }


        /// <summary>
        /// Lazy: each tile is read only when enumerated, so the stream must stay open until
        /// enumeration ends.
        /// </summary>
        public static IEnumerable<MapTileInPackage> LoadTiles(Indices indices, Stream stream)
        {
            BinaryReader binReader = new BinaryReader(stream);
            foreach (var index in from Index i in indices.AllIndices where i.Offset != -1 select i)
            {
                yield return LoadTile(stream, binReader, index);
            }
        }

        public static IEnumerable<MapTileInPackage> LoadTiles(List<Index> indexes, Stream stream)
        {
            BinaryReader binReader = new BinaryReader(stream);
            foreach (var index in from Index i in indexes.Where(i => !(i.Offset == -1)) select i)
            {
                yield return LoadTile(stream, binReader, index);
            }
        }


        public static IEnumerable<MapTileInPackage> ReadAllTiles(Stream packagestream)
        {
            PackageFormat format;
            return ReadAllTiles(packagestream, out format);
        }


        public static Indices ReadAllIndices(Stream packagestream)
        {
            // Only moves the stream past the checksum bytes; the value read is not used.
            Checksum.ReadChecksum(packagestream);

            return LoadIndices(LoadHeader(packagestream), packagestream);
        }
        /// <summary>
        /// Header and indices are read at once, so the out values are set before the first tile is
        /// enumerated.
        /// </summary>
        public static IEnumerable<MapTileInPackage> ReadAllTiles(Stream packagestream, out MapPackageHeader header, out Indices indices)
        {
            Checksum.ReadChecksum(packagestream);

            header = LoadHeader(packagestream);
            indices = LoadIndices(header, packagestream);
            return LoadTiles(indices, packagestream);
        }

        public static IEnumerable<MapTileInPackage> ReadAllTiles(Stream packagestream, out PackageFormat format)
        {
            MapPackageHeader header;
            Indices indices;
            var tiles = ReadAllTiles(packagestream, out header, out indices);
            format = header.Format;
            return tiles;
        }


        /// <summary>
        /// Reads the 4-byte length at Offset, then jumps over the name field and returns only the
        /// data bytes.
        /// </summary>
        public static byte[] LoadJustTile(FileStream stream, Index index)
        {
            stream.Position = index.Offset;

            var intBytes = new byte[4];
            stream.Read(intBytes, 0, 4);

            var binLength = BitConverter.ToInt32(intBytes, 0);

            var bufferBin = new byte[binLength];
            stream.Position = index.Offset + 4 + MaxFileNameSize;
            stream.Read(bufferBin, 0, binLength);

            return bufferBin;
        }


        public static MapTileInPackage LoadTile(Stream stream, Index index)
        {
            BinaryReader binReader = new BinaryReader(stream);
            return LoadTile(stream, binReader, index);
        }

        /// <summary>
        /// Seeks for every tile, so indices can come in any order; the name's '\0' padding is
        /// stripped.
        /// </summary>
        static MapTileInPackage LoadTile(Stream stream, BinaryReader binReader, Index index)
        {
            if (index.Offset == -1)
            {
                return null;
            }
            MapTileInPackage tile = new MapTileInPackage();
            stream.Seek(index.Offset, SeekOrigin.Begin);
            int size = binReader.ReadInt32();
            var nameArr = binReader.ReadChars(MaxFileNameSize);
            tile.Binary = binReader.ReadBytes(size);
            tile.FileName = new string(nameArr);
            tile.FileName = tile.FileName.Replace("\0", "");
            tile.Index = index;
            return tile;
        }

        /// <summary>
        /// Appends a record of 4-byte data length, name padded to MaxFileNameSize chars and all of
        /// toAdd, and returns the package length before the append, which is where the record
        /// starts; the name must not exceed MaxFileNameSize chars.
        /// </summary>
        public static int AddToPackage(Stream package, Stream toAdd, string filename)
        {
            var oldPackageOffset = (int)package.Length;
            package.Seek(0, SeekOrigin.End);
            var w = new BinaryWriter(package);
            w.Write((int)toAdd.Length);
            var fname = new char[MaxFileNameSize];
            filename.CopyTo(0, fname, 0, filename.Length);
            w.Write(fname);
            using (BinaryReader binaryReader = new BinaryReader(toAdd))
            {
                var bytes = binaryReader.ReadBytes((int)toAdd.Length);
                w.Write(bytes);
            }

            return oldPackageOffset;
        }

        public static class BinarySerializerHelper
        {
            public static IFormatter GetFormatterIgnoreAssembly()
            {
                var ignoreDifferingVersion = new IgnoreAssemblyBinder();
                var buildinFor = new BinaryFormatter { Binder = ignoreDifferingVersion };
                return buildinFor;
            }
        }

        public class IgnoreAssemblyBinder : SerializationBinder
        {
            /// <summary>
            /// assemblyName is ignored so data written under another assembly version still binds
            /// by type name alone; Type.GetType with a name not qualified by assembly looks only in
            /// the executing assembly and the core library.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                // A package holds only its header and index types; any other type is refused.
                var type = Type.GetType(typeName);
                if (type == null || type.Namespace != typeof(MapPackageHeader).Namespace)
                    throw new SerializationException("Unexpected type in map package: " + typeName);
                return type;
            }
        }

    }
}
