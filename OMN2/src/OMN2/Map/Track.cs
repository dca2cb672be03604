namespace OMN2.Map {
    using System.Xml.Serialization;
    using System;
    using System.Linq;
    using OMN2Core.GPX;
    using OMN2Core.Utils;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using OMN2.Utils;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("trk", Namespace="http://www.topografix.com/GPX/1/1")]
    public class Track : TreeViewItemBase {
        
        private string nameField;
        
        private string cmtField;
        
        private string descField;
        
        private string srcField;
        
        private DirtyCollection<link> linkField;
        
        private string numberField;
        
        private string typeField;
        
        private extensions extensionsField;
        
        private DirtyCollection<trkseg> trksegField;

        private bool _isDirty;
        private Models.LineStyle lineStyle;
        private Models.WpStyle wpStyle;

        [XmlIgnore]
        public override DirtyCollection<TreeViewItemBase> Children {
            get {
                DirtyCollection<TreeViewItemBase> segs = new DirtyCollection<TreeViewItemBase>();
                foreach (trkseg seg in trksegField) {
                    segs.Add(seg);
                }
                return segs;
            }
            set { }
        }
        private bool _showOnMap = true;
        [XmlIgnore]
        public bool ShowOnMap {
            get {
                return _showOnMap;
            }
            set {
                if (value != _showOnMap) {
                    foreach (var seg in trksegField) {
                        seg.ShowOnMap = value;
                    }
                    _showOnMap = value;
                    NotifyPropertyChanged("ShowOnMap");
                    StaticData.ForceRepaint = true;
                }
            }
        }

        [XmlIgnore]
        public bool IsDirty {
            get {
                return _isDirty;
            }
            set {
                _isDirty = value;
                if (_isDirty) NotifyPropertyChanged("IsDirty");
            }
        }

        public void SetWpStyleExtension(String aStyleName) {
            Models.MelvatraStyleXMLHelper.SetStyleExtensionWp(ref extensionsField, aStyleName);
        }
        public void SetWpStyle(string aStyleName) {
            Models.WpStyle tWpStyle = Models.MelvatraStyleManager.GetWpStyle(aStyleName);
            WpStyle = tWpStyle;
            foreach (trkseg seg in trkseg) {
                seg.WpStyle = tWpStyle;
                lock (seg.TrackPoints) {
                    Parallel.ForEach(seg.TrackPoints,
                    (tp) => {
                        tp.WpStyle = tWpStyle;
                    });
                }
            }
        }

        public void SetLineStyleExtension(String aStyleName) {
            Models.MelvatraStyleXMLHelper.SetStyleExtensionLine(ref extensionsField, aStyleName);
        }
        public void SetLineStyle(string aStyleName) {
            Models.LineStyle tLineStyle = Models.MelvatraStyleManager.GetLineStyle(aStyleName);
            LineStyle = tLineStyle;
            foreach (trkseg seg in trkseg) {
                seg.LineStyle = tLineStyle;
                lock (seg.TrackPoints) {
                    Parallel.ForEach(seg.TrackPoints,
                    (tp) => {
                        tp.LineStyle = tLineStyle;
                    });
                }
            }
            NotifyPropertyChanged("BackgroundBrush");
            NotifyPropertyChanged("ForegroundBrush");
        }
        [XmlIgnore]
        public string WpStyleMostCommon {
            get {
                List<string> styles = new List<string>();
                foreach (trkseg seg in trkseg) {
                    lock (seg.TrackPoints) {
                        foreach (Waypoint wp in seg.TrackPoints) {
                            styles.Add(wp.WpStyleName);
                        }
                    }
                }
                if (styles.Count < 1) return "";
                    
                return styles
                    .GroupBy(x => x)
                    .Select(g => new { g, count = g.Count() })
                    .OrderByDescending(a => a.count)
                    .Select(a => new KeyValuePair<string, int>(a.g.Key, a.count))
                    .First().Key;
            }
        }
        [XmlIgnore]
        public string LineStyleMostCommon {
            get {
                List<string> styles = new List<string>();
                foreach (trkseg seg in trkseg) {
                    lock (seg.TrackPoints) {
                        foreach (Waypoint wp in seg.TrackPoints) {
                            styles.Add(wp.LineStyleName);
                        }
                    }
                }
                if (styles.Count < 1) return "";

                return styles
                    .GroupBy(x => x)
                    .Select(g => new { g, count = g.Count() })
                    .OrderByDescending(a => a.count)
                    .Select(a => new KeyValuePair<string, int>(a.g.Key, a.count))
                    .First().Key;
            }
        }
        public override TreeNodeType NodeType {
            get {
                return TreeNodeType.Track;
            }
        }
        public Track() {
            trksegField = new DirtyCollection<trkseg>();
            trksegField.PropertyChanged += IsDirty_PropertyChanged;
            trksegField.CollectionChanged += TrksegField_CollectionChanged;
            linkField = new DirtyCollection<link>();
            linkField.PropertyChanged += IsDirty_PropertyChanged;
            WpStyle = Models.MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultTkIconStyle);
            LineStyle = Models.MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultTkLineStyle);
        }
        private void TrksegField_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            IsDirty = true;
            NotifyPropertyChanged("Waypoints");
        }
        private void IsDirty_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "IsDirty") {
                IsDirty = true;
            }
            if (e.PropertyName == "ShowOnMap") {
                foreach (var seg in trksegField) {
                    if (seg.ShowOnMap) {
                        _showOnMap = true;
                        NotifyPropertyChanged("ShowOnMap");
                        return;
                    }
                }
                _showOnMap = false;
                NotifyPropertyChanged("ShowOnMap");
                return;
            }
            if (e.PropertyName == "IsSelected") {
                NotifyPropertyChanged("IsSelected");
            }
            if (e.PropertyName == "Children") {
                NotifyPropertyChanged("Children");
            }
            if (e.PropertyName == "Waypoints") {
                NotifyPropertyChanged("Waypoints");
            }
        }
        public bool ShouldSerializename() {
            return (!string.IsNullOrEmpty(name));
        }

        public bool ShouldSerializecmt() {
            return (!string.IsNullOrEmpty(cmt));
        }

        public bool ShouldSerializedesc() {
            return (!string.IsNullOrEmpty(desc));
        }

        public bool ShouldSerializesrc() {
            return (!string.IsNullOrEmpty(src));
        }

        public bool ShouldSerializetype() {
            return (!string.IsNullOrEmpty(type));
        }

        public bool ShouldSerializenumber() {
            return (!string.IsNullOrEmpty(number));
        }

        public override string name {
            get {
                if (nameField == null) return null;
                return nameField.Replace("\n", "").Trim();
            }
            set {
                nameField = value;
                IsDirty = true;
                NotifyPropertyChanged("name");
            }
        }

        public string cmt {
            get {
                return this.cmtField;
            }
            set {
                this.cmtField = value;
            }
        }
        
        public string desc {
            get {
                return this.descField;
            }
            set {
                this.descField = value;
            }
        }
        
        public string src {
            get {
                return this.srcField;
            }
            set {
                this.srcField = value;
            }
        }
        
        [XmlElement("link")]
        public DirtyCollection<link> link {
            get {
                return this.linkField;
            }
            set {
                this.linkField = value;
            }
        }
        
        [XmlElement(DataType="nonNegativeInteger")]
        public string number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        public extensions extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }
        
        [XmlElement("trkseg")]
        public DirtyCollection<trkseg> trkseg {
            get {
                return this.trksegField;
            }
            set {
                this.trksegField = value;
            }
        }

        public bool HasOneOrMoreSelectedTrkPts {
            get {
                foreach (trkseg seg in trkseg) {
                    lock (seg.TrackPoints) {
                        if (seg.TrackPoints.Any(
                            routePoint => routePoint.IsSelected)) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        [XmlIgnore]
        public Models.LineStyle LineStyle {
            get {
                foreach (trkseg seg in trkseg) {
                    lock (seg.TrackPoints) {
                        foreach (Waypoint wp in seg.TrackPoints) {
                            if (wp.LineStyle != null) {
                                return wp.LineStyle;
                            }
                        }
                    }
                }
                return lineStyle;
            }
            set {
                if (ReferenceEquals(lineStyle, value)) {
                    return;
                }
                lineStyle = value;
                IsDirty = true;
            }
        }
        [XmlIgnore]
        public Models.WpStyle WpStyle {
            get {
                foreach (trkseg seg in trkseg) {
                    lock (seg.TrackPoints) {
                        foreach (Waypoint wp in seg.TrackPoints) {
                            if (wp.WpStyle != null) {
                                return wp.WpStyle;
                            }
                        }
                    }
                }
                return wpStyle;
            }
            set {
                if (ReferenceEquals(wpStyle, value)) {
                    return;
                }
                wpStyle = value;
                IsDirty = true;
            }
        }
        [XmlIgnore]
        public List<string> WpStyles {
            get {
                var styles = new HashSet<string>();
                foreach (trkseg seg in trkseg) {
                    lock (seg.TrackPoints) { 
                        foreach (Waypoint wp in seg.TrackPoints) {
                            styles.Add(wp.WpStyleName.ToLowerInvariant());
                        }
                    }
                }
                return styles.ToList();
            }
        }
        [XmlIgnore]
        public List<string> LineStyles {
            get {
                var result = new HashSet<string>();
                foreach (trkseg seg in trkseg) {
                    lock (seg.TrackPoints) {
                        if (seg.TrackPoints.Count > 1) {
                            for (int j = 1; j < seg.TrackPoints.Count; j++) {
                                var wp = seg.TrackPoints[j];
                                result.Add(wp.LineStyleName.ToLowerInvariant());
                            }
                        }
                    }
                }
                return result.ToList();
            }
        }
        [XmlIgnore]
        public string TrackPointsCount {
            get {
                int counter = 0;
                foreach (trkseg seg in trkseg) {
                    counter += seg.TrackPoints.Count;
                }
                return counter.ToString();
            }
        }
        public List<Grids.PixelPoint> PixelPointList(int aMtzi) {
            var result = new List<Grids.PixelPoint>();
            foreach (trkseg trackSeg in trkseg) {
                result.AddRange(trackSeg.PixelPointList(aMtzi));
            }
            return result;
        }
        public override void CalculateStats() {
            double totalDistance = 0;
            double hiddenDistance = 0;
            double minHeight = double.MaxValue;
            double maxHeight = double.MinValue;
            double ascent = 0;
            double descent = 0;
            double area = 0;
            TimeSpan estimatedTime = new TimeSpan(0);
            foreach (trkseg seg in trkseg) {
                totalDistance += seg.TotalDistance;
                hiddenDistance += seg.TotalHiddenDistance;
                minHeight = Math.Min(minHeight, seg.CumulativeMinHeight);
                maxHeight = Math.Max(maxHeight, seg.CumulativeMaxHeight);
                ascent += seg.TotalAscent;
                descent += seg.TotalDescent;
                estimatedTime += seg.TotalEstimatedTime;
                area += seg.Area;
            }
            _distance = _totalDistance = totalDistance;
            _hiddenDistance = _totalHiddenDistance = hiddenDistance;
            _minHeight = _cumulativeMinHeight = minHeight;
            _maxHeight = _cumulativeMaxHeight = maxHeight;
            _ascent = _totalAscent = ascent;
            _descent = _totalDescent = descent;
            _totalEstimatedTime = _estimatedTime = estimatedTime;
            _area = area;
            GPXManager.GetGpxFromId(Id)?.CalculateStats();
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
    public class trkseg : TreeViewItemBase {

        private bool _isDirty;

        private DirtyCollection<Waypoint> trkptField;
        
        private extensions extensionsField;
        private Models.LineStyle lineStyle;
        private Models.WpStyle wpStyle;

        [XmlIgnore]
        public override DirtyCollection<TreeViewItemBase> Children {
            get { return new DirtyCollection<TreeViewItemBase>(); }
            set {}
        }
        [XmlIgnore]
        public override TreeNodeType NodeType {
            get {
                return TreeNodeType.TrackSeg;
            }           
        }
        [XmlIgnore]
        public override string name { 
            get { return "Segment"; }
            set {}
        }

        [XmlIgnore]
        public bool IsDirty {
            get {
                return _isDirty;
            }
            set {
                _isDirty = value;
                if (_isDirty) NotifyPropertyChanged("IsDirty");
            }
        }

        public void SetWpStyleExtension(String aStyleName) {
            Models.MelvatraStyleXMLHelper.SetStyleExtensionWp(ref extensionsField, aStyleName);
        }
        public void SetWpStyle(string aStyleName) {
            Models.WpStyle tWpStyle = Models.MelvatraStyleManager.GetWpStyle(aStyleName);
            WpStyle = tWpStyle;
            lock (TrackPoints) {
                Parallel.ForEach(TrackPoints,
                (waypoint) => {
                    waypoint.WpStyle = tWpStyle;
                });
            }
        }

        public void SetLineStyleExtension(string aStyleName) {
            Models.MelvatraStyleXMLHelper.SetStyleExtensionLine(ref extensionsField, aStyleName);
        }
        public void SetLineStyle(string aStyleName) {
            Models.LineStyle tLineStyle = Models.MelvatraStyleManager.GetLineStyle(aStyleName);
            LineStyle = tLineStyle;
            lock (TrackPoints) {
                Parallel.ForEach(TrackPoints,
                (waypoint) => {
                    waypoint.LineStyle = tLineStyle;
                });
            }
            NotifyPropertyChanged("BackgroundBrush");
            NotifyPropertyChanged("ForegroundBrush");
        }
        [XmlIgnore]
        public string WpStyleMostCommon {
            get {
                List<string> styles = new List<string>();
                lock (TrackPoints) {
                    foreach (Waypoint wp in TrackPoints) {
                        styles.Add(wp.WpStyleName);
                    }
                }
                if (styles.Count < 1) return "";

                return styles
                    .GroupBy(x => x)
                    .Select(g => new { g, count = g.Count() })
                    .OrderByDescending(a => a.count)
                    .Select(a => new KeyValuePair<string, int>(a.g.Key, a.count))
                    .First().Key;
            }
        }
        [XmlIgnore]
        public string LineStyleMostCommon {
            get {
                List<string> styles = new List<string>();
                lock (TrackPoints) {
                    foreach (Waypoint wp in TrackPoints) {
                        styles.Add(wp.LineStyleName);
                    }
                }
                if (styles.Count < 1) return "";
                return styles
                    .GroupBy(x => x)
                    .Select(g => new { g, count = g.Count() })
                    .OrderByDescending(a => a.count)
                    .Select(a => new KeyValuePair<string, int>(a.g.Key, a.count))
                    .First().Key;
            }
        }

        public trkseg() {
            trkptField = new DirtyCollection<Waypoint>();
            trkptField.PropertyChanged += IsDirty_PropertyChanged;
            trkptField.CollectionChanged += TrkptField_CollectionChanged;
            WpStyle = Models.MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultTkIconStyle);
            LineStyle = Models.MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultTkLineStyle);
        }
        private void TrkptField_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            IsDirty = true;
            NotifyPropertyChanged("Waypoints");
        }
        private void IsDirty_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "IsDirty") {
                IsDirty = true;
            }
            if (e.PropertyName == "IsSelected") {
                NotifyPropertyChanged("IsSelected");
            }
        }
        
        [XmlElement("trkpt")]
        public DirtyCollection<Waypoint> TrackPoints {
            get {
                return this.trkptField;
            }
            set {
                this.trkptField = value;
            }
        }
        
        public extensions extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }

        public bool HasOneOrMoreSelectedTrkPts {
            get {
                bool result;
                lock (TrackPoints) {
                    result = TrackPoints.Any(
                        routePoint => routePoint.IsSelected);
                }
                return result;
            }
        }
        [XmlIgnore]
        public Models.LineStyle LineStyle {
            get {
                lock (TrackPoints) {
                    foreach (Waypoint wp in TrackPoints) {
                        if (wp.LineStyle != null) {
                            return wp.LineStyle;
                        }
                    }
                }
                return lineStyle;
            }
            set {
                if (ReferenceEquals(lineStyle, value)) {
                    return;
                }
                lineStyle = value;
                IsDirty = true;
            }
        }
        [XmlIgnore]
        public Models.WpStyle WpStyle {
            get {
                lock (TrackPoints) {
                    foreach (Waypoint wp in TrackPoints) {
                        if (wp.WpStyle != null) {
                            return wp.WpStyle;
                        }
                    }
                }
                return wpStyle;
            }
            set {
                if (ReferenceEquals(wpStyle, value)) {
                    return;
                }
                wpStyle = value;
                IsDirty = true;
            }
        }
        [XmlIgnore]
        public List<string> WpStyles {
            get {
                var result = new HashSet<string>();
                lock (TrackPoints) {
                    foreach (Waypoint wp in TrackPoints) {
                        result.Add(wp.WpStyleName.ToLowerInvariant());
                    }
                }
                return result.ToList();
            }
        }
        [XmlIgnore]
        public List<string> LineStyles {
            get {
                var result = new HashSet<string>();
                if (TrackPoints.Count > 1) {
                    lock (TrackPoints) {
                        for (int j = 1; j < TrackPoints.Count; j++) {
                            var wp = TrackPoints[j];
                            result.Add(wp.LineStyleName.ToLowerInvariant());
                        }
                    }
                }
                return result.ToList();
            }
        }
        [XmlIgnore]
        public string TrackPointsCount { get { return TrackPoints.Count.ToString(); } }
        public List<Grids.PixelPoint> PixelPointList(int aMtzi) {
            var result = new List<Grids.PixelPoint>();
            lock (TrackPoints) {
                foreach (Waypoint wp in TrackPoints) {
                    result.Add(wp.PixelPoint(aMtzi));
                }
            }
            return result;
        }
        public void AddWaypoint(Waypoint waypoint) {
            waypoint.WpStyle = WpStyle ?? Models.MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultTkIconStyle);
            waypoint.LineStyle = LineStyle ?? Models.MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultTkLineStyle);
            waypoint.Parent = trkptField;
            lock (trkptField) {
                trkptField.Add(waypoint);
            }
            StatsReset();
            Track track = GPXManager.GetTrackFromTrackSeg(Id);
            track?.StatsReset();
            var gpx = GPXManager.GetGpxFromId(Id);
            gpx?.StatsReset();
        }
        public override void CalculateStats() {
            CalculateCollectionStats(TrackPoints);

            Track track = GPXManager.GetTrackFromTrackSeg(Id);
            track?.StatsReset();

            var gpx = GPXManager.GetGpxFromId(Id);
            gpx?.StatsReset();
        }
    }    
}
