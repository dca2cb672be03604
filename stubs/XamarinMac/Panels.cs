// Headless stand-in for Xamarin.Mac's AppKit modal panels, alerts and printing.
//
// Answers: NSAlert, NSOpenPanel, NSSavePanel and NSPageLayout take their answer from ModalAnswers.Queue, in the
// order they come up; each question and its answer is written to the console. With the queue empty they answer
// Cancel. An answer is a string:
//   NSAlert        the title of the button to press (a title it lacks presses the first, default, button; with no
//                  answer: the button titled "Cancel", else the last one); a second line, if any, goes into the
//                  accessory view first (a text field's text, or "On"/"Off" for a check box).
//   NSOpenPanel    the chosen paths, one a line;  NSSavePanel  the path to save to.
//   NSPageLayout   "OK", or "Portrait" / "Landscape" to choose that orientation; anything else cancels.
// Fill it before the question comes up, e.g. ModalAnswers.Enqueue("OK", "route.gpx").
//
// Printing: the printer stands for a folder. NSPrintOperation.RunOperation writes the images of the printed view's
// image views, top to bottom, as PNG files page-1.png, page-2.png, ... into the folder named by the environment
// variable OMN2_PRINT_DIR (created if missing; by default "omn2-print" in the temporary folder), after any pages
// already there.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public static class ModalAnswers
    {
        public static readonly ConcurrentQueue<string> Queue = new ConcurrentQueue<string>();

        public static void Enqueue(params string[] answers)
        {
            foreach (var answer in answers)
                Queue.Enqueue(answer);
        }

        internal static string Next(string question)
        {
            Queue.TryDequeue(out string answer);
            Console.WriteLine($"{question} -> {answer ?? "(no answer: Cancel)"}");
            return answer;
        }
    }

    public class NSAlert : NSObject
    {
        readonly List<NSButton> buttons = new List<NSButton>();

        public string MessageText { get; set; } = "";
        public string InformativeText { get; set; } = "";
        public NSView AccessoryView { get; set; }

        public NSButton AddButton(string title)
        {
            var button = new NSButton { Title = title };
            buttons.Add(button);
            return button;
        }

        // The pressed button's return code: 1000 for the first, 1001 for the second, ...
        public nint RunModal()
        {
            if (buttons.Count == 0)
                AddButton("OK");
            var answer = ModalAnswers.Next($"Alert \"{MessageText}\" {InformativeText} [{string.Join(", ", buttons.Select(b => b.Title))}]")?.Split('\n');
            if (answer?.Length > 1 && AccessoryView is NSButton check)
                check.State = answer[1] == "On" ? NSCellStateValue.On : NSCellStateValue.Off;
            else if (answer?.Length > 1 && AccessoryView is NSTextField field)
                field.StringValue = answer[1];
            var index = answer == null ? buttons.FindIndex(b => b.Title == "Cancel") : buttons.FindIndex(b => b.Title == answer[0]);
            return 1000 + (index >= 0 ? index : answer == null ? buttons.Count - 1 : 0);
        }
    }

    public class NSSavePanel : NSWindow
    {
        public static NSSavePanel SavePanel => new NSSavePanel();

        public string NameFieldStringValue { get; set; } = "";
        public string RequiredFileType { get; set; }
        public NSUrl Url { get; protected set; }

        // 1 (OK) with the answer's path, 0 (Cancel) without one.
        public nint RunModal()
        {
            var answer = ModalAnswers.Next($"{GetType().Name} \"{Title}\" {NameFieldStringValue}");
            return string.IsNullOrEmpty(answer) ? 0 : Choose(answer.Split('\n'));
        }

        public nint RunModal(string directory, string selectedFile) => RunModal();

        internal virtual nint Choose(string[] paths)
        {
            var path = paths[0];
            if (!string.IsNullOrEmpty(RequiredFileType) && !path.EndsWith("." + RequiredFileType, StringComparison.OrdinalIgnoreCase))
                path += "." + RequiredFileType;
            Url = NSUrl.FromFilename(path);
            return 1;
        }
    }

    public class NSOpenPanel : NSSavePanel
    {
        public static NSOpenPanel OpenPanel => new NSOpenPanel();

        public bool CanChooseFiles { get; set; } = true;
        public bool CanChooseDirectories { get; set; }
        public bool AllowsMultipleSelection { get; set; }
        public NSUrl[] Urls { get; private set; } = new NSUrl[0];
        public string[] Filenames => Urls.Select(u => u.Path).ToArray();

        internal override nint Choose(string[] paths)
        {
            Urls = (AllowsMultipleSelection ? paths : paths.Take(1)).Select(NSUrl.FromFilename).ToArray();
            Url = Urls[0];
            return 1;
        }
    }

    public enum NSPrintingOrientation : ulong { Portrait = 0, Landscape = 1 }

    public class NSPrinter : NSObject
    {
        const string folder = "PNG files (OMN2_PRINT_DIR)";

        NSPrinter(string name) { Name = name; }

        public static string[] PrinterNames => new[] { folder };
        public static NSPrinter PrinterWithName(string name) => name == folder ? new NSPrinter(name) : null;

        public string Name { get; }
    }

    // A4 paper in points, printable to 18 points from its edges.
    public class NSPrintInfo : NSObject
    {
        NSPrintingOrientation orientation;

        public static NSPrintInfo SharedPrintInfo { get; set; } = new NSPrintInfo();

        public NSPrinter Printer { get; set; } = NSPrinter.PrinterWithName(NSPrinter.PrinterNames[0]);
        public CGSize PaperSize { get; set; } = new CGSize(595, 842);
        public nfloat LeftMargin { get; set; } = 72;
        public nfloat RightMargin { get; set; } = 72;
        public nfloat TopMargin { get; set; } = 90;
        public nfloat BottomMargin { get; set; } = 90;
        public CGRect ImageablePageBounds => new CGRect(18, 18, PaperSize.Width - 36, PaperSize.Height - 36);

        // Turning the paper swaps its width and height.
        public NSPrintingOrientation Orientation
        {
            get => orientation;
            set
            {
                if (value != orientation)
                    PaperSize = new CGSize(PaperSize.Height, PaperSize.Width);
                orientation = value;
            }
        }
    }

    public class NSPageLayout : NSObject
    {
        public static NSPageLayout PageLayout => new NSPageLayout();

        public NSPrintInfo PrintInfo { get; private set; }

        public nint RunModalWithPrintInfo(NSPrintInfo printInfo)
        {
            PrintInfo = printInfo;
            var answer = ModalAnswers.Next($"Page setup ({printInfo.Orientation}) [OK, Portrait, Landscape, Cancel]");
            if (answer == "Portrait" || answer == "Landscape")
                printInfo.Orientation = (NSPrintingOrientation)Enum.Parse(typeof(NSPrintingOrientation), answer);
            else if (answer != "OK")
                return 0;
            return 1;
        }
    }

    public class NSPrintOperation : NSObject
    {
        readonly NSView view;

        NSPrintOperation(NSView view) { this.view = view; }

        public static NSPrintOperation FromView(NSView view) => new NSPrintOperation(view);

        public bool RunOperation()
        {
            var folder = Environment.GetEnvironmentVariable("OMN2_PRINT_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Path.GetTempPath(), "omn2-print");
            Directory.CreateDirectory(folder);
            int page = 0;
            foreach (var imageView in ImageViews(view).Where(v => v.Image?.Bitmap != null).OrderBy(v => (double)v.Frame.Y))
            {
                string file;
                do
                    file = Path.Combine(folder, $"page-{++page}.png");
                while (File.Exists(file));
                imageView.Image.Bitmap.Save(file, ImageFormat.Png);
                Console.WriteLine("Printed " + file);
            }
            return true;
        }

        static IEnumerable<NSImageView> ImageViews(NSView view) =>
            (view is NSImageView imageView ? new[] { imageView } : Enumerable.Empty<NSImageView>()).Concat(view.Subviews.SelectMany(ImageViews));
    }
}
