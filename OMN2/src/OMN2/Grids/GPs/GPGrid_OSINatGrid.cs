/*
 * Holds a grid point as a numeric easting, northing and height, built from numbers or parsed from
 * text, and converts it to text, storage and other grids. ToString pads and truncates the numbers
 * to a chosen digit count, and CheckCoordinateInput validates user entry against fixed bounds.
 * Conversions to OSI grid or OSI latitude/longitude go through GPConvert, WGS84 is computed
 * directly with TransformOSI, and every other target is reached by way of that WGS84 result.
 */
using System;
using System.Globalization;
using System.IO;

namespace OMN2
{
    namespace Grids
    {
		namespace GPs
		{
			[Serializable]
			public class GPGrid_OSINatGrid : IGP, IPersistObject<IGPElement>
        	{
				private int ObjType = 107;
				private int ObjVersion = 100;
				
				private double x;
				private double y;
				private double height;
				private string coordinateLabel = "OSI National Grid";
				public GPGrid_OSINatGrid()
			    {
					x = 0;
					y = 0;
					height = 0;
				}
				public GPGrid_OSINatGrid(IGPElement igpElement)
				{
					int lStorageType = igpElement.ObjType;
					x = igpElement.x;
					y = igpElement.y;
					height = igpElement.Height;
				}
				/// <summary>
				/// Text containing a space is split on spaces and its first two parts are read;
				/// text without a space is cut at the floor of half its length. Both parts are
				/// parsed with DoubleTryParse and multiplied by 100, so "1234 5678" and "12345678"
				/// give x 123400 and y 567800, while "1234567" splits into "123" and "4567" and
				/// gives 12300 and 456700. Any parse failure, including an empty second part as in
				/// "1234 ", leaves both values at 0.
				/// </summary>
				public GPGrid_OSINatGrid(string aCords)
				{
					char[] d = { ' ' };
					if (aCords.IndexOf(' ') != -1)
					{
						string[] tmp = aCords.Split(d);
						if (!DoubleTryParse(tmp[0], out x))
						{
							x = 0;
							y = 0;
						}
						else if (!DoubleTryParse(tmp[1], out y))
						{
							y = 0;
							x = 0;
						}
							
						
					}
					else if (!DoubleTryParse(aCords.Substring(0, Convert.ToInt32(Math.Floor(aCords.Length / 2.0))), out x))
					{
						x = 0;
						y = 0;
					}
					else if (!DoubleTryParse(aCords.Substring(Convert.ToInt32(Math.Floor(aCords.Length / 2.0)), Convert.ToInt32(Math.Ceiling(aCords.Length / 2.0))), out y))
					{
						y = 0;
						x = 0;
					}
					// The scaling also runs after a failed parse, where 0 stays 0.
					x = x * 100;
					y = y * 100;

				}
				public GPGrid_OSINatGrid(double xValue, double yValue)
				{
					x = xValue;
					y = yValue;
					height = 0;
				}
				public GPGrid_OSINatGrid(double xValue, double yValue, double heightValue)
				{
					x = xValue;
					y = yValue;
					height = heightValue;
				}
			    public GPGrid_OSINatGrid(GD xValue, GD yValue)
				{
					x = xValue.GetFlatDistance;
					y = yValue.GetFlatDistance;
					height = 0;
				}
			    public GPGrid_OSINatGrid(GD xValue, GD yValue, double heightValue)
				{
					x = xValue.GetFlatDistance;
					y = yValue.GetFlatDistance;
					height = heightValue;
				}
				
				/// <summary>
				/// Divides by 1000 and pads to two characters: 5000 gives "05", and 123456 gives
				/// "123.456".
				/// </summary>
				public string Easting(bool aConvert = true)
				{
					return (xValue / 1000.0).ToString(CultureInfo.InvariantCulture).PadLeft(2, '0');
				}
				public string Northing(bool aConvert = true)
				{
					return (yValue / 1000.0).ToString(CultureInfo.InvariantCulture).PadLeft(2, '0');
				}
				public string ToStringUnit()
				{
					return "National Grid";
				}
				public double xValue
				{
					get{
						return x;
						}
					set{
						x = value;
						}
				}	
				public double yValue
				{
					get{
						return y;
						}
					set{
						y = value;
						}
				}	
				public double heightValue
				{
					get{
						return height;
						}
					set{
						height = value;
						}
				}	
				public int objTypeValue
				{
					get
					{
						return ObjType;
					}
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
					return enGridType.OSINatGrid;
				}
			}		   
			   
