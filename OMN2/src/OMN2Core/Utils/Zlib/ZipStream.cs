/*
 * zlib (RFC 1950) stream helpers over SharpZipLib's Deflater/Inflater streams.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace OMN2Core.Utils.Zlib
{
    public static class ZipStream
    {
        /// <summary>Compresses the rest of aInput into aOutput; aOutput stays open.</summary>
        public static void ZLib(Stream aInput, Stream aOutput)
        {
            using (var tDeflate = new DeflaterOutputStream(aOutput, new Deflater(Deflater.DEFAULT_COMPRESSION)) { IsStreamOwner = false })
                aInput.CopyTo(tDeflate);
        }

        /// <summary>Decompresses the rest of aInput into aOutput; aOutput stays open.</summary>
        public static void UnZlib(Stream aInput, Stream aOutput)
        {
            using (var tInflate = new InflaterInputStream(aInput) { IsStreamOwner = false })
                tInflate.CopyTo(aOutput);
        }

        public static byte[] UnZlibBytes(Stream aInput)
        {
            using (var tOutput = new MemoryStream())
            {
                UnZlib(aInput, tOutput);
                return tOutput.ToArray();
            }
        }
    }
}
