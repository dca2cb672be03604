/*
 * Normalizes place-name text so that names can be matched regardless of case, listed accents,
 * spaces and punctuation. GetCleanString first rewrites the multi-character sequences in
 * specialDictionary to plain letters, then maps single accented characters through dictionary,
 * then keeps only letters and digits. Compare, AreEqual and StartsWith clean and uppercase both
 * arguments before comparing them. The static constructor fills both tables once, and they are
 * only read after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OMN2.Helpers
{
    public static class CharHelper
    {
        /// <summary>
        /// Maps a single accented character to its plain lowercase letter; characters without an
        /// entry pass through ReplaceFromDictionay unchanged. Dictionary.Add throws on a duplicate
        /// key, so each character can be listed only once.
        /// </summary>
        private static Dictionary<char, char> dictionary;
        /// <summary>
        /// Maps a multi-character sequence to one plain lowercase letter. CleanSpecialCharacters
        /// only looks up two-character windows, plus a one-character window at the last position of
        /// the input.
        /// </summary>
        private static Dictionary<string, string> specialDictionary;

        static CharHelper()
        {
            dictionary = new Dictionary<char, char>();
            dictionary.Add('à', 'a');
            dictionary.Add('è', 'e');
            dictionary.Add('ì', 'i');
            dictionary.Add('ò', 'o');
            dictionary.Add('ù', 'u');
            dictionary.Add('ã', 'a');
            dictionary.Add('ñ', 'n');
            dictionary.Add('Ñ', 'n');
            dictionary.Add('À', 'a');
            dictionary.Add('Â', 'a');
            dictionary.Add('Ä', 'a');
            dictionary.Add('È', 'e');
            dictionary.Add('É', 'e');
            dictionary.Add('Ê', 'e');
            dictionary.Add('Ë', 'e');
            dictionary.Add('Î', 'i');
            dictionary.Add('Ï', 'i');
            dictionary.Add('Ô', 'o');
            dictionary.Add('Ù', 'u');
            dictionary.Add('Û', 'u');
            dictionary.Add('Ü', 'u');
            dictionary.Add('Ÿ', 'y');
            dictionary.Add('â', 'a');
            dictionary.Add('ä', 'a');
            dictionary.Add('é', 'e');
            dictionary.Add('ê', 'e');
            dictionary.Add('î', 'i');
            dictionary.Add('ï', 'i');
            dictionary.Add('ô', 'o');
            dictionary.Add('û', 'u');
            dictionary.Add('ü', 'u');
            dictionary.Add('ÿ', 'y');
            dictionary.Add('Ç', 'c');
            dictionary.Add('ç', 'c');
            dictionary.Add('ś', 's');

            specialDictionary = new Dictionary<string, string>();
            specialDictionary.Add("Ã\u00A0", "a");
            specialDictionary.Add("Ã€", "a");
            specialDictionary.Add("Ã¡", "a");
            specialDictionary.Add("Ã", "a");
            specialDictionary.Add("Ã¢", "a");
            specialDictionary.Add("Ã‚", "a");
            specialDictionary.Add("ÇŽ", "a");
            specialDictionary.Add("Ç\u008D", "a");
            specialDictionary.Add("Ã¤", "a");
            specialDictionary.Add("Ã„", "a");
            specialDictionary.Add("Ã£", "a");
            specialDictionary.Add("Ãƒ", "a");
            specialDictionary.Add("Ã¨", "e");
            specialDictionary.Add("Ãˆ", "e");
            specialDictionary.Add("Ã©", "e");
            specialDictionary.Add("Ã‰", "e");
            specialDictionary.Add("Ãª", "e");
            specialDictionary.Add("ÃŠ", "e");
            specialDictionary.Add("Ä›", "e");
            specialDictionary.Add("Äš", "e");
            specialDictionary.Add("Ã«", "e");
            specialDictionary.Add("Ã‹", "e");
            specialDictionary.Add("Ã¬", "i");
            specialDictionary.Add("ÃŒ", "i");
            specialDictionary.Add("Ã\u00AD", "i");
            specialDictionary.Add("Ã®", "i");
            specialDictionary.Add("ÃŽ", "i");
            specialDictionary.Add("Ã¯", "i");
            specialDictionary.Add("Ç¹", "n");
            specialDictionary.Add("Ç¸", "n");
            specialDictionary.Add("Å„", "n");
            specialDictionary.Add("Åƒ", "n");
            specialDictionary.Add("Åˆ", "n");
            specialDictionary.Add("Å‡", "n");
            specialDictionary.Add("Ã±", "n");
            specialDictionary.Add("Ã‘", "n");
            specialDictionary.Add("Ã³", "o");
            specialDictionary.Add("Ã“", "o");
            specialDictionary.Add("Ã²", "o");
            specialDictionary.Add("Ã’", "o");
            specialDictionary.Add("Ã´", "o");
            specialDictionary.Add("Ã”", "o");
            specialDictionary.Add("ÅŽ", "o");
            specialDictionary.Add("Ã¹", "u");
            specialDictionary.Add("Ã™", "u");
            specialDictionary.Add("Ãº", "u");
            specialDictionary.Add("Ãš", "u");
            specialDictionary.Add("Ã»", "u");
            specialDictionary.Add("Ã›", "u");
            specialDictionary.Add("Å-\u00AD\u00AD\u00AD", "u");
            specialDictionary.Add("Å¬", "u");
            specialDictionary.Add("Ã¼", "u");
            specialDictionary.Add("Ãœ", "u");
            specialDictionary.Add("á»³", "y");
            specialDictionary.Add("á»²", "y");
            specialDictionary.Add("Ã½", "y");
            specialDictionary.Add("Ã¿", "y");
            specialDictionary.Add("Å¸", "y");
            specialDictionary.Add("Ã‡", "c");
            specialDictionary.Add("Ã§", "c");
            specialDictionary.Add("Åš", "s");
            specialDictionary.Add("Å›", "s");
            specialDictionary.Add("Å¡", "s");
            specialDictionary.Add("Å\u00A0", "s");
        }

        /// <summary>
        /// Returns negative, zero or positive from the culture-sensitive String.CompareTo on the
        /// cleaned, uppercased strings. For example, Compare("Côte-d'Or", "cote dor") compares
        /// "COTEDOR" with "COTEDOR" and returns 0. A null argument throws inside GetCleanString.
        /// </summary>
        public static int Compare(string a, string b)
        {
            string a1 = CharHelper.GetCleanString(a).ToUpper();
            string b1 = CharHelper.GetCleanString(b).ToUpper();

            return a1.CompareTo(b1);
        }

        /// <summary>
        /// Strings that differ only in case, listed accents, spaces or punctuation count as equal.
        /// </summary>
        public static bool AreEqual(string a, string b)
        {
            return CharHelper.Compare(a, b) == 0;
        }

        /// <summary>
        /// If b cleans to an empty string, such as "-", the result is true for every a.
        /// </summary>
        public static bool StartsWith(string a, string b)
        {
            string a1 = CharHelper.GetCleanString(a).ToUpper();
            string b1 = CharHelper.GetCleanString(b).ToUpper();

            return a1.StartsWith(b1);
        }

        private static char ReplaceFromDictionay(char character)
        {
            char res;
            if (dictionary.TryGetValue(character, out res))
            {
                return res;
            }
            return character;
        }

        /// <summary>
        /// The order of the steps matters. Several sequences in specialDictionary begin with a
        /// character that is itself a key of dictionary, such as 'Ç' or 'Ä'. If the per-character
        /// map ran first, those sequences would no longer be recognised. The letter-or-digit filter
        /// runs last, so "Saint-Émilion" becomes "Saintemilion". A null placename throws when its
        /// Length is read.
        /// </summary>
        public static string GetCleanString(string placename)
        {
            placename = CharHelper.CleanSpecialCharacters(placename);

            return new string(placename.Select(ReplaceFromDictionay)
                    .Where(c => Char.IsLetterOrDigit(c))
                    .ToArray());
        }

        private static string CleanSpecialCharacters(string placename)
        {
            // Window positions are taken from the unchanged input while the replacements build up
            // in returnString, so a replacement never shifts the positions that are still to be
            // examined.
            int length = placename.Length;

            string returnString = placename;

            for (int i = 0; i < length; i++)
            {
                string res;
                string specialChar;
                // A two-character window is used while one fits. At the last index only one
                // character remains, so that single character is looked up instead.
                if (length >= (i + 2))
                {
                    specialChar = placename.Substring(i, 2);
                }
                else
                {
                    specialChar = placename.Substring(i, 1);
                }

                // On a miss res stays null, and the check below skips it.
                specialDictionary.TryGetValue(specialChar, out res);

                if (!string.IsNullOrEmpty(res))
                {
                    // String.Replace rewrites every occurrence at once, so meeting the same
                    // sequence again later only repeats a replacement that has already been made.
                    returnString = returnString.Replace(specialChar, res);
                }
            }

            return returnString;
        }
    }
}
