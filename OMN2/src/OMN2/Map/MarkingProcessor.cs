/*
 * The file extension of the GPX files the program writes and lists.
 */
namespace OMN2.Map
{
    public static class MarkingProcessor
    {
        public const string GpxExtension = ".gpx";
    }
}
