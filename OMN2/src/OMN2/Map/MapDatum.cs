/*
 * Map datums numbered 1 to 11; the default value 0 names no member.
 */
namespace OMN2.Map
{
	public enum MapDatum
	{
		NatGridUK = 1,
		OSGB = 2,
		OSGBLatLon = 3,
		WGS84 = 4,
		OSI = 5,
		OSGB2 = 6,
		OSILatLon = 7,
		Lambert93 = 8,
		UTM = 9,
		NatGridIreland = 10,
		SpherMerc = 11
	}
}
