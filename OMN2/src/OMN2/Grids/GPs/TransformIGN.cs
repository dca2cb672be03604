/*
 * Converts latitude and longitude in degrees to and from two plane grids on one ellipsoid. One is
 * a Lambert conformal conic with standard parallels 44° and 49° about meridian 3°; the other is a
 * transverse Mercator in 6° zones. The Lambert pair shares ComputeN and ComputeRau0, so forward
 * and inverse use the same cone constant and radius, and the inverse recovers latitude through the
 * fixed-point loop in DichotomicComputePhi. The UTM forward path picks the zone from the
 * longitude, stores that zone's central meridian in the static lambda0Utm and evaluates a series;
 * the UTM inverse is handed to TransformUtm. The four conversion methods take or return degrees
 * and work in radians inside.
 */
using System;

namespace OMN2.Grids.GPs
{
    class TransformIGN : TransformMath
    {

        public TransformIGN()
            : base()
        {
        }

		/// <summary>
		/// Semi-major axis in metres and first eccentricity, shared by the Lambert and UTM
		/// formulas; e is also the default eccentricity for betaFn.
		/// </summary>
		const double a = 6378137.0;
		const double e = 0.08181919132;

		static double phi0 = GridUtils.DegreeToRad(46, 30 );
		/// <summary>
		/// Standard parallels of the cone. ComputeN and ComputeRau0 read these two, so changing
		/// either moves both the forward and the inverse Lambert results.
		/// </summary>
		static readonly double phi1 = GridUtils.DegreeToRad( 44 );
		static readonly double phi2 = GridUtils.DegreeToRad( 49 );
		/// <summary>
		/// UTM scale factor on the central meridian, multiplied into both series in Wsg84ToUtm.
		/// </summary>
		static double k0 = 0.9996;

		const double c = 6397376.633;
		const double A1 = 11092.0821;
		const double A2 = 0.1449300705;
		const double A4 = 0.0002138508;
		const double A6 = 4.322e-7;
		/// <summary>
		/// Lambert central meridian in radians; a point on it gets b = 0 and so X = X0.
		/// </summary>
		static readonly double lambda0 = GridUtils.DegreeToRad( 3 );
		/// <summary>
		/// Central meridian of the current UTM zone. Wsg84ToUtm overwrites it with the zone's
		/// meridian on each call and other methods here read it, so it is state shared across
		/// calls.
		/// </summary>
		static double lambda0Utm = GridUtils.DegreeToRad( 3 );
		/// <summary>
		/// Lambert false easting and the northing of the cone apex: Y = Y0 - d·cos b, so d is
		/// measured from (X0, Y0).
		/// </summary>
		const double X0 = 700000.0;
		const double Y0 = 12655612.05;

		public static double betaFn( double phi )
		{
			return betaFn( phi, e );
		}

		/// <summary>
		/// Returns ((1 - e sinφ)/(1 + e sinφ))^(e/2), the ellipsoid factor inside the isometric
		/// latitude ln(tan(π/4 + φ/2)·beta). It is 1 when φ = 0 or e = 0 and below 1 for φ &gt; 0,
		/// so on a sphere the formulas using it take their spherical form.
		/// </summary>
		public static double betaFn( double phi, double e )
		{
			return pow( ( 1 - e * sin( phi ) ) / ( 1 + e * sin( phi ) ), e / 2 );
		}

		/// <summary>
		/// Returns 2·atan(coeff·x) - π/2, which maps exp(isometric latitude) back to an angle;
		/// coeff·x = 1 gives 0. DichotomicComputePhi passes x = 1 first, then x = 1/beta of the
		/// previous estimate.
		/// </summary>
		public static double invF( double coeff, double x )
		{
			return 2 * arctan( coeff * x ) - System.Math.PI / 2;
		}

