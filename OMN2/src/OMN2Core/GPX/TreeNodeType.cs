/*
 * Tree node kinds; Nothing is value 0 and the default.
 */
namespace OMN2Core.GPX
{
    public enum TreeNodeType
    {
        Nothing,
        Root,
        Waypoints,
        Route,
        Track,
        TrackSeg
    }
}
