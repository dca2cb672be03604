/*
 * The slots of the statistics bar; Max is their number, the length of the settings' StatsItems.
 */
namespace OMN2.Models
{
    public enum StatsItem
    {
        Direction,
        Speed,
        Distance,
        Altitude,
        GridLocation,
        Time,
        Max
    }
}
