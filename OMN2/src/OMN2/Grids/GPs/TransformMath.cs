/*
 * Wraps System.Math under the short names used in the projection formulas and adds integer powers
 * built by squaring and multiplying. The transform classes derive from it so their formulas can
 * call sin, pow3 or ln unqualified. All members are static and hold no state, and angles are in
 * radians.
 */
using System;

namespace OMN2.Grids.GPs
{
    public class TransformMath
    {
        public static double ln( double x )
        {
            return System.Math.Log( x );
        }

        public static double sin( double x )
        {
            return System.Math.Sin( x );
        }

        public static double cos( double x )
        {
            return System.Math.Cos( x );
        }

        public static double tan( double x )
        {
            return System.Math.Tan( x );
        }

        public static double arctan( double x )
        {
            return System.Math.Atan( x );
        }

        public static double arcsin( double x )
        {
            return System.Math.Asin( x );
        }

        /// <summary>
        /// Returns 1/tan(x); at x = 0 this is positive infinity in double arithmetic, not an
        /// exception.
        /// </summary>
        public static double cot( double x )
        {
            return 1 / System.Math.Tan( x );
        }

        public static double cosh( double x )
        {
            return System.Math.Cosh( x );
        }

        public static double sinh( double x )
        {
            return System.Math.Sinh( x );
        }

        public static double pow( double x, double exp )
        {
            return System.Math.Pow(x, exp);
        }

        public static double sqrt( double x )
        {
            return System.Math.Sqrt(x);
        }

        public static double sq( double x )
        {
            return x*x;
        }

        public static double pow2( double x )
        {
            return sq( x );
        }

        public static double pow3( double x )
        {
            return sq( x ) * x;
        }

        /// <summary>
        /// pow4, pow6 and pow8 square a lower power, so pow8 takes three multiplications; the fixed
        /// small exponents in the formulas avoid Math.Pow this way.
        /// </summary>
        public static double pow4( double x )
        {
            return sq( sq( x ) );
        }

        public static double pow5( double x )
        {
            return pow4( x ) * x;
        }

        public static double pow6( double x )
        {
            return sq( pow3( x ) );
        }

        public static double pow7( double x )
        {
            return pow6( x ) * x;
        }

        public static double pow8( double x )
        {
            return sq( pow4( x ) );
        }

        /// <summary>
        /// Same double value as System.Math.PI, under the name the formulas use.
        /// </summary>
        public const double pi = 3.141592653589793;

        public static double abs( double x )
        {
            return System.Math.Abs( x );
        }
    }
}
