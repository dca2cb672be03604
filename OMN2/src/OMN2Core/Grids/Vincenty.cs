using OMN2.Grids;
using OMN2.Grids.GPs;
using System;

namespace OMN2Core.Grids
{
	// Great Circle Distances on an Ellipsoid
	// http://mathforum.org/library/drmath/view/51879.html
	public static class Vincenty
	{
		private const double D2R = 0.017453292519943295;
		private const double R2D = 57.29577951308232;
		
		// Calculates geodetic distance between two points specified by latitude/longitude using 
		// Vincenty inverse formula for ellipsoids
		public static double vincentyFormula(double lat0, double long0, double lat1, double long1, ref double initialBearing, ref double finalBearing) 
		{
			lat0 = Degrees2Radians(lat0);
			long0 = Degrees2Radians(long0);
			lat1 = Degrees2Radians(lat1);
			long1 = Degrees2Radians(long1);
			// WGS-84 ellipsoid params
			double smallA = 6378137;
			double smallB = 6356752.3142;
			double f = 1 / 298.257223563;
			double lLONGi = long1 - long0;
			double lathat0 = Math.Atan((1 - f) * Math.Tan(lat0));
			double lathat1 = Math.Atan((1 - f) * Math.Tan(lat1));
			double L = lLONGi;
			double previousLambda = 2 * Math.PI;
			
			double MAX_ITERS = 20.0;
			double sinLambda = 0;
			double cosLambda = 0;
			double thisCosSqAlpha = 0;
			double thisCosSigma = 0;
			double thissinSigma = 0;
			double thissinAlpha = 0;
			double cos2SigmaM = 0;
			double sigma = 0; 
			double C = 0;
			while ((Math.Abs(L - previousLambda) > 1E-12) && (--MAX_ITERS > 0))
			{
				sinLambda = Math.Sin(L);
				cosLambda = Math.Cos(L);

				thissinSigma = 
					Math.Sqrt((Math.Cos(lathat1) * sinLambda) * 
			         (Math.Cos(lathat1) * sinLambda) + 
			         (Math.Cos(lathat0) * Math.Sin(lathat1) - 
			         Math.Sin(lathat0) * Math.Cos(lathat1) * 
			         cosLambda) * (Math.Cos(lathat0) * 
			         Math.Sin(lathat1) - Math.Sin(lathat0) * 
			         Math.Cos(lathat1) * cosLambda));
				if (thissinSigma == 0) return (0.0);  // co-incident points
				thisCosSigma = 
					Math.Sin(lathat0) * Math.Sin(lathat1) + 
			  		Math.Cos(lathat0) * Math.Cos(lathat1) * cosLambda;
				sigma = Math.Atan2(thissinSigma, thisCosSigma);
				thissinAlpha = Math.Cos(lathat0) * Math.Cos(lathat1) * sinLambda / thissinSigma;
				thisCosSqAlpha = 1 - thissinAlpha * thissinAlpha;
				cos2SigmaM = thisCosSigma - 2 * Math.Sin(lathat0) * Math.Sin(lathat1) / 
					thisCosSqAlpha;
				if (double.IsNaN(cos2SigmaM))
					cos2SigmaM = 0;  // equatorial line: cosSqAlpha=0 
				C   = f / 16 * thisCosSqAlpha * (4 + f * (4 - 3 * thisCosSqAlpha));
				previousLambda = L;
				L = lLONGi + (1 - C) * f * thissinAlpha * 
					(sigma + C * thissinSigma * (cos2SigmaM + C * thisCosSigma * 
				    	(-1 + 2 * cos2SigmaM * cos2SigmaM)));
			} 
		    if (MAX_ITERS == 0) return (double.NaN);  // formula failed to converge
		 
			double u2 = thisCosSqAlpha * (smallA * smallA - smallB * smallB) / (smallB * smallB);
			double dA = 1 + u2 / 16384 * (4096 + u2 * (-768 + u2 * (320 - 175 * u2))); 
			double dB = u2 / 1024 * (256 + u2 * (-128 + u2 * (74 - 47 * u2)));
			double dSigma = dB * thissinSigma * (cos2SigmaM + dB / 4 * 
			      	(thisCosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM) - dB / 6 * cos2SigmaM 
			      	* (-3 + 4 * thissinSigma * thissinSigma) * (-3 + 4 * cos2SigmaM * cos2SigmaM))); 
		    double s = smallB * dA * (sigma - dSigma); 
		      
