/*
 * Location states: Off, or on, either centred or not, optionally delayed.
 */
namespace OMN2.ViewModels
{
	public enum GeolocationStatus
	{
		Off,
		OnCentred,
		OnDelayedCentred,
		OnNotCentred,
		OnDelayedNotCentred
	}
}
