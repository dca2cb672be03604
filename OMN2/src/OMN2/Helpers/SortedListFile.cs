/*
 * Finds places whose names start with a given text by reading a sorted index file. The first four
 * cleaned characters of the query select record offsets from the file header. Each record is read
 * in parallel on its own stream. The results are then filtered by the full query, ignoring case
 * and accents, and sorted by cleaned name. The instance keeps nothing but the file name; Lock
 * serialises header reads between concurrent callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using OMN2.Models;

namespace OMN2.Helpers
{
    public class SortedListFile : IDisposable
    {
        /// <summary>
        /// Shared by all lookups on this instance, so only one caller at a time opens and parses
        /// the header.
        /// </summary>
        object Lock = new object();

        public SortedListFile(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; protected set; }

        public IEnumerable<Place> FindPlace(string name_beginning)
        {
            // Only the first four cleaned characters act as the index key. A query shorter than
            // that is used whole, because Take returns fewer items without failing.
            string searchString = new string(CharHelper.GetCleanString(name_beginning).Take(4).ToArray());
            // The file is read as soon as this runs, but the Where and OrderBy are deferred, so
            // each enumeration of the result filters and sorts the loaded list again.
            var values = FindPlaceInsortedFile(searchString).Where(p => StartsWithWithoutCaseAndAccent(name_beginning, p.Name)).OrderBy(p => CharHelper.GetCleanString(p.Name));
            return values;
        }
        
        IEnumerable<Place> FindPlaceInsortedFile(string name_beginning)
        {
            lock (Lock)
            {
                using (var fileStream = File.OpenRead(FileName))
                {
                    var header = SortedFileHeader.FromStream(fileStream);
                    // The result is a fully built List, so closing this stream when the using
                    // block ends does not affect the returned places.
                    return FindPlaceInsortedFile(header, FileName, name_beginning);
                }
            }
        }

        IEnumerable<Place> FindPlaceInsortedFile(SortedFileHeader header, string aFileName, string name_beginning)
        {
            var result = new List<Place>();
            // Each parallel body opens its own stream because seeks on one shared stream would
            // interleave between threads. Places arrive in no fixed order, which is why FindPlace
            // sorts them afterwards.
            Parallel.ForEach(header.GetOffsets(name_beginning), (offset) =>
            {
                using (var fileStream = File.OpenRead(FileName))
                {
                    var place = FindInHeader(fileStream, offset);
                    // List<T> is not thread-safe, so concurrent adds from the parallel bodies are
                    // serialised here.
                    lock (result)
                    {
                        result.Add(place);
                    }
                }
            });

            return result;
        }

        static Place FindInHeader(Stream stream, int offset)
        {
            // The offset is an absolute position from the start of the file, as returned by
            // SortedFilePlaceEntry.WriteToStream.
            stream.Seek(offset, SeekOrigin.Begin);
            return SortedFilePlaceEntry.FromStream(stream).Place;
        }

        /// <summary>
        /// Reports whether b begins with a, after both are cleaned. For example, "lon" against
        /// "London" compares "lon" with the first three characters of "London". An empty a matches
        /// every b.
        /// </summary>
        internal static bool StartsWithWithoutCaseAndAccent(string a, string b)
        {
            a = CharHelper.GetCleanString(a);
            b = CharHelper.GetCleanString(b);

            // Taking a prefix of b the length of a would throw if a were longer, so a longer a
            // returns false straight away.
            if (a.Length > b.Length)
            {
                return false;
            }
            var c = b.Substring(0, a.Length);
            // IgnoreNonSpace makes accented letters compare equal to their plain forms, on top of
            // ignoring case.
            return (String.Compare(a, c, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) == 0);
        }

        public void Dispose()
        {

        }


    }
}
