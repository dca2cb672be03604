/*
 * Keeps an MD5 hash in the first 16 bytes of a package stream: ReserveChecksum fills them with
 * zeros, WriteChecksum, run once the contents are complete, hashes every byte after them and
 * overwrites the zeros, and ReadChecksum returns them, leaving the stream just past them.
 */
using System.IO;
using System.Security.Cryptography;

namespace OMN2.Models.Legacy
{
    public static class Checksum
    {
        const int ChecksumSize = 16;
        public static void ReserveChecksum(Stream package)
        {
            package.Seek(0, SeekOrigin.Begin);
            var bytes = new byte[ChecksumSize];
            new BinaryWriter(package).Write(bytes);
        }

        public static byte[] ReadChecksum(Stream package)
        {
            package.Seek(0, SeekOrigin.Begin);
            return new BinaryReader(package).ReadBytes(ChecksumSize);
        }

        public static void WriteChecksum(Stream package)
        {
            var md5 = new MD5CryptoServiceProvider();
            package.Seek(ChecksumSize, SeekOrigin.Begin);
            var computeHash = md5.ComputeHash(package);
            package.Seek(0, SeekOrigin.Begin);
            new BinaryWriter(package).Write(computeHash, 0, ChecksumSize);
        }
    }
}
