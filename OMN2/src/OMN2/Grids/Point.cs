/*
 * A whole-number position with lower-case x and y: package-array indexes, web-Mercator pixels and
 * the local plane that GD measures point-to-line distances on.
 */
namespace OMN2.Grids
{
    public struct Point
    {
        public int x { get; set; }
        public int y { get; set; }

        public Point(int aX, int aY)
        {
            x = aX;
            y = aY;
        }
    }
}
