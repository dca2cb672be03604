/*
 * Holds one point as decimal-degree latitude, longitude and height, and turns it into text, into a
 * storage element or binary stream, and into other grid types. The constructors either take
 * decimal degrees directly or build them from degree, minute and second parts; the xValue/yValue
 * and latitudeValue/longitudeValue properties are two views of the same two fields. Persistence
 * comes in matching pairs: Save produces an element that the element constructor reads back, and
 * CustomSaveToStream writes fields in exactly the order CustomLoadFromStream reads them.
 * ConvertToGeneric hands known targets to GPConvert and reaches any other target by way of a WGS84
 * point.
 */
using System;
using System.IO;

namespace OMN2
{
    namespace Grids
    {
		namespace GPs
		{
			[Serializable]
			public class GPGrid_OSGBLatLon : IGP, IPersistObject<IGPElement>
        	{
				private int ObjType = 103;
				private int ObjVersion = 100;
				
				private double latitude;
				private double longitude;
				private double height;
				private string coordinateLabel = "OS Lat/Long";
           		private const double PI = 3.1415926535897931;
      			public GPGrid_OSGBLatLon()
			    {
					latitude = 0;
					longitude = 0;
					height = 0;
				}
				public GPGrid_OSGBLatLon(IGPElement igpElement)
				{
					int lStorageType = igpElement.ObjType;
					latitude = igpElement.Latitude;
					longitude = igpElement.Longitude;
					height = igpElement.Height;
				}
				/// <summary>
				/// Height is not set here, so it keeps the field default of 0.
				/// </summary>
				public GPGrid_OSGBLatLon(double latitudeValue, double longitudeValue)
				{
					latitude = latitudeValue;
					longitude = longitudeValue;
				}
				public GPGrid_OSGBLatLon(double latitudeValue, double longitudeValue, double heightValue)
				{
					latitude = latitudeValue;
					longitude = longitudeValue;
					height = heightValue;
				}
				public GPGrid_OSGBLatLon(double latDegree, double latMin, double latSec, double longDegree, double longMin, double longSec)
				{
					// Minutes and seconds become a fraction of a degree, which is added to the
					// magnitude before the degree's sign is put back: 51, 30, 0 gives 51 +
					// 1800/3600 = 51.5, and -51, 30, 0 gives -51.5.
					latitude = Math.Sign(latDegree) * (Math.Abs(latDegree) + ((latMin * 60) + latSec) / 3600);
					// Taking the sign of 1 / longDegree rather than of longDegree lets a negative
					// zero degree give -1, because 1 / -0.0 is negative infinity. A longitude such
					// as -0° 30' 0" therefore becomes -0.5 and keeps its west sign.
					longitude = Math.Sign(1 / longDegree) * (Math.Abs(longDegree) + ((longMin * 60) + longSec) / 3600);
				}
			    public GPGrid_OSGBLatLon(double latDegree, double latMin, double latSec, double longDegree, double longMin, double longSec, double heightValue)
				{
					latitude = Math.Sign(latDegree) * (Math.Abs(latDegree) + ((latMin * 60) + latSec) / 3600);
					longitude = Math.Sign(1 / longDegree) * (Math.Abs(longDegree) + ((longMin * 60) + longSec) / 3600);
					height = heightValue;
				}

				
				public double latitudeValue
				{
					get{
						return latitude;
						}
					set{
						latitude = value;
						}
				}	
				public double longitudeValue
				{
					get{
						return longitude;
						}
					set{
						longitude = value;
						}
				}	

				public string ToStringUnit()
				{
					return "Latitude/Longitude (OSGB)";
				}
				public double heightValue
				{
					get
					{
						return height;
					}
					set
					{
						height = value;
					}
				}	
            	///<summary>
            	///Longitude
            	///</summary>
				public double xValue
				{
					get{
						return longitude;
						}
					set{
						longitude = value;
						}
				}	
            	///<summary>
            	///Latitude
            	///</summary>
				public double yValue
				{
					get{
						return latitude;
						}
					set{
						latitude = value;
						}
				}	
				
				/// <summary>
				/// Formats each axis as a hemisphere letter followed by degrees, minutes and whole
				/// seconds. Each axis is split from its absolute value and the seconds are rounded;
				/// a rounded 60 carries upward. For example, 51.99999 gives 51°, 59' and 59.96",
				/// which rounds to 60 and becomes 51° 60' 0", then 52° 0' 0".
				/// </summary>
				override public string ToString()
				{
					string ns;
					double lat;
					int deg;
					int min;
					double sec;
					char degSymbol = '\u00B0';
					char minSymbol = '\u0027';
					char secSymbol = '\u0022';
					lat = latitude;
					
					if (lat < 0)
					{
					  ns = "S";
					  lat = -lat;
					}
					else
					{
					  ns = "N";
					} 
					// The cast truncates toward zero, which is why the sign was removed first.
					deg = (int)lat;
					min = ((int)((lat - deg) * 60));
					sec = ((((lat - deg) * 60) - min) * 60);
					sec = Math.Round(sec, 0);
					if(sec == 60)
					{
						min += 1;
						sec = 0;
					}
					if(min == 60)
					{
						deg += 1;
						min = 0;
					}
					String dLat = ns + " " + deg + degSymbol + min + minSymbol + sec + secSymbol;

					lat = longitude;
					if (lat < 0)
					{
					  ns = "W";
					  lat = -lat;
					}
					else
					{
					  ns = "E";
					} 
					deg = (int)lat;
					min = ((int)((lat - deg) * 60));
					sec = ((((lat - deg) * 60) - min) * 60);
					sec = Math.Round(sec, 0);
					if(sec == 60)
					{
						min += 1;
						sec = 0;
					}
					if(min == 60)
					{
						deg += 1;
						min = 0;
					}
					String dLong = ns + " " + deg + degSymbol + min + minSymbol + sec + secSymbol;
					return dLat + " " + dLong;
			   }
			   
