/*
 * Search categories; Places is value 0 and the default.
 */
namespace OMN2.ViewModels
{
	public enum FindPlaceFilter
	{
		Places,
		Roads,
		Postcodes,
		Grid
	}
}
