/*
 * Holds a distance in metres, either between two grid points or from a point to a line, and turns
 * it into display strings in the units chosen in the app settings. The flat distance is fixed in
 * the constructor. Same-datum square grids use Pythagoras; other points are cloned, converted to
 * WGS84 and measured with the Vincenty routine. The 3D distance and the height difference are
 * worked out lazily on first read and cached, with UnknownDistance marking a value that is not yet
 * known. Only the two-point constructor keeps the points, so the lazy calculations fall back when
 * they are absent. Flat and 3D distances are persisted; the height difference is not, and loading
 * resets it to unknown.
 */
using System;
using System.IO;
using OMN2.Grids.GPs;
using OMN2.Grids.Height;
using OMN2Core.Grids;
using Foundation;

namespace OMN2.Grids
{
	// values are stored in meters

	[Serializable]
	public class GD : GPs.IPersistObject<GPs.GDElement>
	{
		// mile and feet definitions based on the meter
		private const double KmPerMile 		= 1.609344;
		/// <summary>
		/// Used for both distance and height conversions. For example, 100 ft × 0.3048 = 30.48 m.
		/// </summary>
		private const double MetrePerFoot 	= 0.3048;

		// all distance calculations are saved as meters
		private double distance;						// the flat world distance in Meters from gp1 to gp2
		/// <summary>
		/// Every constructor except the element one starts this at UnknownDistance, and
		/// CalculateDistance3D_AnyDatum fills it in on first use.
		/// </summary>
		private double distance3D;						// the distance in Meters between gp1 to gp2 from a 3 dimensional perspective

		/// <summary>
		/// Only the two-point constructor sets these. All other constructors leave them null, and
		/// the lazy 3D and height calculations check for that.
		/// </summary>
		readonly GPs.GP gp0;
		readonly GPs.GP gp1;

		private double heightDifference;
		/// <summary>
		/// Being negative, it cannot be a real distance. It is compared with == and !=, so it must
		/// always be assigned from this constant.
		/// </summary>
		private const double UnknownDistance = -9999.9;

		/// <summary>
		/// ToStringHeightDifferenceValue returns this text as it is, and ToStringHeightDifference
		/// compares against it to decide whether to append a unit.
		/// </summary>
		private string NoHeightData				= "No Height Data";

		/// <summary>
		/// Written at the head of every persisted record, together with ObjVersion.
		/// </summary>
		private int ObjType 					= 4;
		private const int ObjVersion 			= 100;
		
		// string formatting definition
		private const string LongDistanceFormat		= "###,##0.00";
		private const string ShortDistanceFormat	= "###,##0";

		/// <summary>
		/// Zero flat distance, with both 3D distance and height difference unknown.
		/// </summary>
		public GD ()
		{	distance  		= 0;
			distance3D		= UnknownDistance;
			heightDifference= UnknownDistance;
		}

		/// <summary>
		/// Restores persisted values. No points are kept, so reading the 3D distance returns the
		/// stored value, or the flat distance if the stored value is the sentinel.
		/// </summary>
		public GD (OMN2.Grids.GPs.GDElement gdElement)
		{
			distance 		= gdElement.Distance;
			distance3D		= gdElement.Distance3D;
			heightDifference= UnknownDistance;
		}


		/// <summary>
		/// Converts the input to metres. Each L variant converts the same way as its plain unit,
		/// and any unrecognised unit is taken as metres. For example, 2 Miles gives 2 × 1.609344 ×
		/// 1000 = 3218.688 m, and 3 Km gives 3000 m.
		/// </summary>
		public GD (double distanceValue, GDDistanceUnit dUnit)
		{
			switch(dUnit)
			{
				case GDDistanceUnit.Metres:
				case GDDistanceUnit.MetresL:
				{	distance 	= distanceValue;
				break;
				}
				case GDDistanceUnit.Km:
				case GDDistanceUnit.KmL:
				{	distance 	= (double) distanceValue * (double) 1000;
				break;
				}
				case GDDistanceUnit.Feet:
				case GDDistanceUnit.FeetL:
				{	distance 	= distanceValue * (double) MetrePerFoot;
				break;
				}
				case GDDistanceUnit.Miles:
				case GDDistanceUnit.MilesL:
				{	// Meters = Miles (Km/mile)*( m/Km)
					distance = (double) distanceValue * (double) KmPerMile * (double) 1000;
				break;
				}
				default:  // NB default to meters
				{	distance 	= distanceValue;
					break;
				}
			}
			distance3D		= UnknownDistance;
			heightDifference= UnknownDistance;
		
		}

