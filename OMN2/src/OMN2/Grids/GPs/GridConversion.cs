using System;


namespace OMN2.Grids.GPs
{
    /// <summary>
    /// Conversion file for converting WGS84 into the OSGB reference system
    /// </summary>
    public class GridConversion
    {

        // Defines the Airy 1830 ellipsoid which the OSGB projection is based on
        private const double AIRY1830_A = 6377563.396;              // The equatorial radius(semi - major axis) in meters of the airy ellipsoid
        private const double AIRY1830_B = 6356256.910;              // The polar radius(semi - minor axis) in meters of the airy ellipsoid

        // Define the GRS 80 ellipsoid which WGS84 grids are based on
        private const double GRS80_A = 6378137;                         // The equatorial radius(semi - major axis) in meters of the GRS80 ellipsoid
        private const double GRS80_B = 6356752.3141;                    // The polar radius(semi - minor axis) in meters of the GRS80 ellipsoid

        // 7-parameter fransformation from WGS-84 to OSGB36 
        private const double W2OtX = -446.448;                          // X shift
        private const double W2OtY = 125.157;                           // Y shift
        private const double W2OtZ = -542.060;                          // Z shift
        private const double W2Os = 0.0000204894;                       // Scale
        private const double W2OrX = -0.0000007281901490265230;        // X rotation in rad
        private const double W2OrY = -0.0000011974897923405538;         // Y rotation in rad
        private const double W2OrZ = -0.0000040826160086234010;         // Z rotation in rad

        /// <summary>
        /// Convert a WGS84 latitude / longitude coordinate to OSGB East / North
        /// </summary>
        /// <param name="East">Easting returned in meters</param>
        /// <param name="North">Northing returned in meters</param>
        /// <param name="Height">Height returned in meters</param>
        /// <param name="Lat">Latitude in decimal degrees</param>
        /// <param name="Lon">Longitude in decimal degrees</param>
        /// <param name="Z">Height above elippsoid in meters</param>
        public void WGS84ToOSGB(out double East, out double North, out double Height, ref double Lat, ref double Lon, ref double Z)
        {
            // 1. Convert latitude, longitude to 3D based on WGS84 ellipsoid in Cartesian coords
			double x_WGS84;
			double y_WGS84;
			double z_WGS84;
            double latRad = Lat * Math.PI / 180.0;
            double lonRad = Lon * Math.PI / 180.0;
            convertLatLonto3D(out x_WGS84, out y_WGS84, out z_WGS84, ref latRad, ref lonRad, ref Z, GRS80_A, GRS80_B);
        
            // 2. Perform a 7-parameter translation from WGS84 to OSGB36 in Cartesian coords
			double x_OSGB;
			double y_OSGB;
			double z_OSGB;
            WGS84ToOSGBcart(out x_OSGB, out y_OSGB, out z_OSGB, x_WGS84, y_WGS84, z_WGS84);

            // 3. Convert x, y, z on the Airy ellipsoid to Lat and Long
			double pLatRad;
			double pLonRad;
            convert3DtoLatLon(out pLatRad, out pLonRad, out Height, ref x_OSGB, ref y_OSGB, ref z_OSGB, AIRY1830_A, AIRY1830_B);
        
            // 4. Convert Lat and Long to an OSGB East and North
            LatLongToEN(out East, out North, ref pLatRad, ref pLonRad);
        }

        // National Grid Projection Coordinates
        private const double NGN0 = -100000;						// Northing value of true origin in meters
        private const double NGE0 = 400000;							// Easting value of true origin in meters
        private const double NGF0 = 0.9996012717;					    // Scale factor on the central meridian
        private const double NGPhi0 = 0.855211333477221307940971;		// Lat in rad of the true origin
        private const double NGLamda0 = -0.034906585039886591538473815;	// Long in rad of the true origin
        private const double NGa = 6377563.396;                         // The equatorial radius(semi-major axis) in meters of the airy ellipsoid
        private const double NGb = 6356256.910;                         // The polar radius(semi-minor axis) in meters of the airy ellipsoid
        private const double NGe2 = 0.00667053976159733693881042087233; // The eccentricity of the airy ellipsoid squared

        private const double ACCURACY_OSGBLL = 0.0000000484813681109536;
        private const double MAX_ITERATIONS_OSGBLL = 500;               // The maximum number of iterations

