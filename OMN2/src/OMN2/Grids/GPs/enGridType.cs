/*
 * Grid types numbered 0 to 10 plus none as 99; the numbering differs from GPDatum.
 */
namespace OMN2.Grids.GPs
{
	public enum enGridType
	{
		NatGridUK = 0,
		OSGB = 1,
		OSGBLatLon = 2,
		OSI = 3,
		OSILatLon = 4,
		OSINatGrid = 5,
		WGS84 = 6,
		UTM = 7,
		Lambert93 = 8,
		SpherMerc = 9,
		NatGridIreland = 10,
		none = 99
	}
}
