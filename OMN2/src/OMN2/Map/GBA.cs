/*
 * Holds a grid of flags, one per package cell of a PkgRect, where true marks a covered cell.
 * Constructors size the array from the rect's ArraySizeX and ArraySizeY and fill it from a GBB
 * area, a folder of .pkg files or saved bytes. Load reads the base header first and then sizes the
 * array from pkgRect, and Save writes the same header followed by the flags in the same x-major
 * order, so the two must stay in step. Union, Subtract and Reset clone the grid before passing it
 * to GBADSHelpers, while the remaining methods count, list, compare or export the true cells.
 */
using System;
using System.IO;

using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2.Map.Pkgs;

using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using OMN2Core.Utils.Zlib;


namespace OMN2.Map
{
    public class GBA : BaseGB
    {
        /// <summary>
        /// Indexed [x, y] from the rect's bottom-left cell, so index i stands for the cell at bl.x
        /// + i * package size, as ListPkgPoints and saveList compute it. Null until a constructor
        /// or Load allocates it; the parameterless constructor leaves it null.
        /// </summary>
        public bool[,] gba;

        public GBA() { }
        
        /// <summary>
        /// Expects zlib-compressed bytes in the layout SaveZ produces; the uncompressed bytes from
        /// Save() go through Load(byte[]) instead.
        /// </summary>
        public GBA(byte[] aBytes) { this.Load(ZlibBytes.Uncompress(aBytes)); }
        
        /// <summary>
        /// Covers the whole rect that PkgRect builds from the zoom ID, with every flag false.
        /// </summary>
        public GBA(int aMTZI)
        {
            pkgRect = new OMN2.Grids.PkgRect(aMTZI);
            PkgSize = MapTypes.PkgSize(aMTZI);
            this.gba = new bool[pkgRect.ArraySizeX(), pkgRect.ArraySizeY()];
        }

        /// <summary>
        /// Unlike the zoom-ID constructor, PkgSize is left unset here.
        /// </summary>
        public GBA(PkgRect pkgRect)
        {
            this.pkgRect = pkgRect;
            gba = new bool[pkgRect.ArraySizeX(), pkgRect.ArraySizeY()];
        }
        
        public GBA(PkgPoint aPkgPoint)
        {
            this.pkgRect = new OMN2.Grids.PkgRect(aPkgPoint);
            gba = new bool[pkgRect.ArraySizeX(), pkgRect.ArraySizeY()];
        }

        public GBA(string aFileName) { base.Load(aFileName); }

        /// <summary>
        /// Marks every cell of every rect that PkgRects derives from the GBB. The grid is sized to
        /// the MinMax bounding rect and each sub-rect is written at its array offset inside it;
        /// cells outside all sub-rects stay false, and overlapping sub-rects just set the same
        /// cells again.
        /// </summary>
        public GBA(GBB aGbb, int aMapTypeZoomID)
        {
            PkgRects pkgRects = new PkgRects(aGbb, aMapTypeZoomID);
            PkgSize = MapTypes.PkgSize(aMapTypeZoomID);

            pkgRect = pkgRects.MinMax();
            gba = new bool[pkgRect.ArraySizeX(), pkgRect.ArraySizeY()];

            foreach (var _pkgRect in pkgRects._pkgRects)
            {
                int offsetX = pkgRect.ArrayOffsetX(_pkgRect);
                int offsetY = pkgRect.ArrayOffsetY(_pkgRect);

                for (int i = 0; i < _pkgRect.ArraySizeX(); ++i)
                {
                    for (int j = 0; j < _pkgRect.ArraySizeY(); ++j)
                    {
                        this.gba[offsetX + i, offsetY + j] = true;
                    }
                }
            }
        }

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the flag array is cloned separately; without
        /// that the copy and the original would write into one array.
        /// </summary>
        public GBA Clone()
        {
            GBA gbaClone = (GBA)this.MemberwiseClone();
            gbaClone.gba = (bool[,])this.gba.Clone();
            return gbaClone;
        }

