/*
 * Records an int per package cell of a PkgRect; Create fills each cell with the byte length of the
 * .pkg file found for it under a directory. It also supports resizing, per-cell addition, totals
 * and raw or zlib byte round trips. Save and Load put the base header first and then the cells as
 * Int32, x outer and y inner. Union, Intersect and Merge hand off to GBADSHelpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OMN2.Grids;
using OMN2.Map.Pkgs;
using OMN2Core.Utils.Zlib;

namespace OMN2.Map
{
	public class GBS : BaseGB
	{
		/// <summary>
		/// Indexed [x, y] relative to pkgRect; cells with no package file stay 0.
		/// </summary>
		public int[,] gbs;

		public GBS()
		{
		}


		/// <summary>
		/// Expects zlib-compressed bytes as produced by SaveZ.
		/// </summary>
		public GBS(byte[] aBytes)
		{
			Load(ZlibBytes.Uncompress(aBytes));
		}


		public GBS(int aMTZI)
		{
			pkgRect = new PkgRect(aMTZI);
			PkgSize = MapTypes.PkgSize(aMTZI);
			gbs = new int[pkgRect.ArraySizeX(), pkgRect.ArraySizeY()];
		}


		public GBS(PkgRect pkgRect)
		{
			this.pkgRect = pkgRect;
			gbs = new int[pkgRect.ArraySizeX(), pkgRect.ArraySizeY()];
		}

		public GBS(PkgPoint aPkgPoint)
		{
			pkgRect = new PkgRect(aPkgPoint);
			gbs = new int[pkgRect.ArraySizeX(), pkgRect.ArraySizeY()];
		}


		public GBS(string aFileName)
		{
			Load(aFileName);
		}


		public GBS Clone()
		{
			var m = (GBS)MemberwiseClone();
			m.gbs = (int[,])gbs.Clone();
			return m;
		}

		public GBS EmptyClone()
		{
			var m = (GBS)MemberwiseClone();
			m.gbs = new int[pkgRect.ArraySizeX(), pkgRect.ArraySizeY()];
			return m;
		}



		/// <summary>
		/// Copies cells by the offset between the rectangles as GBD.resize does; cells outside the
		/// old array stay 0, and old cells outside aPkgRect are dropped.
		/// </summary>
		public GBS resize(PkgRect aPkgRect)
		{
			var tGBS = EmptyClone();
			tGBS.gbs = new int[aPkgRect.ArraySizeX(), aPkgRect.ArraySizeY()];

			int offX = pkgRect.ArrayOffsetX(aPkgRect);
			int offY = pkgRect.ArrayOffsetY(aPkgRect);

			tGBS.pkgRect = aPkgRect;

			var aX = aPkgRect.ArraySizeX();
			var aY = aPkgRect.ArraySizeY();

			var xxMax = gbs.GetLength(0);
			var yyMax = gbs.GetLength(1);

			Parallel.For(0, aX, x =>
			{
				for (int y = 0; y < aY; y++)
				{
					if ((offX + x >= 0) && (offX + x < xxMax) && (offY + y >= 0) && (offY + y < yyMax))
					{
						tGBS.gbs[x, y] = gbs[x + offX, y + offY];
					}
				}
			});

			return tGBS;
		}



		public byte[] Save()
		{
			using (var ms = new MemoryStream())
			{
				using (var w = new BinaryWriter(ms))
				{
					Save(w);
					return ms.ToArray();
				}
			}
		}



		public byte[] SaveZ()
		{
			using (var ms = new MemoryStream())
			{
				using (var w = new BinaryWriter(ms))
				{
					Save(w);
					return ZlibBytes.Compress(ms.ToArray());
				}
			}
		}


		public override void Save(BinaryWriter w)
		{
			base.Save(w);

			for (int xx = 0; xx < gbs.GetLength(0); xx++)
			{
				for (int y = 0; y < gbs.GetLength(1); y++)
				{
					w.Write(gbs[xx, y]);
				}
			}
		}



		public void SavePlain(string fileName)
		{
			using (var stream = new FileStream(fileName, FileMode.Create))
			{
				using (var w = new BinaryWriter(stream))
				{
					w.Write(ToString());
				} 
			}
		}



		public void Load(byte[] data)
		{
			using(MemoryStream ms = new MemoryStream(data))
			{
				using (BinaryReader r = new BinaryReader(ms))
				{
					Load(r);
				}
			}
		}



		public override void Load(BinaryReader r)
		{
			base.Load(r);

			var stream = r.BaseStream;
			// Cast to long so large dimensions cannot overflow; a seekable stream must hold 4
			// bytes per cell, 40,000 for a 100 by 100 grid, before allocation.
			if (stream.CanSeek && (long)pkgRect.ArraySizeX() * pkgRect.ArraySizeY() > (stream.Length - stream.Position) / sizeof(int))
				throw new EndOfStreamException();

			gbs = new int[pkgRect.ArraySizeX(), pkgRect.ArraySizeY()];

			for (int xx = 0; xx < gbs.GetLength(0); xx++)
			{
				for (int y = 0; y < gbs.GetLength(1); y++)
				{
					gbs[xx, y] = r.ReadInt32();
				}
			}
		}



		public GBS Union(GBS previousGBS)
		{
			// Clones this first, so the helper gets a copy rather than this instance; Intersect
			// and Merge pass this directly.
			return GBADSHelpers.Combine(Clone(), previousGBS);
		}



		public GBS Intersect(GBS previousGBS)
		{
			var zThis = this;
			var tPg = previousGBS;

			return GBADSHelpers.Intersection(zThis, tPg);
		}



		public GBS Merge(GBS previousGBS)
		{
			return GBADSHelpers.Merge(this, previousGBS);
		}




		public int size(int x, int y)
		{
			// Out-of-range coordinates, including negatives, read as 0 rather than throwing.
			if (x < 0 || y < 0 || x >= gbs.GetLength(0) || y >= gbs.GetLength(1))
				return 0;
			else
				return gbs[x, y];
		}


		// Return Total Size of GBS including empties
		public long size()
		{
			// A long accumulator, since the sum of many int cells can exceed int range.
			long tLength = 0;

			for (int x = 0; x < gbs.GetLength(0); x++)
			{
				for (int y = 0; y < gbs.GetLength(1); y++)
				{
					tLength += gbs[x, y];
				}
			}

			return tLength;
		}



		public override void Create(string aDirectory)
		{
			// The search includes subdirectories, and the zoom id comes from the first file alone,
			// so every name is parsed as that zoom.
			var pkgNames = Directory.GetFiles(aDirectory, "*.pkg", SearchOption.AllDirectories);

			//set zoom id
			var tMapTypeZoomIDt = PkgHelper.MapTypeZoomIDFromPkgName(pkgNames.FirstOrDefault());
			PkgSize = MapTypes.PkgSize(tMapTypeZoomIDt);

			// Two passes are needed: the first grows pkgRect to cover every parsable name, because
			// the array size is known only afterwards; names toXY rejects are skipped in both
			// passes.
			PkgPoint tPkgPoint;

			//set bounds
			foreach (var pkgName in pkgNames)
			{
				if (PkgHelper.toXY(Path.GetFileName(pkgName), out tPkgPoint, tMapTypeZoomIDt))
				{
					pkgRect = pkgRect.union(tPkgPoint);
				}
			}

			// Create Array
			gbs = new int[pkgRect.ArraySizeX(), pkgRect.ArraySizeY()];

			foreach (var pkgName in pkgNames)
			{
				if (PkgHelper.toXY(Path.GetFileName(pkgName), out tPkgPoint, tMapTypeZoomIDt))
				{
					var f = new FileInfo(pkgName);
					// The file length is cast to int; a later file mapping to the same cell
					// overwrites the earlier one.
					gbs[pkgRect.ArrayX(tPkgPoint), pkgRect.ArrayY(tPkgPoint)] = (int)f.Length;
				}
			}
		}



		public static GBS operator +(GBS aGBS1, GBS aGBS2)
		{
			var aGBS = new GBS();
			// Unlike GBD's operator, differing rectangles throw instead of being resized.
			if (aGBS1.pkgRect != aGBS2.pkgRect)
				throw new Exception();

			aGBS = aGBS1.EmptyClone();

			for (int xx = 0; xx < aGBS2.gbs.GetLength(0); xx++)
			{
				for (int y = 0; y < aGBS2.gbs.GetLength(1); y++)
				{
					aGBS.gbs[xx, y] = aGBS1.gbs[xx, y] + aGBS2.gbs[xx, y];
				}
			}

			return aGBS;
		}


		public override string ToString()
		{
			string str = "";

			if (gbs != null && gbs.Length > 0)
			{
				for (int xx = 0; xx < gbs.GetLength(0); xx++)
				{
					for (int y = 0; y < gbs.GetLength(1); y++)
					{
						str += "[" + xx + "," + y + "] = " + gbs[xx, y] + " \n";
					}
				}
			}
			return str;
		}
	}
}
