/*
 * Keeps one map tile's texture and pixel buffer with flags for its package and download state;
 * CacheSize reports the texture's size, and Dispose, also run by the finalizer, frees the texture.
 */
using System;
using Foundation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OMN2.Grids;
using OMN2.Map;

namespace OMN2 {
	public class MapTileTexture : MapTileTextureBase, IDisposable {

		public Texture2D Textture2D;
		public int[] SetDataBytes = null;
		public bool Loaded = false;
		public bool Downloading = false;

		public PkgPoint PkgPoint;
		public bool PkgExists;
		public bool PkgOnDisk;
		public bool? TileExists;
		public MtzData MtzData;
		public bool Disposed = false;
		public bool Subscribe;
		public bool NotDownloaded;
		public bool StreamingDisabled;

		/// <summary>
		/// Counts pixels, not bytes: a 256 by 256 texture gives 65536, and no texture gives 0.
		/// </summary>
		public int CacheSize() {
			int textureSize = 0;
			if (Textture2D != null) {
				textureSize = Textture2D.Width * Textture2D.Height;
			}
			return textureSize;
		}

		public override string ToString() {
			return string.Format ("MapTilePoint:{0} PkgPoint:{1} PkgExists:{2} PkgOnDisk:{3} TileExists:{4}", MapTilePoint.ToString (), PkgPoint, PkgExists, PkgOnDisk, TileExists);
		}


		public void Dispose() {
			// The texture is freed only when Loaded is set; otherwise it stays referenced, yet
			// Disposed is still marked true.
			if (Loaded) {
				Textture2D?.Dispose();
				Textture2D = null;
			}
			Loaded = false;
			SetDataBytes = null;
			Disposed = true;
		}

		~MapTileTexture() {
			Dispose ();
		}

	}
}
