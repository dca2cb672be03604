/*
 * Describes an offline map package: a header of format, dates, version and tile sizes, plus a
 * two-dimensional grid of Index cells, each holding a tile origin, date and offset. MakeIndices
 * lays out a grid from a start point and tile size. BlankCopy clones a grid keeping only
 * positions, and Contains finds a cell by exact position.
 */
using System;
using System.IO.Compression;
using System.Linq;

namespace VeldeLia
{
    [Serializable]
    public class Index
    {
        public Index()
        {
            // Offset starts at -1, so a fresh cell differs from one whose offset is 0.
            Offset = -1;
        }
        public float X { get; set; }
        public float Y { get; set; }
        public DateTime Date { get; set; }
        public int Offset { get; set; }
        /// <summary>
        /// Copies only X and Y; Date stays default and Offset goes back to -1 through the
        /// constructor.
        /// </summary>
        public Index BlankCopy()
        {
            var index1 = new Index { X = X, Y = Y };
            return index1;
        }

    }

    [Serializable]
    public class Indices
    {
        public Indices()
        {
            //empty constructor for serialisation to work
        }
        public Indices(int count1, int count2)
            : this()
        {
            // Every cell is filled, so no element of AllIndices is null after this constructor.
            AllIndices = new Index[count1, count2];
            for (int i = 0; i < count1; i++)
            {
                for (int j = 0; j < count2; j++)
                {
                    AllIndices[i, j] = new Index();
                }
            }
        }

        public Index[,] AllIndices{ get; set;}

        public Indices BlankCopy()
        {
            var count1 = AllIndices.GetLength(0);
            var count2 = AllIndices.GetLength(1);
            // This constructor fills each cell, and the loop then replaces each one with a
            // position-only copy of the matching source cell.
            var retindex = new Indices(count1, count2);
            for (int i = 0; i < count1; i++)
            {
                for (int j = 0; j < count2; j++)
                {
                    retindex.AllIndices[i, j] = AllIndices[i, j].BlankCopy();
                }
            }
            return retindex;
        }

        public static Indices MakeIndices(float x, float y, float tileSizeX, float tileSizeY, float packageSize, float maxX, float maxY)
        {
            var retIndices = new Indices();
            // Tiles per axis are capped at the package size and at the span up to maxX inclusive;
            // for x=0, tile size 1, packageSize 10 and maxX 5, min(10, 6)/1 gives 6 columns at X 0
            // to 5.
            int count1 = (int)Math.Ceiling(Math.Min(packageSize, maxX - x + tileSizeX) / tileSizeX);
            int count2 = (int)Math.Ceiling(Math.Min(packageSize, maxY - y + tileSizeY) / tileSizeY);
            retIndices.AllIndices = (new Index[count1, count2]);
            for (int i = 0; i < count1; i++)
            {
                var tempX = i * tileSizeX + x;
                for (int j = 0; j < count2; j++)
                {
                    var tempY = j * tileSizeY + y;
                    // Cell (i, j) starts at x + i·tileSizeX and y + j·tileSizeY, and its Offset is
                    // left at -1.
                    retIndices.AllIndices[i, j] = new Index {X = tempX, Y = tempY};
                }
            }
            return retIndices;
        }

        public Index Contains(Index index)
        {
            // Matches by exact float equality on X and Y, returning the first hit or null.
            return AllIndices.Cast<Index>().Where(i => i.X == index.X && i.Y == index.Y).FirstOrDefault();
        }
    }

    [Serializable]
    public class MapPackageHeader 
    {
        public MapPackageHeader()
        {
            MapUse = MapUse.PersonalUse;
            FileVersion = 2;
            FileVersionMinor = 0;
        }
        public PackageFormat Format { get; set; }
        public DateTime Dowloaded { get; set; }
        public DateTime LastUsed { get; set; }
        public DateTime Expires { get; set; }
        public int FileVersion { get; set; }
        public int FileVersionMinor { get; set; }
        public int IndicesSize { get; set; }
        public int UncompressedIndicesSize { get; set; }
        public int ZoomLevel { get; set; }
        public float TileSizeKM { get; set; }
        public float PackageTileSizeKM { get; set; }
        public MapUse MapUse { get; set; }
        public int Spare1 { get; set; }
        public int Spare2 { get; set; }
        public int Spare3 { get; set; }
    }
}
