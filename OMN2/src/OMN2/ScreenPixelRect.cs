/*
 * Keeps the map's visible rectangle in map pixel coordinates for a screen of a given size, and
 * converts between ground positions, map pixel points and screen points. Changes to Zoom, Size,
 * Centre, the map level (MTZI) and Move only mark the state stale; the rectangle is rebuilt lazily
 * by CalculatePixelRect when Centre or pixelRect is read. A rebuild picks a map zoom level,
 * derives the internal zoom that scales that level's tiles to the requested zoom, and passes the
 * new rectangle to TextureArray.SetBuffer, so TextureArray must be set before the first rebuild
 * that gets that far. The conversions depend on _tileSide and _tileSize, which only a rebuild
 * sets.
 */
using System;
using System.Drawing;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2.Helpers;
using OMN2.Map;
using OMN2.Utils;

namespace OMN2
{
	public class ScreenPixelRect
	{
		/// <summary>
		/// Set by every change to zoom, size, centre, map level or position; CalculatePixelRect
		/// clears it and returns at once while it is false.
		/// </summary>
		private bool _recalculate;
		/// <summary>
		/// True when Centre was assigned since the last rebuild, so the rebuild centres on
		/// _newCentre instead of on the current rectangle's centre.
		/// </summary>
		private bool _bNewCentre;

		private PixelPoint _newCentre = new PixelPoint();
		private Size _size;
		private double _zoom;
		/// <summary>
		/// Screen points per map pixel at the chosen map level: requested zoom divided by that
		/// level's zoom, e.g. zoom 3 on level 4 gives 0.75.
		/// </summary>
		private double _internalZoom = 1.0;
		/// <summary>
		/// Side of one tile in map pixels at the current level; _tileSize is that side in screen
		/// points after internal zoom, rounded.
		/// </summary>
		private int _tileSide;
		private int _tileSize;
		private PixelRect _pixelRect = new PixelRect();

		public ScreenPixelRect()
		{
			Size = new Size(0, 0);
			Zoom = 1.0;
		}

		public TextureArray TextureArray { get; set; }

		public double Zoom
		{
			get { return _zoom; }
			set
			{
				// The floor is applied only once the rectangle carries a map type zoom ID other
				// than -1; before that the value is stored as given.
				if (_pixelRect._MapTypeZoomID != -1)
				{
					_zoom = EnforceZoomFloor(value);
				}
				else
				{
					_zoom = value;
				}

				_recalculate = true;
			}
		}

		/// <summary>
		/// Clamps zoom into the map's minimum and 6.0. A value above 6.0 returns 6.0 without the
		/// minimum check; with a minimum of 0.5, 0.2 gives 0.5, 8 gives 6.0 and 2 stays 2.
		/// </summary>
		double EnforceZoomFloor(double aZoom)
		{
			double zMin = MapTypesHelper.MinZoomAllowed(_pixelRect._MapTypeZoomID);
			double zFloored = aZoom < zMin ? zMin : aZoom;
			return aZoom > 6.0 ? 6.0 : zFloored;
		}

		public Size Size
		{
			get { return _size; }
			set
			{
				_size = value;
				_recalculate = true;
			}
		}

		public double InternalZoom
		{
			get { return  _internalZoom;}
		}

		public bool isReady
		{
			get { return _pixelRect.isReady(); }
		}

		public PixelPoint Centre
		{
			get
			{
				// Rebuilds first so the centre reflects any pending zoom, size or position change.
				CalculatePixelRect();
				return _pixelRect.Centre();
			}
			set
			{
				_newCentre = value;
				_recalculate = true;
				_bNewCentre = true;
			}
		}

		public PointF GpToPointF(GP aGP)
		{
			var pixelP = new PixelPoint(aGP, pixelRect._MapTypeZoomID);
			return PixelPointToPointF(pixelP);
		}

		public PointF PixelPointToPointF(PixelPoint aPixelPoint)
		{
			// The point is brought to the rectangle's map level before scaling, since both
			// coordinates must be in the same pixel space.
			if (aPixelPoint._MapTypeZoomID != pixelRect._MapTypeZoomID)
			{
				aPixelPoint.ConvertToMTZI(pixelRect._MapTypeZoomID);
			}

			// Point and left edge are each scaled from map pixels to screen points and rounded
			// separately; with tileSide 256, tileSize 512, x 1024 and left 768, this gives 2048 -
			// 1536 = 512.
			int x = (int) Math.Round((aPixelPoint.x / _tileSide)*_tileSize - Math.Round((pixelRect.bl.x / _tileSide)*_tileSize));

			// Screen y grows downward while map y grows upward, so the offset from the bottom edge
			// is subtracted from the rectangle's height in screen points.
			double y = ((pixelRect.tr.y - pixelRect.bl.y) * _internalZoom) - (int) Math.Round((aPixelPoint.y / _tileSide) * _tileSize - Math.Round((pixelRect.bl.y / _tileSide) * _tileSize));

			return new PointF((float)x,(float)y);
		}

