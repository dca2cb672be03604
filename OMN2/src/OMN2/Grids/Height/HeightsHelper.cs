/*
 * Reads a square grid of 16-bit heights from raw bytes and interpolates a height bilinearly at
 * fractional offsets inside that grid. The file-path overload reads the whole file into memory and
 * passes the bytes to the byte overload. That overload finds the enclosing cell and weighs four
 * samples fetched by the private sample reader, which takes a neighbour on the same row when a
 * sample is void. A separate helper turns a seven-character name into a longitude and latitude.
 */
using System;
using System.Linq;
using OMN2.Grids.GPs;
using System.IO;

namespace OMN2.Grids.Height
{
    public static class HeightsHelper
    {

        public static double Interpolate(string filename, double latOffset, double longOffset)
        {
            var bytes = File.ReadAllBytes(filename);
            return Interpolate(latOffset, longOffset, bytes);
        }

        /// <summary>
        /// Offsets are expected in 0..1: the grid has 1201 samples per row, so 1200 cells. For
        /// example, latOffset 0.25 gives 300.0, which is index 300 with fraction 0.
        /// </summary>
        public static double Interpolate(double latOffset, double longOffset, byte[] content)
        {
            int intFromNasaData = 1201;

            int noticeEffetEscalier = intFromNasaData - 1;

            // The clamp keeps index + 1 inside the grid. An offset of 1.0 gives floor 1200,
            // clamped to 1199, with fraction 1.0, so the last row or column gets the full weight.
            var indexLat = Math.Min((int)Math.Floor(noticeEffetEscalier * latOffset), noticeEffetEscalier - 1);
            var indexLong = Math.Min((int)Math.Floor(noticeEffetEscalier * longOffset), noticeEffetEscalier - 1);

            var fOffLat = noticeEffetEscalier * latOffset - indexLat;
            var fOffLong = noticeEffetEscalier * longOffset - indexLong;


            var height = (1 - fOffLat) * Interpolate(content, intFromNasaData, indexLat, indexLong) + fOffLat * Interpolate(content, intFromNasaData, indexLat + 1, indexLong);
            var height2 = (1 - fOffLat) * Interpolate(content, intFromNasaData, indexLat, indexLong + 1) + fOffLat * Interpolate(content, intFromNasaData, indexLat + 1, indexLong + 1);

            var s = (1 - fOffLong) * height + fOffLong * height2;

            return (double)s;
        }

        /// <summary>
        /// Each sample takes two bytes, so the byte position is twice the sample position in
        /// row-major order.
        /// </summary>
        private static double Interpolate(byte[] content, int size, int indexLat, int indexLong)
        {
            int index = 2 * ((indexLat * size) + indexLong);
            // The search never leaves the current row: rowStart and rowEnd bound it to the first
            // and last sample of row indexLat.
            if (content[index] == 128)
            {
                // void sample: take the nearest valid one on the same row, first to the left, then to the right
                int rowStart = 2 * (indexLat * size);
                for (int i = index - 2; i >= rowStart; i -= 2)
                {
                    if (content[i] != 128)
                    {
                        return ToLittleIndian(content[i], content[i + 1]);
                    }
                }

                int rowEnd = 2 * ((indexLat + 1) * size - 1);
                for (int i = index + 2; i <= rowEnd; i += 2)
                {
                    if (content[i] != 128)
                    {
                        return ToLittleIndian(content[i], content[i + 1]);
                    }
                }

                // Reached only when every sample in the row is void.
                throw new Exception("Void lines in nasa data!");
            }
            return ToLittleIndian(content[index], content[index + 1]);
        }

        /// <summary>
        /// Makes a signed value with a as the high byte and b as the low byte, assuming
        /// BitConverter works in little-endian order.
        /// </summary>
        private static int ToLittleIndian(byte a, byte b)
        {
            return BitConverter.ToInt16(new byte[] { b, a }, 0);
        }

        /// <summary>
        /// Expects a letter, two digits, a letter, three digits. For example, "s12w034" is
        /// uppercased and returns (-34, -12), longitude first.
        /// </summary>
        private static Tuple<float, float> ParseCoord(string filenam)
        {
            var chars = filenam.ToUpper().ToArray();
            /* if the length of the file name isn't 7 then something is wrong */
            if (chars.Length != 7)
            {
                throw new ArgumentException(string.Format("Invalid filenam : {0}, this is not a valid height file name", filenam));
            }
            int latMultiplier;
            switch (chars[0])
            {
                case 'S':
                    latMultiplier = -1;
                    break;
                case 'N':
                    latMultiplier = +1;
                    break;
                default:
                    throw new ArgumentException(string.Format("Invalid filenam : {0}, this is not a valid height file name", filenam));
            }

            int longMultiplier;
            switch (chars[3])
            {
                case 'E':
                    longMultiplier = +1;
                    break;
                case 'W':
                    longMultiplier = -1;
                    break;
                default:
                    throw new ArgumentException(string.Format("Invalid filenam : {0}, this is not a valid height file name", filenam));
            }

            var valLatStr = chars[1].ToString() + chars[2].ToString();
            var valLongStr = chars[4].ToString() + chars[5].ToString() + chars[6].ToString();

            if (!int.TryParse(valLatStr, out int valLat) || !int.TryParse(valLongStr, out int valLong))
            {
                throw new ArgumentException(string.Format("Invalid filenam : {0}, this is not a valid height file name", filenam));
            }

            return Tuple.Create((float)(longMultiplier * valLong), (float)(latMultiplier * valLat));
        }
    }
}
