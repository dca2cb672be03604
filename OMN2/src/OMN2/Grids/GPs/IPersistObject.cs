/*
 * Generic Save contract; T must be a reference type.
 */
namespace OMN2.Grids.GPs
{
	public interface IPersistObject<T> where T : class
	{
		T Save();
	}
}
