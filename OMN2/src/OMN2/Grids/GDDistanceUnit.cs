/*
 * Distance units; every unit except Cm has a plain and an L variant.
 */
namespace OMN2.Grids
{
	public enum GDDistanceUnit
	{
		Metres,
		MetresL,
		Km,
		KmL,
		Feet,
		FeetL,
		Miles,
		MilesL,
		Cm
	}
}
