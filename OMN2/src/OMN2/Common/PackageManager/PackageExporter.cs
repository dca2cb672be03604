/*
 * Hemisphere enums for latitude and longitude, each with a None value.
 */
namespace OMN2.Common.PackageManager
{
    public enum LatitudLocation
    {
        North,
        South,
        None
    }

    public enum LongitudLocation
    {
        East,
        West,
        None
    }
}
