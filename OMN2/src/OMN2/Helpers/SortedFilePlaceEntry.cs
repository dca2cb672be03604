/*
 * Reads and writes a single place record in a sorted binary index file. A record holds the name,
 * the latitude and longitude as doubles, an Int32 count of custom columns, and then a name and
 * value string for each column. Each string is stored as an Int32 byte count followed by its UTF-8
 * bytes. FromStream must read the fields in exactly the order WriteToStream writes them.
 */
using System;
using System.Linq;
using System.Text;
using OMN2.Models;
using System.IO;

namespace OMN2.Helpers
{
    public class SortedFilePlaceEntry
    {
        public Place Place { get; set; }
        /// <summary>
        /// Parses one record starting at the stream's current position and leaves the stream just
        /// past it. The BinaryReader is never disposed, so the caller's stream stays open for
        /// further seeks.
        /// </summary>
        internal static SortedFilePlaceEntry FromStream(Stream stream)
        {
            var result = new SortedFilePlaceEntry();
            var place = new Place();
            var reader = new BinaryReader(stream);
            place.Name = ReadString(reader);
            place.Lat = reader.ReadDouble();
            place.Lon = reader.ReadDouble();
            var colCount = reader.ReadInt32();
            for (int i = 0; i < colCount; i++)
            {
                var col = new CustomColumn();
                col.Name = ReadString(reader);
                col.Value = ReadString(reader);
                place.CustomColumns.Add(col);
            }
            result.Place = place;

            return result;
        }

        /// <summary>
        /// The length prefix counts bytes, not characters, so a name such as "Zürich" takes 7 bytes
        /// for 6 characters.
        /// </summary>
        internal static string ReadString(BinaryReader reader)
        {
            var length = reader.ReadInt32();
            var bytes = reader.ReadBytes(length);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Returns the position where the record starts, before any bytes are written, so it can be
        /// kept and later passed to Seek to read the record back.
        /// </summary>
        internal static int WriteToStream(Stream stream, Place place)
        {
            var offset = (int)stream.Position;
            var writer = new BinaryWriter(stream);
            WriteString(writer, place.Name);
            writer.Write(place.Lat);
            writer.Write(place.Lon);
            writer.Write(place.CustomColumns.Count);
            foreach (var col in place.CustomColumns)
            {
                WriteString(writer, col.Name);
                WriteString(writer, col.Value);
            }
            return offset;
        }

        /// <summary>
        /// The length written is the UTF-8 byte count, which ReadString relies on to know how many
        /// bytes to read.
        /// </summary>
        internal static void WriteString(BinaryWriter writer, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            writer.Write(bytes.Length);
            writer.Write(bytes, 0, bytes.Length);
        }

    }
}