		/// <summary>
		/// Works in polar form around the cone apex: b is the angle about it, n times the longitude
		/// offset, and d is the radius rau0·exp(-n·L), written as (cot(π/4 + φ/2)/beta)^n where L
		/// is the isometric latitude. At latitude 90° the cotangent is near zero, so the point
		/// lands at about (X0, Y0).
		/// </summary>
		public static void Wsg84ToLambert( out double X, out double Y, double phi, double lambda )
		{
			phi = GridUtils.DegreeToRad( phi );
			lambda = GridUtils.DegreeToRad( lambda );
			double b, d;
			// n and rau0 are recomputed from the fixed parallels on every call, as LambertToWsg84
			// does, which keeps both directions consistent.
			double n = ComputeN();
		    double rau0 = ComputeRau0(n);
			b = n * ( lambda - lambda0 );
			d = rau0 * pow( cot( pi / 4 + phi / 2 ) / betaFn( phi ), n );
			X = X0 + d * sin( b );
		    Y = Y0 - d * cos(b);
		}

		/// <summary>
		/// Zone and hemisphere are taken from the degree inputs before the conversion to radians,
		/// because FillZoneAndNorth works in degrees. In the series, g is tan²φ, h is
		/// e²/(1-e²)·cos²φ, f is the longitude offset times cosφ, a·b is the prime-vertical radius
		/// and d is the meridian arc over a. East adds 500000; North adds 0 or ten million by
		/// hemisphere.
		/// </summary>
		public static void Wsg84ToUtm( out double East, out double North, out int Zone, out bool isNorth, double phi, double lambda )
		{
		    FillZoneAndNorth(phi, lambda, out Zone, out isNorth);
			phi = GridUtils.DegreeToRad( phi );
			lambda = GridUtils.DegreeToRad( lambda );
			lambda0Utm = ComputeLambda0(Zone);

			double b, d, f, g, h;
			double north = ComputeN0(phi, lambda);
			double east = ComputeE0(phi, lambda);
			g = sq(tan(phi));
			h = sq(e) / (1 - sq(e)) * sq(cos(phi));
			f = (lambda - lambda0Utm) * cos(phi);
			b = 1.0 / sqrt(1 - sq(e * sin(phi)));
			d = ComputeS(phi);
			East = east + k0 * a * b * (f + (1 - g + h) * pow3(f) / 6 + (5 - 18 * g + sq(g)) * pow5(f) / 120);
			North = north + k0 * a * (d + b * tan(phi) * (sq(f) / 2 + (5 - g + 9 * h + 4 * sq(h)) * pow4(f) / 24 + (61 - 58 * g + sq(g)) * pow6(f) / 720));
		}

	    /// <summary>
	    /// Zone is floor((lon + 180)/6) + 1, i.e. 6° bands counted from -180°. For example,
	    /// longitude 2.35 gives floor(30.39) + 1 = 31 and -3 gives floor(29.5) + 1 = 30. Latitude 0
	    /// counts as north.
	    /// </summary>
	    private static void FillZoneAndNorth(double phi, double lambda, out int Zone, out bool isNorth)
	    {
	        isNorth = phi >= 0;
            Zone = (int)Math.Floor((lambda + 180) / 6 ) + 1;
	    }

	    /// <summary>
	    /// Inverts Wsg84ToLambert: d is the distance from (X0, Y0) and b the angle about it, so
	    /// longitude is b/n plus the central meridian. Since d = rau0·exp(-n·L), ComputePhi turns
	    /// (rau0/d)^(1/n) back into exp(L) and iterates for latitude. Inputs are metres, and the
	    /// angles become degrees only at the end.
	    /// </summary>
	    public static void LambertToWsg84( out double phi, out double lambda, double X, double Y )
	    {
	        double b, d, f;
	        double n = ComputeN();
	        f = ComputeRau0(n);
	        d = sqrt(sq(X - X0) + sq(Y - Y0));
	        b = arctan((X - X0) / (Y0 - Y));
	        lambda = b / n + lambda0;
	        phi = ComputePhi(d, f, n);
	        lambda = GridUtils.RadToDegre(lambda);
	        phi = GridUtils.RadToDegre(phi);
	    }

