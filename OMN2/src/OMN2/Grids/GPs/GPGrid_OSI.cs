/*
 * Holds a grid reference made of a square letter prefix, numeric x/y offsets, a height and a text
 * form of the reference, and checks user input for such references. The text form is kept apart
 * from the numbers: the numeric constructors build it from squareName, x and y via
 * BuildCoordinateString. The string constructors only normalise the given text with
 * AdjustCoordinateString and leave x, y and squareName at 0 and "". ToString reads only that text,
 * whereas Equals and the conversions read only x, y and height; conversion to WGS84 goes through
 * an OSINatGrid point first.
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
			public class GPGrid_OSI : IGP, IPersistObject<IGPElement>
        	{
				private int ObjType = 105;
				private int ObjVersion = 100;
				
				private string squareName;
				private double x;
				private double y;
				private double height;
				/// <summary>
				/// Reference text made of prefix letters followed by equal-length easting and
				/// northing digit runs, e.g. "N1200034000".
				/// </summary>
				string stringCoordinate;
				private string coordinateLabel = "OSI Grid";
				
				public GPGrid_OSI()
			    {
					squareName = "";
					x = 0;
					y = 0;
					height = 0;
					stringCoordinate = "";
				}
				public GPGrid_OSI(IGPElement igpElement)
				{
					int lStorageType = igpElement.ObjType;
					squareName = igpElement.SquareName;
					x = igpElement.x;
					y = igpElement.y;
					height = igpElement.Height;
					stringCoordinate = igpElement.StringCoordinate;
				}
				public GPGrid_OSI(string squareNameValue, double xValue, double yValue)
				{
					squareName = squareNameValue;
					x = xValue;
					y = yValue;
					height = 0;
					BuildCoordinateString();
				}
				public GPGrid_OSI(string squareNameValue, double xValue, double yValue, double heightValue)
				{
					squareName = squareNameValue;
					x = xValue;
					y = yValue;
					height = heightValue;
					BuildCoordinateString();
				}
				public GPGrid_OSI(string stringCoordinateValue)
				{
					squareName = "";
					x = 0;
					y = 0;
					height = 0;
					stringCoordinate = stringCoordinateValue;
					AdjustCoordinateString();
				}
				public GPGrid_OSI(string stringCoordinateValue, double heightValue)
				{
					squareName = "";
					x = 0;
					y = 0;
					height = heightValue;
					stringCoordinate = stringCoordinateValue;
					AdjustCoordinateString();
				}
				public string squareNameValue
				{
					get{
						return squareName;
						}
					set{
						squareName = value;
						}
				}
				public string stringCoordinateValue
				{
					get{
						return stringCoordinate;
						}
					set{
						stringCoordinate = value;
						}
				}

				override public string ToString()
				{
					return ToString(OMN2.Utils.StaticSettings.IngPrecision, OMN2.Utils.StaticSettings.IngUseSpaces);
				}
				/// <summary>
				/// Takes the first character as the prefix, splits the remaining digits in half and
				/// keeps the first (aPrecision - 2) / 2 digits of each half. For example,
				/// "N1200034000" with aPrecision 8 keeps 3 digits and gives "N 120 340" or
				/// "N120340". A precision that asks for more digits than a half holds, such as 14
				/// on five-digit halves, makes Substring throw.
				/// </summary>
				public string ToString(int aPrecision, bool aSpaces = true)
				{
					//Printer Friendly String Format- A 123 123
					
					///////Strip the prefix letter
					string strprefixLetter;
					// Null or empty text gives an empty string rather than an exception.
					if (string.IsNullOrEmpty(stringCoordinate))
						return "";
					strprefixLetter = stringCoordinate.Substring(0,1);
					//Strip out the grid letter(s)
					string originalValue = stringCoordinate.Substring(1,stringCoordinate.Length-1);
					
					//Calculate east/north
					string strEast;
					string strNorth;
					strEast = originalValue.Substring(0, originalValue.Length/2);
					strEast = strEast.Substring(0, (aPrecision - 2) / 2);
					strNorth = originalValue.Substring(originalValue.Length/2, originalValue.Length/2);
					strNorth = strNorth.Substring(0, (aPrecision - 2) / 2);
					//Build return string
					string strgridRef;
					if(aSpaces)
					{
						strgridRef = strprefixLetter + " " + strEast + " " + strNorth;
					}
					else
					{
						strgridRef = strprefixLetter + strEast + strNorth;
					}
					return strgridRef;
			   }
				/// <summary>
				/// Divides by 1000 and pads the result to at least two characters: x = 5000 gives
				/// "05", and x = 12345 gives "12.345".
				/// </summary>
				public string Easting(bool aConvert = true)
				{
					return (xValue / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(2, '0');
				}
				public string Northing(bool aConvert = true)
				{
					return (yValue / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(2, '0');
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
					return enGridType.OSI;
				}
			}		   
			public IGPElement Save()
			{
				IGPElement igpElement = new IGPElement();
				igpElement.ObjType = ObjType;
				igpElement.SquareName = squareName;
				igpElement.x = x;
				igpElement.y = y;
				igpElement.Height = height;
				igpElement.StringCoordinate = stringCoordinate;
				return igpElement;
			} 
			/// <summary>
			/// BinaryWriter.Write(string) throws on null, so squareName and stringCoordinate must
			/// be non-null before saving; CustomLoadFromStream reads this layout back field for
			/// field.
			/// </summary>
			public void CustomSaveToStream(BinaryWriter aWriter)
			{
					aWriter.Write(ObjType);
					aWriter.Write(ObjVersion);
				
					aWriter.Write(squareName);
					aWriter.Write(x);
					aWriter.Write(y);
					aWriter.Write(height);
					aWriter.Write(stringCoordinate);
			}
			public void CustomLoadFromStream(BinaryReader aReader)
			{
				int lObjType = aReader.ReadInt32();
				int lObjVersion = aReader.ReadInt32();
				
				string lName = aReader.ReadString();
				squareName = lName;
				x = aReader.ReadDouble();
				y = aReader.ReadDouble();
				double lheight = aReader.ReadDouble();
				height = lheight;
				stringCoordinate = aReader.ReadString();
			}  
			
			public IGP Clone()
			{
				return (GPGrid_OSI)this.MemberwiseClone();
			}  
			/// <summary>
			/// Compares x, y and height exactly; squareName and stringCoordinate play no part.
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
				return GPDatum.OSI;
			}
			/// <summary>
			/// Irish nat-grid and OSI lat/lon targets go straight through GPConvert, and WGS84 uses
			/// the private two-step path. Any other type is reached by converting to a new WGS84
			/// point and letting that point convert onward.
			/// </summary>
			public IGP ConvertToGeneric(ref IGP targetPoint)
			{
				if(targetPoint is GPGrid_OSINatGrid)
				{
					GPGrid_OSINatGrid osiNat = (GPGrid_OSINatGrid)targetPoint;
					GPConvert.ConvertToSpecific(this, ref osiNat);
					return osiNat;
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
			
			/// <summary>
			/// First recurses into ConvertToGeneric with an OSINatGrid target to get nat-grid
			/// coordinates, then asks that point to convert into targetCoordinate. The result of
			/// the second call can be ignored because the nat-grid conversion writes latitude and
			/// longitude into the same WGS84 object it was given.
			/// </summary>
			private IGP ConvertToSpecific(GPGrid_WGS84 targetCoordinate)
			{
				IGP o =  new GPGrid_OSINatGrid();
				o = ConvertToGeneric(ref o);
				IGP t = targetCoordinate;
				o.ConvertToGeneric(ref t);
				return t;
			}
			
			/// <summary>
			/// Rounds x and y to integers and left-pads each with zeros to five digits: squareName
			/// "N", x 1234.6 and y 98765 give "N0123598765". Values of six or more digits are not
			/// cut, so the two digit runs can then differ in length.
			/// </summary>
			public void BuildCoordinateString()
			{
				int x = (int)Math.Round(xValue);
				int y = (int)Math.Round(yValue);
				string xString = x.ToString();
				string yString = y.ToString();
				
				while(xString.Length < 5) 
					xString = "0" + xString;
				
				while (yString.Length < 5) 
					yString = "0" + yString;
				
				stringCoordinate = squareNameValue + xString + yString;
			}
			
			/// <summary>
			/// Splits the leading letters from the digits, halves the digits, and right-pads each
			/// half with zeros to five digits, so shorter references are treated as coarser ones:
			/// "N1234" becomes "N1200034000". With an odd digit count, the last digit falls outside
			/// both halves, so "N12345" also gives "N1200034000".
			/// </summary>
			public void AdjustCoordinateString()
			{
				int lprefixLength = 0;
				while (lprefixLength < stringCoordinate.Length && char.IsLetter(stringCoordinate[lprefixLength]))
					lprefixLength++;
				string lprefixLetter = stringCoordinate.Substring(0, lprefixLength);
				string originalValue = stringCoordinate.Substring(lprefixLength, stringCoordinate.Length - lprefixLength);
				int iDecSplit = originalValue.Length % 2; // assumes there are no spaces
				string sEasting = originalValue.Substring(0, originalValue.Length/2);
				string sNorthing = originalValue.Substring(originalValue.Length/2, originalValue.Length/2);
				while(sEasting.Length < 5) 
					sEasting = sEasting + "0" ;
				
				while (sNorthing.Length < 5) 
					sNorthing = sNorthing + "0";
				
				stringCoordinate = lprefixLetter + sEasting + sNorthing;
			}
			#region "Static Functions"
			/// <summary>
			/// Accepts exactly two letters plus digit-only easting and northing, where an empty
			/// part counts as 0. Each part times precisionMultiplier must lie between 0 and 99999:
			/// east "123" with multiplier 100 gives 12300 and passes, while "1234" gives 123400 and
			/// fails. A digit string too long for Int64 makes Convert.ToInt64 throw
			/// OverflowException rather than return false.
			/// </summary>
			public static Boolean CheckCoordinateInput(string iLetters, string iEast, string iNorth, Int64 precisionMultiplier)
			{
				char[] c;
				Int64 ieInt;
				Int64 inInt;

				if(iLetters.Length != 2)
				{
					return false;
				}

				c = iLetters.ToCharArray();
				foreach (char i in c)
				{
					if (System.Char.IsLetter(i) == false)
					{
						return false;
					} 
				}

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
				if (ieInt < 0 || ieInt > 99999)
				{
					return false;
				}

				inInt = System.Convert.ToInt64(iNorth) * precisionMultiplier;
				if (inInt < 0 || inInt > 99999)
				{
					return false;
				}

				return true;
			}
			/// <summary>
			/// Returns true only when both strings are non-empty and parse as doubles under the
			/// current culture.
			/// </summary>
			public static Boolean CheckCoordinateInput(string easting, string northing)
			{
				if (string.IsNullOrEmpty(northing) || string.IsNullOrEmpty(easting))
					return false;

				try
				{
					double xTest = Double.Parse(northing);
					double yTest = Double.Parse(easting);
					return true;
				}
				catch
				{
					return false;
				}
			}
			/// <summary>
			/// Expects a letter other than 'I' or 'i', then at least two numbers separated by
			/// single spaces, so "N 123 456" passes. Doubled spaces create empty entries that fail
			/// to parse, and an empty or null input throws inside the try; all of these cases
			/// return false.
			/// </summary>
			public static Boolean CheckCoordinateInput(string advanced)
			{
				try
				{
					char prefix = advanced[0];

					if (!char.IsLetter(prefix) || char.ToUpper(prefix) == 'I')
						return false;

					string[] numbers = advanced.Substring(1, advanced.Length - 1).Trim().Split(' ');
					if (numbers.Length < 2)
						return false;

					double y = double.Parse(numbers[0]);
					double x = double.Parse(numbers[1]);
					return true;
				}
				catch
				{
					return false;
				}
			}
			#endregion
       }
    }
}
}
