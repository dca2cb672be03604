/*
 * Converts latitude and longitude in degrees to and from Irish Grid eastings and northings. It
 * uses a transverse Mercator on the ellipsoid given by a, b and e2, with origin 53°30′N 8°W, false
 * origin (200000, 250000) and scale F0. The forward method evaluates the meridian arc from the
 * origin latitude plus a power series in the longitude offset. The inverse first finds, in
 * ComputePhi, the latitude whose scaled arc matches the northing offset, then corrects it and
 * derives longitude with series in the easting offset. No datum shift is applied; the angles go
 * straight into the ellipsoid formulas.
 */
using System;

namespace OMN2.Grids.GPs
{
    public class TransformIrish : TransformMath
    {
        const double a = 6377340.189;
        const double e2 = 0.00667054015;
        const double b = 6356034.447;
        const double N0 = 250000.0;
        const double E0 = 200000.0;
        const double F0 = 1.000035;
        const double PRECISION = 0.0001;
        const int MAXITERATIONS = 100;

        /// <summary>
        /// Y is the northing: scaled arc plus N0 plus even powers of the longitude offset. X is the
        /// easting: E0 plus odd powers. On the central meridian deltaLambda is 0, so X = 200000,
        /// and at the origin the arc is 0, giving (200000, 250000).
        /// </summary>
        internal static void Wsg84ToIrishGrid( out double X, out double Y, double phi, double lambda )
        {
            phi = GridUtils.DegreeToRad(phi);
            lambda = GridUtils.DegreeToRad(lambda);
            double lambda0;
            double phi0;
            double deltaLambda;
            double m;
            double nu;
            double rau;
            double K;
            double e;
            double f;
            double g;
            double h;
            double i;
            double j;
            double tan = TransformMath.tan( phi );
            // Holds cos φ despite its name; the series terms use powers of the cosine.
            double sec = TransformMath.cos(phi);
            double sin = TransformMath.sin(phi);
            double psi;
            lambda0 = GetLambda0();
            phi0 = GetPhi0();
            deltaLambda = lambda - lambda0;
            m = ComputeMericionalArc(phi0, phi) * F0;
            // nu and rau here lack F0, which is applied once to the whole series in the last two
            // lines; psi is nu/rau - 1, which is unaffected.
            nu = ComputeNu(phi);
            rau = ComputeRau(phi);

            psi = nu / rau - 1;
            K = m + N0;
            e = nu / 2 * sin * sec;
            f = nu / 24 * sin * pow3(sec) * (5 - pow2(tan) + 9 * psi);
            g = nu / 720 * sin * pow5(sec) * (61 - 58 * pow2(tan) + pow4(tan));
            h = nu * sec;
            i = nu / 6 * pow3(sec) * (nu / rau - pow2(tan));
            j = nu / 120 * pow5(sec) * (5 - 18 * pow2(tan) + pow4(tan) + 14 * psi - 58 * psi * pow2(tan));
            Y = K + F0 * (pow2(deltaLambda) * e + pow4(deltaLambda) * f + pow6(deltaLambda) * g);
            X = E0 + F0 * (deltaLambda * h + pow3(deltaLambda) * i + pow5(deltaLambda) * j);
        }
        /// <summary>
        /// Returns the fixed numerator over (1 - e2·sin²φ)^1.5; its ratio with ComputeNu gives the
        /// psi term of both series.
        /// </summary>
        private static double ComputeRau(double phi)
        {
            return 6334799.885219067 / pow(1 - e2 * pow2(sin(phi)), 1.5);
        }

        private static double ComputeNu(double phi)
        {
            return a / sqrt(1 - e2 * pow2(sin(phi)));
        }