        /// <summary>
        /// Keeps the header fields and rect but starts with all flags false.
        /// </summary>
        public GBA EmptyClone()
        {
            GBA gbaEmptyClone = (GBA)this.MemberwiseClone();
            gbaEmptyClone.gba = new bool[pkgRect.ArraySizeX(), pkgRect.ArraySizeY()];
            return gbaEmptyClone;
        }

        //  Resizes the current GBA to a new prgRect
        public GBA resize(PkgRect aPkgRect)
        {
            // The clone's array is replaced at once by one sized for the new rect.
            GBA tGBA = EmptyClone();
            tGBA.gba = new bool[aPkgRect.ArraySizeX(), aPkgRect.ArraySizeY()];
            
            // With no source array the result is simply an all-false grid of the new size.
            if (this.gba == null)
                return tGBA;

            // offX and offY give the old-array index of the new rect's first cell, so new cell (x,
            // y) reads old cell (x + offX, y + offY). For example, if offX is -2, new columns 0
            // and 1 map to old columns -2 and -1, fail the bounds check below and stay false.
            int offX = pkgRect.ArrayOffsetX(aPkgRect);
            int offY = pkgRect.ArrayOffsetY(aPkgRect);
            tGBA.pkgRect = aPkgRect;

            int _result0 = aPkgRect.ArraySizeX();
            int aPkgRectArraySizeY = aPkgRect.ArraySizeY();
            int gbaLength0 = this.gba.GetLength (0);
            int gbaLength1 = this.gba.GetLength (1);
            // Columns are filled in parallel; each iteration writes only its own column x of the
            // new array and only reads the old one, so no two iterations touch the same cell.
            System.Threading.Tasks.Parallel.For(0, _result0, x =>
            {
                for (int y = 0; y < aPkgRectArraySizeY; y++)
                {
                    // New cells that fall outside the old grid are skipped and stay false, which
                    // lets the new rect be larger, smaller or shifted.
                    if (offX + x >= 0 && offX + x < gbaLength0 && offY + y >= 0 && offY + y < gbaLength1)
                    {
                        tGBA.gba[x, y] = this.gba[x + offX, y + offY];
                    }
                }
            });

            return tGBA;
        }

        public GBA Union(GBA previousGBA)
        {
            // Combine gets a clone as its first argument, so whatever it does to that grid leaves
            // this instance's array untouched.
            return GBADSHelpers.Combine(Clone(), previousGBA);
        }

        public GBA Intersect(GBA previousGBA)
        {
            return GBADSHelpers.Intersection (this, previousGBA);
        }

        public GBA Subtract(GBA gbaToSubtract)
        {
            // A clone is passed here too, keeping this instance's array untouched.
            return GBADSHelpers.Subtract(this.Clone(), gbaToSubtract);
        }

        public GBA Reset(GBA alreadyDownloaded)
        {
            return GBADSHelpers.Reset(this.Clone(), alreadyDownloaded);
        }

        /// <summary>
        /// Writes the base header, then each flag as one byte in x-major order (all y for x = 0,
        /// then x = 1, and so on). Load(BinaryReader) reads them back in the same order using the
        /// size of the header's rect, so the array must match pkgRect's array size. A null array
        /// throws only after the header is already in w.
        /// </summary>
        public override void Save(System.IO.BinaryWriter w)
        {
            base.Save(w);
            if (this.gba == null)
            {
                throw new Exception("GBA is null, could not save it. File: GBA.cs");
            }
            for (int j0 = 0; j0 < this.gba.GetLength(0); ++j0)
            {
                for (int j1 = 0; j1 < this.gba.GetLength(1); ++j1)
                {
                    w.Write(this.gba[j0, j1]);
                }
            }
        }

