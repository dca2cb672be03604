/*
 * Keeps one DateTime per package cell of a PkgRect grid. Create stamps a single date onto every
 * cell a GBA marks, and resize moves the array onto another rectangle. Operator + first brings
 * both grids onto one rectangle and then keeps the later date in each cell. Save and Load write
 * the header fields and then the cells as Int64 ticks, x outer and y inner, so both must keep that
 * order; version 0 data uses the old rectangle layout and sizes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using OMN2.Grids;
using OMN2.Map.Pkgs;
using OMN2Core.Utils.Zlib;

namespace OMN2.Map
{
	public class GBD : BaseGB
	{
		/// <summary>
		/// Indexed [x, y] relative to pkgRect; DateTime.MinValue marks an empty cell for GetDate
		/// and loses every comparison in operator +.
		/// </summary>
		public DateTime[,] gbd;

		public GBD()
		{ Version = 1; }


		public GBD(byte[] aBytes)
		{
			Load(ZlibBytes.Uncompress(aBytes));
		}

		public GBD(string aFileName)
		{
			Load(aFileName);
		}

		public GBD Clone()
		{
			var m = (GBD)MemberwiseClone();
			m.gbd = (DateTime[,])gbd.Clone();
			return m;
		}

		public GBD EmptyClone()
		{
			var m = (GBD)MemberwiseClone();
			m.gbd = new DateTime[pkgRect.ArraySizeX(), pkgRect.ArraySizeY()];
			return m;
		}


		/// <summary>
		/// Cells are copied by the offset between the rectangles: with offX of 2, new column 0
		/// takes old column 2. New cells outside the old array stay MinValue, and old cells outside
		/// aPkgRect are dropped.
		/// </summary>
		public GBD resize(PkgRect aPkgRect)
		{
			var tGBD = EmptyClone();
			tGBD.gbd = new DateTime[aPkgRect.ArraySizeX(), aPkgRect.ArraySizeY()];

			int offX = pkgRect.ArrayOffsetX(aPkgRect);
			int offY = pkgRect.ArrayOffsetY(aPkgRect);

			tGBD.pkgRect = aPkgRect;

			var aX = aPkgRect.ArraySizeX();
			var aY = aPkgRect.ArraySizeY();

			var xxMax = gbd.GetLength(0);
			var yyMax = gbd.GetLength(1);

			Parallel.For(0, aX, x =>
			{
				for (int y = 0; y < aY; y++)
				{
					if ((offX + x >= 0) && (offX + x < xxMax) && (offY + y >= 0) && (offY + y < yyMax))
					{
						tGBD.gbd[x, y] = gbd[x + offX, y + offY];
					}
				}
			});

			return tGBD;
		}



		public override void Save(BinaryWriter w)
		{
			w.Write(Version);
			w.Write(UserID);

			if (Version == 0)
				pkgRect.saveOld(w);
			else
				pkgRect.save(w);
			w.Write(PkgSize);

			if (gbd == null)
				throw new Exception();

			for (int xx = 0; xx < gbd.GetLength(0); xx++)
			{
				for (int y = 0; y < gbd.GetLength(1); y++)
				{
					w.Write(gbd[xx, y].Ticks);
				}
			}
		}



		public override void Load(BinaryReader r)
		{
			Version = r.ReadInt32();
			UserID = r.ReadInt32();
			if (Version == 0)
			{
				pkgRect.loadOld(r);
				PkgSize = r.ReadSingle();
				CheckRemaining(r, pkgRect.ArraySizeXold(), pkgRect.ArraySizeYold());
				gbd = new DateTime[pkgRect.ArraySizeXold(), pkgRect.ArraySizeYold()];
			}
			else
			{
				pkgRect.load(r);
				PkgSize = r.ReadSingle();
				CheckRemaining(r, pkgRect.ArraySizeX(), pkgRect.ArraySizeY());
				gbd = new DateTime[pkgRect.ArraySizeX(), pkgRect.ArraySizeY()];
			}

			for (int xx = 0; xx < gbd.GetLength(0); xx++)
			{
				for (int y = 0; y < gbd.GetLength(1); y++)
				{
					gbd[xx, y] = new DateTime(r.ReadInt64());
				}
			}
		}



		/// <summary>
		/// Throws before allocation when a seekable stream holds fewer than 8 bytes per cell; a 100
		/// by 100 grid needs 80,000 bytes after the header. Non-seekable streams skip this check.
		/// </summary>
		private static void CheckRemaining(BinaryReader r, long sizeX, long sizeY)
		{
			var stream = r.BaseStream;
			if (stream.CanSeek && sizeX * sizeY > (stream.Length - stream.Position) / sizeof(long))
				throw new EndOfStreamException();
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



		public void Load(byte[] data)
		{
			using (MemoryStream ms = new MemoryStream(data))
			{
				using (BinaryReader r = new BinaryReader(ms))
				{
					Load(r);
				}
			}
		}



		public override void Create(string directory)
		{
			var gba = new GBA(); gba.Create(directory);
			var date = PkgHelper.GetMapDate(directory);
			Create(gba, date);
		}



		/// <summary>
		/// The array follows aGBA's rectangle; cells where aGBA.gba is true get aDateTime and the
		/// rest stay MinValue.
		/// </summary>
		public void Create(GBA aGBA, DateTime aDateTime)
		{
			pkgRect = aGBA.pkgRect;
			PkgSize = aGBA.PkgSize;
			gbd = new DateTime[pkgRect.ArraySizeX(), pkgRect.ArraySizeY()];
			for (int xx = 0; xx < gbd.GetLength(0); xx++)
			{
				for (int y = 0; y < gbd.GetLength(1); y++)
				{
					if (aGBA.gba[xx, y])
						gbd[xx, y] = aDateTime;
				}
			}
		}


		public GBD Union(GBD previousGBD)
		{
			return GBADSHelpers.Combine(this, previousGBD);
		}


		public GBD Intersect(GBD tGBD)
		{
			var zClone = this;
			var tCLone = tGBD;

			return GBADSHelpers.Intersection(zClone, tCLone);
		}


		public static GBD operator +(GBD aGBD1, GBD aGBD2)
		{
			var aGBD = new GBD();
			// Grids on different rectangles are first resized onto their union so indices line up
			// cell for cell.
			if (aGBD1.pkgRect != aGBD2.pkgRect)
			{
				var union = aGBD1.pkgRect.union(aGBD2.pkgRect);
				aGBD1 = aGBD1.resize(union);
				aGBD2 = aGBD2.resize(union);
			}

			aGBD = aGBD1.EmptyClone();

			for (int xx = 0; xx < aGBD2.gbd.GetLength(0); xx++)
			{
				for (int y = 0; y < aGBD2.gbd.GetLength(1); y++)
				{
					// The later date wins, so a set cell always beats an empty MinValue one; on a
					// tie the second operand's value is taken.
					if (aGBD1.gbd[xx, y] > aGBD2.gbd[xx, y])
						aGBD.gbd[xx, y] = aGBD1.gbd[xx, y];
					else
						aGBD.gbd[xx, y] = aGBD2.gbd[xx, y];
				}
			}

			return aGBD;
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


		public override string ToString()
		{
			string str = "";

			if (gbd != null && gbd.Length > 0)
			{
				for (int xx = 0; xx < gbd.GetLength(0); xx++)
				{
					for (int y = 0; y < gbd.GetLength(1); y++)
					{
						// Position is index times PkgSize plus the bottom-left corner: xx of 3,
						// PkgSize 0.5 and bl.x of 10 give 11.5.
						str += "["+ xx + "," + y + "] " + ((xx*PkgSize) + pkgRect.bl.x) +  "_" + ((y * PkgSize) + pkgRect.bl.y) +" - " +  gbd[xx, y] + Environment.NewLine;
					}
				}
			}
			return str;
		}
		


		/// <summary>
		/// Scans x outer, y inner and returns the first non-empty cell, or MinValue when the array
		/// is null or every cell is empty.
		/// </summary>
		public DateTime GetDate()
		{
			if (gbd != null)
			{
				for (int xx = 0; xx < gbd.GetLength(0); xx++)
				{
					for (int y = 0; y < gbd.GetLength(1); y++)
					{
						if (gbd[xx, y] != DateTime.MinValue)
							return gbd[xx, y];
					}
				}
			}
			return DateTime.MinValue;
		}
	}
}