		/// <summary>
		/// Sets only the height difference, and the flat distance stays 0. For example, 50 Feet
		/// gives 15.24 m. Because the value is no longer UnknownDistance, the lazy height
		/// calculation keeps it even though no points were stored.
		/// </summary>
		public GD (double heightValue, GPs.GPHeightUnit hUnit)
		{	switch (hUnit)
			{	case GPs.GPHeightUnit.Metres:
				{	heightDifference = (double) heightValue;
					break;
				}
				case GPs.GPHeightUnit.MetresL:
				{	heightDifference = (double) heightValue;
					break;
				}
				case GPs.GPHeightUnit.Feet:
				{	heightDifference = (double) heightValue * (double) MetrePerFoot;
					break;
				}
				case GPs.GPHeightUnit.FeetL:
				{	heightDifference = (double) heightValue * (double) MetrePerFoot;
					break;
				}
				default:
				{	// meter as default
					heightDifference = (double) heightValue;
					break;
				}
			}
			// the calculation of these potential distances are not part of the initial implementation of this 
			// class, and will require consideration, and how to feed the source lat and long through
			distance3D		= UnknownDistance;
		}

		/// <summary>
		/// Two points in the same datum where gp0 is a square grid use Pythagoras. Different datums
		/// always take the WGS84 Vincenty path, even when both points are square grids.
		/// </summary>
		public GD (GP gp0, GP gp1)
		{	
			// clone the supplied values, as we don't want future changes to the supplied GP's
			// effecting the GD value we calculate here, from the supplied values
			this.gp0 = (GPs.GP) gp0.Clone();
			this.gp1 = (GPs.GP) gp1.Clone();

			distance3D			= UnknownDistance;
			heightDifference	= UnknownDistance;

			if(gp0.IsSquareGrid && (gp0.Datum()==gp1.Datum()))
			// the two grids are of the same same type, and are 
			// square grids, use pythgorus, as the distance is ballpark right.
			{	
				//Flat distance between the points is therefore
				//Flat Distance = ((x0-x1)^2 + (y0-y1)^2)^(.5)
				distance = CalculateSquareGridFlatDistance (gp0.xValue, gp0.yValue, gp1.xValue, gp1.yValue);
			}
			else
			// calculate the flat distance between two lat long grids
			// requiring vincenty, as we need a more accurate distance calculation on the 
			// earths curvature...
			{	CalculateNonSquareGridFlatDistance(gp0, gp1);
			}
		}

		//Sets up the distance calculations to measure between the location gp0, and the line formed between lineStartGP and lineEndGP.
		public GD(GP gp0, GP lineStartGP, GP lineEndGP) 
		{
			// The points are only parameters here and are not stored, so the 3D distance later
			// falls back to the flat distance and the height difference stays unknown.
			distance3D			= UnknownDistance;
			heightDifference 	= UnknownDistance;

			// All three points must share one datum and gp0 must be a square grid; otherwise every
			// point goes through WGS84.
			if(gp0.IsSquareGrid && (lineStartGP.Datum()==lineEndGP.Datum())  && lineStartGP.Datum()==gp0.Datum())
				//The two grids both the same and are square grids, use pythagoras, as the distance is calculated in ballpark right.
			{
				distance = Distance_GP_line_Squaregrid(gp0, lineStartGP, lineEndGP);
			} 
			else 
			{
				//Calculate the flat distance between two lat long grids requiring vincenty, 
				//as we need a more accurate distance calculation on the earths curvature
				distance = Distance_GP_line_NonSquaregrid (gp0, lineStartGP, lineEndGP);
			}
		}

