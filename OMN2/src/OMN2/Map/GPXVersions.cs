/*
 * GPX versions; Version1_1 is value 0, so it is the default.
 */
namespace OMN2.Map
{
	public enum GPXVersions
	{
		Version1_1,
		Version1_0
	}
}