		    // Not in original document, but seems to make sense: 
		    initialBearing = Math.Atan2((Math.Cos(lathat1) * sinLambda), Math.Cos(lathat0) * Math.Sin(lathat1) - Math.Sin(lathat0) * Math.Cos(lathat1) * cosLambda); 
		    finalBearing = Math.Atan2((Math.Cos(lathat0) * sinLambda), -Math.Sin(lathat0) * Math.Cos(lathat1) + Math.Cos(lathat0) * Math.Sin(lathat1) * cosLambda); 
		      
		    return (s); 
		} 
		
		
		//Calculates destination latitude/latitude given a start point, bearing and distance using
		//Vincenty direct formula for ellipsoids
		//http://stackoverflow.com/questions/7222382/get-lat-long-given-current-point-distance-and-bearing
		public static GP destinationPointByVincenty(double lat1, double lon1, double radiansBearing, double dist) {
			double a = 6378137;
			double b = 6356752.3142;
			double f = 1/298.257223563; // WGS-84 ellipsiod
			double s = dist;
			double alpha1 = radiansBearing;
		    double sinAlpha1 = Math.Sin(alpha1);
		    double cosAlpha1 = Math.Cos(alpha1);
		    
		    double tanU1 = (1-f) * Math.Tan(PolarPoint.Degree2Radian(lat1));
		    double cosU1 = 1 / Math.Sqrt((1 + tanU1*tanU1));
		    double sinU1 = tanU1*cosU1;
		    double sigma1 = Math.Atan2(tanU1, cosAlpha1);
		   	double sinAlpha = cosU1 * sinAlpha1;
		   	double cosSqAlpha = 1 - sinAlpha*sinAlpha;
		   	double uSq = cosSqAlpha * (a*a - b*b) / (b*b);
		    double A = 1 + uSq/16384*(4096+uSq*(-768+uSq*(320-175*uSq)));
		    double B = uSq/1024 * (256+uSq*(-128+uSq*(74-47*uSq)));

			double sigma = s / (b*A);
			double sigmaP = 2*Math.PI;

			double cos2SigmaM = 0, sinSigma = 0, cosSigma = 0;

			while (Math.Abs(sigma-sigmaP) > 1e-12) {
				cos2SigmaM = Math.Cos(2*sigma1 + sigma);
				sinSigma = Math.Sin(sigma);
				cosSigma = Math.Cos(sigma);
				double dSigma = B*sinSigma*(cos2SigmaM+B/4*(cosSigma*(-1+2*cos2SigmaM*cos2SigmaM)-
								B/6*cos2SigmaM*(-3+4*sinSigma*sinSigma)*(-3+4*cos2SigmaM*cos2SigmaM)));
				sigmaP = sigma;
				sigma = s / (b*A) + dSigma;
			}
			double tmp = sinU1*sinSigma - cosU1*cosSigma
					*cosAlpha1;
			double lat2 = Math.Atan2(sinU1*cosSigma + cosU1*sinSigma*cosAlpha1,
					(1-f)*Math.Sqrt(sinAlpha*sinAlpha + tmp*tmp));
			double lambda=Math.Atan2(sinSigma*sinAlpha1,
			                         cosU1*cosSigma - sinU1*sinSigma*cosAlpha1);
		    double C = f/16*cosSqAlpha*(4+f*(4-3*cosSqAlpha));
		    double L = lambda - (1-C) * f * sinAlpha *
			        (sigma + C*sinSigma*(cos2SigmaM+C*cosSigma*(-1+2*cos2SigmaM*cos2SigmaM)));
			double destination_latitude = PolarPoint.Radian2Degree(lat2);
			double destination_longitude = lon1 + PolarPoint.Radian2Degree(L);

			return new GP(new GPGrid_WGS84(destination_latitude, destination_longitude)); 
		}
		
		public static double VincentyRadians2AvgpsRadians(double vincentyValue)
		{
			double lReturnValue = Convert.ToDouble(Math.PI / 2) - vincentyValue;
			return lReturnValue;
		}
		
		private static double Degrees2Radians(double deg) 
		{
			return D2R * deg;
		}
		
		private static double Radians2Degrees(double rad) 
		{
			return R2D * rad;
		}		
	}
}