		/// <summary>
		/// Always in metres, whatever unit is chosen for display.
		/// </summary>
		public double GetFlatDistance
		{get {return distance;} }

		/// <summary>
		/// Reading this may run the sampled height calculation the first time; later reads return
		/// the cached value.
		/// </summary>
		public double GetDistance3D
		{get {CalculateDistance3D_AnyDatum(); return distance3D;} }

		/// <summary>
		/// Runs the height check on each read until a known value has been cached.
		/// </summary>
		public double GetHeightDifference
		{get {CalculateHeightDifferenceNatGridUK(); return heightDifference;} }

		/// <summary>
		/// The height difference is not included. If the 3D distance has not been read yet, the
		/// sentinel is saved in its place.
		/// </summary>
		public OMN2.Grids.GPs.GDElement Save ()
		{
			return new OMN2.Grids.GPs.GDElement {
				ObjType = ObjType,
				Distance = distance,
				Distance3D = distance3D
			};

		}

		// This method takes in a GP location and computes its distance on the screen from the line
		// consisting of two other GP's. It computes this distance assuming the grids are square grids.
		private double MinimumDistancePointLine(Point gpPoint, Point lineStart, Point lineEnd)
		{
			// For a line shorter than 0.0001, the projection ratio in DistancePointLine would
			// divide by a squared length near zero, so the distance to the start point is returned
			// instead.
			if(CalculateSquareGridFlatDistance(lineStart.x, lineStart.y, lineEnd.x, lineEnd.y)<= .0001) {
				return CalculateSquareGridFlatDistance(lineStart.x, lineStart.y, gpPoint.x, gpPoint.y);
			}

			double distancePointLine;

			//Compute the two endpoints of the line's perpendicular distances from the point gpPoint.
			distancePointLine = this.DistancePointLine(gpPoint, lineStart, lineEnd);

			//If the point is not longer than the length of the line, then this distance is the minimum distance
			if(! Double.IsNaN(distancePointLine)) {
				// The perpendicular foot lies on the segment, so the perpendicular distance is the
				// shortest one.
				return distancePointLine;

			} 
			else 
			{
				//If the gp distance point inside the line, then compute the two distance from the gp point to each end of the line.
				double distanceToLineStart 	= CalculateSquareGridFlatDistance(gpPoint.x, gpPoint.y, lineStart.x, lineStart.y);
				double distanceToLineEnd 	= CalculateSquareGridFlatDistance(gpPoint.x, gpPoint.y, lineEnd.x, lineEnd.y);
				// The projection falls beyond an end, so the nearer endpoint is used. For example,
				// with start (0,0), end (10,0) and point (15,3), U is 1.5, and the endpoint
				// distances are 15.30 and 5.83, which gives 5.83.
				return Math.Min(distanceToLineStart, distanceToLineEnd);
			}
		}

		/// <summary>
		/// The (int) casts drop any fractional part before measuring, so 10.9 becomes 10.
		/// </summary>
		private double Distance_GP_line_Squaregrid (GP gp0, GP lineStartGP, GP lineEndGP)
		{
			//Convert the IntGPs into workable Point classes.
			Point gpPoint 	= new Point ((int)gp0.xValue, (int)gp0.yValue);
			Point startPoint 	= new Point ((int)lineStartGP.xValue, (int)lineStartGP.yValue);
			Point endPoint 	= new Point ((int)lineEndGP.xValue, (int)lineEndGP.yValue);

			return MinimumDistancePointLine(gpPoint, startPoint, endPoint);
		}

