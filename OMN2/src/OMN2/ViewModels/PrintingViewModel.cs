/*
 * Holds the print dialog state for the focused map and turns it into a list of pixel rectangles,
 * one per page. Each setter for printer, orientation, map type, zoom, scale, layout or overlap
 * rebuilds those rectangles through UpdatePageCalculations, which sizes a page from the printable
 * paper area and the chosen scale. Print1 renders one page rectangle to a Bitmap and falls back to
 * a smaller render size on failure. Print2 passes this view model to MyPrinter, which prints
 * whatever iBitmaps holds. The focused map, the printable paper size and the repaint flag are
 * shared through StaticData.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using OMN2.Grids;
using OMN2.Helpers;
using OMN2.Map;
using OMN2.Utils;
using CALROREX.Azure;
using OMN2Core.Helpers;
using Rectangle = System.Drawing.Rectangle;


namespace OMN2.ViewModels
{
    public class PrintingViewModel : BaseViewModel
    {
        public delegate void UpdateUI();
        /// <summary>
        /// UpdateProgressLabel invokes this after changing LabelText so a view can refresh; it may
        /// be left null.
        /// </summary>
        public UpdateUI delUpdateUI;

        /// <summary>
        /// This field is static, so every instance shares the last paper rectangle set by
        /// SetPaperSize, and Print2 passes it on to MyPrinter.
        /// </summary>
        private static Rectangle iPrinterRect;
        private bool _portrait = true;
        private int _selectedMapTypeId = 1;

        /// <summary>
        /// Must be filled before Print2 runs, because MyPrinter reads each entry and disposes it
        /// while printing.
        /// </summary>
        public Bitmap[] iBitmaps { get; set; }

        private void PlatformInit()
        {
            // Fills Printers from the system list, then selects the shared print info's current
            // printer. That assignment runs the SelectedPrinter setter, which reads the paper size
            // and builds the page rectangles.
            foreach (string printerName in NSPrinter.PrinterNames)
                this.Printers.Add(printerName);
            SelectedPrinter = NSPrintInfo.SharedPrintInfo.Printer.Name;
            // Registers this object as a key-value observer of the shared print info and asks for
            // both old and new values.
            NSPrintInfo.SharedPrintInfo.AddObserver(this, new NSString("paperNamep"), NSKeyValueObservingOptions.Old | NSKeyValueObservingOptions.New, IntPtr.Zero);
        }

        private void SetPaperSize()
        {
            // get the canvas size
            var pi = NSPrintInfo.SharedPrintInfo;
            CGSize size = pi.PaperSize;
            // Margins are derived from the imageable area. CGRect.Top is the rectangle's minimum
            // Y, and with Cocoa's bottom-left origin that is the gap above the paper's bottom
            // edge, so it becomes BottomMargin. The top margin is the paper height minus the
            // rectangle's maximum Y.
            CGRect imageableBounds = pi.ImageablePageBounds;
            pi.LeftMargin = imageableBounds.Left;
            pi.RightMargin = size.Width - imageableBounds.Right;
            pi.BottomMargin = imageableBounds.Top;
            pi.TopMargin = size.Height - imageableBounds.Bottom;
            iPrinterRect = new Rectangle(0, 0, Convert.ToInt32(size.Width), Convert.ToInt32(size.Height));

            // Converts points to metres at 72 points per inch and 0.0254 m per inch, so a
            // 540-point printable width gives 540 / 72 × 0.0254 = 0.1905 m.
            StaticData.PrintablePaperSizeW = (size.Width - pi.LeftMargin - pi.RightMargin) / 72 * 0.0254;
            StaticData.PrintablePaperSizeH = (size.Height - pi.TopMargin - pi.BottomMargin) / 72 * 0.0254;
            // Page rectangles depend on the paper size, so they are rebuilt whenever the size is
            // read.
            UpdatePageCalculations();
        }

        public PrintingViewModel()
        {
            Printers = new List<string>();
            Orientations = new List<string> { "Portrait", "Landscape" };
            // Construction requires StaticData.FocusedMap and its Centre to be set, because the
            // following line reads Centre directly.
            UpdateMapTypeToPrint();
            _selectedMapTypeId = MapTypes.MapTypeID(StaticData.FocusedMap.Centre._MapTypeZoomID);
            List<double> tDouble = new List<double> { 3, 2.75, 2.5, 2.25, 2, 1.75, 1.5, 1.25, 1, 0.9, 0.85, 0.8, 0.75, 0.7, 0.6, 0.5, 0.4, 0.3, 0.25 };
            Zooms = new List<string>();
            // P0 formats a fraction as a whole percentage, so 0.85 shows as "85%", and
            // SelectedZoom parses these strings back.
            foreach (var zoom in tDouble)
                Zooms.Add($"{zoom:P0}");

            List<double> tDoubles = new List<double> { 10000, 10560, 20000, 25000, 25344, 30000, 40000, 50000, 60000, 63360, 75000, 100000, 126720, 190080, 200000, 250000, 253440, 500000, 633600, 1000000 };
            Scales = new List<string>();
            // N0 adds group separators and no decimals, so 25344 shows as "25,344" in an English
            // culture, and SelectedScale parses that form back.
            foreach (var zoom in tDoubles)
                Scales.Add($"{zoom:N0}");
            // Assigning through the property runs UpdatePageCalculations with the default "Single
            // page" layout. That creates _printablePixelRects before any layout that clears and
            // refills it.
            PrintToScale = false;
            // UpdatePageCalculations compares these exact strings. Each tiled entry must contain
            // its page count as digits, because the count is parsed from the name.
            PageLayouts = new List<string> { "Single page", "Best fit", "2 Pages: Side by Side", "2 Pages: Above and Below", "Tiled 4 pages", "Tiled 9 pages", "Tiled 16 pages", "Tiled 25 pages" };
            List<double> overlapDoubles = new List<double> { 0, 0.05, 0.1, 0.15, 0.2, 0.25 };
            Overlaps = new List<string>();
            foreach (var overlap in overlapDoubles)
                Overlaps.Add($"{overlap:P0}");
            OverlapEnabled = false;

            PlatformInit();
            SetPaperSize();
            // Any change to the GPX selection rebuilds the pages, since the "Best fit" layout
            // follows the last route or track.
            GPXManager.GPXSelectionEventUpdate += GpxManagerOnGpxSelectionEventUpdate;
        }

        private void GpxManagerOnGpxSelectionEventUpdate()
        {
            Refresh();
        }

        public void Refresh()
        {
            UpdatePageCalculations();
        }
        public int Pages()
        {
            // Returns zero while no rectangles have been built.
            return _printablePixelRects?.Count ?? 0;
        }

        public List<PixelRect> PrintBoxes()
        {
            // Returns the field itself, so callers see later rebuilds, and it is null until the
            // first calculation.
            return _printablePixelRects;
        }

        public void UpdateMapTypeToPrint()
        {
            // Leaves MapTypesToPrint unchanged when there is no focused map, no centre or a zoom
            // ID that is not positive.
            if (StaticData.FocusedMap == null ||
                StaticData.FocusedMap.Centre == null ||
                StaticData.FocusedMap.Centre._MapTypeZoomID <= 0) return;
            // When StreamingNow is true for the centre's map type, the list comes from map types
            // available at the centre; otherwise it comes from those held locally.
            MapTypesToPrint = StaticSettings.StreamingNow(MapTypes.MapTypeID(StaticData.FocusedMap.Centre._MapTypeZoomID))
                ? MapTypesHelper.GetMTZIDAtLocationAvailable(StaticData.FocusedMap.Centre)
                : MapTypesHelper.GetMTZIDAtLocationLocal(StaticData.FocusedMap.Centre);
        }

        public List<string> Printers { get; }
        public List<string> Orientations { get; }
        public List<string> Zooms { get; }
        public List<string> Scales { get; }
        public List<string> PageLayouts { get; }
        public List<string> Overlaps { get; }

        private List<string> _mapTypesToPrint;

        public List<string> MapTypesToPrint
        {
            get => _mapTypesToPrint;
            set => SetProperty(ref _mapTypesToPrint, value);
        }

        private string _labelText;
        public string LabelText
        {
            get => _labelText;
            set => SetProperty(ref _labelText, value);
        }

        private bool _overlapEnabled;
        public bool OverlapEnabled
        {
            get => _overlapEnabled;
            set => SetProperty(ref _overlapEnabled, value);
        }

        private bool _printToScale;
        public bool PrintToScale
        {
            get => _printToScale;
            set
            {
                SetProperty(ref _printToScale, value);
                // Pages are rebuilt after every assignment, whatever SetProperty reports.
                UpdatePageCalculations();
            }
        }

        private bool _printGridLines;
        public bool PrintGridLines
        {
            get => _printGridLines;
            set => SetProperty(ref _printGridLines, value);
        }
        private bool _printGridNumbers;
        public bool PrintGridNumbers
        {
            get => _printGridNumbers;
            set => SetProperty(ref _printGridNumbers, value);
        }

        private string _selectedPrinter;
        public string SelectedPrinter
        {
            get => _selectedPrinter;
            set
            {
                SetProperty(ref _selectedPrinter, value);
                // Re-reads the paper size from the shared print info before rebuilding the pages.
                SetPaperSize();
                UpdatePageCalculations();
            }
        }

        public string SelectedOrientation
        {
            get
            {
                return _portrait
                    ? "Portrait"
                    : "Landscape";
            }
            set
            {
                // Any value other than "Portrait" selects landscape.
                SetProperty(ref _portrait, (value == "Portrait"));
                SetPaperSize();
                UpdatePageCalculations();
            }
        }

        public string SelectedMapTypeToPrint
        {
            get => MapTypes.GetName(_selectedMapTypeId);
            set
            {
                // Stores the numeric ID looked up from the long name, and the getter returns
                // MapTypes.GetName for that ID.
                SetProperty(ref _selectedMapTypeId, MapTypes.MapTypeIDFromLongName(value));
                UpdatePageCalculations();
            }
        }

        private double _selectedZoom = 1;
        public string SelectedZoom
        {
            get
            {
                return $"{_selectedZoom:P0}";
            }
            set
            {
                // Accepts strings in the Zooms form, so "75%" trims to "75" and becomes 0.75. A
                // string with no number makes double.Parse throw.
                _selectedZoom = double.Parse(value.TrimEnd('%', ' ')) / 100.0;
                UpdatePageCalculations();
            }
        }

        private double _selectedScale = 50000;
        public string SelectedScale
        {
            get
            {
                return $"{_selectedScale:N0}";
            }
            set
            {
                // Parses "50,000" to 50000 under a culture whose group separator is a comma,
                // because double.Parse accepts thousands separators by default.
                _selectedScale = double.Parse(value.TrimEnd(' '));
                UpdatePageCalculations();
            }
        }

        private string _selectedPageLayout = "Single page";
        public string SelectedPageLayout
        {
            get => _selectedPageLayout;
            set
            {
                // A name that matches no known layout falls through to the tiled branch of
                // UpdatePageCalculations.
                _selectedPageLayout = value;
                UpdatePageCalculations();
            }
        }

        private double _selectedOverlap;
        public string SelectedOverlap
        {
            get
            {
                return $"{_selectedOverlap:P0}";
            }
            set
            {
                _selectedOverlap = double.Parse(value.TrimEnd('%', ' ')) / 100.0;
                UpdatePageCalculations();
            }
        }

        private List<PixelRect> _printablePixelRects;
        /// <summary>
        /// Rebuilds _printablePixelRects for the current layout. Every rectangle has the pixel
        /// width and height from DesiredWidthHeight and is placed in the map-type zoom ID for the
        /// selected map type at zoom 1. The two-page and tiled layouts clear and refill the
        /// existing list, so it must already exist.
        /// </summary>
        private void UpdatePageCalculations()
        {
            var tCentre = StaticData.FocusedMap.Centre;
            var tMtzId = MapTypes.MapTypeZoomID(_selectedMapTypeId, 1);
            // Converts the focused map's centre into the selected map type at zoom 1, so its x and
            // y are in the same pixels as the rectangle sizes.
            tCentre.ConvertToMTZI(tMtzId);
            DesiredWidthHeight(out var tDesiredWidth, out var tDesiredHeight);
            if (_selectedPageLayout == "Single page")
            {
                CreatePrintablePixelRect(tCentre);

                // Overlap has no meaning for a single page, so the overlap control is switched
                // off.
                OverlapEnabled = false;
                StaticData.ForceRepaint = true;
            }
            else
            {
                OverlapEnabled = true;
                if (_selectedPageLayout == "Best fit")
                {
                    // get the last route or track if it exists
                    var tPoints = GPXManager.GetPixelPointsLastRouteOrTrack(tMtzId);
                    if (tPoints != null)
                    {
                        // The factor 1 − overlap is the share of each page that covers new ground,
                        // so a 10% overlap passes 0.9 to LeastPages.
                        _printablePixelRects = LeastPages.GetLeastPages(
                            tPoints,
                            1.0 - _selectedOverlap,
                            new System.Drawing.Size(tDesiredWidth, tDesiredHeight), tMtzId);
                    }
                    else
                    {
                        // Without a route or track, best fit falls back to a single page at the
                        // centre.
                        CreatePrintablePixelRect(tCentre);
                        OverlapEnabled = false;
                    }
                    StaticData.ForceRepaint = true;
                }
                else if (_selectedPageLayout == "2 Pages: Side by Side")
                {
                    _printablePixelRects.Clear();
                    // The two points sit one step of width × (1 − overlap) apart, half a step
                    // either side of the centre. With width 1000 and overlap 0.1 they are 450 left
                    // and right, 900 apart, so the two pages share 100 pixels.
                    var tDiv = new PixelPoint(tCentre.x - (tDesiredWidth * (1.0 - _selectedOverlap)) / 2, tCentre.y, tMtzId);
                    _printablePixelRects.Add(new PixelRect(tDiv, tDesiredWidth, tDesiredHeight));
                    tDiv = new PixelPoint(tCentre.x + (tDesiredWidth * (1.0 - _selectedOverlap)) / 2, tCentre.y, tMtzId);
                    _printablePixelRects.Add(new PixelRect(tDiv, tDesiredWidth, tDesiredHeight));
                    StaticData.ForceRepaint = true;
                }
                else if (_selectedPageLayout == "2 Pages: Above and Below")
                {
                    _printablePixelRects.Clear();
                    // Same as side by side, but the points are spread along y using the page
                    // height.
                    var tDiv = new PixelPoint(tCentre.x, tCentre.y - (tDesiredHeight * (1.0 - _selectedOverlap)) / 2, tMtzId);
                    _printablePixelRects.Add(new PixelRect(tDiv, tDesiredWidth, tDesiredHeight));
                    tDiv = new PixelPoint(tCentre.x, tCentre.y + (tDesiredHeight * (1.0 - _selectedOverlap)) / 2, tMtzId);
                    _printablePixelRects.Add(new PixelRect(tDiv, tDesiredWidth, tDesiredHeight));
                    StaticData.ForceRepaint = true;
                }
                else
                {
                    // have to use 'tiled' to get here

                    // get number of tiles
                    var t = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(_selectedPageLayout, @"\d+").Value);
                    // The regex takes the first run of digits, so "Tiled 16 pages" gives 16, and
                    // the square root gives 4 pages per row and per column.
                    double tNumPapers = Math.Sqrt(t);

                    _printablePixelRects.Clear();
                    // x and y start at −n/2 and step by 1 while below n/2, giving n values each;
                    // for 3 pages per side these are −1.5, −0.5 and 0.5.
                    for (var x = tNumPapers * -0.5; x < tNumPapers * 0.5; x++)
                        for (var y = tNumPapers * -0.5; y < tNumPapers * 0.5; y++)
                        {
                            // Adding half a step centres the grid on the map centre. With a step
                            // of 100, three pages per side give offsets of −100, 0 and 100, and
                            // two per side give −50 and 50.
                            var tTile = new PixelPoint(tCentre.x + (x * tDesiredWidth * (1.0 - _selectedOverlap)) + tDesiredWidth * (1.0 - _selectedOverlap) / 2.0, tCentre.y + (y * tDesiredHeight * (1.0 - _selectedOverlap)) + tDesiredHeight * (1.0 - _selectedOverlap) / 2.0, tMtzId);
                            _printablePixelRects.Add(new PixelRect(tTile, tDesiredWidth, tDesiredHeight));
                        }
                    StaticData.ForceRepaint = true;
                }

            }
        }

        public void DesiredWidthHeight(out int aDesiredWidth, out int aDesiredHeight)
        {
            // This is the scale denominator: the chosen scale when PrintToScale is set, otherwise
            // the map type's scale divided by the zoom. A 50% zoom therefore doubles it, and the
            // page covers twice as many pixels each way.
            double tPrintScale =
                    PrintToScale
                        ? _selectedScale
                        : MapTypes.Scale(MapTypes.MapTypeZoomID(_selectedMapTypeId, 1)) / _selectedZoom;
            // Paper metres × 100 gives paper centimetres, and × scale gives ground centimetres;
            // dividing by centimetres per pixel at zoom 1 gives pixels. For example, 0.1905 × 100
            // × 50000 = 952500 cm, which at 1000 cm per pixel truncates to 952 pixels.
            double tPreWidth = (StaticData.PrintablePaperSizeW) * 100 * (tPrintScale);
            double tPreHeight = (StaticData.PrintablePaperSizeH) * 100 * (tPrintScale);
            float tCMPerPixel = MapTypes.CMPerPixel(MapTypes.MapTypeZoomID(_selectedMapTypeId, 1), 1);
            aDesiredWidth = (int)(tPreWidth / tCMPerPixel);
            aDesiredHeight = (int)(tPreHeight / tCMPerPixel);
        }

        private void CreatePrintablePixelRect(PixelPoint aCentre)
        {
            DesiredWidthHeight(out var tDesiredWidth, out var tDesiredHeight);
            // Replaces the list with a new one holding a single rectangle at the given point.
            _printablePixelRects = new List<PixelRect>
                                     {
                                         new PixelRect(
                                             aCentre,
                                             tDesiredWidth,
                                             tDesiredHeight)
                                     };
        }

        public static void CopyRegionIntoImage(Bitmap srcBitmap, RectangleF srcRegion, ref Bitmap destBitmap, RectangleF destRegion)
        {
            using (Graphics tGraphic = Graphics.FromImage(destBitmap))
            {
                // DrawImage scales srcRegion to fill destRegion when the two sizes differ.
                tGraphic.DrawImage(srcBitmap, destRegion, srcRegion, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Renders page aPage at the largest factor from 1, 0.75, 0.5, 0.35 and 0.25 that aSize
        /// allows and that succeeds, moving down one level after each failure. aSize caps the first
        /// attempt: with 0.6, the 1 and 0.75 levels throw at once and 0.5 is rendered first. The
        /// 0.25 level has no cap and rethrows its own failure.
        /// </summary>
        public async System.Threading.Tasks.Task<Bitmap> Print1(int aPage, double aSize, CancellationToken token)
        {
            Bitmap tBitmap = null;
            Texture2D tTextures = null;
            try
            {
                if (aSize < 1)
                    throw new ArgumentOutOfRangeException();
                // Blocks until the logo image and text for this page's map-type zoom ID are stored
                // in StaticData, before any rendering starts.
                LoadPrintLogo(_printablePixelRects[aPage]._MapTypeZoomID);
                // GetImage runs on a pool thread and receives the cancellation token.
                tTextures = await System.Threading.Tasks.Task.Run(() => StaticData.FocusedMap.GetImage(
                    StaticData.FocusedMap.GraphicsDevice,
                    _printablePixelRects[aPage],
                    PrintGridLines, 
                    PrintGridNumbers,
                    1.0, token));
                // TextureToPng returns a new Bitmap, which the caller then owns.
                if (tTextures != null)
                    tBitmap = TextureToPng(tTextures);
                tTextures.Dispose();
            }
            catch (Exception)
            {
                tTextures?.Dispose();
                tBitmap?.Dispose();
                try
                {
                    if (aSize < 0.75)
                        throw new ArgumentOutOfRangeException();
                    tTextures = await System.Threading.Tasks.Task.Run(() => StaticData.FocusedMap.GetImage(
                        StaticData.FocusedMap.GraphicsDevice,
                        _printablePixelRects[aPage],
                        PrintGridLines,
                        PrintGridNumbers,
                        0.75, token));
                    if (tTextures != null)
                        tBitmap = TextureToPng(tTextures);
                    tTextures.Dispose();
                }
                catch (Exception)
                {
                    tTextures?.Dispose();
                    tBitmap?.Dispose();
                    try
                    {
                        if (aSize < 0.5)
                            throw new ArgumentOutOfRangeException();
                        tTextures = await System.Threading.Tasks.Task.Run(() => StaticData.FocusedMap.GetImage(
                            StaticData.FocusedMap.GraphicsDevice,
                            _printablePixelRects[aPage],
                            PrintGridLines,
                            PrintGridNumbers,
                            0.5, token));
                        if (tTextures != null)
                            tBitmap = TextureToPng(tTextures);
                        tTextures.Dispose();
                    }
                    catch (Exception)
                    {
                        tTextures?.Dispose();
                        tBitmap?.Dispose();
                        try
                        {
                            if (aSize < 0.35)
                                throw new ArgumentOutOfRangeException();
                            tTextures = await System.Threading.Tasks.Task.Run(() => StaticData.FocusedMap.GetImage(
                                StaticData.FocusedMap.GraphicsDevice,
                                _printablePixelRects[aPage],
                                PrintGridLines,
                                PrintGridNumbers,
                                0.35, token));
                            if (tTextures != null)
                                tBitmap = TextureToPng(tTextures);
                            tTextures.Dispose();
                        }
                        catch (Exception)
                        {
                            tTextures?.Dispose();
                            tBitmap?.Dispose();
                            try
                            {
                                tTextures = await System.Threading.Tasks.Task.Run(() => StaticData.FocusedMap.GetImage(
                                    StaticData.FocusedMap.GraphicsDevice,
                                                             _printablePixelRects[aPage],
                                                             PrintGridLines, 
                                                             PrintGridNumbers,
                                                             0.25, token));
                                if (tTextures != null)
                                    tBitmap = TextureToPng(tTextures);
                                tTextures.Dispose();
                            }
                            catch (Exception)
                            {
                                tTextures?.Dispose();
                                tBitmap?.Dispose();
                                throw;
                            }
                        }
                    }
                }
            }
            finally
            {
                tTextures?.Dispose();
            }
            // If cancellation was requested, this throws OperationCanceledException instead of
            // returning the bitmap.
            if (token.IsCancellationRequested)
            {
                token.ThrowIfCancellationRequested();
                return null;
            }
            return tBitmap;
        }

        public void UpdateProgressLabel(string aString)
        {
            // LabelText raises its change through SetProperty, and the delegate then lets a view
            // refresh.
            LabelText = aString;
            delUpdateUI?.Invoke();
        }
        public async System.Threading.Tasks.Task Print2(double aSize)
        {
            using (var tPrinter = new MyPrinter())
            {
                // MyPrinter.Print runs to completion on the calling thread before this method
                // finishes.
                tPrinter.Print(
                    this,
                    SelectedPrinter,
                    iPrinterRect,
                    aSize,
                    _portrait,
                    false);
            }
        }

        private static Bitmap TextureToPng(Texture2D aTextures)
        {
            Bitmap tBitmap = null;
            Bitmap tClone = null;
            try
            {
                // texture data and bitmap data have red and blue in opposite places so swap them
                tBitmap = new Bitmap(aTextures.Width, aTextures.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                Rectangle tRectangle = new Rectangle(0, 0, aTextures.Width, aTextures.Height);
                // The buffer holds four bytes per pixel, and GetData fills it with the texture's
                // pixels.
                byte[] TextureData = new byte[4 * aTextures.Width * aTextures.Height];
                aTextures.GetData(TextureData);
                // Swaps bytes 0 and 2 of each 4-byte pixel, so texture order R, G, B, A becomes B,
                // G, R, A, which is the in-memory byte order of Format32bppArgb.
                for (int i = 0; i < TextureData.Length; i += 4)
                {
                    byte tTextureData = TextureData[i];
                    TextureData[i] = TextureData[i + 2];
                    TextureData[i + 2] = tTextureData;
                }
                System.Drawing.Imaging.BitmapData tickedBitmapData = tBitmap.LockBits(tRectangle, System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                IntPtr tickedPointer = tickedBitmapData.Scan0;
                // A single block copy works here because each 32-bit-per-pixel row is exactly
                // width × 4 bytes with no padding.
                System.Runtime.InteropServices.Marshal.Copy(TextureData, 0, tickedPointer, TextureData.Length);
                tBitmap.UnlockBits(tickedBitmapData);

                // The returned clone does not depend on the locked bitmap, which is disposed here.
                tClone = tBitmap.Clone(new Rectangle(0, 0, tBitmap.Width, tBitmap.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                tBitmap.Dispose();
                return tClone;
            }
            catch (Exception e)
            {
                tClone?.Dispose();
                Console.WriteLine(e);
                throw;
            }
            finally
            {
                tBitmap?.Dispose();
            }
        }

        public void LoadPrintLogo(int mtzi)
        {
            // The fetch runs on a pool thread while the caller blocks on GetResult until both
            // awaits finish. The continuations run on the pool rather than on the caller's
            // context, so the blocked caller does not wait on its own thread. An exception from
            // either call reaches the caller.
            System.Threading.Tasks.Task.Run(async () =>
            {
                StaticData.PrintLogo = await AzureCloud.CartographerLogo(mtzi);
                StaticData.PrintLogoText = await AzureCloud.CartographerText(mtzi);
            }).GetAwaiter().GetResult();
        }
    }
}