	    public static void UtmToWsg84( out double phi, out double lambda, double east, double north, int zone, bool isNorth )
	    {
	        // The outputs of TransformUtm.ToWsg84 go through RadToDegre here, so they are taken to
	        // be radians.
	        TransformUtm.ToWsg84(out phi, out lambda, east, north, zone, isNorth);
	        lambda = GridUtils.RadToDegre(lambda);
	        phi = GridUtils.RadToDegre(phi);
	    }

	    static void IGNWithBUg(double east, double north, out double phi, out double lambda)
	    {
	        double C1, C2, C3, C4;
	        InitCoeffProjection( e, out C1, out C2, out C3, out C4 );
	        const double FE = 500000.0;
	        const double FN = 0.0;
	        double K;
	        K = k0 * a;
	        
            //n2 Partie 2.1.
	        double ReZ = (north-FN)/K*C1;
	        double ImZ = (east-FE)/K*C1;
            //3.1. Calcul de la partie réelle, et de la partie imaginaire, de Z prime.
	        double GranLambda, GranLambdaS;
	        ComputeLambdasFromZ(ReZ, ImZ, C2, C3, C4, out GranLambda, out GranLambdaS );
            lambda0Utm = ComputeLambda0(31);
	        lambda = lambda0Utm + arctan(sinh(GranLambdaS)/cos(GranLambda));
	        GranLambda= MakeIsometricLat(arcsin(sin(GranLambda)/cosh(GranLambdaS)), 0);
	        phi = ComputePhiFromIsometricLat(GranLambda, e);

	        lambda = GridUtils.RadToDegre(lambda);
	        phi = GridUtils.RadToDegre(phi);
	    }

	    /// <summary>
	    /// Subtracts C2·sin 2Z + C3·sin 4Z + C4·sin 6Z from the complex value Z = ReZ + i·ImZ,
	    /// handling the real and imaginary parts separately with ReSin and ImSin.
	    /// </summary>
	    private static void ComputeLambdasFromZ(double ReZ, double ImZ, double C2, double C3, double C4, 
            out double GranLambda, out double GranLambdaS)
	    {
	        GranLambda = ReZ - (C2*ReSin(2*ReZ, 2*ImZ) + C3*ReSin(4*ReZ, 4*ImZ) + C4*ReSin(6*ReZ, 6*ImZ));
	        GranLambdaS = ImZ- (C2*ImSin(2*ReZ, 2*ImZ) + C3*ImSin(4*ReZ, 4*ImZ) + C4*ImSin(6*ReZ, 6*ImZ));
        }

	    /// <summary>
	    /// ImSin and ReSin give the imaginary and real parts of sin(x + iy): cos x·sinh y and sin
	    /// x·cosh y.
	    /// </summary>
	    private static double ImSin(double x, double y)
	    {
	        return (cos(x) * sinh(y));
	    }

	    private static double ReSin(double x, double y)
	    {
	        return (sin(x) * cosh(y));
	    }

	    /// <summary>
	    /// Isometric latitude ln(tan(π/4 + φ/2)·beta). It is 0 at φ = 0, and with e = 0 it reduces
	    /// to the spherical ln tan(π/4 + φ/2).
	    /// </summary>
	    private static double MakeIsometricLat(double phi, double e) {
			return ln( tan( pi / 4 + phi/2 ) * betaFn( phi, e ) );
		}

		private static double ComputePhiFromIsometricLat(double Lambda, double e) {
			return DichotomicComputePhi(Lambda, e);
		}

		private static void InitCoeffProjection(double e, out double C1, out double C2, out double C3, out double C4) {
	        C1 = 1 - sq(e)/4 - 3*pow4(e)/64 - 5*pow6(e)/256 - 175*pow8(e)/16384;
	        C2 = sq(e)/8 + pow4(e)/48 + 7*pow4(e)/2048 + pow8(e)/16384;
	        C3 = pow4(e)/768 + 3*pow6(e)/1280 + 559*pow8(e)/368640;
	        C4 = 17* pow6(e)/30720 + 283*pow8(e)/430080;
		}

