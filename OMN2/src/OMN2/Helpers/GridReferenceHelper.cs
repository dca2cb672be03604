/*
 * Translates between a precision given as an even digit count from 2 to 12, its text label, and
 * the number of metres the label stands for. Each extra two digits divides the distance by ten.
 * The three switches share the same six labels, so GetPrecisionString and GetPrecisionValue
 * round-trip for those counts. Any unrecognised input falls back to the "10 Metres" case.
 */
namespace OMN2.Helpers
{
    public static class GridReferenceHelper
    {
        /// <summary>
        /// Any count other than the six even values, including odd numbers, 0 and negatives, yields
        /// "10 Metres".
        /// </summary>
        public static string GetPrecisionString(int precision)
        {
            string res;

            switch (precision)
            {
                case (2):
                    res = "100 Kilometres";
                    break;
                case (4):
                    res = "10 Kilometres";
                    break;
                case (6):
                    res = "1 Kilometre";
                    break;
                case (8):
                    res = "100 Metres";
                    break;
                case (10):
                    res = "10 Metres";
                    break;
                case (12):
                    res = "1 Metre";
                    break;
                default:
                    res = "10 Metres";
                    break;
            }

            return res;


        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "10 metres" or a null string falls to the
        /// default of 10.
        /// </summary>
        public static int GetPrecisionValue(string precision)
        {
            int res;

            switch (precision)
            {
                case ("100 Kilometres"):
                    res = 2;
                    break;
                case ("10 Kilometres"):
                    res = 4;
                    break;
                case ("1 Kilometre"):
                    res = 6;
                    break;
                case ("100 Metres"):
                    res = 8;
                    break;
                case ("10 Metres"):
                    res = 10;
                    break;
                case ("1 Metre"):
                    res = 12;
                    break;
                default:
                    res = 10;
                    break;
            }
            return res;
        }



        /// <summary>
        /// Gives the metres represented by one unit at the chosen precision; for example, "1
        /// Kilometre" gives 1000. Unknown labels give 10, the same as "10 Metres".
        /// </summary>
        public static long GetPrecisionMultiplier(string precision)
        {
            long res;

            switch (precision)
            {
                case ("100 Kilometres"):
                    res = 100000;
                    break;
                case ("10 Kilometres"):
                    res = 10000;
                    break;
                case ("1 Kilometre"):
                    res = 1000;
                    break;
                case ("100 Metres"):
                    res = 100;
                    break;
                case ("10 Metres"):
                    res = 10;
                    break;
                case ("1 Metre"):
                    res = 1;
                    break;
                default:
                    res = 10;
                    break;
            }
            return res;
        }


    }
}
