using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2.Models;
using OMN2.Utils;
using OMN2.ViewModels;
using BRATAVIA.Shared.ViewModels;
using OMN2Core.GPX;
using OMN2Core.Grids;
using OMN2Core.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Xml.Serialization;

namespace OMN2.Map
{
	[Serializable]
	[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
	[DesignerCategory("code")]
	[XmlType("wpt", Namespace = "http://www.topografix.com/GPX/1/1")]
	public class Waypoint : OMN2Core.GPX.GPX11.Statistics, INotifyPropertyChanged
	{
		private decimal ageofdgpsdataField;
		private bool ageofdgpsdataFieldSpecified;
		private string cmtField;
		private string descField;
		private string dgpsidField;
		private decimal eleField;
		private bool eleFieldSpecified;
		private extensions extensionsField;
		private fix fixField;
		private bool fixFieldSpecified;
		private decimal geoidheightField;
		private bool geoidheightFieldSpecified;
		private decimal hdopField;
		private bool hdopFieldSpecified;
		private decimal latField;
		private DirtyCollection<link> linkField;
		private decimal lonField;
		private decimal magvarField;
		private bool magvarFieldSpecified;
		private string nameField;
		private decimal pdopField;
		private bool pdopFieldSpecified;
		private string satField;
		private string srcField;
		private string symField;
		private DateTime timeField;
		private bool timeFieldSpecified;
		private string typeField;
		private decimal vdopField;
		private bool vdopFieldSpecified;
		private GPGrid_WGS84 wgs84Field;

		private DirtyCollection<Waypoint> _parent;
		[XmlIgnore]
		public DirtyCollection<Waypoint> Parent
		{
			get
			{
				return this._parent ?? (this._parent = GPXManager.GetWaypointsCollection(this.Id));
			}
			set
			{
				this._parent = value;
			}
		}

		private TreeNodeType _parentType;
		[XmlIgnore]
		public OMN2Core.GPX.TreeNodeType ParentType
		{
			get
			{
				if (this._parentType == TreeNodeType.Nothing)
				{
					this._parentType = GPXManager.GetTreeNodeType(this.Id);
					this.StatsPropertyChanged();
				}

				return this._parentType;
			}
			set
			{
				this._parentType = value;
			}
		}

		private readonly System.Timers.Timer aTimer = new System.Timers.Timer();
		[XmlIgnore]
		public ID Id = new ID();
		private bool _isSelected;
		private bool _isExpanded;
		private bool _isDirty;
		private bool _mouseOver;

		[XmlIgnore]
		public bool IsSelected { get { return this._isSelected; } set { if (this._isSelected == value) { return; } this._isSelected = value; OnPropertyChanged("IsSelected"); OnPropertyChanged("MouseOverShiftCtrl"); } }
		[XmlIgnore]
		public bool IsExpanded { get { return this._isExpanded; } set { if (this._isExpanded == value) { return; } this._isExpanded = value;  OnPropertyChanged("IsExpanded"); } }
		[XmlIgnore]
		public bool IsDirty { get { return this._isDirty; } set { this._isDirty = value; if (this._isDirty) { OnPropertyChanged("IsDirty"); } } }
		[XmlIgnore]
		public bool MouseOver { get { return this._mouseOver; } set { if (this._mouseOver == value) { return; } this._mouseOver = value; OnPropertyChanged("MouseOver"); OnPropertyChanged("MouseOverShiftCtrl"); } }
		[XmlIgnore]
		public bool MouseOverShiftCtrl { get { if ((StaticData.ShiftDown || StaticData.CtrlKeyDown) && this._isSelected) { return false; } return this._mouseOver; } }


		[XmlIgnore]
		public GPGrid_WGS84 wgs84
		{
			get
			{
				if (this.wgs84Field == null) { this.wgs84Field = new GPGrid_WGS84((double)this.lat, (double)this.lon); }
				return this.wgs84Field;
			}
			set
			{
				this.wgs84Field = value;
				OnPropertyChanged("wgs84"); OnPropertyChanged("GridPosition");
			}
		}

		private string _gridRef;
		private bool _lockCalculation = false;
		[XmlIgnore]
		public string GridPosition
		{
			get
			{
				if (this.wgs84 == null) { this.wgs84 = new GPGrid_WGS84((double)this.lat, (double)this.lon); }

				if (this._lockCalculation || this.wgs84Field == null)
				{
					return this._gridRef;
				}

				this._lockCalculation = true;

				aTimer.Elapsed -= new ElapsedEventHandler(OnTimedEvent);
				aTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
				aTimer.Interval = 100;
				aTimer.Enabled = true;
				aTimer.AutoReset = false;

				GP tmp = new GP(GPDatum.WGS84, this.wgs84Field.longitudeValue, this.wgs84Field.latitudeValue);
				tmp.ConvertTo(StaticSettings.Datum);
				this._gridRef = tmp.coordinatePoint.ToString();

				return this._gridRef;
			}
			set
			{ }
		}

		private DateTime _adjustedTime = DateTime.MinValue;

		private List<PixelPoint> pixelPointField;

		[XmlIgnore]
		public List<PixelPoint> PixelPointList { get { return this.pixelPointField ?? (this.pixelPointField = new List<PixelPoint>()); } set { this.pixelPointField = value; } }

		public decimal ele
		{
			get
			{
				if (!this.eleFieldSpecified)
				{
					System.Nullable<double> height = OMN2.Grids.Height.HeightsAccesor.GetHeight(this);

					if (height.HasValue)
					{
						this.eleField = (decimal)height.Value;
						this.eleSpecified = true;
					}
				}

				return this.eleField;
			}
			set
			{
				this.eleField = value;
				OnPropertyChanged("ele"); OnPropertyChanged("EleFormatted");
			}
		}

		[XmlIgnore]
		public string EleFormatted
		{
			get
			{
				return DisplayStrings.Height((double)this.ele);
			}
		}

		[XmlIgnore]
		public bool eleSpecified
		{
			get
			{
				return this.eleFieldSpecified;
			}
			set
			{
				this.eleFieldSpecified = value;
				OnPropertyChanged("eleSpecified");
			}
		}

		[XmlIgnore]
		public DateTime AdjustedTime
		{
			get
			{
				if (this.timeField == DateTime.MinValue)
				{
					return this.timeField;
				}

				if (this._adjustedTime == DateTime.MinValue)
				{
					GPX gpx = GPXManager.GetGpxFromId(this.Id);
					if (gpx != null)
					{
						int hoursToAdjust = gpx.AdjustHours;

						this._adjustedTime = this.timeField.AddHours(hoursToAdjust);
					}
				}

				return this._adjustedTime;
			}
		}

		public DateTime time
		{
			get
			{
				return this.timeField;
			}
			set
			{
				this.timeField = value;
				this._adjustedTime = DateTime.MinValue;
				OnPropertyChanged("time");
			}
		}

		public void SetAdjustedTime(int aHours)
		{
			if (this.timeField != DateTime.MinValue)
			{
				this._adjustedTime = this.timeField.AddHours(aHours);
			}
		}

		[XmlIgnore]
		public bool timeSpecified
		{
			get
			{
				return this.timeFieldSpecified;
			}
			set
			{
				this.timeFieldSpecified = value;
				OnPropertyChanged("timeSpecified");
			}
		}

		public decimal magvar
		{
			get
			{
				return this.magvarField;
			}
			set
			{
				this.magvarField = value;
				OnPropertyChanged("magvar");
			}
		}

		[XmlIgnore]
		public bool magvarSpecified
		{
			get
			{
				return this.magvarFieldSpecified;
			}
			set
			{
				this.magvarFieldSpecified = value;
				OnPropertyChanged("magvarSpecified");
			}
		}

		public decimal geoidheight
		{
			get
			{
				return this.geoidheightField;
			}
			set
			{
				this.geoidheightField = value;
				OnPropertyChanged("geoidheight");
			}
		}

		[XmlIgnore]
		public bool geoidheightSpecified
		{
			get
			{
				return this.geoidheightFieldSpecified;
			}
			set
			{
				this.geoidheightFieldSpecified = value;
				OnPropertyChanged("geoidheightSpecified");
			}
		}

		public string name
		{
			get
			{
				return this.nameField == null ? null : this.nameField.Replace("\n", "").Trim();
			}
			set
			{
				this.nameField = value;
				this.IsDirty = true;
				OnPropertyChanged("name");
				OnPropertyChanged("nameNoTrim");
			}
		}

		[XmlIgnore]
		public string nameNoTrim { get { return this.nameField; } }

		public string cmt
		{
			get
			{
				return this.cmtField;
			}
			set
			{
				this.cmtField = value;
				this.IsDirty = true;
				OnPropertyChanged("cmt");
			}
		}

		public string desc
		{
			get
			{
				return this.descField;
			}
			set
			{
				this.descField = value;
				this.IsDirty = true;
				OnPropertyChanged("desc");
			}
		}

		public string src
		{
			get
			{
				return this.srcField;
			}
			set
			{
				this.srcField = value;
				OnPropertyChanged("src");
			}
		}

		[XmlElement("link")]
		public DirtyCollection<link> link
		{
			get
			{
				return this.linkField;
			}
			set
			{
				this.linkField = value;
				OnPropertyChanged("link");
			}
		}

		public string sym
		{
			get
			{
				return this.symField;
			}
			set
			{
				if (this.symField == value) { return; }
				this.symField = value;
				this.IsDirty = true;
				OnPropertyChanged("sym");
			}
		}

		public string type
		{
			get
			{
				return this.typeField;
			}
			set
			{
				this.typeField = value;
				OnPropertyChanged("type");
			}
		}

		public fix fix
		{
			get
			{
				return this.fixField;
			}
			set
			{
				this.fixField = value;
				OnPropertyChanged("fix");
			}
		}

		[XmlIgnore]
		public bool fixSpecified
		{
			get
			{
				return this.fixFieldSpecified;
			}
			set
			{
				this.fixFieldSpecified = value;
				OnPropertyChanged("fixSpecified");
			}
		}

		[XmlElement(DataType = "nonNegativeInteger")]
		public string sat
		{
			get
			{
				return this.satField;
			}
			set
			{
				this.satField = value;
				OnPropertyChanged("sat");
			}
		}

		public decimal hdop
		{
			get
			{
				return this.hdopField;
			}
			set
			{
				this.hdopField = value;
				OnPropertyChanged("hdop");
			}
		}

		[XmlIgnore]
		public bool hdopSpecified
		{
			get
			{
				return this.hdopFieldSpecified;
			}
			set
			{
				this.hdopFieldSpecified = value;
				OnPropertyChanged("hdopSpecified");
			}
		}

		public decimal vdop
		{
			get
			{
				return this.vdopField;
			}
			set
			{
				this.vdopField = value;
				OnPropertyChanged("vdop");
			}
		}

		[XmlIgnore]
		public bool vdopSpecified
		{
			get
			{
				return this.vdopFieldSpecified;
			}
			set
			{
				this.vdopFieldSpecified = value;
				OnPropertyChanged("vdopSpecified");
			}
		}

		public decimal pdop
		{
			get
			{
				return this.pdopField;
			}
			set
			{
				this.pdopField = value;
				OnPropertyChanged("pdop");
			}
		}

		[XmlIgnore]
		public bool pdopSpecified
		{
			get
			{
				return this.pdopFieldSpecified;
			}
			set
			{
				this.pdopFieldSpecified = value;
				OnPropertyChanged("pdopSpecified");
			}
		}

		public decimal ageofdgpsdata
		{
			get
			{
				return this.ageofdgpsdataField;
			}
			set
			{
				this.ageofdgpsdataField = value;
				OnPropertyChanged("ageofdgpsdata");
			}
		}

		[XmlIgnore]
		public bool ageofdgpsdataSpecified
		{
			get
			{
				return this.ageofdgpsdataFieldSpecified;
			}
			set
			{
				this.ageofdgpsdataFieldSpecified = value;
				OnPropertyChanged("ageofdgpsdataSpecified");
			}
		}

		[XmlElement(DataType = "integer")]
		public string dgpsid
		{
			get
			{
				return this.dgpsidField;
			}
			set
			{
				this.dgpsidField = value;
				OnPropertyChanged("dgpsid");
			}
		}

		public extensions extensions
		{
			get
			{
				return this.extensionsField;
			}
			set
			{
				this.extensionsField = value;
				OnPropertyChanged("extensions");
			}
		}

		[XmlAttribute()]
		public decimal lat
		{
			get
			{
				return this.latField;
			}
			set
			{
				this.PixelPointList.Clear();

				if (this.latField != value) { this.latField = value; this.IsDirty = true; }
				OnPropertyChanged("lat");
			}
		}

		[XmlAttribute()]
		public decimal lon
		{
			get
			{
				return this.lonField;
			}
			set
			{
				this.PixelPointList.Clear();

				if (this.lonField != value) { this.lonField = value; this.IsDirty = true; }
				OnPropertyChanged("lon");
			}
		}

		private LineStyle lineStyle;

		[XmlIgnore]
		public LineStyle LineStyle
		{
			get
			{
				return this.lineStyle;
			}
			set
			{
				if (this.lineStyle != value)
				{
					this.lineStyle = value;
					this.IsDirty = true;
				}

				OnPropertyChanged("LineStyleName"); OnPropertyChanged("LineStyleNameDE");
			}
		}

		private WpStyle wpStyle;

		[XmlIgnore]
		public WpStyle WpStyle
		{
			get
			{
				return this.wpStyle;
			}
			set
			{
				if (this.wpStyle != value)
				{
					this.wpStyle = value;
					this.IsDirty = true;
				}

				OnPropertyChanged("WpStyleName"); OnPropertyChanged("WpStyleNameDE");
			}
		}

		[XmlIgnore]
		public List<string> WpStyles { get { List<string> tmp = new List<string>(); tmp.Add(this.WpStyleName); return tmp; } }
		[XmlIgnore]
		public List<string> LineStyles { get { List<string> tmp = new List<string>(); tmp.Add(this.LineStyleName); return tmp; } }

		public string LineStyleName
		{
			get
			{
				if (this.lineStyle != null)
				{
					return this.lineStyle.Name;
				}
				else { return ""; }
			}
		}

		public string WpStyleName
		{
			get
			{
				if (this.wpStyle != null)
				{
					return this.wpStyle.Name;
				}
				else { return ""; }
			}
		}

		public string LineStyleNameDE
		{
			get
			{
				if (this.lineStyle == null) { return ""; }
				if (this.ParentType == TreeNodeType.Waypoints) { return ""; }
				if (this.ParentType == TreeNodeType.Route || this.ParentType == TreeNodeType.TrackSeg) { if (this.WaypointBefore == null) { return ""; } }

				return this.LineStyleName;
			}
		}

		public string WpStyleNameDE
		{
			get
			{
				return this.WpStyleName;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public Waypoint()
		{
		}

		public Waypoint(DirtyCollection<Waypoint> aParent)
		{
			this._parent = aParent;
			this.linkField = new DirtyCollection<link>();
			this.linkField.PropertyChanged += new PropertyChangedEventHandler(this.IsDirty_PropertyChanged);
		}

		public Waypoint(DirtyCollection<Waypoint> aParent, string aSym, double aLat, double aLon)
		{
			this._parent = aParent;

			if (!string.IsNullOrEmpty(aSym) && aSym != "No Icon")
			{
				this.sym = aSym;
			}
			this.lat = (decimal)aLat; this.lon = (decimal)aLon;
		}

		public Waypoint(DirtyCollection<Waypoint> aParent, PixelPoint aPixelPoint, string aSym) : this(aParent, aPixelPoint)
		{
			this._parent = aParent;

			if (!string.IsNullOrEmpty(aSym) && aSym != "No Icon")
			{
				this.sym = aSym;
			}
		}

		public Waypoint(DirtyCollection<Waypoint> aParent, PixelPoint aPixelPoint)
		{
			this._parent = aParent;
			GP gp_wgs = new GP(aPixelPoint);
			gp_wgs.ConvertTo(GPDatum.WGS84);
			this.lon = (decimal)gp_wgs.xValue;
			this.lat = (decimal)gp_wgs.yValue;
		}

		public void SetWpStyleExtension(string aStyleName)
		{
			MelvatraStyleXMLHelper.SetStyleExtensionWp(ref this.extensionsField, aStyleName);
		}

		public void SetWpStyle(string aStyleName)
		{
			if (!string.IsNullOrEmpty(aStyleName))
			{
				this.WpStyle = MelvatraStyleManager.GetWpStyle(aStyleName);
			}
		}

		public void SetLineStyleExtension(string aStyleName)
		{
			MelvatraStyleXMLHelper.SetStyleExtensionLine(ref this.extensionsField, aStyleName);
		}

		public void SetLineStyle(string aStyleName)
		{
			if (!string.IsNullOrEmpty(aStyleName))
			{
				this.LineStyle = MelvatraStyleManager.GetLineStyle(aStyleName);
			}
		}

		public void Update(PixelPoint aPixelPoint, bool aGrabHandle, double aDis, double a100PointsInPixels, double aZoom)
		{
			GP gp = null;

			if (aGrabHandle)
			{
				int xSign = StaticSettings.GrabHandleOffSetX ? 1 : -1;
				int ySign = StaticSettings.GrabHandleOffSetY ? -1 : 1;

				double sw = this.WpStyle.ScaledSizeHalf(aZoom) / 100.0 * a100PointsInPixels;

				gp = new GP(new PixelPoint(aPixelPoint.x + sw * 3 * xSign, aPixelPoint.y + sw * 3 * ySign, aPixelPoint._MapTypeZoomID));
			}
			else
			{
				gp = new GP(aPixelPoint);
			}

			gp.ConvertTo(GPDatum.WGS84);

			this.lon = (decimal)gp.xValue;
			this.lat = (decimal)gp.yValue;

			this.wgs84 = null;
			this.pixelPointField = null;
			this.eleSpecified = false;

			this.ResetStatsAfterUpdate();

			StatisticsViewModel vm = OMN2.Services.ServiceLocator.Instance.GetService<StatisticsViewModel>();
			vm.Refresh(true);

			OMN2.CoreWindows.CorePrintWindow.Refresh();
		}

		private void IsDirty_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsDirty")
			{
				this.IsDirty = true;
			}
		}

		public bool ShouldSerializename()
		{
			return !string.IsNullOrEmpty(this.name);
		}

		public bool ShouldSerializecmt()
		{
			return !string.IsNullOrEmpty(this.cmt);
		}

		public bool ShouldSerializedesc()
		{
			return !string.IsNullOrEmpty(this.desc);
		}

		public bool ShouldSerializesrc()
		{
			return !string.IsNullOrEmpty(this.src);
		}

		public bool ShouldSerializetype()
		{
			return !string.IsNullOrEmpty(this.type);
		}

		public bool ShouldSerializesym()
		{
			return !string.IsNullOrEmpty(this.sym);
		}

		public bool ShouldSerializesat()
		{
			return !string.IsNullOrEmpty(this.sat);
		}

		public bool ShouldSerializedgpsid()
		{
			return !string.IsNullOrEmpty(this.dgpsid);
		}

		private void OnTimedEvent(Object sender, ElapsedEventArgs e)
		{
			this._lockCalculation = false;
		}

		public PixelPoint PixelPoint(int mtzi)
		{
			GPXManager.Add(mtzi);
			var gp = this.PixelPointList.Where(pp => pp._MapTypeZoomID == mtzi).FirstOrDefault();

			if (gp == null)
			{
				return UpdatePixelPointToWGS84(mtzi);
			}
			else
			{
				return gp;
			}
		}

		private PixelPoint UpdatePixelPointToWGS84(int mtzi)
		{
			if (this.wgs84 == null) { this.wgs84 = new GPGrid_WGS84((double)this.lat, (double)this.lon); }

			PixelPoint gp = new PixelPoint(new GP(GPDatum.WGS84, this.wgs84.xValue, this.wgs84.yValue), mtzi);
			this.PixelPointList.Add(gp);

			return gp;
		}

		public void Add(PixelPoint p)
		{
			if (!this.PixelPointList.Contains(p))
			{
				this.PixelPointList.Add(p);
			}
		}

		public void SetLocation(GPGrid_WGS84 WGS84Value)
		{
		}

		public void SetLocation(PixelPoint pixelPointValue)
		{
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#region Stats

		[XmlIgnore]
		public Waypoint WaypointAfter { get { if (this.Parent == null) { return null; } int tmp = this.Parent.IndexOf(this); if (tmp < this._parent.Count - 1) { return this.Parent[tmp + 1]; } else { return null; } } }

		[XmlIgnore]
		public Waypoint WaypointBefore { get { if (this.Parent == null) { return null; } int tmp = this.Parent.IndexOf(this); if (tmp >= 1) { return this.Parent[tmp - 1]; } else { return null; } } }

		public override void CalculateStats()
		{
			if (this.WaypointBefore == null)
			{
				this._totalDistance = this._distance = 0;
				this._totalHiddenDistance = this._hiddenDistance = 0;

				this._minHeight = this._cumulativeMinHeight = double.MaxValue;
				this._maxHeight = this._cumulativeMaxHeight = double.MinValue;
				this._totalAscent = this._ascent = 0;
				this._totalDescent = this._descent = 0;

				this._totalEstimatedTime = this._estimatedTime = new TimeSpan(0);

				return;
			}

			double angle = 0;
			double backAngle = 0;

			if (this._distance == null || this._bearing == null)
			{
				Distance = Vincenty.vincentyFormula((double)this.WaypointBefore.lat, (double)this.WaypointBefore.lon, (double)this.lat, (double)this.lon, ref angle, ref backAngle);

				if (this.Distance < 0.0001) { this.Distance = 0.0001; }

				this.Bearing = angle;
			}

			if (this._minHeight == null || this._maxHeight == null || this._ascent == null || this._descent == null)
			{
				double? myMinHeight = double.MaxValue;
				double? myMaxHeight = double.MinValue;
				double? myAscent = 0;
				double? myDescent = 0;
				HiddenDistance = OMN2Core.Grids.Height.HeightStats.SampledDistance3D(this.WaypointBefore, this, ref myMinHeight, ref myMaxHeight, ref myAscent, ref myDescent) ?? double.MinValue;

				this._minHeight = myMinHeight ?? double.MaxValue;
				this._maxHeight = myMaxHeight ?? double.MinValue;

				this._ascent = myAscent ?? 0;
				this._descent = myDescent ?? 0;
			}

			this._cumulativeMinHeight = this._minHeight;
			this._cumulativeMaxHeight = this._maxHeight;

			double distanceFactor = 0;  // Gehzeit pro Strecke
			double ascentFactor = 0;    // Gehzeit pro Höhenmeter Aufstieg
			double descentFactor = 0;   // Gehzeit pro Höhenmeter Abstieg

			distanceFactor = this.Distance / EstimatedTimeViewModel.SelectedEstimatedTimeProfile.Speed / 1000;

			ascentFactor = Math.Abs(EstimatedTimeViewModel.SelectedEstimatedTimeProfile.Ascent) < 0.0001 ? 0 : this.Ascent / EstimatedTimeViewModel.SelectedEstimatedTimeProfile.Ascent;
			descentFactor = Math.Abs(EstimatedTimeViewModel.SelectedEstimatedTimeProfile.Descent) < 0.0001 ? 0 : this.Descent / EstimatedTimeViewModel.SelectedEstimatedTimeProfile.Descent;

			this._estimatedTime = TimeSpan.FromHours(1).Multiply(distanceFactor) + TimeSpan.FromHours(1).Multiply(ascentFactor) + TimeSpan.FromHours(1).Multiply(descentFactor);

			this.TotalDistance = this.WaypointBefore.TotalDistance + this.Distance;
			this._totalHiddenDistance = this.WaypointBefore._totalHiddenDistance + this._hiddenDistance;
			this._totalAscent = this.WaypointBefore._totalAscent + this._ascent;
			this._totalDescent = this.WaypointBefore._totalDescent + this._descent;
			this._cumulativeMinHeight = (this._cumulativeMinHeight < this.WaypointBefore._cumulativeMinHeight && this._cumulativeMinHeight != null && this.WaypointBefore._cumulativeMinHeight != null) ? this._cumulativeMinHeight : this.WaypointBefore._cumulativeMinHeight;
			this._cumulativeMaxHeight = (this._cumulativeMaxHeight > this.WaypointBefore._cumulativeMaxHeight && this._cumulativeMaxHeight != null && this.WaypointBefore._cumulativeMaxHeight != null) ? this._cumulativeMaxHeight : this.WaypointBefore._cumulativeMaxHeight;

			this._totalEstimatedTime = this.WaypointBefore._totalEstimatedTime + this._estimatedTime;
		}

		public void ResetStatsAfterUpdate()
		{
			this.StatsReset();

			if (this.Parent == null)
			{
				return;
			}

			Waypoint wpa = this.WaypointAfter;

			if (wpa != null)
			{
				wpa.StatsReset();
				wpa.StatsPropertyChanged();
			}

			// Alle WP nach diesem WP neu berechnen und die Ansicht aktuallisieren
			for (int ii = this.Parent.IndexOf(this) + 1; ii < this.Parent.Count; ii++)
			{
				this.Parent[ii].StatsReset();
				this.Parent[ii].StatsPropertyChangedCumulative();
			}

			this.StatsPropertyChanged();
		}

		public void StatsPropertyChanged()
		{
			OnPropertyChanged("BearingFormatted");
			OnPropertyChanged("DistanceFormatted");
			OnPropertyChanged("CumulativeDistanceFormatted");
			OnPropertyChanged("HiddenDistanceFormatted");
			OnPropertyChanged("CumulativeHiddenDistanceFormatted");
			OnPropertyChanged("MinHeightFormatted");
			OnPropertyChanged("MaxHeightFormatted");
			OnPropertyChanged("AscentFormatted");
			OnPropertyChanged("DescentFormatted");
			OnPropertyChanged("TotalAscentFormatted");
			OnPropertyChanged("TotalDescentFormatted");
			OnPropertyChanged("EstimatedTimeFormatted");
			OnPropertyChanged("TotalEstimatedTimeFormatted");
			OnPropertyChanged("GridPosition"); OnPropertyChanged("wgs84"); OnPropertyChanged("EleFormatted");
		}

		public void StatsPropertyChangedCumulative()
		{
			OnPropertyChanged("CumulativeDistanceFormatted");
			OnPropertyChanged("CumulativeHiddenDistanceFormatted");
			OnPropertyChanged("TotalAscentFormatted");
			OnPropertyChanged("TotalDescentFormatted");
			OnPropertyChanged("TotalEstimatedTimeFormatted");
		}

		#endregion
	}
}
