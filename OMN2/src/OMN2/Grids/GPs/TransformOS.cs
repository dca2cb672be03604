using System;

namespace OMN2.Grids.GPs
{
	public class TransformOS
	{
		#region Coordinate transformation
		private const double PI = 3.141592653589793;

		// the max length of the grid reference number
		// this should always be an even number
		private const int MAX_GRID_NUM = 10;

		// the Airy 1830 ellipsoid a semi-major axis (m)
		private const double AIRY1830_A = 6377563.396;

		// the Airy 1830 ellipsoid b semi-minor axis (m)
		private const double AIRY1830_B = 6356256.910;

		// the GRS80 ellipsoid a semi-major axis (m)
		// the GRS80 also apply to WGS84
		private const double GRS80_A = 6378137.000;

		// the GRS80(WGSS84) ellipsoid b semi-minor axis (m)
		private const double GRS80_B = 6356752.3141;

		// millimetre in metres (m)
		private const double MM = 0.001;

		// conversion accuracy
		private const double ACCURACY_OSGBLL = 4.848136811095360e-008;

		// maximum number of iterations
		private const double MAX_ITERATIONS_OSGBLL = 500.0;

		// WGS to OS transformation
		private const double W2OtX = -446.448;
		private const double W2OtY = 125.157;
		private const double W2OtZ = -542.060;
		private const double W2Os = 20.4894e-6;
		private const double W2OrX = -0.1502 / 3600 * TransformOS.PI / 180;
		private const double W2OrY = -0.2470 / 3600 * TransformOS.PI / 180;
		private const double W2OrZ = -0.8421 / 3600 * TransformOS.PI / 180;

		//constants for NatGridTransformUK
		private const double NGN0 = -100000; //metres
		private const double NGE0 = 400000;  //metres
		private const double NGF0 = 0.9996012717; //units
		private const double NGPhi0 = 49 * TransformOS.PI / 180;
		private const double NGLamda0 = -2 * TransformOS.PI / 180;
		private const double NGa = AIRY1830_A;
		private const double NGb = AIRY1830_B;
		private const double NGe2 = 0.006670539761597337; // first eccentricity squared for a=6377563.396, b=6356256.910

		/// <summary>
		/// Calculate the meridional arc for latitude (rad)
		/// </summary>
		/// <param name="phi"></param>
		/// <param name="n"></param>
		private static double CalcM(double phi, double n)
		{
			return ((TransformOS.NGb * TransformOS.NGF0) * ((1 + n + 1.25 * Math.Pow(n, 2) + 1.25 * Math.Pow(n, 3)) * (phi - TransformOS.NGPhi0) - (3 * n + 3 * Math.Pow(n, 2) + 2.625 * Math.Pow(n, 3)) * Math.Sin(phi - TransformOS.NGPhi0) * Math.Cos(phi + TransformOS.NGPhi0) + (1.875 * Math.Pow(n, 2) + 1.875 * Math.Pow(n, 3)) * Math.Sin(2 * (phi - TransformOS.NGPhi0)) * Math.Cos(2 * (phi + TransformOS.NGPhi0)) - 1.4583333333333333 * Math.Pow(n, 3) * Math.Sin(3 * (phi - TransformOS.NGPhi0)) * Math.Cos(3 * (phi + TransformOS.NGPhi0))));
		}