		/// <summary>
		/// Builds a local plane around the line start. The start sits at the origin and the end
		/// lies at angle 0, at its Vincenty distance. The user point lies at its own Vincenty
		/// distance from the start, at an angle equal to its initial bearing minus the line's initial
		/// bearing. The planar point-to-line routine is then reused on these rectangular points.
		/// Clones are converted, so the caller's points keep their datum. Vincenty is given each
		/// point's yValue before its xValue.
		/// </summary>
		private double Distance_GP_line_NonSquaregrid(GP gp0, GP lineStartGP, GP lineEndGP)
		{
			//Convert to WGS84 datum	
			GP converted_gp0 = (GP)gp0.Clone();
			converted_gp0.ConvertTo(GPDatum.WGS84);

			GP converted_start = (GP)lineStartGP.Clone();
			converted_start.ConvertTo(GPDatum.WGS84);

			GP converted_end = (GP)lineEndGP.Clone();
			converted_end.ConvertTo(GPDatum.WGS84);

			//Compute the polar between the two easting and northings, which will be converted into polar points.

			//Polar points from start and end of line to polar points.
			double initialBearing = 0;
			double finalBearing = 0;
			PolarPoint polarPointStart= new PolarPoint(0, 0);
			//With respect to the start point of the line, the end point has this distance, converted to Cartesian.
			PolarPoint polarPointEnd = new PolarPoint(Vincenty.vincentyFormula(converted_start.yValue, converted_start.xValue, converted_end.yValue, converted_end.xValue, ref initialBearing, ref finalBearing), 0, PolarPoint.PointRepresentation.Polar);

			//Convert the gp where the user clicked into polar coordinates that are for the same rotation as the line.
			double junkBearing1 = 0;
			double junkBearing2 = 0;
			//How far from the start of the line is the User position.
			double anotherFlatDistance = Vincenty.vincentyFormula(converted_start.yValue, converted_start.xValue, converted_gp0.yValue, converted_gp0.xValue, ref junkBearing1, ref junkBearing2);
			//This distance from the line start needs to have a bearing of the difference relative to the line.
			double bearing = junkBearing1 - initialBearing;
			PolarPoint polarPointUserPosition = new PolarPoint(anotherFlatDistance,bearing, PolarPoint.PointRepresentation.Polar);


			//Convert polar points into rectangular points. Only convert them into rectangular now so they are all relative to the start of the line, which is at (0,0) after the conversion.
			return MinimumDistancePointLine(polarPointUserPosition.RectangularPoint(), polarPointStart.RectangularPoint(), polarPointEnd.RectangularPoint());

		}

		//Computes the distance for a point that is outside the line.
		private double DistancePointLine(Point gpPoint, Point lineStart, Point lineEnd)
		{
			// Projects the point onto the line using U = ((P−S)·(E−S)) / |E−S|². For example, with
			// S (0,0), E (10,0) and P (5,3): UU = 50, |E−S|² = 100, so U = 0.5, the foot is (5,0)
			// and the result is 3.
			double U;
			double Ix, Iy;

			Point intersectionPointLine = new Point();

			//magnitude between start and end points of line
			U = Magnitude(lineEnd, lineStart);

			double dx21 = lineEnd.x - lineStart.x;
			double dx01 = gpPoint.x - lineStart.x;
			double dy21 = lineEnd.y - lineStart.y;
			double dy01 = gpPoint.y - lineStart.y;
			double UU = (dx01 * dx21) + (dy01 * dy21);

			//Calculating the ratio to represent how far along the line the intersection is.
			//0-1, where 0 is the lineStart, and 1 is the end.
			U = UU / (U * U);

			// NaN tells MinimumDistancePointLine to fall back to the endpoints. U of exactly 0 or
			// 1 still counts as on the segment.
			if (U < 0 || U > 1) {
				return Double.NaN;
			}
				
			{
				Ix = U * (lineEnd.x - lineStart.x);
				// The foot coordinates are cast to int before the final distance is measured.
				intersectionPointLine.x = (int)(lineStart.x + Ix);

				Iy = U * (lineEnd.y - lineStart.y);
				intersectionPointLine.y = (int)(lineStart.y + Iy);

				return Magnitude(gpPoint, intersectionPointLine);
			}
		}

		/// <summary>
		/// Straight-line length between the two points; swapping the arguments gives the same
		/// result.
		/// </summary>
		private double Magnitude(Point point1, Point point2)
		{
			double xDistance;
			double yDistance;

			xDistance = (double)point2.x - (double)point1.x;
			yDistance = (double)point2.y - (double)point1.y;

			return Math.Sqrt((xDistance * xDistance) + (yDistance * yDistance));
		}

