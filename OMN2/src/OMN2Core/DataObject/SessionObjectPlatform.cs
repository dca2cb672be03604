/*
 * Platform list; NotSet is value 0, the default when unassigned.
 */
namespace OMN2Core.DataObject
{
	public enum SessionObjectPlatform
	{
		NotSet,
		Windows,
		macOS,
		iOS,
		Android
	}
}