			   public string GridType
			   {
				   get
				   {
					   return coordinateLabel;
					}
				}
			public enGridType iGridType
			{
				get
				{
					return enGridType.OSGBLatLon;
				}
			}		   
			public int objTypeValue
			{
				get
				{
					return ObjType;
				}
			}
			/// <summary>
			/// Only the type code, latitude, longitude and height go into the element; the version
			/// number is not stored there.
			/// </summary>
			public IGPElement Save()
			{
				IGPElement igpElement = new IGPElement();
				igpElement.ObjType = ObjType;
				igpElement.Latitude = latitude;
				igpElement.Longitude = longitude;
				igpElement.Height = height;
				return igpElement;
			} 
			/// <summary>
			/// The layout is two Int32 values (type code, then version) followed by three doubles,
			/// and CustomLoadFromStream depends on this order.
			/// </summary>
			public void CustomSaveToStream(BinaryWriter aWriter)
			{
				aWriter.Write(ObjType);
				aWriter.Write(ObjVersion);
				aWriter.Write(latitude);
				aWriter.Write(longitude);
				aWriter.Write(height);
			}
			public void CustomLoadFromStream(BinaryReader aReader)
			{
				// The two header integers are read so the stream position reaches the doubles;
				// their values do not change this object.
				int lObjType = aReader.ReadInt32();
				int lObjVersion = aReader.ReadInt32();
				latitude = aReader.ReadDouble();
				longitude = aReader.ReadDouble();
				height = aReader.ReadDouble();
			}  
			/// <summary>
			/// A shallow copy is enough because every field is a value type or an immutable string.
			/// </summary>
			public IGP Clone()
			{
				return (GPGrid_OSGBLatLon)this.MemberwiseClone();
			}  
			/// <summary>
			/// Compares exact doubles with no tolerance; x is matched against latitude and y
			/// against longitude, in the same order Equals(IGP) passes them.
			/// </summary>
			public Boolean Equals(double x, double y, double height)
			{
				if(latitude != x)
				{
					return false;
				}		
				if(longitude != y)
				{
					return false;
				}
				if(this.height != height)
				{
					return false;
				}
				return true;
			}
			public bool Equals(IGP gp)
			{
				return gp.Equals(latitude, longitude, height);
			}
			public GPDatum Datum()
			{
				return GPDatum.OSGBLatLon;
			}
			
			/// <summary>
			/// Formats 1 and 2 pick label styles, and any other value gives the bare numbers. The
			/// doubles are concatenated using the current culture's number format, unlike in
			/// Easting and Northing.
			/// </summary>
			public string ToString(int displayFormat)
			{
				string returnString;
				switch(displayFormat)
				{
					case 1:
						returnString = "Lat: " + latitude + "  Lon: " + longitude;
						break;
					case 2:
						returnString = "Latitude: " + latitude + "  Longitude: " + longitude;
						break;
					default:
						returnString = latitude + "  " + longitude;
						break;
				}
				return returnString;
			}
			/// <summary>
			/// Gives the same degree-minute-second text as ToString().
			/// </summary>
			public string ToString(int aPrecision, bool aSpaces = true)
			{
				return ToString();
			}
			/// <summary>
			/// Invariant culture keeps '.' as the decimal separator whatever the machine locale.
			/// </summary>
			public string Easting(bool aConvert = true)
			{
				return longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			public string Northing(bool aConvert = true)
			{
				return latitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			/// <summary>
			/// Each of the three named target types is filled by the GPConvert overload for that
			/// pair and then returned. For any other type, the point is first converted to a fresh
			/// WGS84 point, and that point's own ConvertToGeneric finishes the job.
			/// </summary>
			public IGP ConvertToGeneric(ref IGP targetPoint)
			{
				if(targetPoint is GPGrid_NatGridUK)
				{
					GPGrid_NatGridUK natGridUK = (GPGrid_NatGridUK)targetPoint;
					GPConvert.ConvertToSpecific(this, ref natGridUK);
					return natGridUK;
				}	
				else if(targetPoint is GPGrid_OSGB)
				{
					GPGrid_OSGB osgbGrid = (GPGrid_OSGB)targetPoint;
					GPConvert.ConvertToSpecific(this, ref osgbGrid);
					return osgbGrid;
				}
				else if(targetPoint is GPGrid_WGS84)
				{
					GPGrid_WGS84 wgs84Grid = (GPGrid_WGS84)targetPoint;
					GPConvert.ConvertToSpecific(this, ref wgs84Grid);
					return wgs84Grid;
				}		
				GPGrid_WGS84 wgs84Coordinate = new GPGrid_WGS84();
				GPConvert.ConvertToSpecific(this, ref wgs84Coordinate);
				return wgs84Coordinate.ConvertToGeneric(ref targetPoint);
			}
       }
    }
}
}