	    static void NotWorking2( double east, double north, out double phi, out double lambda )
	    {
	        const double eastOrigin = 80;

	        double east0 = eastOrigin;
	        double d = east - east0;
	       

	        double m = sq(e) / (1 - sq(e));
	        double xi = ComputeXi(north - 110);

	        double b = sqrt(1 + m*sq(xi));
	        d-=500000;

	        lambda = lambda0Utm + arctan(b*sinh(d/c)/cos(xi));

            double deltaLambda = lambda - lambda0Utm;
	        phi = arctan(tan(xi)*cos(b*deltaLambda));
	    }

	    private static double ComputeXi(double N)
	    {
	        double e = 0.000001;
	        int maxiter = 100;
	        int iter = 0;
	        double phiN_1 = MakeFirstXi(N);
	        double phi = MakeNextXi(N, phiN_1);


	        while (iter++ <= maxiter)
	        {
	            if (abs(phi - phiN_1) > e)
	            {
	                double res = phi;
	                phi = MakeNextXi(N, phiN_1);
	                phiN_1 = res;
	            }
	            else
	                return phi;
	        }

	        return phi;
	    }

	    private static double MakeNextXi(double N, double xiN_1)
	    {
	        return (N + 180 + A2*sin(2*xiN_1) - A4*sin(4*xiN_1) + A6*sin(6*xiN_1))/635529.4903426071;
	    }

	    private static double MakeFirstXi(double N)
	    {
            return N/A1 + A2*sin(2*N/A1) + A4*sin(4*N/A1) + A6*sin(6*N/A1);
	    }

	    static void NotWorking(double east, double north, out double phi, out double lambda)
	    {
	        double k0prime = north / k0 / (a * (1 - sq(e) / 4 - 3 * pow4(e) / 64 - 5 * pow6(e) / 256));
	        double phiprime;

	        double n = (1 - sqrt(1 - sq(e))) / (1 + sqrt(1 - sq(e)));

	        double c1 = 3 * n / 2 - 27 * pow3(n) / 32;
	        double c2 = 21 * sq(n) / 16 - 55 * pow4(n) / 32;
	        double c3 = 151 * pow3(n) / 96;
	        double c4 = 1097 * pow4(n) / 512;

	        phiprime = k0prime + c1 * sin( 2 * k0prime ) + c2 * sin( 4 * k0prime )
	                   + c3 * sin( 6 * k0prime ) + c4 * sin( 8 * k0prime );
	    
	        double eta2prime = sq(e) / (1 - sq(e));
	        double psi = eta2prime * sq(cos( phiprime ) );
	        double tanphiprime = sq(tan( phiprime ) );
	        double R = a * ( 1 - sq(e)) / pow( 1 - sq(e * sin(phiprime)), 1);
	        double N = a / sqrt(1- sq(e * sin(phiprime) ) );
	        double tE = east / ( N * k0 );
	        double phifactor = N * tan(phiprime) / R;
	        double a1 = sq(tE) / 2;
	            double a2 = (5 + 3 * tanphiprime + 10 * psi - 4 * sq(psi)
	                         - 9 * eta2prime) * pow4(tE) / 24;
	            double a3 = (61 + 90 * tanphiprime 
	                         + 298 * psi + 45 * sq(tanphiprime) 
	                         - 3 * sq(psi) - 252 * eta2prime) * pow6(tE) / 720;
	            double a4 = tE;
	            double a5 = (1 + 2 * tanphiprime + psi) * pow3(tE) / 6;
	            double a6 = (5 - 2 * psi + 28 * tanphiprime - 3 * sq(psi)
	                         + 8 * eta2prime + 24 * sq(tanphiprime)) * pow5(tE) / 120;

	        phi = phiprime - phifactor * (a1 - a2 + a3);
	        lambda = lambda0Utm + ( a4 - a5 + a6) / cos(phiprime);
	    }

	    /// <summary>
	    /// False easting of 500000 m for every zone; neither argument is read.
	    /// </summary>
	    private static double ComputeE0(double phi, double lambda)
	    {
            return 500000;
	    }