        /// <summary>
        /// Meridian arc between Phi0 and phi as b times a series in the fixed ratio n; the callers
        /// scale it by F0. It is 0 when phi = Phi0 and changes sign when the two latitudes are
        /// swapped, so points south of the origin get a negative arc.
        /// </summary>
        internal static double ComputeMericionalArc( double Phi0, double phi )
        {
            double n = 0.001673220384152102;
            double part1 = ( 1 + n + 5 * pow2( n ) / 4 + 5 * pow3( n ) / 4 ) * ( phi - Phi0 );
            double part2 = ( 3 * n + 3 * pow2( n ) + 21 * pow3( n ) / 8 ) * sin( phi - Phi0 ) * cos( phi + Phi0 );
            double part3 = ( 15 * sq( n ) / 8 + 15 * pow3( n ) / 8 ) * sin( 2 * ( phi - Phi0 ) ) * cos( 2 * ( phi + Phi0 ) );
            double part4 = 35 * pow3( n ) / 24 * sin( 3 * ( phi - Phi0 ) ) * cos( 3 * ( phi + Phi0 ) );

            return b * ( part1 - part2 + part3 - part4 );
        }

        internal static double GetLambda0()
        {
            return GridUtils.DegreeToRad(-8);
        }

        internal static double GetPhi0()
        {
            return GridUtils.DegreeToRad(53, 30);
        }

        /// <summary>
        /// Undoes the false origin and finds the latitude M0 whose arc matches the northing offset.
        /// Series in the easting offset eps then follow: even powers correct latitude and odd
        /// powers give longitude from the central meridian. M2 and M3 are rau and nu with F0
        /// included. With easting 200000 every eps term vanishes, so the result is M0 on meridian
        /// -8°.
        /// </summary>
        internal static void IrishGridToWsg84( out double phi, out double lambda, double easting, double northing )
        {
            const double eastFE = E0;
            const double nordFE = N0;
            double nordShifted = northing - nordFE;
            double eps = easting - eastFE;
            double M0, M2, M3;
            double ey, ef, eh, ei, sec, secOverNu;
            double n, psi1, psi2, psi3;

            ey = nordShifted;

            M0 = ComputePhi(ey);
            M2 = F0 * ComputeRau( M0 );
            M3 = F0 * ComputeNu( M0 );
            n = M3 / M2 - 1;

            psi1 = tan( M0 ) / ( 2 * M2 * M3 );

            psi2 = tan( M0 ) / ( 24 * M2 * pow3( M3 ) )
                * ( 5 + 3 * pow2( tan( M0 ) ) + n - 9 * n * pow2( tan( M0 ) ) );

            psi3 = tan( M0 ) / ( 720 * M2 * pow5( M3 ) )
                * ( 61 + 90 * pow2( tan( M0 ) ) + 45 * pow4( tan( M0 ) ) );

            phi = ( M0 - pow2( eps ) * psi1 + pow4( eps ) * psi2 - pow6( eps ) * psi3 );

            sec = 1 / cos( M0 );
            secOverNu = sec / M3;
            ef = sec / ( 6 * pow3( M3 ) ) * ( M3 / M2 + 2 * pow2( tan( M0 ) ) );
            eh = sec / ( 120 * pow5( M3 ) ) * ( 5 + 28 * pow2( tan( M0 ) ) + 24 * pow4( tan( M0 ) ) );
            ei = sec / ( 5040 * pow7( M3 ) ) * ( 61 + 662 * pow2( tan( M0 ) ) + 1320 * pow4( tan( M0 ) ) + 720 * pow6( tan( M0 ) ) );

            lambda = GetLambda0() + eps * secOverNu - pow3( eps ) * ef + pow5( eps ) * eh - pow7( eps ) * ei;

            phi = GridUtils.RadToDegre(phi);
            lambda = GridUtils.RadToDegre(lambda);

        }

        /// <summary>
        /// Starts from a linear guess above the origin latitude and adds the scaled arc residual
        /// each pass. It stops once a step is no larger than PRECISION, in radians. Because count
        /// only advances while steps stay larger, it otherwise stops after at most 102 passes,
        /// returning the last estimate either way.
        /// </summary>
        private static double ComputePhi(double x)
        {
            double M0 = GetPhi0();
            double newx;                        
            double phiplus;

            phiplus = x / 6377563.395906615 + M0;
            int count = 0;
            do
            {
                newx = F0 * ComputeMericionalArc(M0, phiplus);
                var oldPhiP = phiplus;
                phiplus = ( x - newx ) / 6377563.395906615 + phiplus;

                if (!(Math.Abs(phiplus - oldPhiP) > PRECISION) || count++ > MAXITERATIONS)
                    break;
            } while(true);

            return phiplus;
        }
    }
}