		private static void LatLongToEN(out double east, out double north, double phi, double lamda)
		{
			double n = (TransformOS.NGa - TransformOS.NGb) / (TransformOS.NGa + TransformOS.NGb);
			double nu = TransformOS.NGa * TransformOS.NGF0 * Math.Pow((1 - TransformOS.NGe2 * Math.Sin(phi) * Math.Sin(phi)), -0.5);
			double rho = TransformOS.NGa * TransformOS.NGF0 * (1 - TransformOS.NGe2) * Math.Pow((1 - TransformOS.NGe2 * Math.Sin(phi) * Math.Sin(phi)), -1.5);
			double eta2 = nu / rho - 1;
			double m = TransformOS.CalcM(phi, n) + TransformOS.NGN0;

			double m1 = nu / 2 * Math.Sin(phi) * Math.Cos(phi);
			double m2 = nu / 24 * Math.Sin(phi) * Math.Pow(Math.Cos(phi), 3) * (5 - Math.Pow(Math.Tan(phi), 2) + 9 * eta2);
			double m3 = nu / 720 * Math.Sin(phi) * Math.Pow(Math.Cos(phi), 5) * (61 - 58 * Math.Pow((Math.Tan(phi)), 2) + Math.Pow((Math.Tan(phi)), 4));

			double i1 = nu * Math.Cos(phi);
			double i2 = nu / 6 * Math.Pow(Math.Cos(phi), 3) * (nu / rho - Math.Pow(Math.Tan(phi), 2));
			double i3 = nu / 120 * Math.Pow(Math.Cos(phi), 5) * (5 - 18 * Math.Pow(Math.Tan(phi), 2) + Math.Pow(Math.Tan(phi), 4) + 14 * eta2 - 58 * Math.Pow(Math.Tan(phi), 2) * eta2);

			north = m + m1 * Math.Pow((lamda - TransformOS.NGLamda0), 2) + m2 * Math.Pow((lamda - TransformOS.NGLamda0), 4) + m3 * Math.Pow((lamda - TransformOS.NGLamda0), 6);
			east = TransformOS.NGE0 + i1 * (lamda - TransformOS.NGLamda0) + i2 * Math.Pow((lamda - TransformOS.NGLamda0), 3) + i3 * Math.Pow((lamda - TransformOS.NGLamda0), 5);
		}


		/// <summary>
		/// Convert Easting (metres) and Northing (metres) to phi and lambda
		/// </summary>
		/// <param name="east"></param>
		/// <param name="north"></param>
		/// <param name="phi"></param>
		/// <param name="lamda"></param>
		private static void ENToLatLong(out double phi, out double lamda, double east, double north)
		{
			//const + dependent variables

			double n = (TransformOS.NGa - TransformOS.NGb) / (TransformOS.NGa + TransformOS.NGb);
			double phi_2 = (north - TransformOS.NGN0) / (TransformOS.NGa * TransformOS.NGF0) + TransformOS.NGPhi0;
			double M = TransformOS.CalcM(phi_2, n);

			long counter = 0;
			while (north - TransformOS.NGN0 - M >= TransformOS.MM)
			{
				if (counter++ >= 10000)
				{
					break;
				}
				M = TransformOS.CalcM(phi_2, n);
				double prevphi_2 = phi_2;
				phi_2 = phi_2 + (north - TransformOS.NGN0 - M) / (TransformOS.NGa * TransformOS.NGF0);
				if (phi_2 == prevphi_2)
				{
					break; // We can't get any more accurate.
				}
			}
			double nu = TransformOS.NGa * TransformOS.NGF0 * Math.Pow((1 - TransformOS.NGe2 * Math.Sin(phi_2) * Math.Sin(phi_2)), -0.5);
			double rho = TransformOS.NGa * TransformOS.NGF0 * (1 - TransformOS.NGe2) * Math.Pow((1 - TransformOS.NGe2 * Math.Sin(phi_2) * Math.Sin(phi_2)), -1.5);
			double eta2 = nu / rho - 1;

			double vii = Math.Tan(phi_2) / (2 * rho * nu);
			double viii = Math.Tan(phi_2) / (24 * rho * Math.Pow(nu, 3)) * (5 + 3 * Math.Pow(Math.Tan(phi_2), 2) + eta2 - 9 * (Math.Pow(Math.Tan(phi_2), 2) * eta2));
			double ix = Math.Tan(phi_2) / (720 * rho * Math.Pow(nu, 5)) * (61 + 90 * Math.Pow(Math.Tan(phi_2), 2) + 45 * Math.Pow(Math.Tan(phi_2), 4));

			double x = 1 / Math.Cos(phi_2) / nu;
			double xi = 1 / Math.Cos(phi_2) / (6 * Math.Pow(nu, 3)) * (nu / rho + 2 * Math.Pow(Math.Tan(phi_2), 2));
			double xii = 1 / Math.Cos(phi_2) / (120 * Math.Pow(nu, 5)) * (5 + 28 * Math.Pow(Math.Tan(phi_2), 2) + 24 * Math.Pow(Math.Tan(phi_2), 4));
			double xiia = 1 / Math.Cos(phi_2) / (5040 * Math.Pow(nu, 7)) * (61 + 662 * Math.Pow(Math.Tan(phi_2), 2) + 1320 * Math.Pow(Math.Tan(phi_2), 4) + 720 * Math.Pow(Math.Tan(phi_2), 6));

			phi = phi_2 - vii * Math.Pow((east - TransformOS.NGE0), 2) + viii * Math.Pow((east - TransformOS.NGE0), 4) - ix * Math.Pow((east - TransformOS.NGE0), 6);
			lamda = TransformOS.NGLamda0 + x * (east - TransformOS.NGE0) - xi * Math.Pow((east - TransformOS.NGE0), 3) + xii * Math.Pow((east - TransformOS.NGE0), 5) - xiia * Math.Pow((east - TransformOS.NGE0), 7);
		}


