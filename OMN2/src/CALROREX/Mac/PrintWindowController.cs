/*
 * Runs a print dialog window on macOS by binding its pop-up buttons and checkboxes to a
 * PrintingViewModel in both directions. Control actions write the chosen titles or states into the
 * view model, and the view model's PropertyChanged events reselect or show and hide the matching
 * controls. Printing renders every page to a bitmap through the view model and then prints them,
 * retrying at half the size after a failure. Window and application notifications raise the window
 * to floating level or send it behind other windows.
 */
using System;
using AppKit;
using Foundation;
using System.Linq;
using OMN2.Grids;
using OMN2.Utils;
using System.Threading;
using CoreAnimation;
using System.Drawing;
using System.Net.Http;
using ObjCRuntime;
using OMN2.Services;
using System.Collections.Generic;
using OMN2.CoreWindows;
using OMN2.ViewModels;

namespace CALROREX.Mac {
	[Register("PrintWindowController")]
	public class PrintWindowController : NSWindowController {

        /// <summary>
        /// The single view model that every control handler, the PropertyChanged handler and
        /// PrintPages read and write.
        /// </summary>
        private PrintingViewModel _printingViewModel = new PrintingViewModel();

        #region
        [Export("windowDidBecomeKey:")]
        void WindowDidBecomeKey(NSNotification obj)
        {
            // While the window is key it stays above normal-level windows.
            Window.Level = NSWindowLevel.Floating;
        }

        [Export("PopUpWillShow:")]
        void PopUpWillShow(NSNotification obj)
        {
            // Rebuilds the map type list each time that pop-up opens, so the items reflect the
            // view model's current UpdateMapTypeToPrint result.
            if (obj.Object == PopupMapTypes)
            {
                FillMapTypesPopup();
            }
            else if (obj.Object == PopupOrientations)
            {
            }
        }

        [Export("MainWindowActiveNotification:")]
        void MainWindowActiveNotification(NSNotification obj)
        {
            // A miniaturized window is left as it is.
            if (Window.IsMiniaturized) return;

            // Unless WinPrintOsx is set, activating the main window drops this window to normal
            // level and sends it behind so the main window can cover it.
            if (!StaticSettings.WinPrintOsx)
            {
                Window.Level = 0;
                Window.OrderBack(this);
            }
        }

        [Export("ActiveAppNotification:")]
        void ActiveAppNotification(NSNotification obj)
        {
            // Floating is restored on app activation only when WinPrintOsx is set.
            if (StaticSettings.WinPrintOsx)
            {
                Window.Level = NSWindowLevel.Floating;
            }
        }

        [Export("ResignAppNotification:")]
        void ResignAppNotification(NSNotification obj)
        {
            // When the app resigns active, the window drops to normal level and goes behind other
            // windows, so it stops floating over them.
            Window.Level = 0;
            Window.OrderBack(this);

        }

        [Export("windowWillMiniaturize:")]
        void WillMiniaturize(NSObject sender)
        {
            // The level is reset before miniaturizing, so the window comes back at normal level.
            Window.Level = 0;
        }
        #endregion


        #region Outlets