        private void LatLongToEN(out double east, out double north, ref double phi, ref double lamda)
        {
            double n = (NGa - NGb) / (NGa + NGb);
            double firstPrime = (NGF0 * NGa) * Math.Pow((1.0 - NGe2 * Math.Sin(phi) * Math.Sin(phi)), -0.5);
            double secondPrime = (NGF0 * NGa) * (1.0 - NGe2) * Math.Pow((1.0 - NGe2 * Math.Sin(phi) * Math.Sin(phi)), -1.5);
            double ita2 = (firstPrime / secondPrime) - 1.0;
            double M = CalcM(ref phi, ref n) + NGN0;

            double m1 = (firstPrime / 2.0) * Math.Sin(phi) * Math.Cos(phi);
            double m2 = (firstPrime / 24.0) * Math.Sin(phi) * Math.Pow(Math.Cos(phi), 3.0) * (5.0 - Math.Pow(Math.Tan(phi), 2.0) + 9.0 * ita2);
            double m3 = (firstPrime / 720.0) * Math.Sin(phi) * Math.Pow(Math.Cos(phi), 5.0) * (61.0 - 58.0 * Math.Pow(Math.Tan(phi), 2.0) + Math.Pow(Math.Tan(phi), 4.0));
            double firstE = (firstPrime) * Math.Cos(phi);
            double secondE = (firstPrime / 6.0) * Math.Pow(Math.Cos(phi), 3.0) * (firstPrime / secondPrime - Math.Pow(Math.Tan(phi), 2.0));
            double thirdE = (firstPrime / 120.0) * Math.Pow(Math.Cos(phi), 5.0) * (5.0 - 18.0 * Math.Pow(Math.Tan(phi), 2.0) + Math.Pow(Math.Tan(phi), 4.0) + 14.0 * ita2 - 58.0 * Math.Pow(Math.Tan(phi), 2.0) * ita2);

            north = M + m1 * Math.Pow((lamda - NGLamda0), 2.0) + m2 * Math.Pow((lamda - NGLamda0), 4.0) + m3 * Math.Pow((lamda - NGLamda0), 6.0);
            east = NGE0 + firstE * (lamda - NGLamda0) + secondE * Math.Pow((lamda - NGLamda0), 3.0) + thirdE * Math.Pow((lamda - NGLamda0), 5.0);
        }

        private void convertLatLonto3D(out double aX, out double aY, out double aZ, ref double aPhi, ref double aLamda, ref double aHeight, double a, double b)
        {
            double temp = a * a;
            double eccentricity = (temp - b * b) / temp;
            double sinPhi = Math.Sin(aPhi);
            double cosPhi = Math.Cos(aPhi);

            double newtemp = a / (Math.Sqrt(1.0 - eccentricity * (sinPhi * sinPhi)));

            aX = (newtemp + aHeight) * cosPhi * Math.Cos(aLamda);
            aY = (newtemp + aHeight) * cosPhi * Math.Sin(aLamda);
            aZ = ((1.0 - eccentricity) * newtemp + aHeight) * sinPhi;
        }

        private void WGS84ToOSGBcart(out double Xout, out double Yout, out double Zout, double Xin, double Yin, double Zin)
        {
            Xout = W2OtX + (1.0 + W2Os) * Xin - W2OrZ * Yin + W2OrY * Zin;
            Yout = W2OtY + W2OrZ * Xin + (1.0 + W2Os) * Yin - W2OrX * Zin;
            Zout = W2OtZ - W2OrY * Xin + W2OrX * Yin + (1.0 + W2Os) * Zin;
        }

        private void convert3DtoLatLon(out double aPhi, out double aLamda, out double aHeight, ref double aX, ref double aY, ref double aZ, double a, double b)
        {

            double Phi = 0.0;
            aLamda = Math.Atan2(aY, aX);

            double temp = a * a;
            double eccentricity = (temp - (b * b)) / temp;
            double D = Math.Sqrt(aX * aX + aY * aY);

            double oldPhi = Math.Atan(aZ / (D * (1.0 - eccentricity)));

            long count = 0;
            double diff, nu, st;
            for (diff = 1; diff > ACCURACY_OSGBLL && count < MAX_ITERATIONS_OSGBLL; count++)
            {
                st = Math.Sin(oldPhi);
                nu = a / Math.Sqrt(1.0 - eccentricity * (st * st));
                Phi = Math.Atan((aZ + eccentricity * nu * st) / D);
                diff = Math.Abs(Phi - oldPhi);
                oldPhi = Phi;
            }
            st = Math.Sin(Phi);
            nu = a / Math.Sqrt(1.0 - eccentricity * (st * st));
            aHeight = D / Math.Cos(Phi) - nu;

            aPhi = Phi;
        }


        private double CalcM(ref double phi, ref double n)
        {
            return NGb * NGF0 * (((1.0 + n + 1.25 * Math.Pow(n, 2.0) + 1.25 * Math.Pow(n, 3.0)) * (phi - NGPhi0) -
                                  (3.0 * n + 3.0 * Math.Pow(n, 2.0) + 2.625 * Math.Pow(n, 3.0)) * Math.Sin(phi - NGPhi0) * Math.Cos(phi + NGPhi0) +
                                  (1.875 * Math.Pow(n, 2.0) + 1.875 * Math.Pow(n, 3.0)) * Math.Sin(2.0 * (phi - NGPhi0)) * Math.Cos(2.0 * (phi + NGPhi0)) -
                                  (1.4583333333333333 * Math.Pow(n, 3.0)) * Math.Sin(3.0 * (phi - NGPhi0)) * Math.Cos(3.0 * (phi + NGPhi0))));
        }
    } 
      
}