	    /// <summary>
	    /// Meridian arc from the equator to φ divided by a, as a series in e. It is 0 at φ = 0 and
	    /// negative south of the equator, which ComputeN0 offsets.
	    /// </summary>
	    private static double ComputeS(double phi)
	    {
	        return ( 1-sq(e)/4-3*pow4(e)/64-5*pow6(e)/256) * phi - (3*sq(e)/8+3*pow4(e)/32+45*pow6(e)/1024)* sin(2*phi)
	            +  (15*pow4(e)/256+45*pow6(e)/1024)*sin(4*phi) - 35*pow6(e)/3072*sin(6*phi);
	    }

	    /// <summary>
	    /// False northing: 0 for φ ≥ 0 and 10e6, ten million metres, south of the equator, which
	    /// keeps southern northings positive.
	    /// </summary>
	    private static double ComputeN0(double phi, double lambda)
	    {
	        if (phi >= 0)
	            return 0;
	        else
	            return 10e6;
	    }

	    /// <summary>
	    /// Delegates to TransformUtm.UTMCentralMeridian; Wsg84ToUtm subtracts the result from a
	    /// longitude in radians.
	    /// </summary>
	    private static double ComputeLambda0(int zone)
	    {
	        return TransformUtm.UTMCentralMeridian(zone);
	    }

	    /// <summary>
	    /// (rau0/rau)^(1/n) is exp of the isometric latitude, because the forward radius is
	    /// rau0·exp(-n·L). For example, rau = rau0 gives 1, so L = 0 and latitude 0.
	    /// </summary>
	    private static double ComputePhi( double rau, double rau0, double n ) {
			return DichotomicComputePhi( pow( rau0 / rau, 1 / n ), e );
		}

		/// <summary>
		/// Fixed-point iteration that starts from the spherical latitude invF(coeff, 1) and repeats
		/// φ = 2·atan(coeff/beta(φ)) - π/2 until two estimates differ by at most 1e-9 rad. The loop
		/// allows 101 more steps; without convergence it returns the last estimate with no signal.
		/// The parameter e shadows the class field, so callers choose the eccentricity.
		/// </summary>
		private static double DichotomicComputePhi(double coeff, double e) {
			double eps = 0.000000001;
			int maxiter = 100;
			int iter = 0;
			double phiN_1 = invF(coeff, 1);
			double phi = MakeNextPhi(coeff, phiN_1,  e );


			while( iter++ <= maxiter )
			{
				if (abs(phi - phiN_1) > eps)
				{
					double res = phi;
					phi = MakeNextPhi(coeff, phi, e);
					phiN_1 = res;
				}
				else
					return phi;
			} 

			return phi;
		}

		private static double MakeNextPhi(double coeff, double phiN_1, double e) {
			return invF( coeff, 1 / betaFn( phiN_1, e ) );
		}

		/// <summary>
		/// Cone constant. part1 is ln(m2/m1) with m = cosφ/√(1 - e²sin²φ) at each standard
		/// parallel, and part2 is L1 - L2, the difference of their isometric latitudes, so the
		/// scale is equal along both 44° and 49°.
		/// </summary>
		static double ComputeN()
		{
			double part1 = ln( cos( phi2 ) / cos( phi1 ) ) + ln( ( 1 - sq( e * sin( phi1 ) ) ) / ( 1 - sq( e * sin( phi2 ) ) ) ) / 2;
			double part2 = ln( tan( pi / 4 + phi1 / 2 ) / tan( pi / 4 + phi2 / 2 ) * betaFn( phi1 ) / betaFn( phi2 ) );
			return part1 / part2;
		}

		/// <summary>
		/// rau0 = a·m1/n·exp(n·L1), chosen so that d = rau0·exp(-n·L) in Wsg84ToLambert equals
		/// a·m1/n on phi1, where m1 = cos phi1/√(1 - e²sin²phi1).
		/// </summary>
		private static double ComputeRau0( double n )
		{
			double part1 = a * cos( phi1 ) / ( n * sqrt( 1 - sq( e * sin( phi1 ) ) ) );
			double part2 = pow( tan( pi / 4 + phi1 / 2 ) * betaFn( phi1 ), n );
			return part1 * part2;
		}
	}
}
