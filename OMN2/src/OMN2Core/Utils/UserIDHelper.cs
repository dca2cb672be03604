using System;
using System.Linq;
using System.Text;

namespace OMN2Core.Utils
{
    public static class UserIDHelper
    {
        public static string GetLongUserId(long aShortUserId)
        {
            StringBuilder longId = new StringBuilder();
            uint num = (uint)aShortUserId;
            foreach (char c in String.Format("{0:00000000000}", aShortUserId).Reverse())
            {
                uint t = (num % 10);
                longId.Append(t.ToString()[0]);
                longId.Append(c);
                num = num * Convert.ToUInt32(aShortUserId);
            }

            return longId.ToString();
        }

        private static long GetShortUserId(string aLongUserId)
        {
            StringBuilder shortUserId = new StringBuilder();
            for (int i = aLongUserId.Length - 1; i >= 0; i -= 2)
            {
                char c = aLongUserId[i];
                shortUserId.Append(c);
            }
            return Convert.ToInt64(shortUserId.ToString(), System.Globalization.CultureInfo.InvariantCulture);
        } 
    }
}