			   override public string ToString()
				{
					return ToString(OMN2.Utils.StaticSettings.IngPrecision, OMN2.Utils.StaticSettings.IngUseSpaces);
				}
				/// <summary>
				/// Truncates both values and left-pads each to six digits. It keeps the first
				/// aPrecision / 2 digits of the easting, and for the northing aPrecision / 2 plus
				/// any digits beyond six, so a seven-digit northing keeps its extra leading digit.
				/// With aPrecision 6, x 123456.7 and y 1234567 give "123 1234". A precision that
				/// reaches past the padded string, such as 14, is caught and returns "Error!".
				/// </summary>
				public string ToString(int aPrecision, bool aSpaces = true)
				{
					//Printer Friendly String Format- 123 123
					double dEast = x;
					double dNorth = y;
					
					string returnString;
					
					//Convert to integer values of the double
					string East = Math.Truncate(dEast).ToString();
					string North = Math.Truncate(dNorth).ToString();
					//Pad the strings with leading zeros
					while(East.Length < 6)
						East = "0" + East;
					while(North.Length < 6)
						North = "0" + North;
					//Calculate east/north
					try
					{
						//Build return string
						if(aSpaces)
						{
							returnString = East.Substring(0, aPrecision / 2)+ " " + North.Substring(0, aPrecision / 2 + North.Length - 6);
						}
						else
						{
							returnString = East.Substring(0, aPrecision / 2)+ North.Substring(0, aPrecision / 2 + North.Length - 6);
						}
						
					}
					catch
					{
						returnString = "Error!";
					}
					return returnString;
			   }
				/// <summary>
				/// Only the type code, x, y and height go into the element.
				/// </summary>
				public IGPElement Save()
				{
					IGPElement igpElement = new IGPElement();
					igpElement.ObjType = ObjType;
					igpElement.x = x;
					igpElement.y = y;
					igpElement.Height = height;
					return igpElement;
				} 
				/// <summary>
				/// Writes two Int32 values and then three doubles; CustomLoadFromStream reads them
				/// back in this order.
				/// </summary>
				public void CustomSaveToStream(BinaryWriter aWriter)
				{
						aWriter.Write(ObjType);
						aWriter.Write(ObjVersion);
						aWriter.Write(x);
						aWriter.Write(y);
						aWriter.Write(height);
				}
				public void CustomLoadFromStream(BinaryReader aReader)
				{
					// The header integers are read to reach the coordinates; their values are not
					// applied.
					int lObjType = aReader.ReadInt32();
					int lObjVersion = aReader.ReadInt32();
					
					double ex = aReader.ReadDouble();
					double ny = aReader.ReadDouble();
					double lheight = aReader.ReadDouble();
					
					x = ex;
					y = ny;
					height = lheight;
				}  
				public IGP Clone()
				{
					return (GPGrid_OSINatGrid)this.MemberwiseClone();
				}  
				/// <summary>
				/// Compares exactly with no tolerance.
				/// </summary>
				public Boolean Equals(double x, double y, double height)
				{
					if(this.x != x)
					{
						return false;
					}
					if(this.y != y)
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
					return gp.Equals(x, y, height);
				}
				public GPDatum Datum()
				{
					return GPDatum.NatGridIreland;
				}
				
				/// <summary>
				/// OSI grid and OSI latitude/longitude targets are filled by GPConvert, and a WGS84
				/// target is filled in place by ConvertToSpecific. Any other type goes to a new
				/// WGS84 point first, which then converts onward.
				/// </summary>
				public IGP ConvertToGeneric(ref IGP targetPoint)
				{
					if(targetPoint is GPGrid_OSI)
					{
						GPGrid_OSI osiGrid = (GPGrid_OSI)targetPoint;
						GPConvert.ConvertToSpecific(this, ref osiGrid);
						return osiGrid;
					}
					else if(targetPoint is GPGrid_OSILatLon)
					{
						GPGrid_OSILatLon osiLatLon = (GPGrid_OSILatLon)targetPoint;
						GPConvert.ConvertToSpecific(this, ref osiLatLon);
						return osiLatLon;
					}
					else if(targetPoint is GPGrid_WGS84)
					{
						GPGrid_WGS84 targetSpecificPoint = (GPGrid_WGS84)targetPoint;
						return ConvertToSpecific(targetSpecificPoint);
					}		
					return ConvertToSpecific(new GPGrid_WGS84()).ConvertToGeneric(ref targetPoint);
				}
				private IGP ConvertToSpecific(GPGrid_WGS84 targetCoordinate)
				{
					double latWGS84;
					double lonWGS84;
					// The third output from TransformOSI is discarded, so only the target's
					// latitude and longitude change and its height keeps whatever it held.
					TransformOSI.OSINatGridToWGS84(out latWGS84, out lonWGS84, out _, xValue, yValue, heightValue);
					targetCoordinate.latitudeValue = latWGS84;
					targetCoordinate.longitudeValue = lonWGS84;
					return targetCoordinate;
				}
				/// <summary>
				/// Parses with the en-US culture so '.' is the decimal separator on any machine,
				/// and returns false instead of throwing on bad input.
				/// </summary>
				private bool DoubleTryParse(string doublestring, out double doublevalue)
				{
					IFormatProvider culture;
					culture = new CultureInfo("en-US", true);
					doublevalue = 0;
					try
					{
						doublevalue = System.Convert.ToDouble(doublestring, culture);
						return true;
					}
					catch
					{
						return false;
					}
				}
				#region "Static Functions"
				/// <summary>
				/// Both parts must be digits only, with an empty part meaning 0. Easting times
				/// precisionMultiplier must lie between 0 and 700000, and northing between 0 and
				/// 1300000: with multiplier 100, easting "7000" gives 700000 and passes, while
				/// "7001" gives 700100 and fails. Digit strings too long for Int64 make
				/// Convert.ToInt64 throw OverflowException.
				/// </summary>
				public static Boolean CheckCoordinateInput(string iEast, string iNorth, Int64 precisionMultiplier)
				{
					char[] c;
					Int64 ieInt;
					Int64 inInt;

					c = iEast.ToCharArray();
					foreach (char i in c)
					{
						if (System.Char.IsDigit(i) == false)
						{
							return false;
						} 
					}

					c = iNorth.ToCharArray();
					foreach (char i in c)
					{
						if (System.Char.IsDigit(i) == false)
						{
							return false;
						} 
					}

					if (iEast == "")
						iEast = "0";
					if (iNorth == "")
						iNorth = "0";

					ieInt = System.Convert.ToInt64(iEast) * precisionMultiplier;
					if (ieInt < 0 || ieInt > 700000)
					{
						return false;
					}

					inInt = System.Convert.ToInt64(iNorth) * precisionMultiplier;
					if (inInt < 0 || inInt > 1300000)
					{
						return false;
					}

					return true;
				}
				#endregion
       }
    }  
}
}
