/*
 * Map availability states; Downloadable is value 0 and the default.
 */
namespace OMN2.Models.MyMaps
{
	public enum MapStatus
	{
		Downloadable,
		Installed,
		Partial,
		UnKnown
	}
}
