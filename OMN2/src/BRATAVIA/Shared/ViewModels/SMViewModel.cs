/*
 * View model for the style manager. It edits one current line style and one current waypoint
 * style, chosen from MelvatraStyleManager's shared collections. Each bound property reads or
 * writes the current style object, and most setters set StaticData.ForceRepaint so the map
 * redraws. Switching the current style first saves the previous one if it is still in the list,
 * then refreshes every dependent property through UpdateStyleLineUI or UpdateStyleWpUI. Colors are
 * stored as four bytes each, and the transparency dropdowns show the inverse of alpha in
 * ten-percent steps. Commands create and delete styles through MelvatraStyleManager, asking for
 * the new name in a message box.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AppKit;
using OMN2.Commands;
using OMN2.Models;
using OMN2.Utils;
using OMN2.ViewModels;

namespace BRATAVIA.Shared.ViewModels
{
    public class SMViewModel : BaseViewModel
    {
        public NSColor LineColor
        {
            get
            {
                // Rebuilds the color from the four stored bytes of the current line style on every
                // read, so the color well always shows what the style holds.
                return NSColor.FromRgba(CurrentLineStyle.LineRed, CurrentLineStyle.LineGreen, 
                    CurrentLineStyle.LineBlue, CurrentLineStyle.LineAlpha);
            }
            set
            {
                // The color is converted to generic RGB first, because AppKit's RedComponent and
                // similar accessors only work on RGB-based colors. If the conversion gives null,
                // the original color is used.
                value = value.UsingColorSpace(NSColorSpace.GenericRGBColorSpace) ?? value;
                // Each 0..1 component is multiplied by 255 and truncated to a byte, so 1.0 gives
                // 255 and 0.5 gives 127.
                CurrentLineStyle.LineAlpha = (byte)(value.AlphaComponent * 255);
                CurrentLineStyle.LineRed = (byte)(value.RedComponent * 255);
                CurrentLineStyle.LineGreen = (byte)(value.GreenComponent * 255);
                CurrentLineStyle.LineBlue = (byte)(value.BlueComponent * 255);

                StaticData.ForceRepaint = true;
                // The alpha byte has just changed, so the line transparency dropdown is told to
                // reread its value.
                NotifyPropertyChanged("TransparencySelected");
            }
        }

        public NSColor TextColor
        {
            get
            {
                return NSColor.FromRgba(CurrentWpStyle.TextRed, CurrentWpStyle.TextGreen,
                    CurrentWpStyle.TextBlue, CurrentWpStyle.TextAlpha);
            }
            set
            {
                // Same conversion and byte mapping as LineColor, applied to the text bytes of the
                // waypoint style.
                value = value.UsingColorSpace(NSColorSpace.GenericRGBColorSpace) ?? value;
                CurrentWpStyle.TextAlpha = (byte)(value.AlphaComponent * 255);
                CurrentWpStyle.TextRed = (byte)(value.RedComponent * 255);
                CurrentWpStyle.TextGreen = (byte)(value.GreenComponent * 255);
                CurrentWpStyle.TextBlue = (byte)(value.BlueComponent * 255);

                StaticData.ForceRepaint = true;
                // The text alpha changed, so the text transparency dropdown rereads its value.
                NotifyPropertyChanged("TransparencySelectedFont");
            }
        }
        public NSColor BackgroundColor
        {
            get
            {
                return NSColor.FromRgba(CurrentWpStyle.BackgroundRed, CurrentWpStyle.BackgroundGreen,
                    CurrentWpStyle.BackgroundBlue, CurrentWpStyle.BackgroundAlpha);
            }
            set
            {
                // Same conversion and byte mapping as LineColor, applied to the background bytes
                // of the waypoint style.
                value = value.UsingColorSpace(NSColorSpace.GenericRGBColorSpace) ?? value;
                CurrentWpStyle.BackgroundAlpha = (byte)(value.AlphaComponent * 255);
                CurrentWpStyle.BackgroundRed = (byte)(value.RedComponent * 255);
                CurrentWpStyle.BackgroundGreen = (byte)(value.GreenComponent * 255);
                CurrentWpStyle.BackgroundBlue = (byte)(value.BlueComponent * 255);

                StaticData.ForceRepaint = true;
                // The background alpha changed, so the background transparency dropdown rereads
                // its value.
                NotifyPropertyChanged("TransparencySelectedBackground");
            }
        }


        /// <summary>
        /// These are the option lists for the three transparency dropdowns and the font name and
        /// font size pickers. They are filled once in the constructor.
        /// </summary>
        private ObservableCollection<string> _transparencyObs = new ObservableCollection<string>();
        private ObservableCollection<string> _transparencyObsFont = new ObservableCollection<string>();
        private ObservableCollection<string> _transparencyObsBackground = new ObservableCollection<string>();
        private ObservableCollection<string> _font = new ObservableCollection<string>();
        private ObservableCollection<string> _fontSize = new ObservableCollection<string>();

        public SMViewModel()
        {
            // Each transparency dropdown gets its own list with the same eleven entries.
            FillTranparencyCollection(_transparencyObs);
            FillTranparencyCollection(_transparencyObsFont);
            FillTranparencyCollection(_transparencyObsBackground);

            _font.Clear();
            _font.Add("Arial");
            _font.Add("Arial Narrow");
            _font.Add("Calibri");
            _font.Add("Tahoma");
            _font.Add("Times New Roman");
            _font.Add("Verdana");

            _fontSize.Clear();
            _fontSize.Add("8");
            _fontSize.Add("10");
            _fontSize.Add("12");
            _fontSize.Add("14");
            _fontSize.Add("16");
            _fontSize.Add("18");
            _fontSize.Add("20");
            _fontSize.Add("24");
            _fontSize.Add("36");
            _fontSize.Add("48");
            _fontSize.Add("72");

            // The defaults go through the CurrentLineStyle and CurrentWpStyle setters, so change
            // notifications fire. No earlier style exists yet, so there is no name comparison to
            // make.
            CurrentLineStyle = MelvatraStyleManager.DefaultLineStyle();
            CurrentWpStyle = MelvatraStyleManager.DefaultWpStyle();

            // The delete commands are enabled only while a current style exists. The new-style
            // commands are always enabled.
            NewLineCommand = new RelayCommand(() => ExecuteNewLineStyleCommand(), CanExecuteNewLineCommand);
            NewWpCommand = new RelayCommand(() => ExecuteNewWpStyleCommand(), CanExecuteNewWpCommand);
            DeleteWpCommand = new RelayCommand(() => ExecuteDeleteWpCommand(), CanExecuteDeleteWpCommand);
            DeleteLineCommand = new RelayCommand(() => ExecuteDeleteLineCommand(), CanExecuteDeleteLineCommand);

        }

        /// <summary>
        /// Adds eleven entries, from 0% to 100% in steps of 10. The trailing percent sign is the
        /// form the transparency setters strip before parsing.
        /// </summary>
        private void FillTranparencyCollection(ObservableCollection<string> aCollection)
        {
            aCollection.Clear();
            aCollection.Add("0%");
            aCollection.Add("10%");
            aCollection.Add("20%");
            aCollection.Add("30%");
            aCollection.Add("40%");
            aCollection.Add("50%");
            aCollection.Add("60%");
            aCollection.Add("70%");
            aCollection.Add("80%");
            aCollection.Add("90%");
            aCollection.Add("100%");
        }

        public RelayCommand NewLineCommand { get; internal set; }
        public RelayCommand NewWpCommand { get; internal set; }
        public RelayCommand DeleteLineCommand { get; internal set; }
        public RelayCommand DeleteWpCommand { get; internal set; }

        public ObservableCollection<string> Font
        {
            get { return _font; } 
            set
            {
                _font = value;
                StaticData.ForceRepaint = true;
            }
        }

        public string FontSelected
        {
            // Uses _currentWpStyle with no null check, so a current waypoint style must exist
            // before this is read or set.
            get { return _currentWpStyle.Font; }
            set
            {
                _currentWpStyle.Font = value;
                StaticData.ForceRepaint = true;
            }
        }

        public bool UseBackground
        {
            get { return _currentWpStyle.BackgroundUse; }
            set
            {
                _currentWpStyle.BackgroundUse = value;
                StaticData.ForceRepaint = true;
                NotifyPropertyChanged("UseBackground");
            }
        }

        public ObservableCollection<string> FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                StaticData.ForceRepaint = true;
            }
        }

        public string FontSizeSelected
        {
            // The font size is stored as an int and shown as text, so 12 becomes "12".
            get { return _currentWpStyle.FontSize.ToString(); }
            set
            {
                // An empty or null selection leaves the size unchanged. int.Parse throws on text
                // that isn't a whole number, such as "12.5".
                if (!string.IsNullOrEmpty(value))
                {
                    _currentWpStyle.FontSize = int.Parse(value);
                }
                StaticData.ForceRepaint = true;
            }
        }
        /// <summary>
        /// Assigning a new list raises a change for the selected transparency, not for the list
        /// itself.
        /// </summary>
        public ObservableCollection<string> TransparencyObs
        {
            get { return _transparencyObs; }
            set
            {
                _transparencyObs = value;
                NotifyPropertyChanged("TransparencySelected");
            }
        }

        public ObservableCollection<string> TransparencyObsFont
        {
            get { return _transparencyObsFont; }
            set
            {
                _transparencyObsFont = value;
                NotifyPropertyChanged("TransparencySelectedFont");
            }
        }

        public ObservableCollection<string> TransparencyObsBackground
        {
            get { return _transparencyObsBackground; }
            set
            {
                _transparencyObsBackground = value;
                NotifyPropertyChanged("TransparencySelectedBackground");
            }
        }
        public string TransparencySelected
        {
            get
            {
                // With no line style, the text "0" is returned.
                if (_currentLineStyle == null)
                {
                    return "0";
                }

                // Alpha is turned into opacity, rounded to the nearest tenth and shown as
                // transparency. For example, alpha 200 gives 0.784, then 7.84, which rounds to 8,
                // giving 0.8. The transparency 1 - 0.8 = 0.2 shows as 20% in the current culture's
                // percent format. Math.Round rounds ties to even, so an exact 6.5 would give 6.
                double xOpacity = _currentLineStyle.LineAlpha / (double)255;
                xOpacity = ((Math.Round((xOpacity * 100) / 10)) * 10) / 100;
                xOpacity = (1 - xOpacity);
                return $"{xOpacity:P0}";
            }
            set
            {
                // The last character, the percent sign, is dropped and the rest parsed: "30%"
                // gives 30, then 0.3, so opacity is 0.7. The alpha becomes (byte)(255 * 0.7) =
                // 178, which the getter shows again as 30%. An empty string would make Substring
                // throw.
                double xOpacity = double.Parse(value.Substring(0, value.Length - 1))/100;
                xOpacity = (1 - xOpacity);
                _currentLineStyle.LineAlpha = (byte)(255 * xOpacity);
                // LineColor is built from the alpha byte, so the color well is told to reread it.
                NotifyPropertyChanged("LineColor");
                StaticData.ForceRepaint = true;
            }
        }
        public string TransparencySelectedFont
        {
            get
            {
                if (_currentWpStyle == null)
                {
                    return "0";
                }

                // Same rounding as TransparencySelected, applied to the text alpha of the waypoint
                // style.
                double xOpacity = _currentWpStyle.TextAlpha / (double)255;
                xOpacity = ((Math.Round((xOpacity * 100) / 10)) * 10) / 100;
                xOpacity = (1 - xOpacity);
                return $"{xOpacity:P0}";
            }
            set
            {
                // Same parsing as TransparencySelected, writing the text alpha and refreshing
                // TextColor.
                double xOpacity = double.Parse(value.Substring(0, value.Length - 1)) / 100;
                xOpacity = (1 - xOpacity);
                _currentWpStyle.TextAlpha = (byte)(255 * xOpacity);
                NotifyPropertyChanged("TextColor");
                StaticData.ForceRepaint = true;
            }
        }

        public string TransparencySelectedBackground
        {
            get
            {
                if (_currentWpStyle == null)
                {
                    return "0";
                }

                // Same rounding as TransparencySelected, applied to the background alpha of the
                // waypoint style.
                double xOpacity = _currentWpStyle.BackgroundAlpha / (double)255;
                xOpacity = ((Math.Round((xOpacity * 100) / 10)) * 10) / 100;
                xOpacity = (1 - xOpacity);
                return $"{xOpacity:P0}";
            }
            set
            {
                // Same parsing as TransparencySelected, writing the background alpha and
                // refreshing BackgroundColor.
                double xOpacity = double.Parse(value.Substring(0, value.Length - 1)) / 100;
                xOpacity = (1 - xOpacity);
                _currentWpStyle.BackgroundAlpha = (byte)(255 * xOpacity);
                NotifyPropertyChanged("BackgroundColor");
                StaticData.ForceRepaint = true;
            }
        }

        /// <summary>
        /// Passes MelvatraStyleManager's collection through, so the style lists bind straight to
        /// the manager's data.
        /// </summary>
        public ObservableCollection<WpStyle> WpStylesObs
        {
            get { return MelvatraStyleManager.WpStylesObs; }
        }

        public ObservableCollection<LineStyle> LineStylesObs
        {
            get { return MelvatraStyleManager.LineStylesObs; }
        }

        private LineStyle _currentLineStyle;

        public bool MarkersTick
        {
            get { return CurrentLineStyle.MarkersTick; }
            set
            {
                // Line markers and width are written into the style and trigger a repaint, but
                // raise no change notification of their own. UpdateStyleLineUI announces them when
                // the style switches.
                CurrentLineStyle.MarkersTick = value;
                StaticData.ForceRepaint = true;
            }
        }

        public bool MarkersArrow
        {
            get { return CurrentLineStyle.MarkersArrow; }
            set
            {
                CurrentLineStyle.MarkersArrow = value;
                StaticData.ForceRepaint = true;
            }
        }

        public int LineWidth
        {
            get { return CurrentLineStyle.LineWidth; }
            set
            {
                CurrentLineStyle.LineWidth = value;
                StaticData.ForceRepaint = true;
            }
        }

        public LineStyle CurrentLineStyle
        {
            get { return _currentLineStyle; }
            set
            {
                // A null assignment is ignored, so a null result from a delete keeps the old style
                // current.
                if (value == null)
                {
                    return;
                }

                if (_currentLineStyle != null)
                {
                    // Styles are compared by Name, not by reference. A different object with the
                    // same name does not replace the current one.
                    if (_currentLineStyle.Name == value.Name)
                    {
                        // It's the same
                        return;
                    }
                }

                // SaveLineStyle is not awaited. Because it checks CurrentLineStyle before its
                // first await, it still sees the outgoing style even though the field is replaced
                // right after. A style no longer in the list is not saved.
                if (LineStylesObs.Contains(_currentLineStyle))
                    SaveLineStyle();
                _currentLineStyle = value;
                UpdateStyleLineUI();
                NotifyPropertyChanged("CurrentLineStyle");
            }
        }

        private WpStyle _currentWpStyle;

        public WpStyle CurrentWpStyle
        {
            get { return _currentWpStyle; }
            set
            {
                if (value == null)
                {
                    return;
                }

                if (_currentWpStyle != null)
                {
                    // Same name comparison as the line style setter.
                    if (_currentWpStyle.Name == value.Name)
                    {
                        // It's the same
                        return;
                    }
                }

                // Same save-before-switch rule as the line style. SaveWpStyle reads the outgoing
                // style before its first await.
                if (WpStylesObs.Contains(_currentWpStyle))
                    SaveWpStyle();
                _currentWpStyle = value;
                UpdateStyleWpUI();
                NotifyPropertyChanged("CurrentWpStyle");
            }
        }

        public void Reset()
        {
            // Reset assigns the fields directly and skips the setters, so the outgoing styles are
            // not saved. Indexing [0] throws if either collection is empty.
            _currentWpStyle = WpStylesObs[0];
            NotifyPropertyChanged("CurrentWpStyle");
            UpdateStyleWpUI();
            _currentLineStyle = LineStylesObs[0];
            NotifyPropertyChanged("CurrentLineStyle");
            UpdateStyleLineUI();
        }

        /// <summary>
        /// _size caches the last value read or written. The getter refreshes it from the style, and
        /// the setter compares against it.
        /// </summary>
        private int _size;
        public int WpSize
        {
            get
            {
                // Size is a double scaled by 100 and truncated. A Size of 1.5 reads as 150, and
                // writing 75 stores 0.75.
                _size = (int) (CurrentWpStyle.Size*100);
                return _size;
            }
            set
            {
                // The setter skips work when the value equals the cached one. The cache is only
                // current once the getter has run.
                if (_size == value)
                {
                    return;
                }
                _size = value;
                CurrentWpStyle.Size = _size/(double) 100;
                NotifyPropertyChanged("WpSize");
            }
        }

        public bool ShowIcon
        {
            // With no waypoint style, these flags read false, but the setters dereference
            // CurrentWpStyle directly.
            get { return CurrentWpStyle?.ShowIcon ?? false; }
            set
            {
                CurrentWpStyle.ShowIcon = value;
                StaticData.ForceRepaint = true;
            }
        }

        public bool ShowName
        {
            get { return CurrentWpStyle?.ShowName ?? false; }
            set
            {
                CurrentWpStyle.ShowName = value;
                StaticData.ForceRepaint = true;
            }
        }

        public bool ShowComment
        {
            get { return CurrentWpStyle?.ShowComment ?? false; }
            set
            {
                CurrentWpStyle.ShowComment = value;
                StaticData.ForceRepaint = true;
            }
        }

        public bool ShowDescription
        {
            get { return CurrentWpStyle?.ShowDescription ?? false; }
            set
            {
                CurrentWpStyle.ShowDescription = value;
                StaticData.ForceRepaint = true;
            }
        }
        public void SelectChangedWpCommand()
        {
            // Looks up the style by the current name and assigns it to the view model held in
            // StaticData.SMViewModel. That assignment goes through the setter, so the null and
            // same-name checks apply.
            WpStyle xWpStyle = MelvatraStyleManager.GetWpStyle(_currentWpStyle.Name);
            StaticData.SMViewModel.CurrentWpStyle = xWpStyle;
        }
        public void SelectChangedLineCommand()
        {
            LineStyle xLineStyle = MelvatraStyleManager.GetLineStyle(_currentLineStyle.Name);
            StaticData.SMViewModel.CurrentLineStyle = xLineStyle;
        }

        private async void ExecuteDeleteLineCommand()
        {
            // The style returned by the manager becomes current through the setter. A null result
            // leaves the deleted style as CurrentLineStyle.
            CurrentLineStyle = await MelvatraStyleManager.DeleteLineStyle(CurrentLineStyle);
        }

        private async void ExecuteDeleteWpCommand()
        {
            // Same as the line delete, for the waypoint style.
            CurrentWpStyle = await MelvatraStyleManager.DeletewWpStyle(CurrentWpStyle);
        }

        private bool CanExecuteDeleteLineCommand()
        {
            return CurrentLineStyle != null;
        }

        private bool CanExecuteDeleteWpCommand()
        {
            return CurrentWpStyle != null;
        }

        private bool CanExecuteNewLineCommand()
        {
            return true;
        }

        private bool CanExecuteNewWpCommand()
        {
            return true;
        }

        private async void ExecuteNewLineStyleCommand()
        {
            // An empty or null reply, or a null result from NewLineStyle, falls through to the
            // retry message. A created style becomes current and returns early.
            var xReply = await OMN2.Utils.MessageBoxShared.ShowInputAsync("Please input the name for your new line style.",
                "New Line Style", "My Line Style");
            if (!string.IsNullOrEmpty(xReply))
            {
                var xLineStyle = MelvatraStyleManager.NewLineStyle(xReply);
                if (xLineStyle != null)
                {
                    // Assigned through the setter, so the previous style is saved if needed and
                    // every dependent property is refreshed.
                    CurrentLineStyle = xLineStyle;
                    return;
                }
            }

            await MessageBoxShared.ShowAsync("Please try again with a different name.", "Line Style not created.");
        }

        private async void ExecuteNewWpStyleCommand()
        {
            // Same flow as the new line style command, for waypoint styles.
            var xReply = await OMN2.Utils.MessageBoxShared.ShowInputAsync("Please input the name for your new waypoint style.",
                "New Waypoint Style", "My Waypoint Style");
            if (!string.IsNullOrEmpty(xReply))
            {
                var xWpStyle = MelvatraStyleManager.NewWpStyle(xReply);
                if (xWpStyle != null)
                {
                    CurrentWpStyle = xWpStyle;
                    return;
                }
            }

            await MessageBoxShared.ShowAsync("Please try again with a different name.", "Waypoint Style not created.");
        }

        public void UpdateStyleLineUI()
        {
            // Does nothing while no line style is current. Otherwise it announces the list and
            // every line-dependent property so bound controls reread them.
            if (CurrentLineStyle == null)
            {
                return;
            }
            NotifyPropertyChanged("LineStylesObs");
            NotifyPropertyChanged("LineColor");
            NotifyPropertyChanged("LineWidth");
            NotifyPropertyChanged("TransparencySelected");
            NotifyPropertyChanged("CurrentLineStyle");
            NotifyPropertyChanged("MarkersTick");
            NotifyPropertyChanged("MarkersArrow");
        }
        public void UpdateStyleWpUI()
        {
            // Does nothing while no waypoint style is current. Otherwise it announces every
            // waypoint-dependent property, including colors and both transparency dropdowns.
            if (CurrentWpStyle == null)
            {
                return;
            }
            NotifyPropertyChanged("WpStylesObs");
            NotifyPropertyChanged("ShowIcon");
            NotifyPropertyChanged("ShowName");
            NotifyPropertyChanged("ShowComment");
            NotifyPropertyChanged("ShowDescription");
            NotifyPropertyChanged("WpSize");
            NotifyPropertyChanged("CurrentWpStyle");
            NotifyPropertyChanged("Font");
            NotifyPropertyChanged("FontSelected");
            NotifyPropertyChanged("FontSize");
            NotifyPropertyChanged("FontSizeSelected");
            NotifyPropertyChanged("UseBackground");
            NotifyPropertyChanged("TextColor");
            NotifyPropertyChanged("BackgroundColor");
            NotifyPropertyChanged("TransparencySelectedFont");
            NotifyPropertyChanged("TransparencySelectedBackground");
        }

        public async Task SaveLineStyle()
        {
            // A line style is written only when it is marked Dirty.
            if (CurrentLineStyle!= null && CurrentLineStyle.Dirty)
            {
                await MelvatraStyleXMLHelper.SaveLineStyleToDatabase(CurrentLineStyle);
            }
        }

        public async Task SaveWpStyle()
        {
            // A waypoint style is written only when it is Dirty and has a non-empty name.
            if (CurrentWpStyle!= null && !string.IsNullOrEmpty(CurrentWpStyle.Name) && CurrentWpStyle.Dirty)
            {
                await MelvatraStyleXMLHelper.SaveWpStyleToDatabase(CurrentWpStyle);
            }
        }
    }
}
