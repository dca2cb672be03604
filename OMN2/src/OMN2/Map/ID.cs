/*
 * Identifies one node of the open GPX files (a file, its waypoints node, a route, a track, a
 * segment or a point). A new ID takes the next number from GPXManagerUniqueID; 0 means none,
 * and the negative of a file's number names that file's waypoints node. IDs compare by number,
 * so two instances made from the same number are equal.
 */
namespace OMN2.Map
{
    public class ID
    {
        public int Id;

        public ID()
        {
            Id = GPXManagerUniqueID.NextId;
        }

        public ID(int aId)
        {
            Id = aId;
        }

        public bool IsZero => Id == 0;

        public bool NotZero => Id != 0;

        public static bool operator ==(ID a, ID b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            return a.Id == b.Id;
        }

        public static bool operator !=(ID a, ID b) => !(a == b);

        public override bool Equals(object obj) => obj is ID other && other.Id == Id;

        public override int GetHashCode() => Id;
    }
}
