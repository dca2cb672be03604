/*
 * Dialog service: async message, checkbox, yes/no and input prompts; ShowQuestionCancel returns a
 * nullable bool; file dialogs are synchronous, returning the name via out.
 */
using System;
using System.Threading.Tasks;
using OMN2.Map;
namespace OMN2.Utils
{
	public interface IMessageBoxService
	{
		Task Show(String message, string title);

		Task<Boolean> ShowCheckbox(String message, string title);

		Task<Boolean> ShowQuestion(String message, string title);

		Task<Boolean?> ShowQuestionCancel(String message, string title);

		Task<String> ShowInput(string text, string caption, string initialText);

		bool SaveFileDialog(out string aFileName, GPX aGpx);

		bool OpenFileDialog(out string aFileName);
	}
}
