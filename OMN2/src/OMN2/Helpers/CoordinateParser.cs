/*
 * The latitude and longitude typed in the Go to window: degrees, minutes and seconds, degrees and
 * decimal minutes, or decimal degrees, with N/S and E/W letters or signs, e.g. 51°30'26"N 0°7'39"W,
 * 51 30.44 N 0 7.65 W or 51.5074, -0.1278. The latitude comes first.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using OMN2.Common.PackageManager;

namespace OMN2.Common
{
    /// <summary>
    /// A parsed latitude and longitude. The longitude's parts are sizes and LonLocation gives its
    /// side; a southern latitude has negative parts.
    /// </summary>
    public class Coordinate
    {
        public double LatitudDegrees { get; set; }
        public double LatitudMinutes { get; set; }
        public double LatitudSeconds { get; set; }
        public double LongitudDegrees { get; set; }
        public double LongitudMinutes { get; set; }
        public double LongitudSeconds { get; set; }
        public LongitudLocation LonLocation { get; set; } = LongitudLocation.East;
    }

    public static class CoordinateParser
    {
        static readonly Regex Token = new Regex(@"[-+]?\d+(\.\d+)?|[NSEW]");

        /// <summary>
        /// The numbers of the latitude and of the longitude, and their signs; null when the text is no position.
        /// </summary>
        static Tuple<double[], double[], int, int> Split(string aText)
        {
            var tokens = Token.Matches((aText ?? "").ToUpperInvariant().Replace(',', ' ')).Cast<Match>().Select(m => m.Value).ToList();
            var letterAt = tokens.FindIndex(t => t == "N" || t == "S");
            var numbers = tokens.Where(t => !"NSEW".Contains(t)).Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
            var letters = tokens.Where(t => "NSEW".Contains(t)).ToList();
            if (numbers.Length == 0 || numbers.Length % 2 != 0 || numbers.Length > 6 || letters.Count > 2)
                return null;
            var half = numbers.Length / 2;
            if (letterAt >= 0 && tokens.Take(letterAt).Count(t => !"NSEW".Contains(t)) != half)
                return null;
            var lat = numbers.Take(half).ToArray();
            var lon = numbers.Skip(half).ToArray();
            var latSign = (lat[0] < 0 || letters.Contains("S")) ? -1 : 1;
            var lonSign = (lon[0] < 0 || letters.Contains("W")) ? -1 : 1;
            lat = lat.Select(Math.Abs).ToArray();
            lon = lon.Select(Math.Abs).ToArray();
            if (lat[0] > 90 || lon[0] > 180 || lat.Skip(1).Concat(lon.Skip(1)).Any(v => v >= 60))
                return null;
            return Tuple.Create(lat, lon, latSign, lonSign);
        }

        public static bool IsValid(string aText)
        {
            return Split(aText) != null;
        }

        public static bool UseSeconds(string aText)
        {
            return Split(aText)?.Item1.Length == 3;
        }

        /// <summary>
        /// Degrees and decimal minutes, or decimal degrees.
        /// </summary>
        public static bool UseFraction(string aText)
        {
            var parts = Split(aText);
            return parts != null && parts.Item1.Length < 3;
        }

        public static Coordinate GetCoordinate(string aText)
        {
            var parts = Split(aText);
            if (parts == null)
                return new Coordinate();
            double Part(double[] aValues, int aIndex) => aIndex < aValues.Length ? aValues[aIndex] : 0;
            return new Coordinate
            {
                LatitudDegrees = parts.Item3 * Part(parts.Item1, 0),
                LatitudMinutes = parts.Item3 * Part(parts.Item1, 1),
                LatitudSeconds = parts.Item3 * Part(parts.Item1, 2),
                LongitudDegrees = Part(parts.Item2, 0),
                LongitudMinutes = Part(parts.Item2, 1),
                LongitudSeconds = Part(parts.Item2, 2),
                LonLocation = parts.Item4 < 0 ? LongitudLocation.West : LongitudLocation.East
            };
        }

        public static string GetCoordinateString(Coordinate aCoordinate)
        {
            var south = aCoordinate.LatitudDegrees < 0 || aCoordinate.LatitudMinutes < 0 || aCoordinate.LatitudSeconds < 0;
            return string.Format(CultureInfo.InvariantCulture, "{0}°{1}'{2}\"{3} {4}°{5}'{6}\"{7}",
                Math.Abs(aCoordinate.LatitudDegrees), Math.Abs(aCoordinate.LatitudMinutes), Math.Abs(aCoordinate.LatitudSeconds), south ? "S" : "N",
                Math.Abs(aCoordinate.LongitudDegrees), Math.Abs(aCoordinate.LongitudMinutes), Math.Abs(aCoordinate.LongitudSeconds),
                aCoordinate.LonLocation == LongitudLocation.West ? "W" : "E");
        }
    }
}
