/*
 * The Data Explorer columns that a new or older settings file shows at first, as indexes into
 * the settings' column arrays.
 */
namespace OMN2.Models
{
    public enum Columns
    {
        Seq,
        Location,
        GridLocation,
        Altitude,
        Date,
        Time,
        Comment,
        Icon,
        Speed,
        Direction
    }
}