		/// <summary>
		/// Convert lat/long/height to cartesian co-ordinates
		/// </summary>
		/// <param name="aX"></param>
		/// <param name="aY"></param>
		/// <param name="aZ"></param>
		/// <param name="aPhi"></param>
		/// <param name="aLamda"></param>
		/// <param name="aHeight"></param>
		/// <param name="a"></param>
		/// <param name="b"></param>
		private static void convertLatLonto3D(out double aX, out double aY, out double aZ, double aPhi, double aLamda, double aHeight, double a, double b)
		{
			// square of the first eccentricity
			double e2 = (a * a - b * b) / (a * a);
			double sinPhi = Math.Sin(aPhi);
			double cosPhi = Math.Cos(aPhi);
			double nu = a / (Math.Sqrt(1 - e2 * sinPhi * sinPhi));

			aX = (nu + aHeight) * cosPhi * Math.Cos(aLamda);
			aY = (nu + aHeight) * cosPhi * Math.Sin(aLamda);
			aZ = ((1 - e2) * nu + aHeight) * sinPhi;
		}


		//***************************************************************************
		// Convert x/y/z cartesian position to lat/long/height
		//***************************************************************************
		private static void convert3DtoLatLon(out double aPhi, out double
			aLamda, out double aHeight, double aX, double aY, double aZ, double a, double b)
		{
			aLamda = Math.Atan2(aY, aX);

			double a_2 = a * a;
			// square of the first eccentricity
			double e2 = (a_2 - b * b) / a_2;

			double p = Math.Sqrt(aX * aX + aY * aY);
			double phiOld = Math.Atan(aZ / (p * (1 - e2)));
			long counter = 0;
			double phiDiff = 1;
			double nu;


			double sinPhi = Math.Sin(phiOld);
			nu = a / Math.Sqrt(1 - e2 * (sinPhi * sinPhi));
			aPhi = Math.Atan((aZ + e2 * nu * Math.Sin(phiOld))
					/ p);
			phiDiff = Math.Abs(aPhi - phiOld);
			phiOld = aPhi;
			counter++;

			while (phiDiff > ACCURACY_OSGBLL && counter < MAX_ITERATIONS_OSGBLL - 1)
			{
				sinPhi = Math.Sin(phiOld);
				nu = a / Math.Sqrt(1 - e2 * (sinPhi * sinPhi));
				aPhi = Math.Atan((aZ + e2 * nu * Math.Sin(phiOld))
						/ p);
				phiDiff = Math.Abs(aPhi - phiOld);
				phiOld = aPhi;
				counter++;
			}

			sinPhi = Math.Sin(aPhi);
			nu = a / Math.Sqrt(1 - e2 * (sinPhi * sinPhi));
			aHeight = p / Math.Cos(aPhi) - nu;
		}


		//***************************************************************************
		// Apply rotation and translation factors to a set of cartesian coordinates
		// This function can be used to convert from osgb to wgs84 or 
		// from wgs84 to osgb given the correct transformation factors
		//***************************************************************************
		private static void RotateAndTranslate(out double Xout, out double
			Yout,
			out double Zout, double Xin, double Yin, double Zin, double tX, double tY, double tZ,
			double rX, double rY, double rZ, double splus1)
		{
			Xout = tX + splus1 * Xin - rZ * Yin + rY * Zin;
			Yout = tY + rZ * Xin + splus1 * Yin - rX * Zin;
			Zout = tZ - rY * Xin + rX * Yin + splus1 * Zin;
		}


