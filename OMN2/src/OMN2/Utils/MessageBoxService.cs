/*
 * The program's message boxes and file dialogs on AppKit: alerts for messages, questions and text
 * input, and the open and save panels for GPX files. Each runs modally where it is called and
 * finishes before it returns, so callers that wait on the task's Result need no other thread.
 */
using System.Threading.Tasks;
using AppKit;
using OMN2.Map;

namespace OMN2.Utils
{
    public class MessageBoxService : IMessageBoxService
    {
        static NSAlert Alert(string message, string title, params string[] buttons)
        {
            var alert = new NSAlert { MessageText = title ?? "", InformativeText = message ?? "" };
            foreach (var button in buttons)
                alert.AddButton(button);
            return alert;
        }

        public Task Show(string message, string title)
        {
            Alert(message, title, "OK").RunModal();
            return Task.CompletedTask;
        }

        public Task<bool> ShowCheckbox(string message, string title)
        {
            var check = new NSButton { Title = "Don't show this again" };
            var alert = Alert(message, title, "OK");
            alert.AccessoryView = check;
            alert.RunModal();
            return Task.FromResult(check.State == NSCellStateValue.On);
        }

        public Task<bool> ShowQuestion(string message, string title)
        {
            return Task.FromResult(Alert(message, title, "Yes", "No").RunModal() == 1000);
        }

        public Task<bool?> ShowQuestionCancel(string message, string title)
        {
            var pressed = (long)Alert(message, title, "Yes", "No", "Cancel").RunModal();
            return Task.FromResult(pressed == 1002 ? (bool?)null : pressed == 1000);
        }

        public Task<string> ShowInput(string text, string caption, string initialText)
        {
            var field = new NSTextField { StringValue = initialText ?? "" };
            var alert = Alert(text, caption, "OK", "Cancel");
            alert.AccessoryView = field;
            return Task.FromResult(alert.RunModal() == 1000 ? field.StringValue : "");
        }

        public bool SaveFileDialog(out string aFileName, GPX aGpx)
        {
            var panel = NSSavePanel.SavePanel;
            panel.NameFieldStringValue = aGpx?.name ?? "";
            panel.RequiredFileType = "gpx";
            aFileName = panel.RunModal() == 1 ? panel.Url.Path : "";
            return aFileName != "";
        }

        public bool OpenFileDialog(out string aFileName)
        {
            var panel = NSOpenPanel.OpenPanel;
            panel.AllowsMultipleSelection = false;
            aFileName = ((NSSavePanel)panel).RunModal() == 1 ? panel.Filenames[0] : "";
            return aFileName != "";
        }
    }
}
