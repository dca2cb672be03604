/*
 * zlib (RFC 1950) helpers over whole byte arrays: Compress/Uncompress for binary data (coverage
 * grids), Zip/Unzip for text (XML of settings, styles and GPX files), stored as UTF-8.
 */
using System.IO;
using System.Text;

namespace OMN2Core.Utils.Zlib
{
    public static class ZlibBytes
    {
        public static byte[] Compress(byte[] aBytes)
        {
            using (var tInput = new MemoryStream(aBytes))
            using (var tOutput = new MemoryStream())
            {
                ZipStream.ZLib(tInput, tOutput);
                return tOutput.ToArray();
            }
        }

        public static byte[] Uncompress(byte[] aBytes)
        {
            using (var tInput = new MemoryStream(aBytes))
                return ZipStream.UnZlibBytes(tInput);
        }

        public static byte[] Zip(string aText) { return Compress(Encoding.UTF8.GetBytes(aText)); }

        public static string Unzip(byte[] aBytes) { return Encoding.UTF8.GetString(Uncompress(aBytes)); }
    }
}