		//***************************************************************************
		// Convert a WGS84 3d cartesian co-ordinates to an OSGB 3d cartesian coordinate
		//***************************************************************************
		private static void
			WGS84ToOSGBcart(out double Xout, out double Yout, out double Zout,
			double Xin, double Yin, double Zin)
		{
			RotateAndTranslate(out Xout, out Yout, out Zout,
				Xin, Yin, Zin, TransformOS.W2OtX, TransformOS.W2OtY, TransformOS.W2OtZ, TransformOS.W2OrX, TransformOS.W2OrY, TransformOS.W2OrZ, 1 + TransformOS.W2Os);
		}


		//***************************************************************************
		// Convert a osgb 3d cartesian co-ordinates to an wgs84 3d cartesian
		// coordinates
		//***************************************************************************
		private static void
			OSGBToWGS84cart(out double Xout, out double Yout, out double Zout,
			double Xin, double Yin, double Zin)
		{
			RotateAndTranslate(out Xout, out Yout, out Zout,
				Xin, Yin, Zin, -TransformOS.W2OtX, -TransformOS.W2OtY, -TransformOS.W2OtZ, -TransformOS.W2OrX, -TransformOS.W2OrY, -TransformOS.W2OrZ, 1 - TransformOS.W2Os);
		}


		/// <summary>
		/// Convert WGS84 latitude/longitude to British national grid
		/// </summary>
		/// <param name="East"></param>
		/// <param name="North"></param>
		/// <param name="Lat"></param>
		/// <param name="Lon"></param>
		public static void
			WGS84ToNatGridUK(out double East, out double North, out double Height, double Lat, double Lon, double Z)
		{
			//Convert to radians
			Lat = Lat * (2 * TransformOS.PI) / 360;
			Lon = Lon * (2 * TransformOS.PI) / 360;

			double x, y, z;

			//Convert latitude/longitude to 3d coordinates using WGS84 ellipsoid
			convertLatLonto3D(out x, out y, out z, Lat, Lon, Z, TransformOS.GRS80_A, TransformOS.GRS80_B);

			double xt, yt, zt;
			//Transform WGS84 3d coordinates to equivalent OSGB 3d coordinates
			WGS84ToOSGBcart(out xt, out yt, out zt, x, y, z);
			double tempLat, tempLon;

			//Convert transformed 3d coordinates to lat/lon using Airy 1830 ellipsoid
			convert3DtoLatLon(out tempLat, out tempLon, out Height, xt, yt, zt, TransformOS.AIRY1830_A, TransformOS.AIRY1830_B);

			//Convert OSGB lat/long to Easting/Northing
			LatLongToEN(out East, out North, tempLat, tempLon);
		}


		/// <summary>
		/// Convert British national grid to WGS84 latitude/longitude
		/// </summary>
		/// <param name="Lat"></param>
		/// <param name="Lon"></param>
		/// <param name="Z"></param>
		/// <param name="East"></param>
		/// <param name="North"></param>
		/// <param name="Height"></param>
		public static void
			NatGridUKToWGS84(out double Lat, out double Lon, out double Z,
			double East, double North, double Height)
		{
			double x, y, z;
			double phi, lambda;
			// Convert easting/northing to lat/lon using the Airy 1830 ellipsoid
			ENToLatLong(out phi, out lambda, East, North);
			double newPhi = phi;
			double newLambda = lambda;

			// Convert lat/long to 3D coordinates using Airy 1830 ellipsoid
			convertLatLonto3D(out x, out y, out z, newPhi, newLambda, Height, TransformOS.AIRY1830_A, TransformOS.AIRY1830_B);

			double xt, yt, zt;

			// Convert 3D coordinate system using OSGB transformation factors
			OSGBToWGS84cart(out xt, out yt, out zt, x, y, z);

			double newX, newY, newZ;

			// Convert 3D coordinates to lat/long using the GRS80 ellipsoid
			convert3DtoLatLon(out newX, out newY, out newZ, xt, yt, zt, TransformOS.GRS80_A, TransformOS.GRS80_B);
			Lat = newX;
			Lon = newY;
			Z = newZ;

			// Convert radians to decimial degrees
			Lat = Lat * 360 / (2 * TransformOS.PI);
			Lon = Lon * 360 / (2 * TransformOS.PI);
		}


