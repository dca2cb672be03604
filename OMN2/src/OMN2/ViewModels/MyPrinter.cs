/*
 * Prints a set of bitmaps by stacking them as image views in one tall NSView and running a Cocoa
 * print operation on that view. Each bitmap gets one printable-page height. ToNSImage converts
 * each System.Drawing image to an NSImage through an in-memory PNG.
 */
using System;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;
using System.Drawing;
using System.Drawing.Imaging;

namespace OMN2.ViewModels
{
	public class MyPrinter : IDisposable
	{
		public void Print(PrintingViewModel printVM, string aSelectedPrinter, System.Drawing.Rectangle aRectangle, double aSize, bool aPortrait, bool aMarginsEqual)
		{

            // get the canvas size
		    var pi = NSPrintInfo.SharedPrintInfo;
		    CGSize size = pi.PaperSize;

		    var tPrintableView = new NSView();
		    // The width is the paper width minus the left and right margins. The height is the
		    // printable page height times the bitmap count, so three bitmaps on a 720-point
		    // printable height give 2160 points.
		    tPrintableView.Frame = new CGRect(0, 0, size.Width - pi.LeftMargin - pi.RightMargin,
		        (nfloat)printVM.iBitmaps.Length*(size.Height - pi.TopMargin - pi.BottomMargin));

            for (int i = 0; i < printVM.iBitmaps.Length; i++)
            {
                var tImage = printVM.iBitmaps[i];
                var tNsImage = ToNSImage(printVM.iBitmaps[i]);
                var tImageView = new NSImageView(new CGRect(0, i * (size.Height - pi.TopMargin - pi.BottomMargin),
                    size.Width - pi.LeftMargin - pi.RightMargin, size.Height - pi.TopMargin - pi.BottomMargin));
                tImageView.Image = tNsImage;

                tPrintableView.AddSubview(tImageView);

                // This disposes the source bitmap in printVM.iBitmaps, so the array's images
                // cannot be drawn again after printing.
                tImage?.Dispose();
                tNsImage.Dispose();
                tImageView.Dispose();
            }

            var tPrintOperation = NSPrintOperation.FromView(tPrintableView);
		    tPrintOperation.RunOperation();
            tPrintOperation.Dispose();
            tPrintableView.Dispose();
        }

        private static NSImage ToNSImage(System.Drawing.Image img)
		{
			using (var stream = new MemoryStream())
			{
                img.Save(stream, ImageFormat.Png);
				// Image.Save leaves the position at the end of the stream, so without this rewind
				// FromStream would read no data.
				stream.Seek(0, SeekOrigin.Begin);    // Don't forget to do this
				return NSImage.FromStream(stream);
			}
		}
		public void Dispose()
		{
		}
	}
}
