// Headless stand-in for Xamarin.Mac's System.nfloat: the native floating-point type of the Apple APIs, here a double.
// Conversions follow Xamarin's: implicit from integers and float, explicit from double, implicit to double.
using System.Globalization;

namespace System
{
    public struct nfloat : IComparable<nfloat>, IEquatable<nfloat>, IFormattable
    {
        readonly double v;

        public nfloat(double value) { v = value; }

        public static readonly nfloat MaxValue = new nfloat(double.MaxValue);
        public static readonly nfloat MinValue = new nfloat(double.MinValue);

        public static implicit operator nfloat(int value) => new nfloat(value);
        public static implicit operator nfloat(long value) => new nfloat(value);
        public static implicit operator nfloat(float value) => new nfloat(value);
        public static implicit operator nfloat(nint value) => new nfloat((long)value);
        public static explicit operator nfloat(double value) => new nfloat(value);
        public static explicit operator nfloat(decimal value) => new nfloat((double)value);
        public static implicit operator double(nfloat value) => value.v;
        public static explicit operator float(nfloat value) => (float)value.v;
        public static explicit operator int(nfloat value) => (int)value.v;
        public static explicit operator long(nfloat value) => (long)value.v;
        public static explicit operator byte(nfloat value) => (byte)value.v;
        public static explicit operator nint(nfloat value) => (nint)(long)value.v;
        public static explicit operator decimal(nfloat value) => (decimal)value.v;

        public static nfloat operator +(nfloat a) => a;
        public static nfloat operator -(nfloat a) => new nfloat(-a.v);
        public static nfloat operator ++(nfloat a) => new nfloat(a.v + 1);
        public static nfloat operator --(nfloat a) => new nfloat(a.v - 1);
        public static nfloat operator +(nfloat a, nfloat b) => new nfloat(a.v + b.v);
        public static nfloat operator -(nfloat a, nfloat b) => new nfloat(a.v - b.v);
        public static nfloat operator *(nfloat a, nfloat b) => new nfloat(a.v * b.v);
        public static nfloat operator /(nfloat a, nfloat b) => new nfloat(a.v / b.v);
        public static nfloat operator %(nfloat a, nfloat b) => new nfloat(a.v % b.v);
        public static bool operator ==(nfloat a, nfloat b) => a.v == b.v;
        public static bool operator !=(nfloat a, nfloat b) => a.v != b.v;
        public static bool operator <(nfloat a, nfloat b) => a.v < b.v;
        public static bool operator >(nfloat a, nfloat b) => a.v > b.v;
        public static bool operator <=(nfloat a, nfloat b) => a.v <= b.v;
        public static bool operator >=(nfloat a, nfloat b) => a.v >= b.v;

        public int CompareTo(nfloat other) => v.CompareTo(other.v);
        public bool Equals(nfloat other) => v.Equals(other.v);
        public override bool Equals(object obj) => obj is nfloat f && Equals(f);
        public override int GetHashCode() => v.GetHashCode();
        public override string ToString() => v.ToString(CultureInfo.CurrentCulture);
        public string ToString(string format, IFormatProvider provider) => v.ToString(format, provider);
    }
}