		//Computes the distance for a pair of square gps.
		private double CalculateSquareGridFlatDistance(double x0, double y0, double x1, double y1)
		{
			// Pythagoras on the coordinate differences. For example, (0,0) to (3,4) gives 5.
			double x01AbsMetres = Math.Abs(x1 - x0);
			double y01AbsMetres = Math.Abs(y1 - y0);
			return Math.Sqrt (Math.Pow (x01AbsMetres, 2) + Math.Pow (y01AbsMetres, 2));
		}

		//Computes the distance for a pair of nonsquare lat/long gps.
		private void CalculateNonSquareGridFlatDistance(GP gp0, GP gp1)
		{
			// convert each to WGS84 datum
			// hard assumption that the pair of GP are UTM as they 
			// are not square grids, but they may be different UTM grids, and
			// therefore we'll need to convert them to a more common grid, namely 
			// WGS84
			GP converted_gp0 = (GP) gp0.Clone();
			converted_gp0.ConvertTo(GPs.GPDatum.WGS84);

			GP converted_gp1 = (GP) gp1.Clone();
			converted_gp1.ConvertTo(GPs.GPDatum.WGS84);

			// call vincenty calculation with all values in decimal degrees
			double initialBearing = 0;
			double finalBearing = 0;
			// Stores the result directly in distance. The converted clones are thrown away, so the
			// stored gp0 and gp1 keep their original datum.
			distance = Vincenty.vincentyFormula(converted_gp0.yValue, converted_gp0.xValue, converted_gp1.yValue, converted_gp1.xValue, ref initialBearing, ref finalBearing);
		}

		/// <summary>
		/// Cached: once distance3D holds anything other than the sentinel, it is never
		/// recalculated.
		/// </summary>
		private void CalculateDistance3D_AnyDatum()
		{	if (distance3D != UnknownDistance)
			{	// this distance has been previously calculated, no need to recalculate
				return;
			}

			if((this.gp0==null) || (this.gp1==null))
			{	// these properties have not been set by the constuctor, this distance will remain at the
				// same value as the flat distance
				distance3D = distance;
				return;
			}
			// Works from the stored clones, so later changes to the caller's points have no
			// effect.
			distance3D = HeightIOCHelper.SampledDistance3DIOC(this.gp0, this.gp1);
		}

		/// <summary>
		/// Needs both heights to be zero or above. For example, 120 and 85 give 35. If either is
		/// negative the value stays unknown, and because unknown is not cached, every later read
		/// checks again.
		/// </summary>
		private void CalculateHeightDifferenceNatGridUK()
		{	
			if (heightDifference != UnknownDistance)
			{	// this distance has been previously calculated, no need to recalculate
				return;
			}
			if((this.gp0==null) || (this.gp1==null))
			{	// these properties have not been set by the constuctor, the height difference remains unknown
				heightDifference = UnknownDistance;
				return;
			}
			if((this.gp0.heightValue>=0)&&(this.gp1.heightValue>=0))
			{	// both those values are likely to be correct heights
				heightDifference = Math.Abs (this.gp0.heightValue-this.gp1.heightValue);
			}
			else
			{	heightDifference = UnknownDistance;
			}
		}

		/// <summary>
		/// The value and the unit are both chosen by the current distance setting, so they always
		/// agree.
		/// </summary>
		public string ToStringFlatDistance()
		{	return ToStringFlatDistanceValue()+ToStringDistanceUnit();
		}

		public string ToStringDistance3D()
		{	return ToStringDistance3DValue()+ToStringDistanceUnit();
		}

		public string ToStringHeightDifference()
		{	string aString = ToStringHeightDifferenceValue();
			if(aString!=NoHeightData)
			{	aString += ToStringHeightUnit();
			}
			return aString;
		}

		public string ToStringFlatDistanceValue()
		{	return FormatDistanceValue(distance);
		}

		/// <summary>
		/// When the 3D distance is unknown it returns a space followed by NoHeightData instead of a
		/// number.
		/// </summary>
		public string ToStringDistance3DValue()
		{	CalculateDistance3D_AnyDatum();
			string distanceString;
			if(distance3D!=UnknownDistance)
			{	distanceString		= FormatDistanceValue(distance3D);
			}
			else
			{	distanceString		= " "+NoHeightData;
			}
			return distanceString;
		}

