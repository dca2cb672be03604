/*
 * Three recording states; Stopped is value 0 and the default.
 */
namespace OMN2.ViewModels
{
	public enum TracklogStatus
	{
		Stopped,
		Paused,
		Recording
	}
}
