/*
 * Pairs a tile's grid index with its raw bytes and file name.
 */
namespace VeldeLia
{
    public class MapTileInPackage
    {
        public Index Index { get; set; }
        public byte[] Binary { get; set; }
        public string FileName { get; set; }
    }
}
