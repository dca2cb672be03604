/*
 * Reads and writes the index at the start of a sorted place file and searches it by name prefix.
 * The layout is an optional magic number and version, then an Int32 count, then that many 12-byte
 * records. Each record holds eight UTF-8 bytes of a name's first four cleaned letters, followed by
 * an Int32 offset. GetOffsets relies on FindIndice's binary search, so the records must be ordered
 * as CharHelper.Compare orders them.
 */
using OMN2.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace OMN2.Helpers
{
    public class SortedFileHeader
    {
        /// <summary>
        /// New headers start at this version. FromStream replaces it with the value read from the
        /// stream, or with 0 when the magic number is absent.
        /// </summary>
        public const int LastVersion = 2;

        public SortedFileHeader()
        {
            Version = LastVersion;
        }

        public int Version { get; set; }

        public static SortedFileHeader FromStream(Stream stream)
        {
            SortedFileHeader header = new SortedFileHeader();

            BinaryReader reader = new BinaryReader(stream);

            if (HasMagicNumber(stream))
            {
                header.Version = reader.ReadInt32();
            }
            else
            {
                // old file version
                header.Version = 0;
            }

            header.NumPlaces = reader.ReadInt32();

            header.Indices = new SortedFileIndex[header.NumPlaces];

            for (int i = 0; i < header.NumPlaces; i++)
            {
                header.Indices[i] = SortedFileIndex.FromStream(reader);
            }

            return header;
        }

        private static byte[] MagicNumber = new byte[] { 0xD3, 0xD4, 0x7B, 0x9A, 0x0C, 0x15, 0x22, 0x2D };

        /// <summary>
        /// Requires a seekable stream. On a match the stream is left just past the magic bytes,
        /// ready to read the version. Otherwise it is rewound so that the count is read from byte
        /// 0.
        /// </summary>
        public static bool HasMagicNumber(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            stream.Seek(0, SeekOrigin.Begin);

            byte[] firstBytes = reader.ReadBytes(MagicNumber.Length);

            if (Enumerable.SequenceEqual(MagicNumber, firstBytes))
            {
                return true;
            }

            stream.Seek(0, SeekOrigin.Begin);
            return false;
        }

        public int NumPlaces { get; set; }
        public SortedFileIndex[] Indices { get; set; }

        /// <summary>
        /// Collects forward from the found record, then backward from the record before it,
        /// stopping each way at the first record that no longer matches. Offsets therefore do not
        /// come out in file order. Returns an empty list when nothing matches.
        /// </summary>
        internal List<int> GetOffsets(string name_beginning)
        {
            List<int> res = new List<int>();

            int indice = FindIndice(name_beginning);

            if (indice >= 0)
            {
                for (int i = indice; i < Indices.Length; i++)
                {
                    if (!SortedListFile.StartsWithWithoutCaseAndAccent(name_beginning, Indices[i].FourFirstCaracters))
                    {
                        break;
                    }
                    res.Add(Indices[i].Offset);
                }

                for (int i = indice - 1; i >= 0; i--)
                {
                    if (!SortedListFile.StartsWithWithoutCaseAndAccent(name_beginning, Indices[i].FourFirstCaracters))
                    {
                        break;
                    }
                    res.Add(Indices[i].Offset);
                }
            }
            return res;
        }


        /// <summary>
        /// Binary search over the half-open range [lowerIndex, higherIndex). With records ABBE,
        /// BARN, CARL, DOVE and the prefix "ca", the first probe is index 2, where CARL starts with
        /// CA, so 2 is returned. Returns -1 when nothing matches or the index is empty.
        /// </summary>
        private int FindIndice(string name_beginning)
        {
            int lowerIndex = 0;
            int higherIndex = Indices.Length;

            string fromUp = name_beginning.ToUpper();

            while (lowerIndex != higherIndex)
            {
                //middle index
                int midIndex = (lowerIndex + higherIndex) / 2;

                if (CharHelper.StartsWith(Indices[midIndex].FourFirstCaracters, fromUp))
                {
                    return midIndex;
                }

                // When one record is left, midIndex equals lowerIndex and that record has just
                // been tested, so the search stops.
                if (midIndex == lowerIndex || midIndex == higherIndex)
                {
                    break;
                }

                if (CharHelper.Compare(Indices[midIndex].FourFirstCaracters, fromUp) < 0)
                {
                    lowerIndex = midIndex;
                }
                else
                {
                    higherIndex = midIndex;
                }
            }

            return -1;
        }
    }

    public class SortedFileIndex
    {
        public SortedFileIndex()
        {
            FourFirstCaracters = String.Empty;
        }

        public string FourFirstCaracters { get; set; }
        public int Offset { get; set; }

        internal static SortedFileIndex FromStream(BinaryReader reader)
        {
            SortedFileIndex index = new SortedFileIndex();

            byte[] fourcharacters = reader.ReadBytes(8);
            // The zero padding written by WriteToStream decodes to '\0' characters, which
            // CharHelper's cleaning strips before comparing.
            index.FourFirstCaracters = Encoding.UTF8.GetString(fourcharacters);
            index.Offset = reader.ReadInt32();

            return index;
        }

        internal void MakeFourLetters(Place place)
        {
            string clean = CharHelper.GetCleanString(place.Name);

            // For example, "Saint-Émilion" gives "SAIN", while a cleaned name shorter than four
            // characters is stored as it is.
            FourFirstCaracters = (clean.Length < 4) ? clean : clean.Substring(0, Math.Min(4, place.Name.Length)).ToUpper();
        }

        internal void WriteToStream(System.IO.BinaryWriter writer)
        {

            var s = new List<byte>(Encoding.UTF8.GetBytes(this.FourFirstCaracters));
            while (s.Count < 8)
            {
                s.Add((byte)0);
            }

            // Exactly 8 bytes are written: shorter encodings are zero-padded and bytes beyond 8
            // are dropped, so every record stays 12 bytes long.
            writer.Write(s.ToArray(), 0, 8);

            writer.Write(this.Offset);
        }
    }
}
