/*
 * Converts between WGS84 latitude, longitude and height and Irish National Grid eastings and
 * northings, and between grid metres and lettered grid references. The datum path goes from
 * geodetic to Earth-centred cartesian on one ellipsoid, through a seven-parameter shift, back to
 * geodetic on the Airy ellipsoid, then through a transverse Mercator series. The reverse call runs
 * the same steps backwards. All methods are static and share only constants; public angles are in
 * degrees, internal work is in radians.
 */
using System;
using System.Collections.Generic;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// Performing Grid Lines  Conversions
    /// </summary>
    internal class TransformOSI
    {

        /// <summary>
        ///  Pie.
        /// </summary>
        const double PI = 3.141592653589793238462643383279502884197169399375105820974944592307816406286208998628034825342117067982148086513282306647093844609550582231725359408128481117450284102701938521105559644622948954930381964428810975665933446128475648233786783165271201909145648566923460348610454326648213393607260249141273724587;

        /// <summary>
        /// maximum number of grid reference digits
        /// </summary>
        const int MAX_GRID_NUM = 10;

        /// <summary>
        /// Define constants used for Loacation defined in the Airy1830 Elipsoid
        /// </summary>
        const double AIRY1830_A = 6377340.189 ;       //   Metres
        const double AIRY1830_B = 6356034.447;        //   Metres

        /// <summary>
        /// Define constants used for Loacation defined in the GRS80 Elipsoid
        /// </summary>
        const double GRS80_A = 6378137.0;            // Metres
        const double GRS80_B = 6356752.3141;         // Metres


        /// <summary>
        /// define constants used for conversion
        /// </summary>
        const double MM = 0.001;              //   Metres

        const double ACCURACY_OSGBLL = 4.84813681109536e-08; // 0.01 arc-second in radians
        const double MAX_ITERATIONS_OSGBLL = 500;     // To avoid eternal loops

        const double NGN0 = 250000;                  //  metres      //  Northing of false origin
        const double NGE0 = 200000;                  //  metres      //  Easting of false origin
        const double NGF0 = 1.000035;                 //  scale factor on CM
        const double NGPhi0 = 0.9337511498169663;       //  radians    //53°30' N  Latatude of True Origin
        const double NGLamda0 = -0.13962634015954636;      //  radians   //8°00' W  Longitude of True Origin
        const double NGa = 6377340.189;                 // Semi Major Axis
        const double NGb = 6356034.447;                  //  Semi-Minor Axis
        const double NGe2 = 0.00667054015;                  //  = (a^2-b^2)/a^2
        const double W2OtX = 482.53;
        const double W2OtY = -130.596;
        const double W2OtZ = 564.557;

        const double W2Os = 8.15 * 0.000001;              //  8.15ppm
        const double W2OrX = 5.0518e-06;
        const double W2OrY = 1.0375e-06;
        const double W2OrZ = 3.0592e-06;


        #region Utility Methods
        /// <summary>
        /// Returns the meridian arc length from NGPhi0 to phi as a series in n. It is zero at phi
        /// == NGPhi0 and negative south of it. LatLongToEN adds NGN0 to it, and ENToLatLong inverts
        /// it by iteration.
        /// </summary>
        private static double CalcM(double phi, double n)
        {
            return 6356256.908205645  * ((1 + n + 1.25 * Math.Pow(n, 2) + 1.25 * Math.Pow(n, 3)) * (phi - NGPhi0)
                - (3 * n + 3 * Math.Pow(n, 2) + 2.625 * Math.Pow(n, 3)) * Math.Sin(phi - NGPhi0) * Math.Cos(phi + NGPhi0)
                + (1.875 * Math.Pow(n, 2) + 1.875 * Math.Pow(n, 3)) * Math.Sin(2 * (phi - NGPhi0)) * Math.Cos(2 * (phi + NGPhi0))
                - (1.4583333333333333 * Math.Pow(n, 3)) * Math.Sin(3 * (phi - NGPhi0)) * Math.Cos(3 * (phi + NGPhi0)));
        }

        /// <summary>
        /// Projects Irish-datum latitude and longitude in radians to grid metres. Northing uses
        /// even powers of the longitude difference and easting uses odd powers. Example: phi =
        /// NGPhi0 and lamda = NGLamda0 make CalcM zero and every power term vanish, giving east
        /// 200000 and north 250000, the false origin.
        /// </summary>
        private static void LatLongToEN(out double east, out double north, double phi, double lamda)
        {
            double a = 0.001673220384152102;

            // b scales as (1 - e² sin²phi)^-1/2 and c as the -3/2 power, both using NGe2; d = b/c
            // - 1 feeds the higher-order terms.
            double b = 6377563.395906615 * Math.Pow(1 - NGe2 * Math.Sin(phi) * Math.Sin(phi), -0.5);

            double c = 6335021.60321505 * Math.Pow(1 - NGe2 * Math.Sin(phi) * Math.Sin(phi), -1.5);

            double d = b / c - 1.0;

            double e = CalcM(phi, a) + NGN0;
            double f = (b / 2) * Math.Sin(phi) * Math.Cos(phi);
            double g = (b / 24.0) * Math.Sin(phi) * Math.Pow(Math.Cos(phi), 3) * (5 - Math.Pow(Math.Tan(phi), (double)2) + 9 * d);
            double h = (b / 720.0) * Math.Sin(phi) * Math.Pow(Math.Cos(phi), 5) * (61 - 58 * Math.Pow(Math.Tan(phi), (double)2) + Math.Pow(Math.Tan(phi), (double)4));
            double i = b * Math.Cos(phi);
            double m = (b / 6.0) * Math.Pow(Math.Cos(phi), 3) * (b / c - Math.Pow(Math.Tan(phi), (double)2));
            double n = (b / 120.0) * Math.Pow(Math.Cos(phi), 5) * (5 - 18 * Math.Pow(Math.Tan(phi), (double)2) + Math.Pow(Math.Tan(phi), (double)4) + 14 * d - 58 * Math.Pow(Math.Tan(phi), (double)2) * d);
            north = e + f * Math.Pow((lamda - NGLamda0), (double)2) + g * Math.Pow((lamda - NGLamda0), (double)4) + h * Math.Pow((lamda - NGLamda0), (double)6);
            east = NGE0 + i * (lamda - NGLamda0) + m * Math.Pow((lamda - NGLamda0), (double)3) + n * Math.Pow((lamda - NGLamda0), (double)5);
        }

        /// <summary>
        /// Inverts LatLongToEN in two stages. It first iterates for the latitude whose meridian arc
        /// matches the northing offset, then applies series in powers of (east - NGE0) for latitude
        /// and longitude in radians. Example: east 200000 and north 250000 leave an arc residual of
        /// zero, so the loop is skipped and the result is exactly NGPhi0, NGLamda0.
        /// </summary>
        private static void ENToLatLong(out double phi, out double lamda, double east, double north)
        {
            double a = 0.001673220384152102;

            double b = (north - NGN0) / 6377563.395906615 + NGPhi0;
            double c = CalcM(b, a);

            long j = 0;
            // Stops when the arc matches the northing within MM (1 mm), after 10000 passes, or
            // when an update no longer changes b in double precision.
            while (Math.Abs(north - NGN0 - c) >= MM && j++ < 10000)
            {
                c = CalcM(b, a);
                var d = b;
                b += (north - NGN0 - c) / 6377563.395906615;
         
                if (b == d) /*all iterations identical -- give up.*/
                {
                    break;
                }
            }

            double e = 6377563.395906615 * Math.Pow(1 - NGe2 * Math.Sin(b) * Math.Sin(b), -0.5);
            double f = 6335021.60321505 * Math.Pow(1 - NGe2 * Math.Sin(b) * Math.Sin(b), -1.5);

            double g = e / f - 1;
            double h = Math.Tan(b) / (2 * f * e);
            double i = Math.Tan(b) / (24 * f * (Math.Pow(e, 3))) * (5 + 3 * (Math.Pow(Math.Tan(b), (double)2)) + g - 9 * (Math.Pow(Math.Tan(b), (double)2) * g));
            double m = Math.Tan(b) / (720 * f * (Math.Pow(e, 5))) * (61 + 90 * (Math.Pow(Math.Tan(b), (double)2)) + 45 * (Math.Pow(Math.Tan(b), (double)4)));
            double n = (1 / Math.Cos(b)) / e;
            double o = (1 / Math.Cos(b)) / (6 * (Math.Pow(e, 3))) * (e / f + 2 * (Math.Pow(Math.Tan(b), (double)2)));
            double p = (1 / Math.Cos(b)) / (120 * (Math.Pow(e, 5))) * (5 + 28 * (Math.Pow(Math.Tan(b), (double)2)) + 24 * (Math.Pow(Math.Tan(b), (double)4)));
            double r = (1 / Math.Cos(b)) / (5040 * (Math.Pow(e, 7))) * (61 + 662 * (Math.Pow(Math.Tan(b), (double)2)) + 1320 * (Math.Pow(Math.Tan(b), (double)4)) + 720 * (Math.Pow(Math.Tan(b), (double)6)));
        
            phi = b - h * (Math.Pow((east - NGE0), (double)2)) + i * (Math.Pow((east - NGE0), (double)4)) - m * (Math.Pow((east - NGE0), (double)6));
            lamda = NGLamda0 + n * (east - NGE0) - o * (Math.Pow((east - NGE0), (double)3)) + p * (Math.Pow((east - NGE0), (double)5)) - r * (Math.Pow((east - NGE0), (double)7));
        }

        /// <summary>
        /// Converts geodetic to Earth-centred cartesian. vee is the prime-vertical radius, and Z
        /// uses (1 - esqr) * vee so that a zero height lies on the ellipsoid given by a and esqr.
        /// </summary>
        private static void convertLatLonto3D(out double aX, out double aY, out double aZ, double aPhi, double aLamda, double aHeight, double a, double b, double esqr)
        {
            double slat = Math.Sin(aPhi);
            double clat = Math.Cos(aPhi);

            double vee = a / Math.Sqrt((1 - esqr * (slat * slat)));

            aX = (vee + aHeight) * clat * Math.Cos(aLamda);

            aY = (vee + aHeight) * clat * Math.Sin(aLamda);
            aZ = ((1 - esqr) * vee + aHeight) * slat;
        }

        /// <summary>
        /// Converts cartesian to geodetic. Longitude comes straight from atan2. Latitude starts
        /// from an estimate and is recomputed with the prime-vertical radius of the previous
        /// estimate until it moves by no more than ACCURACY_OSGBLL.
        /// </summary>
        private static void convert3DtoLatLon(out double aPhi, out double aLamda, out double aHeight, double aX, double aY, double aZ, double a, double b, double esqr)
        {
            aLamda = Math.Atan2(aY, aX);
            double p = Math.Sqrt(aX * aX + aY * aY);
            double phiprev = Math.Atan(aZ / (p * (1 - esqr)));
            long etst = 0;
            double deltaphi = 1;
            double vee;
            double s = Math.Sin(phiprev);
            vee = a / Math.Sqrt((1 - esqr * (s * s)));
            aPhi = Math.Atan((aZ + esqr * vee * s) / p);
            deltaphi = Math.Abs(aPhi - phiprev);
            phiprev = aPhi;
            etst += 1;
            // The first pass runs above, so etst starts at 1 and at most 499 latitude evaluations
            // run in total.
            for (;deltaphi > ACCURACY_OSGBLL && etst < MAX_ITERATIONS_OSGBLL - 1; etst++)
            {
                  
                s = Math.Sin(phiprev);
                vee = a /Math.Sqrt( (1 - esqr * (s * s)));
                aPhi = Math.Atan((aZ + esqr * vee * s) / p);
                deltaphi = Math.Abs(aPhi - phiprev);
                phiprev = aPhi;
            }
            
            double sa = Math.Sin(aPhi);
                 vee = a / Math.Sqrt((1 - esqr * (sa * sa)));
            aHeight = p / Math.Cos(aPhi) - vee;
        }

        /// <summary>
        /// Applies a small-angle Helmert transform: the input is multiplied by a matrix with minus1
        /// on the diagonal and the rotations off it, then the translation is subtracted. minus1
        /// carries the whole scale factor (1 - W2Os or 1 + W2Os), not just the correction, and the
        /// rotations act as plain matrix entries in radians.
        /// </summary>
        private static void RotateAndTranslate(out double Xout, out double Yout, out double Zout, double Xin, double Yin, double Zin, double tX, double tY, double tZ, double rX, double rY, double rZ, double minus1)
        {
            Xout = minus1 * Xin - rZ * Yin + rY * Zin - tX;
            Yout = rZ * Xin + minus1 * Yin - rX * Zin - tY;
            Zout = -rY * Xin + rX * Yin + minus1 * Zin - tZ;
        }

        // WGS84 to Irish ('Null Geoid') Cartesians
        private static void WGS84ToOSIcart(out double Xout, out double Yout, out double Zout, double Xin, double Yin, double Zin)
        {
            RotateAndTranslate(out Xout, out Yout, out Zout, Xin, Yin, Zin,
                               W2OtX, W2OtY, W2OtZ, W2OrX, W2OrY, W2OrZ, 1 - W2Os);
        }

        private static void OSIToWGS84cart(out double Xout, out double Yout, out double Zout, double Xin, double Yin, double Zin)
        {
            // Negates every translation and rotation and flips the scale sign, which undoes
            // WGS84ToOSIcart to first order rather than exactly.
            RotateAndTranslate(out Xout, out Yout, out Zout, Xin, Yin, Zin,
                               -W2OtX, -W2OtY, -W2OtZ, -W2OrX, -W2OrY, -W2OrZ, 1 + W2Os);
        }
        #endregion

        #region public
        /// <summary>
        /// Takes Lat and Lon in degrees and Z as height above the GRS80 ellipsoid. The steps are
        /// radians, then GRS80 cartesian, then the datum shift, then Airy geodetic using NGe2, then
        /// projection. The Height returned is above the Airy ellipsoid.
        /// </summary>
        public static void WGS84ToOSINatGrid(out double East, out double North, out double Height, 
                                                                         double Lat, double Lon, double Z)
        {
            double aX, aY, aZ;
            double X, Y, Zosi;
            double S, T;
            Lat = Lat * (PI * 2) / 360;
            Lon = Lon * (PI * 2) / 360;
            convertLatLonto3D(out aX, out aY, out aZ, Lat, Lon, Z,
                              GRS80_A, GRS80_B, 0.00669438002290);
            WGS84ToOSIcart(out X, out Y, out Zosi, aX, aY, aZ);
            convert3DtoLatLon(out S, out T, out Height, X, Y, Zosi,
                              AIRY1830_A, AIRY1830_B, NGe2);
            LatLongToEN(out East, out North, S, T);
        }

        /// <summary>
        /// Runs the steps of WGS84ToOSINatGrid in reverse with the inverse shift, so Z comes back
        /// above the GRS80 ellipsoid and Lat/Lon in degrees.
        /// </summary>
        public static void OSINatGridToWGS84(out double Lat, out double Lon, out double Z,
                                                                         double East, double North, double Height)
        {
            double aX1, aY1, aZ1;
            double Xo, Yo, Zo;
            double S1, T1;

            ENToLatLong(out S1, out T1, East, North);
            convertLatLonto3D(out Xo, out Yo, out Zo, S1, T1,
                              Height, AIRY1830_A, AIRY1830_B, NGe2);
            OSIToWGS84cart(out aX1, out aY1, out aZ1, Xo, Yo, Zo);
            convert3DtoLatLon(out Lat, out Lon, out Z, aX1, aY1, aZ1,
                              GRS80_A, GRS80_B, 0.00669438002290);
            Lat = Lat * 360 / (2 * PI);
            Lon = Lon * 360 / (2 * PI);
        }


        /// <summary>
        /// Projects only, with no datum shift, so Lat and Lon must already be Irish-datum degrees.
        /// </summary>
        public static void OSILatLonToOSINatGrid(out double East, out double North, double Lat, double Lon)
        {
            Lat = Lat * (PI * 2) / 360;
            Lon = Lon * (PI * 2) / 360;
            LatLongToEN(out East, out North, Lat, Lon);
        }


        //  Latitudes and Longitudes Calculations
        public static void OSINatGridToOSILatLon(out double Lat, out double Lon, double East, double North)
        {
            ENToLatLong(out Lat, out Lon, East, North);
            Lat = Lat * 360 / (2 * PI);
            Lon = Lon * 360 / (2 * PI);
        }


        /// <summary>
        /// Splits grid metres into the 100 km square letter and the metre offset inside that
        /// square. Example: X 316000 and Y 234000 give letter O, east 16000 and north 34000.
        /// </summary>
        public static void OSINatGridToOSI(out string squareLetters, out double east, out double north, double X, double Y)
        {
            char letter1, letter2;

            KMToGrid(out letter1, out letter2, X, Y);
            squareLetters = new string(letter2, 1);

            KMToGridOffset(out east, out north, X, Y);
        }

        /// <summary>
        /// Parses a reference such as "O 160 340" into grid metres and returns false on malformed
        /// input. Spaces are removed, text is upper-cased, and an optional leading square letter is
        /// taken. The even-length digit run is split into equal east and north halves and scaled to
        /// metres. Example: "O160340" gives 160 and 340 with factor 100 and square origin 300000,
        /// 200000, so X is 316000 and Y is 234000.
        /// </summary>
        public static bool OSIToOSINatGrid(out double X, out double Y, string stringCoordinates, double midScreenEast, double midScreenNorth)
        {
            X = 0;
            Y = 0;
            String squareLetters;
            String gridStringEast;
            String gridStringNorth;
            double squareEast;
            double squareNorth;
            double factor;

            // check input
            if(stringCoordinates.Length <= 1)
            {
                return false;
            }

            int i;
            for(i = 0; i < stringCoordinates.Length; i++)
            {
                if(stringCoordinates[i] == ' ')
                {
                    stringCoordinates = stringCoordinates.Remove(i, 1);
                    i--;
                }
            }

            squareLetters = "";

            stringCoordinates = stringCoordinates.ToUpper();

            for (i = 0; i < stringCoordinates.Length; i++)
            {
                if(stringCoordinates[i] == 'I')
                {
                    return(false);
                }
            }

            // Only the first character may be a letter; with none, the 100 km square is taken from
            // the midScreenEast/midScreenNorth point. A letter later in the string fails the digit
            // check below.
            if(stringCoordinates[0] >= 'A' && stringCoordinates[0] <= 'Z')
            {
                squareLetters = stringCoordinates.Substring(0, 1);
                stringCoordinates = stringCoordinates.Substring(1, stringCoordinates.Length - 1);
            }
            else
            {
                char letter1;
                char letter2;
                KMToGrid(out letter1, out letter2, midScreenEast, midScreenNorth);
                squareLetters = new String(letter2, 1);
            }

            if(stringCoordinates.Length > 0)
            {
                if(stringCoordinates.Length > MAX_GRID_NUM)
                {
                    return(false);
                }

                for (i = 0; i < stringCoordinates.Length; i++)
                {
                    if(stringCoordinates[i] < '0' || stringCoordinates[i] > '9')
                    {
                        return(false);
                    }
                }
            }

            // East and north need equal digit counts; an empty digit run passes and yields the
            // south-west corner of the square.
            if(stringCoordinates.Length % 2 == 1)
            {
                return(false);
            }

            gridStringEast = "0";
            gridStringNorth = "0";

            if(stringCoordinates.Length > 0)
            {
                gridStringEast = stringCoordinates.Substring(0, stringCoordinates.Length / 2);
                gridStringNorth = stringCoordinates.Substring(stringCoordinates.Length / 2, stringCoordinates.Length / 2);
            }

            // The 500 km letter is fixed at 'S', whose origin GridToKM places at 0, 0, so only the
            // 100 km letter moves X and Y.
            GridToKM(out squareEast, out squareNorth, 'S', squareLetters[0]);

            // Pads each axis to 5 digits (metres): 6 digits give (10 - 6) / 2 = 2 by integer
            // division, so the factor is 100.
            factor = Math.Pow(10.0, (double)((MAX_GRID_NUM - stringCoordinates.Length) / 2));

            X = squareEast + (int)(Convert.ToInt32(gridStringEast, MAX_GRID_NUM) * factor);
            Y = squareNorth + (int)(Convert.ToInt32(gridStringNorth, MAX_GRID_NUM) * factor);

            return(true);
        }

        /// <summary>
        /// The first letter indexes 500 km squares from offset 17 and the second indexes 100 km
        /// squares from offset 20. Each step east adds 1 and each step north subtracts 5 within a
        /// 5x5 letter block. Example: X 316000 and Y 234000 give offsets 17 and 20 + 3 - 10 = 13,
        /// so the letters are S and O.
        /// </summary>
        private static void KMToGrid(out char aResultFirstLetter, out char aResultSecondLetter, double X, double Y)
        {
            // Calculate Letter References
            long roundX;
            long roundY;

            roundX = (long)X;
            roundY = (long)Y;

            // Outside these bounds both letters come back as 'I', which no real square uses.
            if(roundX > 150000000 || roundX < -50000000 || roundY > 200000000 || roundY < -50000000)
            {
                aResultFirstLetter = 'I';
                aResultSecondLetter = 'I';
                return;
            }

            aResultFirstLetter = OffsetToLetter(17 + (roundX / 500000) - 5 * (roundY / 500000));
            aResultSecondLetter = OffsetToLetter(20 + (roundX % 500000 / 100000) - 5 * (roundY % 500000 / 100000));
        }

        /// <summary>
        /// Reverses the letter arithmetic of KMToGrid, giving the south-west corner of the 100 km
        /// square in metres. Example: S (offset 17) gives Xfirst 0 and Yfirst 0; O (offset 13) adds
        /// 300000 east and (4 - 2) * 100000 = 200000 north.
        /// </summary>
        private static void GridToKM(out double X, out double Y, char aFirstLetter, char aSecondLetter)
        {
            long firstOffset;
            long Xfirst;
            long Yfirst;
            long secondOffset;

            firstOffset = LetterToOffset(aFirstLetter);

            Xfirst = 500000 * (firstOffset % 5 - 2);
            Yfirst = 500000 * (3 - firstOffset / 5);
            secondOffset = LetterToOffset(aSecondLetter);

            X = (int)(Xfirst + 100000 * (secondOffset % 5));
            Y = (int)(Yfirst + 100000 * (4 - secondOffset / 5));
        }

        /// <summary>
        /// For negative X or Y the remainder is negative, because % keeps the sign of the dividend.
        /// </summary>
        private static void KMToGridOffset(out double east, out double north, double X, double Y)
        {
            east = X % 100000;
            north = Y % 100000;
        }


        #endregion

        #region private
        private static char OffsetToLetter(long aOffset)
        {
            char result;

            if(aOffset >= 8)
            {
                result = (char)(aOffset + (int)'A' + 1);
            }
            else
            {
                result = (char)(aOffset + (int) 'A');
            }

            return result;
        }

        private static long LetterToOffset(char aLetter)
        {           
            long result;
            if(aLetter > 'I')
            {
                result = aLetter - 65 - 1;
            }
            else
            {
                result = aLetter - 65;
            }
            return result;
        }
        
      #endregion

        //OSI Decimal Conversion to Deg Min Sec
        public static void GetDegMinSec(double decimalDegree, out int Degree, out int Min, out int Sec)
        {
            // Splits decimal degrees into whole degrees, minutes and rounded seconds. A rounded 60
            // seconds carries into minutes, and 60 minutes carry into degrees. Example: 10.99999
            // gives 59.964 s, which rounds to 60 and carries through to 11 degrees 0 minutes 0
            // seconds. The (int) casts truncate toward zero, so negative input yields negative
            // minutes and seconds.
            double leftSeconds = decimalDegree;
            int intDegree = (int)leftSeconds;
            leftSeconds = (leftSeconds - intDegree) * 60;
            int intMin = (int)leftSeconds;
            leftSeconds = (leftSeconds - intMin) * 60;
            // Math.Round with no mode rounds halves to even, so 30.5 s becomes 30.
            leftSeconds = Math.Round(leftSeconds, 0);
            if (leftSeconds == 60)
            {
                intMin++;
                leftSeconds = 0;
            }
            if (intMin == 60)
            {
                intDegree = intDegree + 1;
                intMin = 0;
            }

            Degree = intDegree;
            Min = intMin;
            Sec = (int)leftSeconds;
        }
    }
}
