using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using OMN2.Grids;
using OMN2.Models;
using OMN2.Utils;
using OMN2Core.GPX;
using OMN2Core.Utils;

namespace OMN2.Map
{
	/// <summary>
	/// In deze klasse wordt de route opgeslagen, met de styles en de stats.
	/// </summary>
	[System.SerializableAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute("rte", Namespace = "http://www.topografix.com/GPX/1/1")]
	public class Route : TreeViewItemBase
	{
	    private bool _isDirty;
	    private string cmtField;
	    private string descField;
	    private extensions extensionsField;
	    private LineStyle lineStyle;
	    private DirtyCollection<link> linkField;
	    private string nameField;
	    private string numberField;
	    private DirtyCollection<Waypoint> rteptField;
	    private string srcField;
	    [XmlIgnore]
	    private string typeField;
	    private WpStyle wpStyle;

		/// <summary>
		/// Constructor.
		/// </summary>
		public Route()
		{
		    rteptField = new DirtyCollection<Waypoint>();
		    rteptField.PropertyChanged += IsDirty_PropertyChanged;

		    linkField = new DirtyCollection<link>();
		    linkField.PropertyChanged += IsDirty_PropertyChanged;

		    rteptField.CollectionChanged += RteptField_CollectionChanged;

            WpStyle = MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultRtPtIconStyle);
            LineStyle = MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultRtLineStyle);
        }

		/// <summary>
		/// Override van de NodeType. Deze zal altijd van het type Route zijn.
		/// </summary>
		public override TreeNodeType NodeType
		{
			get { return TreeNodeType.Route; }
		}

	    /// <summary>
	    /// Override. De children in deze klass worden niet gebruikt. We returnen een lege instantie van DirtyCollection.
	    /// </summary>
	    [XmlIgnore]
	    public override DirtyCollection<TreeViewItemBase> Children
	    {
	        get { return new DirtyCollection<TreeViewItemBase>(); }
	        set { }
	    }

	    /// <summary>
		/// De dirty vlag. Deze wordt gezet bij een verandering van de route. Bij true wordt er een NotifyPropertyChanged gestuurd.
		/// <para/>
		/// <br/>false - Geen verandering
		/// <br/>true - Verandering
		/// </summary>
        [XmlIgnore]
        public bool IsDirty
		{
			get => _isDirty;
		    set
			{
				_isDirty = value;
				if (_isDirty)
				{
					NotifyPropertyChanged("IsDirty");
				}
            }
		}

        /// <summary>
        /// Controlle op of de route een of meerdere geselcteerde waypoints bevatten.
        /// </summary>
        [XmlIgnore]
        public bool HasOneOrMoreSelectedWps
        {
            get
            {
                bool hasOne;
                lock (this.RoutePoints)
                hasOne = RoutePoints.Any(routePoint => routePoint.IsSelected);
                return hasOne;
            }
        }



        #region DataBinding

        /// <summary>
        /// De naam van de route.
        /// </summary>
        public override string name
        {
            get => !string.IsNullOrEmpty(nameField) ? nameField?.Replace("\n", "").Trim() : "Unnamed";
	        set
	        {
                nameField = value;
	            IsDirty = true;
                NotifyPropertyChanged("name");
	        }
        }

	    public string cmt
	    {
	        get => cmtField;
	        set => cmtField = value;
	    }

	    public string desc
	    {
	        get => descField;
	        set => descField = value;
	    }

	    public string src
	    {
	        get => srcField;
	        set => srcField = value;
	    }

	    [XmlElement("link")]
	    public DirtyCollection<link> link
	    {
	        get => linkField;
	        set => linkField = value;
	    }

	    [XmlElement(DataType = "nonNegativeInteger")]
	    public string number
	    {
	        get => numberField;
	        set => numberField = value;
	    }

	    public string type
	    {
	        get => typeField;
	        set => typeField = value;
	    }

	    public extensions extensions
	    {
	        get => extensionsField;
	        set => extensionsField = value;
	    }

	    [XmlElement("rtept")]
	    public DirtyCollection<Waypoint> RoutePoints
	    {
	        get => rteptField;
	        set => rteptField = value;
	    }


	    [XmlIgnore]
	    public LineStyle LineStyle {
	        get
	        {
	            lock (this.RoutePoints)
	            foreach (var routePoint in RoutePoints)
	            {
                    if(routePoint.LineStyle != null)
                        return routePoint.LineStyle;
	            }
                    return lineStyle;
	        }
	        set
	        {
	            if (lineStyle == value) return;
	            lineStyle = value;
	            IsDirty = true;
	        }
	    }

	    [XmlIgnore]
	    public WpStyle WpStyle
	    {
	        get
	        {
                lock (this.RoutePoints)
                    foreach (var routePoint in RoutePoints)
	            {
	                if (routePoint.WpStyle != null)
	                    return routePoint.WpStyle;
	            }
	            return wpStyle;
        }
	        set
	        {
	            if (wpStyle == value)
	                return;
	            wpStyle = value;
	            IsDirty = true;
            }
	    }


        [XmlIgnore]
	    public List<string> WpStyles
	    {
	        get
	        {
                HashSet<string> set = new HashSet<string>();
                lock (this.RoutePoints)
                    foreach (var routePoint in RoutePoints)
	                {
	                    set.Add(routePoint.WpStyleName.ToLowerInvariant());
	                }
	            return set.ToList();
            }
        }

	    [XmlIgnore]
	    public List<string> LineStyles
	    {
	        get
	        {
                HashSet<string> set = new HashSet<string>();
                if(RoutePoints.Count > 1)
	            lock (this.RoutePoints)
                    for (int i = 1; i < RoutePoints.Count; i++)
	                {
	                    var routePoint = RoutePoints[i];
                        set.Add(routePoint.LineStyleName.ToLowerInvariant());
                    }
	            return set.ToList();
            }
        }

        /// <summary>
        /// Read-only variabele die de meest voorkomende waypointstijl in de route zal teruggeven.
        /// </summary>
        [XmlIgnore]
	    public string WpStyleMostCommon
	    {
	        get
	        {
                List<string> list = new List<string>();
                foreach (var routePoint in RoutePoints)
	            {
	                list.Add(routePoint.WpStyleName);
	            }
	            if (list.Count < 1)
	            {
	                return "";
	            }

	            return
	                list.GroupBy(x => x)
	                    .Select(g => new {g, count = g.Count()})
	                    .OrderByDescending(a => a.count)
	                    .Select(a => new {Value = a.g.Key, a.count})
	                    .First().Value;
            }
        }

        /// <summary>
        /// Read-only variabele die de meest voorkomende lijnsoort in de route zal teruggeven.
        /// </summary>
        [XmlIgnore]
        public string LineStyleMostCommon
	    {
	        get
	        {
                var list = new List<string>();
                lock (this.RoutePoints)
                    foreach (var routePoint in RoutePoints)
	                {
	                    list.Add(routePoint.LineStyleName);
	                }
	            if (list.Count < 1)
	            {
	                return "";
	            }
	            return
	                list.GroupBy(x => x)
	                    .Select(g => new {g, count = g.Count()})
	                    .OrderByDescending(a => a.count)
	                    .Select(a => new {Value = a.g.Key, a.count})
	                    .First().Value;
        }
	    }


        [XmlIgnore]
	    public string RoutePointCount => RoutePoints.Count.ToString();
	    #endregion

	    public void SetWpStyleExtension(string aStyleName)
	    {
	        MelvatraStyleXMLHelper.SetStyleExtensionWp(ref extensionsField, aStyleName);
	    }

        public void SetWpStyle(string aStyleName)
        {
            WpStyle tWpStyle = MelvatraStyleManager.GetWpStyle(aStyleName);
            WpStyle = tWpStyle;
            lock (this.RoutePoints)
                System.Threading.Tasks.Parallel.ForEach(RoutePoints, (waypoint) =>
                {
                    waypoint.WpStyle = tWpStyle;
                });
        }

        public void SetLineStyleExtension(string aStyleName)
        {
            MelvatraStyleXMLHelper.SetStyleExtensionLine(ref extensionsField, aStyleName);
        }

        public void SetLineStyle(string aStyleName)
        {
            LineStyle tLineStyle = MelvatraStyleManager.GetLineStyle(aStyleName);
            LineStyle = tLineStyle;
            System.Threading.Tasks.Parallel.ForEach(RoutePoints, (waypoint) =>
            {
                waypoint.LineStyle = tLineStyle;
            });
            NotifyPropertyChanged("BackgroundBrush");
            NotifyPropertyChanged("ForegroundBrush");
        }
        private void RteptField_CollectionChanged(object sender,
	        System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	    {
	        IsDirty = true;
            NotifyPropertyChanged("Waypoints");
	    }

        #region IsDirty

        /// <summary>
        /// Property changed event binding. De route zet de dirty vlag als een van de collecties dirty wordt.
        /// </summary>
        /// <param name="sender">Waarvan de 'changed' is afgevuurd</param>
        /// <param name="e">De eventdata.</param>
        private void IsDirty_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDirty")
                IsDirty = true;
        }
        #endregion

        public bool ShouldSerializename()
        {
            return !string.IsNullOrEmpty(name);
        }

        public bool ShouldSerializecmt()
        {
            return !string.IsNullOrEmpty(cmt);
        }

        public bool ShouldSerializedesc()
        {
            return !string.IsNullOrEmpty(desc);
        }

        public bool ShouldSerializesrc()
        {
            return !string.IsNullOrEmpty(src);
        }

        public bool ShouldSerializetype()
        {
            return !string.IsNullOrEmpty(type);
        }

        public bool ShouldSerializenumber()
        {
            return !string.IsNullOrEmpty(number);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberNameAttribute()] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Voegt een waypoint toe aan de route.
        /// </summary>
        /// <param name="waypoint">De waypoint om toe te voegen</param>
        public void AddWaypoint(Waypoint waypoint)
        {
            waypoint.WpStyle = this.WpStyle ?? MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultWpIconStyle);
            waypoint.LineStyle = this.LineStyle ?? MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultRtLineStyle);
            lock (this.RoutePoints)
                this.RoutePoints.Add(waypoint);
            waypoint.Parent = this.RoutePoints;
            this.StatsReset();
            GPXManager.GetGpxFromId(Id)?.StatsReset();
        }

        /// <summary>
        /// Vergaart de pixelpunten van alle waypoints in de route.
        /// </summary>
        /// <param name="aMtzi">De dempingszoom</param>
        /// <returns>Een lijst met pixelpunten</returns>
        public List<PixelPoint> PixelPointList(int aMtzi)
        {
            List<PixelPoint> pixelPoints = new List<PixelPoint>();

            foreach (var wp in RoutePoints)
            {
                pixelPoints.Add(wp.PixelPoint(aMtzi));
            }
            return pixelPoints;
        }

        /// <summary>
        /// Calculeert de stats van de route.
        /// </summary>
        public override void CalculateStats()
        {
            CalculateCollectionStats(RoutePoints);
            GPXManager.GetGpxFromId(Id)?.CalculateStats();
        }
	}
}
