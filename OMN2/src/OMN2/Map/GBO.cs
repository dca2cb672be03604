/*
 * Stores a float zoom and a grid of Int64 offsets, written as zoom, the two dimensions, then the
 * values x outer and y inner; Load reads the same order back.
 */
using System;
using System.IO;

namespace OMN2.Map
{
	public class GBO
	{
		public long[,] offsets;

		public float zoom;

		public GBO(float zoom, int xMax, int yMax)
		{
			this.zoom = zoom;
			offsets = new long[xMax,yMax];
		}

		public GBO()
		{
			
		}



		public void Save(BinaryWriter w)
		{
			if (offsets == null)
				throw new Exception();

			w.Write(zoom);
			w.Write(offsets.GetLength(0));
			w.Write(offsets.GetLength(1));
			for (int xx = 0; xx < offsets.GetLength(0); xx++)
			{
				for (int y = 0; y < offsets.GetLength(1); y++)
				{
					w.Write(offsets[xx, y]);
				}
			}
		}



		public void Load(BinaryReader r)
		{
			zoom = r.ReadSingle();
			var tmp1 = r.ReadInt32();
			var tmp2 = r.ReadInt32();
			var stream = r.BaseStream;
			// The product is taken as long so large dimensions cannot overflow, and a seekable
			// stream must hold 8 bytes per cell before the array is allocated.
			if (stream.CanSeek && (long)tmp1 * tmp2 > (stream.Length - stream.Position) / sizeof(long))
				throw new EndOfStreamException();
			offsets = new long[tmp1, tmp2];
			for (int xx = 0; xx < offsets.GetLength(0); xx++)
			{
				for (int y = 0; y < offsets.GetLength(1); y++)
				{
					offsets[xx, y] = r.ReadInt64();
				}
			}
		}
	}
}
