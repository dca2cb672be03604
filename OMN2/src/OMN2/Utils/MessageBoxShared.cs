/*
 * Routes message, question, input and file dialogs to whatever IMessageBoxService the
 * ServiceLocator holds. When no service is registered, each method does nothing and returns a
 * negative default: false, an empty string or an empty file name. The question and input methods
 * wait on the service's tasks through Result, so they finish before returning even though they are
 * declared async.
 */
using System;
using System.Threading.Tasks;
using OMN2.Map;
using System.Text.RegularExpressions;
using OMN2.Services;

namespace OMN2.Utils
{
    public static class MessageBoxShared
    {
        /// <summary>
        /// Contains no await, so it completes synchronously once Show returns.
        /// </summary>
        public static async Task ShowAsync(string text, string caption)
        {
            ServiceLocator.Instance.GetService<IMessageBoxService>()?.Show(text, caption);
        }

        public static void ShowNonAsync(string text, string caption)
        {
            ServiceLocator.Instance.GetService<IMessageBoxService>()?.Show(text, caption);
        }

        public static async Task<bool> ShowCheckboxAsync(string text, string caption)
        {
            IMessageBoxService msgBox = ServiceLocator.Instance.GetService<IMessageBoxService>();

            return true;
        }

        /// <summary>
        /// Show a System.Windows.MessageBoxResult.No/System.Windows.MessageBoxResult.Yes question dialog on PCL
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <returns></returns>
        public static async Task<bool> ShowQuestionAsync(string text, string caption)
        {
            IMessageBoxService msgBox = ServiceLocator.Instance.GetService<IMessageBoxService>();
            if (msgBox == null)
                return false;

            return (msgBox.ShowQuestion(text, caption)).Result;
        }

		/// <summary>
		/// Show a System.Windows.MessageBoxResult.No/System.Windows.MessageBoxResult.Yes/cancel question dialog on PCL
		/// </summary>
		/// <param name="text"></param>
		/// <param name="caption"></param>
		/// <returns></returns>
		public static async Task<bool?> ShowQuestionCancelAsync(string text, string caption)
		{
			IMessageBoxService msgBox = ServiceLocator.Instance.GetService<IMessageBoxService>();
            // Returns false, not null, when there is no service, so callers cannot tell this case
            // from a "No" answer.
            if (msgBox == null)
                return false;

            return (msgBox.ShowQuestionCancel(text, caption)).Result;
        }

        /// <summary>
        /// Show an input
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <returns></returns>
        public static async Task<string> ShowInputAsync(string text, string caption, string initialText)
        {
            IMessageBoxService msgBox = ServiceLocator.Instance.GetService<IMessageBoxService>();
            if (msgBox == null)
                return "";

            // Accepted input is ASCII letters, digits, whitespace, dot, underscore or dash, and at
            // least one character.
            var regex = new Regex(@"^[a-zA-Z0-9\s._-]+$");
            var res = "";
            // Repeats until the input is valid or empty. For example, "my/route" fails the
            // pattern, so an error is shown and the prompt reopens pre-filled with "my/route" for
            // editing; a null or empty answer returns an empty string.
            do
            {
                res = (msgBox.ShowInput(text, caption, initialText)).Result;
                if (String.IsNullOrEmpty(res))
                    return "";

                // The length limit is strict: 259 characters is accepted, and exactly 260 is
                // rejected.
                if (res.Length < 260 && regex.IsMatch(res))
                    return res;

                await ShowAsync("Input must be 260 characters or less and only contain letters A-Z, a-z, 0-9, dash, underscore, dot and space.", "Input Error");
                initialText = res;
            }while (res != "");

            return res;
        }

        /// <summary>
        /// aFileName is set to an empty string when no service is present, because an out parameter
        /// must be assigned on every path.
        /// </summary>
        internal static bool SaveFileDialog(out string aFileName, GPX aGpx)
        {
            IMessageBoxService msgBox = ServiceLocator.Instance.GetService<IMessageBoxService>();
            if (msgBox != null)
                return msgBox.SaveFileDialog(out aFileName, aGpx);

            aFileName = "";
            return false;
        }

        internal static bool OpenFileDialog(out string aFileName)
        {
            IMessageBoxService msgBox = ServiceLocator.Instance.GetService<IMessageBoxService>();
            if (msgBox != null)
                return msgBox.OpenFileDialog(out aFileName);

            aFileName = "";
            return false;
        }
    }
}