        [Outlet]
        private NSPopUpButton PopupPrinters { get; set; }
        [Outlet]
        private NSPopUpButton PopupOrientations { get; set; }
        [Outlet]
        private NSPopUpButton PopupMapTypes { get; set; }
        [Outlet]
        private NSPopUpButton PopupZooms { get; set; }
        [Outlet]
        private NSPopUpButton PopupScale { get; set; }
        [Outlet]
        private NSPopUpButton PopupPageLayout { get; set; }
        [Outlet]
        private NSPopUpButton PopupOverlap { get; set; }
        [Outlet]
        private NSProgressIndicator PrgPrinting { get; set; }
        [Outlet]
        private NSTextField LblZoom { get; set; }
        [Outlet]
        private NSTextField LblScale { get; set; }
        [Outlet]
        private NSButton ChkScale { get; set; }
        [Outlet]
        private NSButton ChkGridLines { get; set; }
        [Outlet]
        private NSButton ChkGridNumbers { get; set; }
        [Outlet]
        private NSButton BtnPrint { get; set; }
        [Outlet]
        private NSButton BtnPageSetup { get; set; }
        [Outlet]
        private NSButton BtnCancel { get; set; }
        [Outlet]
        private NSButton BtnZoomIn { get; set; }
        [Outlet]
        private NSButton BtnZoomOut { get; set; }
        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public PrintWindowController(IntPtr handle) : base(handle)
		{
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
		public PrintWindowController(NSCoder coder) : base(coder)
		{
            Initialize();
        }

		// Call to load from the XIB/NIB file
		public PrintWindowController() : base ("PrintWindow")
		{
            Initialize();
        }

        private void Initialize()
        {
            // These subscriptions are made from every constructor. The PropertyChanged handler
            // uses outlets, so it relies on property changes arriving only after the nib has
            // connected them.
            _printingViewModel.delUpdateUI += ProcessUITasks;
            _printingViewModel.PropertyChanged += (sender, e) =>
            {
                // Each branch reselects a pop-up by the index of the view model's value in its
                // list. If the value is not in the list, IndexOf gives -1 and the pop-up is left
                // with no selection.
                if (e.PropertyName.Equals("Printers"))
                {
                    PopupPrinters.RemoveAllItems();
                    PopupPrinters.AddItems(_printingViewModel.Printers.ToArray());
                }
                else if (e.PropertyName.Equals("SelectedOrientation"))
                {
                    PopupOrientations.SelectItem(_printingViewModel.Orientations.IndexOf(_printingViewModel.SelectedOrientation));
                }
                else if (e.PropertyName.Equals("PrintToScale"))
                {
                    // Zoom and scale controls are mutually exclusive. For example, PrintToScale
                    // true hides the zoom pop-up and label and shows the scale pop-up and label.
                    PopupZooms.Hidden = _printingViewModel.PrintToScale;
                    LblZoom.Hidden = _printingViewModel.PrintToScale;
                    PopupScale.Hidden = !_printingViewModel.PrintToScale;
                    LblScale.Hidden = !_printingViewModel.PrintToScale;
                }
                else if (e.PropertyName.Equals("SelectedPrinter"))
                {
                    PopupPrinters.SelectItem(_printingViewModel.Printers.IndexOf(_printingViewModel.SelectedPrinter));
                }
                else if (e.PropertyName.Equals("SelectedZoom"))
                {
                    PopupZooms.SelectItem(_printingViewModel.Zooms.IndexOf(_printingViewModel.SelectedZoom));
                }
            };
        }

        #endregion
        
        public new PrintWindow Window 
        {
            get { return (PrintWindow) base.Window; }
        }

        public override void WindowDidLoad()
        {
            // Outlets are connected from here on. The pop-up observer is registered with
            // PopupMapTypes as its object, so PopUpWillShow fires only for that pop-up.
            base.WindowDidLoad();
            // Fill PopUp buttons
            NSNotificationCenter.DefaultCenter.AddObserver(this, new Selector("PopUpWillShow:"), 
                                                new NSString("NSPopUpButtonWillPopUpNotification"),
                                                PopupMapTypes);
            PopupPrinters.RemoveAllItems();
            PopupPrinters.AddItems(_printingViewModel.Printers.ToArray());
            PopupPrinters.SelectItem(_printingViewModel.Printers.IndexOf(_printingViewModel.SelectedPrinter));

            PopupPrinters.Activated += (sender, e) =>
            {
                // The pop-up title is used as a printer name. If no printer has that name, neither
                // the shared print info nor the view model changes.
                var printer = NSPrinter.PrinterWithName(PopupPrinters.Title);
                if (printer != null)
                {
                    NSPrintInfo.SharedPrintInfo.Printer = printer;
                    _printingViewModel.SelectedPrinter = PopupPrinters.Title;
                }
            };

            FillMapTypesPopup();
            PopupMapTypes.Activated += (sender, e) =>
            {
                _printingViewModel.SelectedMapTypeToPrint = PopupMapTypes.Title;
            };

            PopupOrientations.RemoveAllItems();
            PopupOrientations.AddItems(_printingViewModel.Orientations.ToArray());
            PopupOrientations.Activated += (sender, e) =>
            {
                // Any title other than "Portrait" is treated as landscape.
                var newOrientation = PopupOrientations.Title.Equals("Portrait") ? NSPrintingOrientation.Portrait : NSPrintingOrientation.Landscape;
                NSPrintInfo.SharedPrintInfo.Orientation = newOrientation;
                _printingViewModel.SelectedOrientation = PopupOrientations.Title;
            };
            // The initial orientation comes from the shared print info. Setting it on the view
            // model lets the PropertyChanged handler select the matching pop-up item.
            var text = NSPrintInfo.SharedPrintInfo.Orientation == NSPrintingOrientation.Portrait ? "Portrait" : "Landscape";
            _printingViewModel.SelectedOrientation = text;

            //Zoom button
            PopupZooms.RemoveAllItems();
            PopupZooms.AddItems(_printingViewModel.Zooms.ToArray());
            PopupZooms.SelectItem(_printingViewModel.Zooms.IndexOf(_printingViewModel.SelectedZoom));
            PopupZooms.Hidden = _printingViewModel.PrintToScale;
            LblZoom.Hidden = _printingViewModel.PrintToScale;
            PopupZooms.Activated += (sender, e) =>
            {
                _printingViewModel.SelectedZoom = PopupZooms.Title;
            };

            //Scale button
            PopupScale.RemoveAllItems();
            PopupScale.AddItems(_printingViewModel.Scales.ToArray());
            PopupScale.SelectItem(_printingViewModel.Scales.IndexOf(_printingViewModel.SelectedScale));
            PopupScale.Hidden = !_printingViewModel.PrintToScale;
            LblScale.Hidden = !_printingViewModel.PrintToScale;
            PopupScale.Activated += (sender, e) =>
            {
                _printingViewModel.SelectedScale = PopupScale.Title;
            };

            PopupPageLayout.RemoveAllItems();
            PopupPageLayout.AddItems(_printingViewModel.PageLayouts.ToArray());
            PopupPageLayout.Activated += (sender, e) =>
            {
                _printingViewModel.SelectedPageLayout = PopupPageLayout.Title;
            };

            PopupOverlap.RemoveAllItems();
            PopupOverlap.AddItems(_printingViewModel.Overlaps.ToArray());
            PopupOverlap.Activated += (sender, e) =>
            {
                _printingViewModel.SelectedOverlap = PopupOverlap.Title;
            };

            ChkScale.Activated += (sender, e) =>
            {
                // Only the On state counts as checked. Off and mixed both give false.
                _printingViewModel.PrintToScale = ChkScale.Cell.State == NSCellStateValue.On;
            };
            ChkGridLines.Activated += (sender, e) =>
            {
                _printingViewModel.PrintGridLines = ChkGridLines.Cell.State == NSCellStateValue.On;
            };
            ChkGridNumbers.Activated += (sender, e) =>
            {
                _printingViewModel.PrintGridNumbers = ChkGridNumbers.Cell.State == NSCellStateValue.On;
            };

            BtnPageSetup.Activated += (sender, e) =>
            {
                var pageLayout = NSPageLayout.PageLayout;
                // A result of 1 is the panel's OK response. On cancel, nothing is copied back.
                var result = pageLayout.RunModalWithPrintInfo(NSPrintInfo.SharedPrintInfo);
                if (result == 1)
                {
                    // The printer and orientation chosen in the page layout panel are copied into
                    // the shared print info and the view model, keeping both pop-ups in step.
                    NSPrintInfo.SharedPrintInfo.Printer = pageLayout.PrintInfo.Printer;
                    _printingViewModel.SelectedPrinter = pageLayout.PrintInfo.Printer.Name;
                    var text = NSPrintInfo.SharedPrintInfo.Orientation == NSPrintingOrientation.Portrait ? "Portrait" : "Landscape";
                    _printingViewModel.SelectedOrientation = text;
                }
            };

            BtnPrint.Activated += (sender, e) => {
                try
                {
                    // Printing starts at size factor 1, which PrintPages halves on each failure.
                    PrintPages(1);
                }
                catch (System.Exception ex2)
                {
                    throw;
                }
            };

            BtnCancel.Activated += (sender, e) => {
                // While printing, Cancel cancels the shared token instead of closing the window.
                if (IsPrintRunning) {
                    _tokenSource.Cancel();
                } else {
                    CorePrintWindow.Close ();
                }
            };
		}

        /// <summary>
        /// Shared by PrintPages, which passes its token to each page render, and by the Cancel
        /// button, which cancels it.
        /// </summary>
        CancellationTokenSource _tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Disables the controls, renders pages 0 to Pages()-1 in order into bitmaps, then passes
        /// them to Print2 with aSize. A non-cancellation failure retries at half size while aSize
        /// is above 0.25. For example, a failure at 1 retries at 0.5, then at 0.25, and a failure
        /// at 0.25 shows the message box.
        /// </summary>
        public async void PrintPages(double aSize)
        {
            ShowProgressbar();
            // Unrendered slots stay null, which the disposal loop allows for.
            Bitmap[] tBitmaps = new Bitmap[_printingViewModel.Pages()];
            bool retrying = false;
            try
            {
                for (int page = 0; page < _printingViewModel.Pages(); page++)
                {
                    tBitmaps[page] = await _printingViewModel.Print1(page, 1, _tokenSource.Token);
                }

                // A cancellation requested after the last page has rendered still skips Print2.
                if (!_tokenSource.IsCancellationRequested)
                {
                    _printingViewModel.iBitmaps = tBitmaps;
                    await _printingViewModel.Print2(aSize);
                }
            }
            catch (OperationCanceledException exception)
            {
                // After a cancellation the finally block still re-enables the controls and closes
                // the window.
                Console.WriteLine("Printing cancelled");
            }
            catch (Exception ex)
            {
                if (aSize > 0.25)
                {
                    retrying = true;
                    // The retry is not awaited. The retrying flag keeps this call's finally block
                    // from re-enabling the controls and closing the window, leaving that to the
                    // retry.
                    PrintPages(aSize / 2);
                }
                else
                {
                    await MessageBoxShared.ShowAsync("Printing Failed. Please try again.", "Printing Failed.");
                    Console.WriteLine(ex);
                }
            }
            finally
            {
                foreach (var item in tBitmaps)
                {
                    // This call's bitmaps are disposed even when a retry is underway, because the
                    // retry renders its own set.
                    item?.Dispose();
                }

                if (!retrying)
                {
                    HideProgressbar();
                    // The close goes through the UI-thread dispatch service, so it runs on the UI
                    // thread whichever thread reaches this point.
                    ServiceLocator.Instance.GetService<IDispatchOnUIThread>().Invoke(() => CorePrintWindow.Close());
                }
            }
        }


		/// <summary>
		/// An empty handler attached to the view model's delUpdateUI in Initialize.
		/// </summary>
		public static void ProcessUITasks()
		{
		}

		public List<PixelRect> PrintBoxes()
		{
            return _printingViewModel?.PrintBoxes();
		}

		public void Refresh()
		{
            _printingViewModel?.Refresh();
		}

        /// <summary>
        /// Running state is inferred from the Print button, which ShowProgressbar disables and
        /// HideProgressbar enables.
        /// </summary>
        private bool IsPrintRunning
        {
            get { return !BtnPrint.Enabled; }
        }

        void FillMapTypesPopup()
        {
            // The view model list is refreshed before the pop-up items are rebuilt from it.
            _printingViewModel.UpdateMapTypeToPrint();

            PopupMapTypes.RemoveAllItems();
            PopupMapTypes.AddItems(_printingViewModel.MapTypesToPrint.ToArray());
            PopupMapTypes.SelectItem(_printingViewModel.MapTypesToPrint.IndexOf(_printingViewModel.SelectedMapTypeToPrint));
        }

        void ShowProgressbar()
        {
            // Every setting and the Print and Page Setup buttons are disabled, but Cancel is not,
            // so it can still cancel a running print.
            PopupMapTypes.Enabled = false;
            PopupOrientations.Enabled = false;
            PopupOverlap.Enabled = false;
            PopupPageLayout.Enabled = false;
            PopupPrinters.Enabled = false;
            PopupZooms.Enabled = false;
            PopupScale.Enabled = false;
            BtnPrint.Enabled = false;
            BtnPageSetup.Enabled = false;
            ChkScale.Enabled = false;
            ChkGridLines.Enabled = false;
            ChkGridNumbers.Enabled = false;
            PrgPrinting.Hidden = false;
            PrgPrinting.StartAnimation(null);
		}

        void HideProgressbar()
        {
            PopupMapTypes.Enabled = true;
            PopupOrientations.Enabled = true;
            PopupOverlap.Enabled = true;
            PopupPageLayout.Enabled = true;
            PopupPrinters.Enabled = true;
            PopupZooms.Enabled = true;
            PopupScale.Enabled = true;
            BtnPrint.Enabled = true;
            BtnPageSetup.Enabled = true;
            ChkScale.Enabled = true;
            ChkGridLines.Enabled = true;
            ChkGridNumbers.Enabled = true;
            PrgPrinting.Hidden = true;
            PrgPrinting.StopAnimation(null);
        }

        [Export("windowWillClose:")]
        public void WindowWillClose(NSNotification notification)
        {
            // Closing this window also closes CorePrintWindow.
            CorePrintWindow.Close();
        }
    }
}