        /// <summary>
        /// Uncompressed form, read back by Load(byte[]); SaveZ gives the compressed form read by
        /// the byte[] constructor.
        /// </summary>
        public byte[] Save()
        {
            using (var _stream = new MemoryStream())
            {
                using (var _writer = new BinaryWriter(_stream))
                {
                    Save(_writer);
                    return _stream.ToArray();
                }
            }
        }

        public byte[] SaveZ()
        {
            using (MemoryStream _stream = new MemoryStream())
            {
                using (BinaryWriter _writer = new BinaryWriter(_stream))
                {
                    Save(_writer);
                    return ZlibBytes.Compress(_stream.ToArray());
                }
            }
        }

        public void Load(byte[] data)
        {
            // Disposing the reader at the end of the block also closes this stream.
            MemoryStream _stream = new MemoryStream(data);
            using (BinaryReader _reader = new BinaryReader(_stream))
            {
                this.Load(_reader);
            }
        }

        //--------------------------
        //Save as PNG
        //--------------------------
        public void savePNG(string aFileName)
        {
            // One pixel per package cell, black for covered and white for not. Image row k1 shows
            // array row Height - k1 - 1, so the array's last y row becomes the image's top row.
            using (Bitmap _bitmap = new Bitmap(pkgRect.ArraySizeX(), pkgRect.ArraySizeY()))
            {

            for (int k0 = 0; k0 < _bitmap.Width; ++k0)
            {
                for (int k1 = 0; k1 < _bitmap.Height; ++k1)
                {
                    _bitmap.SetPixel(k0, k1, gba[k0, _bitmap.Height - k1 - 1] ? Color.Black : Color.White);
                }
            }
            _bitmap.Save(aFileName);
            }
        }

        /// <summary>
        /// Area is the count of true cells times the area of one cell. wDim converts centimetres
        /// per pixel to kilometres (divide by 100000) and multiplies by tileSide; squaring gives
        /// the tile area, and the PkgSize squared factor scales it. For example, 1000 cm per pixel
        /// and a tileSide of 256 give wDim = 2.56 and 6.5536 per tile; with PkgSize 4 and 10 true
        /// cells the result is 10 * 6.5536 * 16 = 1048.576.
        /// </summary>
        public double sqkm()
        {
            double wDim = MapTypes.CMPerPixelFromMTZI(pkgRect._MapTypeZoomID) / 100000d * MapTypes.tileSide(pkgRect._MapTypeZoomID);
            double sqmPerPixel = Math.Pow(wDim, 2.0);

            long pixCount = 0;
            for (int k0 = 0; k0 < gba.GetLength(0); ++k0)
            {
                for (int k1 = 0; k1 < gba.GetLength(1); ++k1)
                {
                    pixCount += gba[k0, k1] ? 1 : 0;
                }
            }
            return pixCount * sqmPerPixel * Math.Pow((double)MapTypes.PkgSize(pkgRect._MapTypeZoomID), 2.0);

        }
        
        //--------------------------
        //Save as list
        //--------------------------
        public void saveList(string aFileName)
        {
            // Writes one entry per true cell: its array index and its corner coordinates, x = k0 *
            // PkgSize + bl.x and y likewise. BinaryWriter.Write(string) puts a length prefix
            // before each string, so the file is not plain text.
            using (FileStream _fileStream = new FileStream(aFileName, FileMode.Create))
            {
                using (BinaryWriter _binaryWriter = new BinaryWriter(_fileStream))
                {
                    for (int k0 = 0; k0 < gba.GetLength(0); ++k0)
                    {
                        for (int k1 = 0; k1 < gba.GetLength(1); ++k1)
                        {
                            if (gba[k0, k1])
                            {
                                _binaryWriter.Write("[" + k0 + "," + k1 + "]" + (k0 * PkgSize + pkgRect.bl.x) + "_" + (k1 * PkgSize + pkgRect.bl.y) + Environment.NewLine);                                
                            }                            
                        }
                    }
                }
            }            
        }
        
