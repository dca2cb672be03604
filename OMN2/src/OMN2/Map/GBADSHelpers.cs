/*
 * Set operations on package grids held as 2D arrays over a package rectangle: GBA marks which
 * packages are present, GBS holds a byte size per package, and GBD holds a DateTime per package.
 * Binary operations first align both inputs to one rectangle, either the union or the
 * intersection, so that the same x,y index refers to the same package in both. Then they build the
 * result cell by cell on an EmptyClone of one input. CreateGBAS builds a GBA/GBS pair by scanning
 * .pkg files on disk. CheckDownload subtracts what is on disk from the user's download choice for
 * every zoom of a map type and totals package counts and megabytes from the per-package sizes.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using System.Linq;

using OMN2.Map.Pkgs;

using OMN2.Grids;


namespace OMN2.Map
{
    public static class GBADSHelpers
    {
        /// <summary>
        /// Sums the sizes in aGBS of every cell set in aGBA. It returns 0 for a null GBA and -1 for
        /// a null GBS, so callers that add results together see -1 per missing size grid. The GBA's
        /// cells must fall inside the GBS array after the offsets are applied.
        /// </summary>
        public static long sizeOfGBA(GBA aGBA, GBS aGBS)
        {
            if (aGBA == null) {
                return 0;
            }

            if (aGBS == null) {
                return -1;
            }

            long count = 0;

            // The offsets shift GBA array indices into the GBS array, because the two grids may
            // cover different rectangles.
            int offsetX = aGBS.pkgRect.ArrayOffsetX(aGBA.pkgRect);
            int offsetY = aGBS.pkgRect.ArrayOffsetY(aGBA.pkgRect);

            for (int x = 0; x < aGBA.gba.GetLength(0); x++) {
                for (int y = 0; y < aGBA.gba.GetLength(1); y++) {
                    if (aGBA.gba[x, y]) {
                        count += aGBS.gbs[offsetX + x, offsetY + y];
                    }
                }
            }
            return count;
        }



        /// <summary>
        /// Union of two presence grids: a cell is set in the result when it is set in either input.
        /// </summary>
        public static GBA Combine(GBA aGBA1, GBA aGBA2)
        {
            // A negative width or height short-circuits, and the other argument itself is returned
            // rather than a copy.
            if (aGBA1.pkgRect.Width < 0 || aGBA1.pkgRect.Height < 0) {
                return aGBA2;
            }
            if (aGBA2.pkgRect.Width < 0 || aGBA2.pkgRect.Height < 0) {
                return aGBA1;
            }

            GBA tCombine = new GBA();
            // Both inputs are resized to the union rectangle so that identical x,y indices line
            // up. The reassigned parameters are local and do not change the caller's objects.
            if (aGBA1.pkgRect != aGBA2.pkgRect) {
                var combinedRect = aGBA1.pkgRect.union(aGBA2.pkgRect);
                aGBA1 = aGBA1.resize(combinedRect);
                aGBA2 = aGBA2.resize(combinedRect);
            }

            tCombine = aGBA1.EmptyClone();
            // Each parallel iteration writes only its own column x, so no two threads write the
            // same cell.
            Parallel.For(0, tCombine.gba.GetLength(0), x => {
                for (int y = 0; y < tCombine.gba.GetLength(1); y++) {
                    if (aGBA1.gba[x, y] || aGBA2.gba[x, y]) {
                        tCombine.gba[x, y] = true;
                    }
                }
            });

            return tCombine;
        }


        /// <summary>
        /// Per cell, keeps the later of the two DateTime values. For example, when one input holds
        /// DateTime.MinValue, the other input's date is taken.
        /// </summary>
        public static GBD Combine(GBD aGBD1, GBD aGBD2)
        {
            if (aGBD1.pkgRect.Width < 0 || aGBD1.pkgRect.Height < 0) {
                return aGBD2;
            }
            if (aGBD2.pkgRect.Width < 0 || aGBD2.pkgRect.Height < 0) {
                return aGBD1;
            }

            GBD tCombine = new GBD();
            if (aGBD1.pkgRect != aGBD2.pkgRect) {
                var combinedRect = aGBD1.pkgRect.union(aGBD2.pkgRect);
                aGBD1 = aGBD1.resize(combinedRect);
                aGBD2 = aGBD2.resize(combinedRect);
            }

            tCombine = aGBD1.EmptyClone();
            Parallel.For(0, tCombine.gbd.GetLength(0), x => {
                for (int y = 0; y < tCombine.gbd.GetLength(1); y++) {
                    if (aGBD1.gbd[x, y] > aGBD2.gbd[x, y]) {
                        tCombine.gbd[x, y] = aGBD1.gbd[x, y];
                    } else {
                        tCombine.gbd[x, y] = aGBD2.gbd[x, y];
                    }
                }
            });

            return tCombine;
        }

        /// <summary>
        /// Counts cells whose date differs from DateTime.MinValue and writes that count to the
        /// console.
        /// </summary>
        static private void PrintCount(GBD gbd)
        {
            int count = 0;
            for (int x = 0; x < gbd.gbd.GetLength(0); x++) {
                for (int y = 0; y < gbd.gbd.GetLength(1); y++) {
                    if (gbd.gbd[x, y] != DateTime.MinValue) {
                        count++;
                    }
                }
            }
            Console.WriteLine("Total dates = " + count);
        }



        /// <summary>
        /// Per cell, takes aGBS1's size unless it is 0, and otherwise takes aGBS2's. For example,
        /// (300, 500) gives 300 and (0, 500) gives 500.
        /// </summary>
        public static GBS Combine(GBS aGBS1, GBS aGBS2)
        {
            if (aGBS1.pkgRect.Width < 0 || aGBS1.pkgRect.Height < 0) {
                return aGBS2;
            }
            if (aGBS2.pkgRect.Width < 0 || aGBS2.pkgRect.Height < 0) {
                return aGBS1;
            }

            GBS tCombine = new GBS();
            if (aGBS1.pkgRect != aGBS2.pkgRect) {
                var combinedRect = aGBS1.pkgRect.union(aGBS2.pkgRect);
                aGBS1 = aGBS1.resize(combinedRect);
                aGBS2 = aGBS2.resize(combinedRect);
            }

            tCombine = aGBS1.EmptyClone();
            Parallel.For(0, tCombine.gbs.GetLength(0), x => {
                for (int y = 0; y < tCombine.gbs.GetLength(1); y++) {
                    tCombine.gbs[x, y] = aGBS1.gbs[x, y] == 0 ? aGBS2.gbs[x, y] : aGBS1.gbs[x, y];
                }
            });

            return tCombine;
        }


        /// <summary>
        /// Same per-cell rule as Combine for GBS, with aGBS1 winning when nonzero, but it runs
        /// sequentially and has no negative-size shortcut.
        /// </summary>
        public static GBS Merge(GBS aGBS1, GBS aGBS2)
        {
            GBS tCombine = new GBS();
            if (aGBS1.pkgRect != aGBS2.pkgRect) {
                var combinedRect = aGBS1.pkgRect.union(aGBS2.pkgRect);
                aGBS1 = aGBS1.resize(combinedRect);
                aGBS2 = aGBS2.resize(combinedRect);
            }

            tCombine = aGBS1.EmptyClone();
            for (int x = 0; x < tCombine.gbs.GetLength(0); x++) {
                for (int y = 0; y < tCombine.gbs.GetLength(1); y++) {
                    tCombine.gbs[x, y] = aGBS1.gbs[x, y] != 0 ? aGBS1.gbs[x, y] : aGBS2.gbs[x, y];
                }
            }
            return tCombine;
        }

        /// <summary>
        /// Sets a cell when exactly one of the inputs has it, compared over the union rectangle.
        /// </summary>
        public static GBA Difference(GBA aGBA1, GBA aGBA2)
        {
            GBA tCombine = new GBA();
            if (aGBA1.pkgRect != aGBA2.pkgRect) {
                var combinedRect = aGBA1.pkgRect.union(aGBA2.pkgRect);
                aGBA1 = aGBA1.resize(combinedRect);
                aGBA2 = aGBA2.resize(combinedRect);
            }

            tCombine = aGBA1.EmptyClone();
            for (int x = 0; x < tCombine.gba.GetLength(0); x++) {
                for (int y = 0; y < tCombine.gba.GetLength(1); y++) {
                    if (aGBA1.gba[x, y] != aGBA2.gba[x, y]) {
                        tCombine.gba[x, y] = true;
                    }
                }
            }

            return tCombine;
        }


        /// <summary>
        /// Both inputs are cut down to the shared rectangle, and a cell is set only when both
        /// inputs set it.
        /// </summary>
        public static GBA Intersection(GBA aGBA1, GBA aGBA2)
        {
            GBA tIntersect;
            if (aGBA1.pkgRect != aGBA2.pkgRect) {
                var intersect = aGBA1.pkgRect.intersect(aGBA2.pkgRect);
                aGBA1 = aGBA1.resize(intersect);
                aGBA2 = aGBA2.resize(intersect);
            }

            tIntersect = aGBA1.EmptyClone();

            for (int x = 0; x < tIntersect.gba.GetLength(0); x++) {
                for (int y = 0; y < tIntersect.gba.GetLength(1); y++) {
                    if (aGBA1.gba[x, y] && aGBA2.gba[x, y]) {
                        tIntersect.gba[x, y] = true;
                    }
                }
            }

            return tIntersect;
        }



        /// <summary>
        /// Keeps the cells of first that are not set in second. A null second returns first
        /// unchanged, as the same instance.
        /// </summary>
        public static GBA Subtract(GBA first, GBA second)
        {
            if (second == null) {
                return first;
            }

            GBA tSubtract = new GBA();
            if (first.pkgRect != second.pkgRect) {
                var intersect = first.pkgRect.union(second.pkgRect);
                first = first.resize(intersect);
                second = second.resize(intersect);
            }

            tSubtract = first.EmptyClone();

            for (int x = 0; x < tSubtract.gba.GetLength(0); x++) {
                for (int y = 0; y < tSubtract.gba.GetLength(1); y++) {
                    if (first.gba[x, y] && !second.gba[x, y]) {
                        tSubtract.gba[x, y] = true;
                    }
                }
            }

            return tSubtract;
        }

        public static GBA Reset(GBA alreadyDownloaded, GBA toDownload)
        {
            GBA tReset = new GBA();
            if (alreadyDownloaded.pkgRect != toDownload.pkgRect) {
                var intersect = alreadyDownloaded.pkgRect.union(toDownload.pkgRect);
                alreadyDownloaded = alreadyDownloaded.resize(intersect);
                toDownload = toDownload.resize(intersect);
            }

            tReset = alreadyDownloaded.Clone();

            for (int x = 0; x < tReset.gba.GetLength(0); x++) {
                for (int y = 0; y < tReset.gba.GetLength(1); y++) {
                    if (toDownload.gba[x, y]) {
                        tReset.gba[x, y] = false;
                    }
                }
            }

            return tReset;
        }

        /// <summary>
        /// On the shared rectangle, each cell takes aGBS1's size unless it is 0, and otherwise
        /// takes aGBS2's, which is the same rule as Combine.
        /// </summary>
        public static GBS Intersection(GBS aGBS1, GBS aGBS2)
        {
            GBS tIntersect = new GBS();
            if (aGBS1.pkgRect != aGBS2.pkgRect) {
                var intersect = aGBS1.pkgRect.intersect(aGBS2.pkgRect);
                aGBS1 = aGBS1.resize(intersect);
                aGBS2 = aGBS2.resize(intersect);
            }

            tIntersect = aGBS1.EmptyClone();

            for (int x = 0; x < tIntersect.gbs.GetLength(0); x++) {
                for (int y = 0; y < tIntersect.gbs.GetLength(1); y++) {
                    tIntersect.gbs[x, y] = (aGBS1.gbs[x, y] == 0) ? aGBS2.gbs[x, y] : aGBS1.gbs[x, y];
                }
            }

            return tIntersect;
        }

        /// <summary>
        /// On the shared rectangle, each cell keeps the later date. On a tie, aGBS1's value is
        /// taken, which is the same DateTime either way.
        /// </summary>
        public static GBD Intersection(GBD aGBS1, GBD aGBS2)
        {
            GBD tIntersect = new GBD();
            if (aGBS1.pkgRect != aGBS2.pkgRect) {
                var intersect = aGBS1.pkgRect.intersect(aGBS2.pkgRect);
                aGBS1 = aGBS1.resize(intersect);
                aGBS2 = aGBS2.resize(intersect);
            }

            tIntersect = aGBS1.EmptyClone();

            for (int x = 0; x < tIntersect.gbd.GetLength(0); x++) {
                for (int y = 0; y < tIntersect.gbd.GetLength(1); y++) {
                    tIntersect.gbd[x, y] = (aGBS1.gbd[x, y] >= aGBS2.gbd[x, y]) ? aGBS1.gbd[x, y] : aGBS2.gbd[x, y];
                }
            }

            return tIntersect;
        }


        /// <summary>
        /// Copies aGBD's date into the result only where aGBA is set. Other cells keep whatever
        /// EmptyClone produced.
        /// </summary>
        public static GBD download(GBA aGBA, GBD aGBD)
        {
            GBD tIntersect = new GBD();
            if (aGBA.pkgRect != aGBD.pkgRect) {
                var intersect = aGBA.pkgRect.union(aGBD.pkgRect);
                aGBA = aGBA.resize(intersect);
                aGBD = aGBD.resize(intersect);
            }

            tIntersect = aGBD.EmptyClone();

            for (int x = 0; x < aGBA.gba.GetLength(0); x++) {
                for (int y = 0; y < aGBA.gba.GetLength(1); y++) {
                    if (aGBA.gba[x, y]) {
                        tIntersect.gbd[x, y] = aGBD.gbd[x, y];
                    }
                }
            }

            return tIntersect;
        }

        /// <summary>
        /// Scans the files in two passes. The first pass grows the rectangle to cover every
        /// parsable .pkg name, and the second allocates arrays of that size and fills presence and
        /// file length. Both passes use the same name parsing, so every index written in the second
        /// pass lies within the rectangle built in the first.
        /// </summary>
        public static bool CreateGBAS(int aMTZI, string directory, out GBA tGba, out GBS tGbs)
        {
            try {

                // Both outputs are assigned before any early return, so callers always receive
                // objects, even when false is returned for a missing directory.
                tGba = new GBA(aMTZI);
                tGbs = new GBS(aMTZI);

                if (!Directory.Exists(directory)) {
                    return false;
                }

                string[] pkgList = Directory.GetFiles(directory, "*.pkg", SearchOption.AllDirectories);
                // With no package files, the grids keep their constructed state and the method
                // still reports success.
                if (pkgList == null || pkgList.Length == 0) {
                    return true;
                }

                PkgPoint p;
                foreach (var f in pkgList) {
                    if (PkgHelper.toXY(Path.GetFileName(f), out p, aMTZI)) {
                        // Names that toXY rejects are skipped here and again in the second pass.
                        tGba.pkgRect = tGba.pkgRect.union(p);
                    }
                }
                // The GBS shares the GBA's rectangle, so ArrayX and ArrayY give matching indices
                // in both arrays.
                tGbs.pkgRect = tGba.pkgRect;

                tGba.gba = new bool[tGba.pkgRect.ArraySizeX(), tGba.pkgRect.ArraySizeY()];
                tGbs.gbs = new int[tGbs.pkgRect.ArraySizeX(), tGbs.pkgRect.ArraySizeY()];


                foreach (var f in pkgList) {
                    if (PkgHelper.toXY(Path.GetFileName(f), out p, aMTZI)) {
                        tGba.gba[tGba.pkgRect.ArrayX(p), tGba.pkgRect.ArrayY(p)] = true;
                        FileInfo fInfo = new FileInfo(f);
                        tGbs.gbs[tGbs.pkgRect.ArrayX(p), tGbs.pkgRect.ArrayY(p)] = (int)fInfo.Length;
                    }

                }

                return true;
            } catch (Exception) {
                throw;
            }




        }




        /// <summary>
        /// Converts a centre point and distance into a PkgRect and delegates to the PkgRect
        /// overload.
        /// </summary>
        public static void CheckDownload(PixelPoint aCentre, int akm, out bool aUserHasAll, out int aOnDisk, out int aToDownload, out int aMbOnDisk, out int aMbToDownload)
        {
            CheckDownload(new PkgRect(aCentre, akm), out aUserHasAll, out aOnDisk, out aToDownload, out aMbOnDisk, out aMbToDownload);
        }

        /// <summary>
        /// Converts a pixel rectangle into a PkgRect and delegates to the PkgRect overload.
        /// </summary>
        public static void CheckDownload(PixelRect aPixelRect, out bool aUserHasAll, out int aOnDisk, out int aToDownload, out int aMbOnDisk, out int aMbToDownload)
        {
            CheckDownload(new PkgRect(aPixelRect), out aUserHasAll, out aOnDisk, out aToDownload, out aMbOnDisk, out aMbToDownload);

        }

        /// <summary>
        /// For the map type behind the rectangle's zoom ID, compares the user's download choice
        /// with what is on disk at every zoom of that type. It reports package counts and whole
        /// megabytes already present and still needed.
        /// </summary>
        public static void CheckDownload(PkgRect aPkgRect, out bool aUserHasAll, out int aPkgsOnDisk, out int aPkgsToDownload, out int aMbOnDisk, out int aMbToDownload)
        {
            var shortName = MapTypes.GetShortName(MapTypes.MapTypeID(aPkgRect._MapTypeZoomID));
            GBA aUserChoice = MasterPkgsManager.GetDownloadGBA(shortName).resize(aPkgRect);
            // aUserHasAll is true only when the user's choice covers every cell of the requested
            // rectangle.
            aUserHasAll = aUserChoice.GetCount() == aUserChoice.pkgRect.ArraySizeX() * aUserChoice.pkgRect.ArraySizeY();
            var allTypes = MapTypes.GetMapTypeZooms(shortName).ToList();

            GBA[] gbaDisk = new GBA[allTypes.Count];
            GBA[] gbaToDownload = new GBA[allTypes.Count];
            aPkgsOnDisk = 0;
            aPkgsToDownload = 0;
            aMbOnDisk = 0;
            aMbToDownload = 0;
            long tBytesOnDisk = 0, tBytesToDownload = 0;

            for (int c = 0; c < allTypes.Count; c++) {
                gbaDisk[c] = MasterPkgsManager.GetPkgsGBA(shortName, allTypes[c])?.resize(aPkgRect);

                // With no disk grid for a zoom, the whole user choice counts as still to download.
                if (gbaDisk[c] == null) {
                    gbaToDownload[c] = aUserChoice;
                } else {
                    gbaToDownload[c] = GBADSHelpers.Subtract(aUserChoice, gbaDisk[c]);
                }

                // The counts add up across zooms, so one chosen cell counts once per zoom. For
                // example, 10 chosen cells, 2 zooms and nothing on disk give 20.
                aPkgsToDownload += gbaToDownload[c].GetCount();
                aPkgsOnDisk += (gbaDisk[c] == null) ? 0 : gbaDisk[c].GetCount();

                var gbs = MasterPkgsManager.GetDownloadGBS(shortName, allTypes[c]);
                // A null gbaDisk adds 0 bytes. A null gbs makes sizeOfGBA return -1 for each call.
                tBytesOnDisk += GBADSHelpers.sizeOfGBA(gbaDisk[c], gbs);
                tBytesToDownload += GBADSHelpers.sizeOfGBA(gbaToDownload[c], gbs);
            }

            // Integer division truncates to whole mebibytes. For example, 3,500,000 bytes gives 3,
            // since 3 × 1,048,576 = 3,145,728.
            aMbOnDisk = (int)(tBytesOnDisk / (1024 * 1024));
            aMbToDownload = (int)(tBytesToDownload / (1024 * 1024));
        }



    }
}