		public string ToStringHeightDifferenceValue()
		{	CalculateHeightDifferenceNatGridUK();
			// NaN and infinity are treated the same as the unknown sentinel.
			if(double.IsNaN(heightDifference) || double.IsInfinity(heightDifference) || (heightDifference==UnknownDistance))
			{	return NoHeightData;
			}

			return FormatHeightValue(heightDifference);
		}

		public string ToStringDistanceUnit()
		{	return FormatDistanceUnit();
		}

		public string ToStringHeightUnit()
		{	return FormatHeightUnit();
		}

		/// <summary>
		/// Delegates to the static formatter, passing in the current setting.
		/// </summary>
		public string ToStringDistanceUnitShort()
		{	return FormatDistanceUnitShort(Utils.StaticSettings.DistanceUnit);
		}

		public string ToStringHeightUnitShort()
		{	return FormatHeightUnitShort();
		}


		//
		// km conversions
		//

		// convert from km to miles
		public static double Km2Miles(double km)
		{	// Miles = Km/(Km/mile)
			// For example, 16.09344 km gives 10 miles.
			return (double) km/ (double) GD.KmPerMile;
		}	
		// convert from miles to kilometres
		public static double Miles2Km(double miles)
		{	// Km = Miles (Km/mile)
			return (double) miles * (double) GD.KmPerMile;
		}
		// convert from feet to meters
		public static double Feet2Metres(double feet)
		{	// Metres = Feet * Feet/Metre
			return (double) feet * (double) GD.MetrePerFoot;
		}

		// convert from meters to feet
		public static double Metres2Feet(double metres)
		{	// feet = Metres (Feet/metre)
			// For example, 10 m gives 10 / 0.3048 ≈ 32.81 ft.
			double feet = (double)metres/ (double) GD.MetrePerFoot;
			return feet;
		}

		//
		// internal helper methods, for string formatting values
		//

		private string FormatDistanceValue(double distanceValue)
		{	
			string distanceString;
			// Reads the unit setting on every call and converts from metres. With Miles, 3218.688
			// m becomes 2 and prints as "2.00". With Km it becomes 3.218688 and prints as "3.22".
			// Group and decimal separators follow the current culture.
			switch(Utils.StaticSettings.DistanceUnit)
			{
				case GDDistanceUnit.Metres:
				{	distanceString 	= distanceValue.ToString(LongDistanceFormat);
					break;
				}
				case GDDistanceUnit.MetresL:
				{	distanceString 	= distanceValue.ToString(LongDistanceFormat);
					break;
				}
				case GDDistanceUnit.Km:
				{	distanceValue 	/= 1000;
					distanceString 	= distanceValue.ToString (GD.LongDistanceFormat);
					break;
				}
				case GDDistanceUnit.KmL:
				{	distanceValue 	/= 1000;
					distanceString 	= distanceValue.ToString(LongDistanceFormat);
					break;
				}
				case GDDistanceUnit.Feet:
				{	distanceValue 	/= MetrePerFoot;
					distanceString 	= distanceValue.ToString (GD.LongDistanceFormat);
					break;
				}
				case GDDistanceUnit.FeetL:
				{	distanceValue 	/= MetrePerFoot;
					distanceString 	= distanceValue.ToString (GD.LongDistanceFormat);
					break;
				}
				case GDDistanceUnit.Miles:
				{	distanceValue 	= distanceValue / 1000 / GD.KmPerMile;
					distanceString 	= distanceValue.ToString(GD.LongDistanceFormat);
					break;
				}
				case GDDistanceUnit.MilesL:
				{	distanceValue 	= distanceValue / 1000 / GD.KmPerMile;
					distanceString 	= distanceValue.ToString(GD.LongDistanceFormat);
					break;
				}
				default:
				{	distanceString 	= distanceValue.ToString(LongDistanceFormat);
					break;
				}
			}
			return distanceString;
		}
		private string FormatHeightValue(double distanceValue)
		{	
			string heightString;
			// Only feet need converting, because heights are held in metres. For example, 30.48 m
			// prints as "100.00".
			switch(Utils.StaticSettings.HeightUnit)
			{
				case OMN2.Grids.GPs.GPHeightUnit.Metres:
				{	heightString 	= distanceValue.ToString(LongDistanceFormat);
					break;
				}
				case OMN2.Grids.GPs.GPHeightUnit.MetresL:
				{	heightString 	= distanceValue.ToString(LongDistanceFormat);
					break;
				}
				case OMN2.Grids.GPs.GPHeightUnit.Feet:
				{	distanceValue 	/= MetrePerFoot;
					heightString 	= distanceValue.ToString (GD.LongDistanceFormat);
					break;
				}
				case OMN2.Grids.GPs.GPHeightUnit.FeetL:
				{	distanceValue 	/= MetrePerFoot;
					heightString 	= distanceValue.ToString (GD.LongDistanceFormat);
					break;
				}
				default:
				{	heightString 	= distanceValue.ToString(LongDistanceFormat);
					break;
				}
			}
			return heightString;
		}