		/// <summary>
		/// Inverse of PixelPointToPointF using the unrounded internal zoom, so a round trip can
		/// differ by rounding.
		/// </summary>
		public PixelPoint PointFToPixelPoint(PointF aPoint)
		{
			double xmin = pixelRect.bl.x;
			double ymin = pixelRect.bl.y;
			double h = pixelRect.tr.y - pixelRect.bl.y;

			double x = aPoint.X / _internalZoom + xmin;
			double y = h - aPoint.Y / _internalZoom + ymin;

			return new PixelPoint(x, y, pixelRect._MapTypeZoomID);
		}

		public float PixelDistToPointDist(double aDist)
		{
			return (float) (aDist / _tileSide * _tileSize);
		}

        public double PointDistToPixelDist(float aDist)
        {
            return (aDist / _tileSize * _tileSide);
        }

		/// <summary>
		/// Moves the current rectangle, and a pending centre if any, to another map level; the
		/// rebuild waits for the next read.
		/// </summary>
		public void MTZI(int aMTZI)
		{
			_pixelRect.ConvertToMTZI(aMTZI);
			if (_bNewCentre)
			{
				_newCentre.ConvertToMTZI(aMTZI);
			}
			_recalculate = true;

		}

        public PixelRect pixelRect
        {
            get
            {
                CalculatePixelRect();
                return _pixelRect;
            }
        }

        /// <summary>
        /// Screen deltas are divided by internal zoom to get map pixels; x is negated and y is not,
        /// matching the flipped screen y axis. _bNewCentre is left unset, so the rebuild centres on
        /// the moved rectangle, which is the same point.
        /// </summary>
        public void Move(double delX, double delY)
        {
            _recalculate = true;
            _pixelRect.Move(-delX / _internalZoom, delY / _internalZoom);
            _newCentre = _pixelRect.Centre();
        }

		public void CalculatePixelRect()
		{
			bool bForce = false;
			// The global force flag is consumed here: it forces a rebuild and tells SetBuffer to
			// discard the tiles it would otherwise keep.
			if (StaticData.ForceTileReload)
			{
				bForce = true;
				StaticData.ForceTileReload = false;
				_recalculate = true;
			}

			if (!_recalculate)
			{
				return ;
			}

			_recalculate = false;
			//	Work out Centre
			PixelPoint imageRasterCentre = _bNewCentre ? _newCentre : _pixelRect.Centre();

			_bNewCentre = false;

			int basicMapArea = imageRasterCentre._MapTypeZoomID;
			// With no valid map level the method returns with _recalculate already cleared, so
			// nothing is rebuilt until another change marks it stale.
			if (basicMapArea <= 0)
			{
				return;
			}

			StaticData.CurrentDatum = (GPDatum)MapTypes.MapDatum(basicMapArea);
			int panelBaseMapType = MapTypes.MapTypeID(basicMapArea);
			float[] newZooms = MapTypes.GetMapTypeZooms(basicMapArea);
			_zoom = EnforceZoomFloor(_zoom);
			// Provisional value from the first zoom level; replaced once the panel level is chosen
			// below.
			_internalZoom = (Zoom/newZooms[0]);
			float fImageFloatZoom = newZooms[0];
			// Pick Panel Zoom
			int cnt = 0;
			// Counts levels below the requested zoom and clamps to the last index. For levels {1,
			// 2, 4}: zoom 3 picks 4 (internal 0.75), zoom 1 picks 1 (internal 1), zoom 5 counts 3,
			// clamps to 4 (internal 1.25).
			foreach (var f in newZooms)
			{
				if (Zoom> f)
				{
					cnt++;
				}
			}
			cnt = cnt > newZooms.GetUpperBound(0) ? newZooms.GetUpperBound(0) : cnt;
			fImageFloatZoom = newZooms[cnt];
			{
				// Internal zoom is used for points, lines and shapes, and for zooming in and out
				// Ideally this is 1 but may be less or greater if zoom parameters do not allow for 1
				_internalZoom = Zoom/fImageFloatZoom;
			}
			int imageBaseMapArea = MapTypes.MapTypeZoomID(panelBaseMapType, fImageFloatZoom);

			// Half the screen in map pixels at the chosen level, so the rectangle is sized around
			// the centre.
			var halfTileWidth = (Size.Width/2.0) / _internalZoom;
			var halfTileHeigth = (Size.Height/2.0)/_internalZoom;
			
			if (imageRasterCentre._MapTypeZoomID != imageBaseMapArea)
			{
				imageRasterCentre.ConvertToMTZI(imageBaseMapArea);
			}
			PixelPoint bl = new PixelPoint(imageRasterCentre.x - halfTileWidth, imageRasterCentre.y - halfTileHeigth, imageBaseMapArea);

			PixelPoint tr = new PixelPoint(imageRasterCentre.x + halfTileWidth, imageRasterCentre.y + halfTileHeigth, imageBaseMapArea);
			_pixelRect = new PixelRect(bl, tr);

			// The pixelRect getter does not rebuild again here because _recalculate was already
			// cleared.
			_tileSide = (int) MapTypes.tileSide(pixelRect._MapTypeZoomID);
			_tileSize = (int) Math.Round(_tileSide*_internalZoom);
				// Hands the new rectangle to the tile grid; force discards kept tiles.
				TextureArray.SetBuffer(_pixelRect, _internalZoom, bForce);
		}
	}
}
