/*
 * Holds a grid position (x, y) plus a map-type/zoom identifier, and reads and writes them in a
 * small binary record. The Version field chooses the coordinate width: 2 stores doubles, and any
 * other value stores Int32s. Save and Load mirror each other, while LoadOld reads only bare
 * coordinates. The clip methods clamp the point in place.
 */
using System;
using System.IO;

namespace OMN2.Grids
{	
	public class BasePoint 
	{
		public int _MapTypeZoomID { get; set; }
		public double x { get; set; }
		public double y { get; set; }
		public int Version { get; set; }
		public bool IsLoaded { get; set; }
		public bool IsInError { get; set; }

        /// <summary>
        /// -1 marks a point created without a map-type/zoom identifier.
        /// </summary>
        public BasePoint()
        {
		    _MapTypeZoomID	= -1;
        }
		
		public BasePoint(int aMTZI)
		{	_MapTypeZoomID	= aMTZI;
		}	
		public BasePoint(double aX, double aY, int aMapTypeZoomID)
		{	x 				= aX;
			y 				= aY;
			_MapTypeZoomID	= aMapTypeZoomID;
		}
		public override string ToString()
		{
			return string.Format("x:{0} y:{1} mtzi:{2}", x, y, _MapTypeZoomID);  
		}
		/// <summary>
		/// Points of the same kind are equal when x, y and the map-type/zoom identifier match, so
		/// pixel, package and tile points can key dictionaries and be found in lists.
		/// </summary>
		public override bool Equals(object obj)
		{
			var lPoint = obj as BasePoint;
			return lPoint != null && lPoint.GetType() == GetType() && lPoint.x == x && lPoint.y == y && lPoint._MapTypeZoomID == _MapTypeZoomID;
		}
		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() * 397) ^ _MapTypeZoomID;
		}
        /// <summary>
        /// Writes Version first and _MapTypeZoomID second, so Load can decide how wide the
        /// coordinates are before reading them.
        /// </summary>
        public virtual void Save(System.IO.BinaryWriter w) 
		{
			w.Write(Version);
			w.Write(this._MapTypeZoomID);
			if (this.Version == 2) 
			{
				w.Write(x);
				w.Write(y);
			} 
			else
			{
				// Outside version 2 the fractional part is dropped. For example, x = 12.7 is
				// stored as 12.
				w.Write((int)x);
				w.Write((int)y);
			}
		}

        /// <summary>
        /// Version is read first and chooses between double and Int32 coordinates, matching what
        /// Save wrote for the same version.
        /// </summary>
        public virtual void Load(System.IO.BinaryReader r) 
		{
			Version = r.ReadInt32();
			_MapTypeZoomID = r.ReadInt32();
			if (Version == 2) 
			{
				x = r.ReadDouble();
				y = r.ReadDouble();
				
			} 
			else
			{
				x = r.ReadInt32();
				y = r.ReadInt32();
			}
		}
		
		/// <summary>
		/// Expects only two Int32 coordinates with no version or identifier prefix, and leaves
		/// Version and _MapTypeZoomID unchanged.
		/// </summary>
		public void LoadOld(BinaryReader r) 
		{
			x = r.ReadInt32();
			y = r.ReadInt32();
		}

	    /// <summary>
	    /// Raises each coordinate independently to at least aPoint's. For example, (3, 9) clipped
	    /// against (5, 5) becomes (5, 9). It returns this so calls can be chained.
	    /// </summary>
	    public BasePoint ClipLower(BasePoint aPoint)
		{	
	        if(x<aPoint.x) {x = aPoint.x;}
	        if(y<aPoint.y) {y = aPoint.y;}
	        return this;
	    }
	    
	    /// <summary>
	    /// Lowers each coordinate independently to at most aPoint's. For example, (3, 9) clipped
	    /// against (5, 5) becomes (3, 5).
	    /// </summary>
	    public BasePoint ClipUpper(BasePoint aPoint)
		{	
	        if(x>aPoint.x) {x = aPoint.x;}
	        if(y>aPoint.y) {y = aPoint.y;}
	        return this;
	    }
	    



	}
}