		private string FormatDistanceUnit()
		{	
			string returnString;
			switch(Utils.StaticSettings.DistanceUnit)
			{
				case GDDistanceUnit.Metres:
				{
					// Unit labels come from the app bundle's localised strings, with a leading
					// space so they can be appended straight after the number.
					returnString 	= " "+ NSBundle.MainBundle.LocalizedString("mPro","");
					break;
				}
				case GDDistanceUnit.MetresL:
				{
					returnString 	= " "+ NSBundle.MainBundle.LocalizedString("mPro","");
					break;
				}	
				case GDDistanceUnit.Km:
				{
					returnString 	= " "+ NSBundle.MainBundle.LocalizedString("kmPro","");
					break;
				}
				case GDDistanceUnit.KmL:
				{
					returnString 	= " "+ NSBundle.MainBundle.LocalizedString("kmPro","");
					break;
				}
				case GDDistanceUnit.Feet:
				{
					returnString 	= " "+ NSBundle.MainBundle.LocalizedString("ftPro","");
					break;
				}
				case GDDistanceUnit.FeetL:
				{
					returnString 	= " "+ NSBundle.MainBundle.LocalizedString("ftPro","");
					break;
				}
				case GDDistanceUnit.Miles:
				{
					returnString 	= " "+ NSBundle.MainBundle.LocalizedString("miPro","");
					break;
				}
				case GDDistanceUnit.MilesL:
				{
					returnString 	= " "+ NSBundle.MainBundle.LocalizedString("miPro","");
					break;
				}	
				default:
				{
					returnString 	= " "+ NSBundle.MainBundle.LocalizedString("mPro","");
					break;
				}
			}
	
			return returnString;
		}
		private string FormatHeightUnit()
		{	string returnString;
			switch (OMN2.Utils.StaticSettings.HeightUnit)
			{	case GPHeightUnit.Metres:
				{	returnString 	= " "+ NSBundle.MainBundle.LocalizedString("mPro","");
					break;
				}
				case GPHeightUnit.MetresL:
				{	returnString 	= " "+ NSBundle.MainBundle.LocalizedString("mPro","");
					break;
				}
				case GPHeightUnit.Feet:
				{	returnString 	= " "+ NSBundle.MainBundle.LocalizedString("ftPro","");
					break;
				}
				case GPHeightUnit.FeetL:
				{	returnString 	= " "+ NSBundle.MainBundle.LocalizedString("ftPro","");
					break;
				}
				default:
				{	returnString 	= " "+ NSBundle.MainBundle.LocalizedString("mPro","");
					break;
				}
			}
			return returnString;
		}

