/*
 * Modal status contract; Refresh takes the same title, message and OK flag as Show.
 */
namespace OMN2.CoreWindows
{
	public interface IModalStatus
	{
		void Show(string aTitle, string aMessage, bool aEnableOk);

		void Close();

		void Refresh(string aTitle, string aMessage, bool aEnableOk);
	}
}