		/// <summary>
		/// Convert OSGB 1936 latitude/longitude to British national grid
		/// </summary>
		/// <param name="East"></param>
		/// <param name="North"></param>
		/// <param name="Lat"></param>
		/// <param name="Lon"></param>
		public static void
			OSGBLatLonToNatGridUK(out double East, out double North,
			double Lat, double Lon)
		{
			//Convert latitude and longitude to radian
			Lat = Lat * (2 * TransformOS.PI) / 360;
			Lon = Lon * (2 * TransformOS.PI) / 360;

			//Convert OSGB latitude and longitude to easting and northing
			LatLongToEN(out East, out North, Lat, Lon);
		}


		/// <summary>
		/// Convert British national grid to OSGB 1936 latitude/longitude
		/// </summary>
		/// <param name="Lat"></param>
		/// <param name="Lon"></param>
		/// <param name="East"></param>
		/// <param name="North"></param>
		public static void NatGridUKToOSGBLatLon(out double Lat, out double Lon,
			double East, double North)
		{
			//Convert OSGB easting and northing to OSGB lat and long
			ENToLatLong(out Lat, out Lon, East, North);

			// Convert radians to decimial degrees
			Lat = Lat * 360 / (2 * PI);
			Lon = Lon * 360 / (2 * PI);
		}


		#endregion

		#region Grid functions

		#region Kilometers grids functions

		//***************Start KMToGrid function*******************
		// Function calculates place names for british/irish national
		// grids at 100km grid level.  By passing in out variables
		// for first and second letter.
		//*****************************************************
		private static void KMToGrid(out char aResultFirstLetter, out char
						aResultSecondLetter, double X, double Y)
		{
			// check if value is out of range when converting
			long tempX = (long) (X);
			long tempY = (long) (Y);
			if (tempX > 150000000 || tempX < -50000000 || tempY > 200000000 || tempY < -50000000)
			{
				aResultFirstLetter = 'I';
				aResultSecondLetter = 'I';
				return;
			}

			// calculate first letter
			aResultFirstLetter = OffsetToLetter(17 + (tempX / 500000) - 5 * (tempY / 500000));

			// calculate second letter
			aResultSecondLetter = OffsetToLetter(20 + ((tempX % 500000) / 100000) - (5 * ((tempY % 500000) / 100000)));
		}
		//***************End KMToGrid function*******************


		//***************Start GridToKM function*******************
		// Function calculates kilometres/metres for based value of
		// grid value passed in for both first and second letter.
		// *****************************************************
		// *****************************************************
		private static void GridToKM(out double X, out double Y, char
					aFirstLetter, char aSecondLetter)
		{
			// kilo metres calculation for the first letter
			long tempFirstLetter = LetterToOffset(aFirstLetter);
			long eastingValue = 500000 * ((tempFirstLetter % 5) - 2);
			long northingValue = 500000 * (3 - (tempFirstLetter / 5));

			// kilo metres calculation for the second letter
			tempFirstLetter = (LetterToOffset(aSecondLetter));
			X = eastingValue + 100000 * (tempFirstLetter % 5);
			Y = northingValue + 100000 * (4 - (tempFirstLetter / 5));
		}
		//***************End GridToKM function*******************


		//***************Start KMToGridOffset function*******************
		// Calculates offset east and north value for passed in
		// KM values.  Values calculated for 10 figure grid reference in
		// metres/subMetres.
		// *****************************************************
		// *****************************************************
		private static void KMToGridOffset(out double east, out double north, double X, double Y)
		{
			east = X % 100000;
			north = Y % 100000;
		}
		//***************End KMToGridOffset function*******************
		#endregion

		#region Helper functions

		#region OffsetToLetter function