        /// <summary>
        /// The base header is read first so that pkgRect is known; the array is then allocated from
        /// it and filled in the order Save wrote it. Data shorter than the rect implies ends in an
        /// EndOfStreamException.
        /// </summary>
        public override void Load(BinaryReader r)
        {
            base.Load(r);
            gba = new bool[pkgRect.ArraySizeX(), pkgRect.ArraySizeY()];

            for (int j0 = 0; j0 < gba.GetLength(0); j0++)
            {
                for (int j1 = 0; j1 < gba.GetLength(1); j1++)
                {
                    gba[j0, j1] = r.ReadBoolean();
                }
            }
        }


        /// <summary>
        /// Builds the grid from every *.pkg file under the folder and its subfolders, and does
        /// nothing if the folder is missing or holds none. The zoom ID comes from the first file's
        /// name and is used to parse all of them. Two passes are needed: the first grows pkgRect,
        /// starting from its current value, until it encloses every parsed point so that the array
        /// can be sized, and the second marks each point's cell. Names toXY cannot parse are
        /// skipped in both passes.
        /// </summary>
        public override void Create(string directory)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }

            PkgPoint pkgPoint;

            string[] _files = Directory.GetFiles(directory, "*.pkg", SearchOption.AllDirectories);

            if (_files == null || _files.Length == 0)
            {
                return;
            }

            int MapTypeZoomID = PkgHelper.MapTypeZoomIDFromPkgName(_files.FirstOrDefault());
            PkgSize = MapTypes.PkgSize(MapTypeZoomID);

            foreach (string _fileName in _files)
            {
                if (PkgHelper.toXY(Path.GetFileName(_fileName), out pkgPoint, MapTypeZoomID))
                {
                    this.pkgRect = this.pkgRect.union(pkgPoint);
                }
            }

            this.gba = new bool[this.pkgRect.ArraySizeX(), this.pkgRect.ArraySizeY()];

