/*
 * Tile formats numbered 1 to 6; the default value 0 names no member.
 */
namespace OMN2.Map
{
	public enum TileFormat
	{
		TileStdImg = 1,
		TileZipedStdImg = 2,
		TileZiped8BitBmp = 3,
		TileZipedShortHeight = 4,
		TileZipedOverlayData = 5,
		TileGazData = 6
	}
}