		//***************Start OffsetToLetter function*******************
		// Start Grid printing Offset to Letter conversion,
		// Takes the middle screen reference east and North and returns
		// the corresponding 2 letter OS grid square reference.
		// British national grid only so Irish Grid remove I from the alphabet
		// *****************************************************
		private static char OffsetToLetter(long aOffset)
		{
			char returnChar;

			// ASCII table - char value for letter A
			const int ASCIILetter = 65;

			// The letter I is not used in the grid,
			// so offset is incremented for remaining grid squares
			if (aOffset >= 8)
			{
				returnChar = (char) (aOffset + ASCIILetter + 1);
			}
			else
			{
				returnChar = (char) (aOffset + ASCIILetter);
			}
			return returnChar;
		}

		#endregion


		#region LetterToOffset function

		//***************Start LetterToOffset function*******************
		// Start Grid for printing Letter to Offset conversion
		// Takes a 2 letter OS grid square reference and finds the corresponding
		// position north west in easting and Northing
		// Converts letter to numeric offset in Metres
		// British National grid only, Irish grid I not used.
		// ********************************************************************
		private static long LetterToOffset(char aLetter)
		{
			long ascii_Other;

			if (aLetter > 'I')
			{
				ascii_Other = aLetter - 65 - 1;
			}
			else
			{
				ascii_Other = aLetter - 65;
			}

			return ascii_Other;
		}
		//****************End LetterToOffset function******************

		#endregion

		#endregion

		#endregion

		#region Input/output functions for 10 figure OSGB grid reference

		//***************Start NatGridUKToOSGB function************
		// 
		//  Converts the passed in co-ordinates to letters/numbers for
		// OSGB reference.  Calculates based on passed in metres for 10 figure grid references.
		//**************************************************
		public static void NatGridUKToOSGB(out string squareLetters, out double east, out double north, double X, double Y)
		{
			char firstChar, secondChar;

			// start the offset grid square reference conversion
			KMToGrid(out firstChar, out secondChar, X, Y);

			// combine the calculated values
			squareLetters = (new string(firstChar, 1) + new string(secondChar, 1));

			// offset northing and easting values for 10 figure grid
			KMToGridOffset(out east, out north, X, Y);
		}
		//***************End NatGridUKToOSGB function************

		#endregion


		#region OSGB grid reference to easting/northing functions