            foreach (string _fileName1 in _files)
            {
                if (PkgHelper.toXY(Path.GetFileName(_fileName1), out pkgPoint, MapTypeZoomID))
                {
                    this.gba[this.pkgRect.ArrayX(pkgPoint), this.pkgRect.ArrayY(pkgPoint)] = true;
                }
            }
        }

        #region Overrides

        /// <summary>
        /// Two GBAs are equal when both are null, or when Version, UserID, the rect compared as
        /// BaseRect, PkgSize and every flag all match; two null arrays count as equal once the
        /// header fields agree. Casting to object keeps the null checks from calling this operator
        /// again.
        /// </summary>
        public static bool operator ==(GBA aGBA1, GBA aGBA2)
        {
            if((object)aGBA1 == null && (object)aGBA2 == null)
            {
                return true;
            }

            if ((object)aGBA1 == null && (object)aGBA2 != null)
            {
                return false;
            }

            if ((object)aGBA1 != null && (object)aGBA2 == null)
            {
                return false;
            }

            if (aGBA1.Version != aGBA2.Version)
            {
                return false;
            }

            if (aGBA1.UserID != aGBA2.UserID)
            {
                return false;
            }

            if ((BaseRect)aGBA1.pkgRect != (BaseRect)aGBA2.pkgRect)
            {
                return false;
            }

            if (aGBA1.PkgSize != aGBA2.PkgSize)
            {
                return false;
            }

            if (aGBA1.gba == null && aGBA2.gba == null)
            {
                return true;
            }

            if (aGBA1.gba != null && aGBA2.gba == null)
            {
                return false;
            }

            if (aGBA1.gba == null && aGBA2.gba != null)
            {
                return false;
            }

            if (aGBA1.gba.GetLength(0) != aGBA2.gba.GetLength(0))
            {
                return false;
            }

            if (aGBA1.gba.GetLength(1) != aGBA2.gba.GetLength(1))
            {
                return false;
            }

            for (int j0 = 0; j0 < aGBA1.gba.GetLength(0); j0++)
            {
                for (int j1 = 0; j1 < aGBA1.gba.GetLength(1); j1++)
                {
                    if (aGBA1.gba[j0, j1] != aGBA2.gba[j0, j1])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static bool operator !=(GBA aGBA1, GBA aGBA2)
        {
            return !(aGBA1 == aGBA2);
        }

        public override bool Equals(object obj)
        {
            return obj is GBA && this == (GBA)obj;
        }

        /// <summary>
        /// Turns the point into cell indices by subtracting bl and dividing by the package size.
        /// For example, with bl.x = 100 and a package size of 10, x = 125 gives X = 2. Indices
        /// outside the rect return false instead of throwing.
        /// </summary>
        public bool ContainsPkgPoint(PkgPoint pkgPoint)
        {
            double pkgSize = MapTypes.PkgSize(pkgRect.bl._MapTypeZoomID);
            int X = (int)((pkgPoint.x - pkgRect.bl.x) / pkgSize);
            int Y = (int)((pkgPoint.y - pkgRect.bl.y) / pkgSize);
            
            return (X >= 0 && X < pkgRect.ArraySizeX() && Y >= 0 && Y < pkgRect.ArraySizeY()) ? gba[X, Y] : false;
        }

        /// <summary>
        /// Passing -1 uses the rect's own zoom ID. Each true cell (i, j) becomes the point bl + (i,
        /// j) * package size with the chosen zoom ID, so another zoom ID changes the spacing but
        /// not the origin.
        /// </summary>
        public List<PkgPoint> ListPkgPoints(int aMapTypeZoomId = -1)
        {
            if (aMapTypeZoomId == -1)
                aMapTypeZoomId = pkgRect._MapTypeZoomID;
            
            double pkgSize = MapTypes.PkgSize(aMapTypeZoomId);
            var pkgPoints = new List<PkgPoint>();

            for (int i = 0; i < gba.GetLength(0); ++i)
            {
                for (int j = 0; j < gba.GetLength(1); ++j)
                {
                    if (gba[i, j])
                    {
                        pkgPoints.Add(new PkgPoint(this.pkgRect.bl.x + i * pkgSize, this.pkgRect.bl.y + j * pkgSize, aMapTypeZoomId));
                    }
                }
            }
            return pkgPoints;
        }

        public override int GetHashCode()
        {
            return GetCount();
        }

        public void SavePlain(String fileName)
        {
            // ToString's whole text goes out as a single length-prefixed string.
            using (FileStream _fs = new FileStream(fileName, FileMode.Create))
            {
                using (BinaryWriter _writer = new BinaryWriter(_fs))
                {
                    _writer.Write(ToString());
                }
            }
        }

        /// <summary>
        /// One line per cell, true or false, in x-major order; a null or empty array gives an empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new System.Text.StringBuilder();
            if (this.gba != null && this.gba.Length > 0)
            {
                for (int j0 = 0; j0 < this.gba.GetLength(0); j0++)
                {
                    for (int j1 = 0; j1 < this.gba.GetLength(1); j1++)
                    {
                        stringBuilder.Append("[" + j0 + "," + j1 + "] = " + this.gba[j0, j1].ToString() + " \n");
                    }
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Counts the true cells and returns 0 when the array is null or empty.
        /// </summary>
        public int GetCount()
        {
            int count = 0;
            if (this.gba != null && this.gba.Length > 0)
            {
                for (int j0 = 0; j0 < this.gba.GetLength(0); j0++)
                {
                    for (int j1 = 0; j1 < this.gba.GetLength(1); j1++)
                    {
                        if (gba[j0, j1])
                            count++;
                    }
                }
            }
            return count; ;
        }

        #endregion Overrides
    }
}
