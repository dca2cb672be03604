/*
 * Height units: metres and feet, each with a plain and an L variant.
 */
namespace OMN2.Grids.GPs
{
	public enum GPHeightUnit
	{
		Metres,
		MetresL,
		Feet,
		FeetL
	}
}