		//***************Start OSGBToNatGridUK function************
		//
		// OSGBToNatGridUK conversion cannot be successful without a valid average screen position.
		// Given a OSGB grid reference with upto 10 figures, it will extract a
		// valid OSGB grid reference into the x and y out variables.		
		// 
		//	@param X is the resulting x pos from grid reference
		//	@param Y is the resulting y pos from grid reference
		//	@param stringCoordinates is the grid reference passed in, 
		//		FOR EXAMPLE: NT 9999670767
		//	@param midScreenEast is the average x screen 
		//		position
		//	@param midScreenNorth is the average y screen 
		//		position
		//	
		// 
		//	@return boolean true if the data was successfully converted to the x and y values; false if otherwise.
		// 
		//**************************************************
		public static bool OSGBToNatGridUK(out double X, out double Y, string
					stringCoordinates, double midScreenEast, double midScreenNorth)
		{
			X = 0;
			Y = 0;

			// strip any spaces from the coordinate string
			for (int i = 0; i < stringCoordinates.Length; i++)
			{
				if (stringCoordinates[i] == ' ')
				{
					stringCoordinates = stringCoordinates.Remove(i, 1);
					i--;
				}
			}

			// if the string is all spaces, don't do anything.
			if (stringCoordinates.Length <= 1)
			{
				return false;
			}

			// initilise the locals
			string squareString = "";

			stringCoordinates = stringCoordinates.ToUpper();

			// exclude the I's from the coordinate string!
			for (int i = 0; i < stringCoordinates.Length; i++)
			{
				if (stringCoordinates[i] == 'I')
				{
					return false;
				}
			}

			bool firstdigitisalpha = (stringCoordinates[0] >= 'A')
									&& stringCoordinates[0] <= 'Z';
			bool seconddigitisalpha = (stringCoordinates[1]
									>= 'A') && stringCoordinates[1] <= 'Z';

			if ((firstdigitisalpha && !(seconddigitisalpha))
					|| (!(firstdigitisalpha) && seconddigitisalpha))
			{
				return false;
			}
			if ((firstdigitisalpha) && (seconddigitisalpha))
			{
				squareString = stringCoordinates.Substring(0, 2);
				stringCoordinates = stringCoordinates.Substring(2,
						stringCoordinates.Length - 2);
			}
			else
			{
				char firstChar, secondChar;

				// find the position of grid square
				// which the passed in middle screen reference is in
				KMToGrid(out firstChar, out secondChar, midScreenEast,
						midScreenNorth);

				squareString = (new string(firstChar, 1) + new string(secondChar, 1));
				// create the equivalent 2 letter grid square string
			}


			// if the string is becoming valid so far...

			if (stringCoordinates.Length > 0)
			{
				// the string must not be longer than the maximum number of 
				// characters for the grid reference
				if (stringCoordinates.Length > MAX_GRID_NUM)
				{
					return false;
				}


				// ensure that each number character is a valid number
				for (int i = 0; i < stringCoordinates.Length; i++)
				{
					char numChar = stringCoordinates[i];
					if (numChar < '0' || numChar > '9')
					{
						return false;
					}
				}
			}


			// the number character string must represent an even number of characters
			if (stringCoordinates.Length % 2 == 1)
			{
				return false;
			}

			// initialise strings to representing the starting point for the grid reference
			string eastString = "0";
			string northString = "0";


			if (stringCoordinates.Length > 0)
			{
				// Break the initial string to the east and north strings
				eastString = stringCoordinates.Substring(0,
						stringCoordinates.Length / 2);

				northString = stringCoordinates.Substring(
						stringCoordinates.Length / 2,
						stringCoordinates.Length / 2);
			}

			// convert the letter grid string to the mapping coordinates used internally

			// get the x and y offsets for the grid square

			GridToKM(out double squareEast, out double squareNorth, squareString[0], squareString[1]);

			// compute the multiplication factor required to represent the numbers
			// part of the grid reference
			double mult = Math.Pow(10,
					(MAX_GRID_NUM - stringCoordinates.Length) / 2);

			// add to the X to get the x grid reference position, multiplied by 100.
			X = squareEast + (int) (Convert.ToInt32(eastString,
						MAX_GRID_NUM) * mult * 100);

			// add to the Y to get the y grid reference position, multiplied by 100.
			Y = squareNorth + (int) (Convert.ToInt32(northString,
						MAX_GRID_NUM) * mult * 100);

			// add to the X to get the x grid reference position.
			X = squareEast + (int) (Convert.ToInt32(eastString,
								MAX_GRID_NUM) * mult);

			// add to the Y to get the y grid reference position.
			Y = squareNorth + (int) (Convert.ToInt32(northString,
								MAX_GRID_NUM) * mult);

			return true;
		}
		//***************End OSGBToNatGridUK function************

		#endregion

		/// <summary>
		/// GetDegMinSec
		/// </summary>
		/// <param name="decimalDegree"></param>
		/// <param name="Degree"></param>
		/// <param name="Min"></param>
		/// <param name="Sec"></param>
		public static void GetDegMinSec(double decimalDegree, out int Degree,
				out int Min, out int Sec)
		{
			double fdeg = decimalDegree;
			int Deg = (int) (fdeg);
			double fmin = (fdeg - Deg) * 60;
			int Mi = (int) (fmin);
			double fsec = (fmin - Mi) * 60;
			fsec = Math.Round(fsec, 0);

			// check whether fsec rounds to 60.0

			if (fsec == 60.0)
			{
				Mi++;
				fsec = 0.0;
			}
			else if (fsec == -60.0)
			{
				Mi--;
				fsec = 0.0;
			}

			// check whether minutes now equals 60

			if (Mi == 60)
			{
				Deg++;
				Mi = 0;
			}
			else if (Mi == -60)
			{
				Deg--;
				Mi = 0;
			}

			Degree = Deg;
			Min = Mi;
			Sec = (int) (fsec);

			return;
		}

	}
}
