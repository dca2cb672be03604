/*
 * Writes and reads a fixed header of version, user id, package rectangle and package size, and
 * maps grid cells to package points. The string overloads of Save and Load pick zlib or plain
 * storage by file extension, then hand a BinaryWriter or BinaryReader to the stream overloads.
 * Those overloads must keep the same field order. One static lock serializes every file save and
 * load across all instances.
 */
using System.IO;
using OMN2.Grids;
using OMN2.Utils;
using OMN2Core.Utils.Zlib;

namespace OMN2.Map
{
    public abstract class BaseGB : IGB
    {
        private const string ZLibGBAExtention = ".gbaz";
        private const string ZLibGBSExtention = ".gbsz";
        private const string ZLibGBDExtention = ".gbdz";
        private const string ZLibGBDDExtention = ".gbddz";

        public int Version { get; set; }
        public int UserID { get; set; }

        public PkgRect pkgRect = new PkgRect();
        /// <summary>
        /// Static, so a save or load on any instance blocks all others, even when they use
        /// different files.
        /// </summary>
        private static readonly object readWriteLock = new object();

        public float PkgSize { get; set; }

        public virtual void Save(string fileName)
        {
            lock (readWriteLock)
            {
                // A null name skips the extension test and goes straight to the plain FileStream
                // path.
                if (fileName != null)
                {
                    // The suffix test is case-sensitive, so a name ending in an upper-case form of
                    // these extensions is stored uncompressed.
                    if (fileName.EndsWith(ZLibGBAExtention) || fileName.EndsWith(ZLibGBSExtention) ||
                        fileName.EndsWith(ZLibGBDDExtention) || fileName.EndsWith(ZLibGBDExtention))
                    {
                        using (var tMemoryStream =
                            new MemoryStream())
                        using (var tW = new BinaryWriter(tMemoryStream))
                        {
                            Save(tW);
                            // The writer leaves the stream at its end, so it is rewound; otherwise
                            // ZLib would compress nothing.
                            tMemoryStream.Position = 0;

                            using (var tFileStream = new FileStream(fileName, FileMode.Create))
                            {
                                ZipStream.ZLib(tMemoryStream, tFileStream);
                            }
                        }
                        return;
                    }
                }
                using (var tFileStream = new FileStream(fileName, FileMode.Create))
                using (var tW = new BinaryWriter(tFileStream))
                {
                    Save(tW);
                }
            }
        }


        /// <summary>
        /// The field order here is the on-disk format; overrides that add fields must mirror them
        /// in Load(BinaryReader).
        /// </summary>
        public virtual void Save(BinaryWriter w)
        {
            w.Write(Version);
            w.Write(UserID);
            pkgRect.save(w);
            w.Write(PkgSize);
        }

        public virtual void Load(string fileName)
        {
            lock (readWriteLock)
            {
                if (fileName != null)
                {
                    if (fileName.EndsWith(ZLibGBAExtention) || fileName.EndsWith(ZLibGBSExtention) ||
                        fileName.EndsWith(ZLibGBDDExtention) || fileName.EndsWith(ZLibGBDExtention))
                    {
                        using (var tFileStream1 = new FileStream(fileName, FileMode.Open, FileAccess.Read,
                            FileShare.None))
                        using (var tMemoryStream1 = new MemoryStream())
                        {
                            ZipStream.UnZlib(tFileStream1, tMemoryStream1);
                            // Decompression leaves the position at the end, so it is rewound
                            // before the header is read back.
                            tMemoryStream1.Position = 0;
                            using (var tR = new BinaryReader(tMemoryStream1))
                            {
                                Load(tR);
                            }
                        }
                        return;
                    }
                }
                // FileShare.None refuses other opens of the file while it is being read.
                using (var tFileStream1 = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                using (var tR = new BinaryReader(tFileStream1))
                {
                    Load(tR);
                }
            }
        }

        public virtual void Load(BinaryReader r)
        {
            Version = r.ReadInt32();
            UserID = r.ReadInt32();
            pkgRect.load(r);
            PkgSize = r.ReadSingle();
        }

        public virtual void Create(string directory)
        {
        }

        /// <summary>
        /// Scales cell indices by the package size of the rectangle's bottom-left zoom and offsets
        /// them from that corner, e.g. size 256, corner (1000,2000), cell (2,3) gives (1512,2768).
        /// The zoom argument changes only the returned zoom id, not the coordinates.
        /// </summary>
        public PkgPoint ToPkgPoint(int x, int y, double zoom = 1)
        {
            var tPkgSize = MapTypes.PkgSize(pkgRect.bl._MapTypeZoomID);

            var tX = (int) (x * tPkgSize + pkgRect.bl.x);
            var tY = (int) (y * tPkgSize + pkgRect.bl.y);

            var tMapTypeZoomID = MapTypes.MapTypeZoomID(MapTypes.MapTypeID(pkgRect.bl._MapTypeZoomID), (float) zoom);
            return new PkgPoint(tX, tY, tMapTypeZoomID);
        }
    }
}
