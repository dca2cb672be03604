/*
 * Hands out integer ids from one static counter and replaces a zero id with a fresh one.
 */
namespace OMN2.Map
{
    public static class GPXManagerUniqueID
    {
        private static int _id = 1;

        public static int NextId
        {
            get
            {
                // Increment comes first, so the first id is 2.
                _id++;

                return _id;
            }
        }

        public static int CheckId(int aId)
        {
            if (aId == 0)
            {
                aId = NextId;
            }

            return aId;
        }
    }
}