		/// <summary>
		/// Unlike FormatDistanceUnit, it takes the unit as a parameter and returns fixed labels
		/// that are not localised.
		/// </summary>
		public static string FormatDistanceUnitShort(GDDistanceUnit GD_DISPLAY_FORMAT)
		{
			string returnString;
			switch(GD_DISPLAY_FORMAT)
			{
				case GDDistanceUnit.Metres:
				{
					returnString 	= " m";
					break;
				}
				case GDDistanceUnit.MetresL:
				{
					returnString 	= " m";
					break;
				}	
				case GDDistanceUnit.Km:
				{
					returnString 	= " Km";
					break;
				}
				case GDDistanceUnit.KmL:
				{
					returnString 	= " Km";
					break;
				}
				case GDDistanceUnit.Feet:
				{
					returnString 	= " ft";
					break;
				}
				case GDDistanceUnit.FeetL:
				{
					returnString 	= " ft";
					break;
				}
				case GDDistanceUnit.Miles:
				{
					returnString 	= " Mi";
					break;
				}
				case GDDistanceUnit.MilesL:
				{
					returnString 	= " Mi";
					break;
				}
				default:
				{
					returnString 	= " m";
					break;
				}
			}
			return returnString;
		}
		/// <summary>
		/// Returns straight from each case, so no local variable is needed.
		/// </summary>
		private string FormatHeightUnitShort()
		{	switch (OMN2.Utils.StaticSettings.HeightUnit)
			{	case GPHeightUnit.Metres:
				{	return " m";
				}
				case GPHeightUnit.MetresL:
				{	return " m";
				}
				case GPHeightUnit.Feet:
				{	return " ft";
				}
				case GPHeightUnit.FeetL:
				{	return " ft";
				}
				default:
				{	return " m";
				}
			}
		}

	

		/// <summary>
		/// Writes the record in a fixed order: Int32 ObjType, Int32 ObjVersion, double distance,
		/// double distance3D. CustomLoadFromStream must read it back in that same order.
		/// </summary>
		public void CustomSaveToStream(System.IO.BinaryWriter aWriter)
		{	aWriter.Write(ObjType);
			aWriter.Write(ObjVersion);
			aWriter.Write (distance);
			aWriter.Write (distance3D);
		}

		/// <summary>
		/// Copies the same fields into the element, with no version number.
		/// </summary>
		public void CustomSaveToStream(OMN2.Grids.GPs.GDElement gdElement)
		{
			gdElement.ObjType = ObjType;
			gdElement.Distance = distance;
			gdElement.Distance3D = distance3D;
		}

		/// <summary>
		/// The height difference is not persisted, so it is reset to unknown and worked out again
		/// on demand.
		/// </summary>
		public void CustomLoadFromStream(OMN2.Grids.GPs.GDElement gdElement)
		{
			var ObjType = gdElement.ObjType;
			distance = gdElement.Distance;
			distance3D =gdElement.Distance3D;
			heightDifference	= UnknownDistance;
		}

		/// <summary>
		/// The two leading integers are read only to move past them; the version is not checked.
		/// </summary>
		public void CustomLoadFromStream(System.IO.BinaryReader aReader)
		{	aReader.ReadInt32();	// ObjType
			aReader.ReadInt32();	// ObjVersion
			distance 			= aReader.ReadDouble();
			distance3D 			= aReader.ReadDouble();
			heightDifference	= UnknownDistance;
		}

		/// <summary>
		/// Tests the stored flat distances for exact double equality.
		/// </summary>
		public bool EqualsFlat(GD aDistance)
		{	return distance==aDistance.distance;
		}

		/// <summary>
		/// Compares the fields directly without running the lazy calculation, so either side may
		/// still hold the sentinel -9999.9.
		/// </summary>
		public bool Equals3D(GD aDistance)
		{	return distance3D==aDistance.distance3D;
		}

		public bool GreaterFlatThan(GD aDistance)
		{	return distance>aDistance.distance;
		}

		/// <summary>
		/// A side still holding the sentinel compares as smaller than any real distance.
		/// </summary>
		public bool Greater3DThan(GD aDistance)
		{	return distance3D>aDistance.distance3D;
		}

		//
		// switches in content for unit types
		//
		public string GridType
		{	get
			{	return null;
			}
		}
		
		public string ToString(int displayFormat)
		{	
			switch(displayFormat)
			{	default:
				{	return null;
				}
			}
		}
	}
}
