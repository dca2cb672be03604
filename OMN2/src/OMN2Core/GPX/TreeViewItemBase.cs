/*
 * Keeps the shared row state of every tree entry (hover, selection, expansion and map visibility)
 * and turns it into colours, an icon file name and an arrow name for the view. Each setter acts
 * only when the value really changes. It then raises PropertyChanged for itself and for each
 * derived property it affects, so a bound row re-reads its brushes and names. Selected colours
 * come from the line style that GPXManager maps to the entry's Id.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using OMN2.Map;
using AppKit;
using OMN2Core.GPX.GPX11;
using OMN2.Models;
using OMN2.Utils;
using OMN2Core.Utils;

namespace OMN2Core.GPX
{
    public abstract class TreeViewItemBase : Statistics, INotifyPropertyChanged
    {
        [XmlIgnore]
        public abstract TreeNodeType NodeType { get; }
        [XmlIgnore]
        public abstract string name { get; set; }
        [XmlIgnore]
        public abstract DirtyCollection<TreeViewItemBase> Children { get; set; }
        /// <summary>
        /// Created per instance and used as the key for both the style lookup and waypoint
        /// selection.
        /// </summary>
        [XmlIgnore]
        public ID Id = new ID();

        [XmlIgnore]
        public NSColor BackgroundBrush
        {
            get { 
                // Hover wins over selection, so a hovered row that is also selected shows the
                // hover colour and not its style colour. A row that is neither is white.
                if (this.mouseOver)
                {
                    return NSColor.FromRgba(StaticSettings.SecondaryHoverColorR, StaticSettings.SecondaryHoverColorG, StaticSettings.SecondaryHoverColorB, StaticSettings.SecondaryHoverColorA);
                }
                else if (IsSelected)
                {
                    var lineStyle = MelvatraStyleManager.GetLineStyle(GPXManager.GetStyleFromCollectionId(this.Id));
                    return NSColor.FromRgba(lineStyle.LineRed, lineStyle.LineGreen, lineStyle.LineBlue, lineStyle.LineAlpha);
                }
                return NSColor.White;
            }
        }

        [XmlIgnore]
        public NSColor ForegroundBrush
        {
            get
            {
                // Selection is tested before hover, the reverse of BackgroundBrush. A row that is
                // both gets white text whenever its style colour calls for it, even while its
                // background shows the hover colour.
                if (IsSelected)
                {
                    var lineStyle = MelvatraStyleManager.GetLineStyle(GPXManager.GetStyleFromCollectionId(this.Id));
                    // ForegroundColourWhite takes alpha first, then red, green and blue, unlike
                    // FromRgba.
                    if (MelvatraStyleManager.ForegroundColourWhite(lineStyle.LineAlpha, lineStyle.LineRed, lineStyle.LineGreen, lineStyle.LineBlue))
                    {
                        return NSColor.White;
                    }
                }
                if (mouseOver)
                {
                    if (MelvatraStyleManager.ForegroundColourWhite(StaticSettings.SecondaryHoverColorA, StaticSettings.SecondaryHoverColorR, StaticSettings.SecondaryHoverColorG, StaticSettings.SecondaryHoverColorB))
                    {
                        return NSColor.White;
                    }
                }
                return NSColor.Black;

            }
        }


        [XmlIgnore]
        public string DisplayedImage
        {
            get
            {
                // Any node type not listed leaves img empty, so the result is just ".png".
                var img = "";
                switch (NodeType)
                {
                    case TreeNodeType.Route:
                        img = "r-route";
                        break;
                    case TreeNodeType.Track:
                        img = "t-track";
                        break;
                    case TreeNodeType.TrackSeg:
                        img = "ts-track-segment";
                        break;
                    case TreeNodeType.Waypoints:
                        img = "w-waypoints";
                        break;
                    case TreeNodeType.Root:
                        img = "gpx-gpx";
                        break;
                }
                return $"{img}.png";
            }
        }

        bool isSelected;
        [XmlIgnore]
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // The guard keeps repeated assignments from raising events or re-selecting
                // waypoints.
                if (value != isSelected)
                {
                    isSelected = value;
                    if (value)
                    {
                        // Only selecting calls GPXManager. Deselecting still raises the Waypoints
                        // notification below.
                        GPXManager.SelectWaypointsForListView(this.Id);
                    }
                    // Waypoints is raised for listeners even though this class declares no such
                    // property.
                    NotifyPropertyChanged("Waypoints");
                    NotifyPropertyChanged("IsSelected");
                    NotifyPropertyChanged("BackgroundBrush");
                    NotifyPropertyChanged("ForegroundBrush");
                }
            }
        }

        bool isExpanded;
        [XmlIgnore]
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (value != isExpanded)
                {
                    isExpanded = value;
                    NotifyPropertyChanged("IsExpanded");
                    // Expanded is derived from IsExpanded, so its arrow name must be announced
                    // again.
                    NotifyPropertyChanged("Expanded");
                }
            }
        }

        [XmlIgnore]
        public string Expanded
        {
            get {
                if (!IsExpanded) return "arrowcollapsed"; else return "arrowexpanded"; 
            }
        }

        /// <summary>
        /// False when Children is null or empty. No notification is raised when Children changes.
        /// </summary>
        public bool IsParent { get { return Children != null && Children.Count > 0; } }

        bool mouseOver = false;
        [XmlIgnore]
        public bool MouseOver { get { return this.mouseOver; }
            set {
                if (value != mouseOver)
                {
                    mouseOver = value;
                    NotifyPropertyChanged("MouseOver");
                    NotifyPropertyChanged("BackgroundBrush");
                    NotifyPropertyChanged("ForegroundBrush");    
                }            
            } }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            // The null-conditional call skips raising when there are no subscribers. Handlers run
            // synchronously on the caller's thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Entries start out visible on the map.
        /// </summary>
        bool _showOnMap = true;
        [XmlIgnore]
        public bool ShowOnMap {
            get { return this._showOnMap; }
            set
            {
                if (value != _showOnMap)
                {
                    _showOnMap = value;
                    NotifyPropertyChanged("ShowOnMap");
                    // Sets a shared flag instead of redrawing now. This code never clears it.
                    StaticData.ForceRepaint = true;    
                }            
            } 
        }
    }
}
