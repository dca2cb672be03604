/*
 * Internal contract with one method that returns a distance as a double.
 */
namespace OMN2Core.GPX.GPX11
{
	internal interface IStatistics
	{
		double CalculateDistance();
	}
}
