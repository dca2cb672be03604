using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Threading.Tasks;
using OMN2.Grids;
using OMN2.Models;
using OMN2.Services;
using OMN2.Utils;
using OMN2Core.GPX;
using OMN2Core.Utils;
using OMN2Core.Utils.Zlib;
using Path = System.IO.Path;

namespace OMN2.Map
{
	[Serializable]
	[GeneratedCode("xsd", "4.0.30319.18020")]
	[DesignerCategoryAttribute("code")]
	[XmlType(Namespace = "http://www.topografix.com/GPX/1/1")]
	[XmlRoot("gpx", Namespace = "http://www.topografix.com/GPX/1/1", IsNullable = false)]
	public class GPX : TreeViewItemBase
	{
		private string _fileName;
		private bool _isDirty;
		private string _name;
		private string creatorField;
		private extensions extensionsField;
		private LineStyle lineStyle;
		private metadata metadataField;
		private DirtyCollection<Track> trkField;
		private string versionField;
		private WpStyle wpStyle;
		private DirtyCollection<Waypoint> wptField;

		[XmlNamespaceDeclarations]
		public XmlSerializerNamespaces xmlns;

		private bool _showOnMap = true;

		[XmlAttribute("schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
		public string xsiSchemaLocation = "http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd";

		public GPX()
		{
			creator = "OMN - www.melvatra.com";
			versionField = "1.1";
			LastAccessedTime = DateTime.Now;
			xmlns = new XmlSerializerNamespaces();
			xmlns.Add("q", "http://www.melvatra.com");
			wptField = new DirtyCollection<Waypoint>();
			rteField = new DirtyCollection<Route>();
			trkField = new DirtyCollection<Track>();
			WaypointsNode = new DirtyCollection<Waypoints>();
			wptField.PropertyChanged += IsDirty_PropertyChanged;
			rteField.PropertyChanged += IsDirty_PropertyChanged;
			trkField.PropertyChanged += IsDirty_PropertyChanged;
			Waypoints.PropertyChanged += IsDirty_PropertyChanged;
			WaypointsNode.PropertyChanged += IsDirty_PropertyChanged;
			wptField.CollectionChanged += changed;
			rteField.CollectionChanged += changed;
			trkField.CollectionChanged += changed;
			Waypoints.CollectionChanged += changed;
		}

		[XmlIgnore]
		public bool Cloud { get; set; }

		[XmlIgnore]
		public DirtyCollection<Waypoints> WaypointsNode { get; set; }

		private DirtyCollection<Route> rteField { get; set; }

		[XmlIgnore]
		public string DatabaseID { get; set; }

		[XmlIgnore]
		public string DatabaseVersion { get; set; }

		public override TreeNodeType NodeType
		{
			get { return TreeNodeType.Root; }
		}

		[XmlIgnore]
		public string Folder { get; set; }

		[XmlIgnore]
		public int AdjustHours
		{
			get
			{
				if (_adjustHours.HasValue)
					return _adjustHours.Value;
				if (metadata.time == DateTime.MinValue)
					return 0;
				var firstWayPointWithTimeStamp = GetFirstWaypointWithTimeStamp();
				return firstWayPointWithTimeStamp != null
					? (int)Math.Round((metadata.time - firstWayPointWithTimeStamp.time).TotalMinutes) / 60
					: 0;
			}
		}

		#region IGpx Members

		[XmlIgnore]
		public override string name
		{
			get
			{
				if (string.IsNullOrEmpty(_name))
				{
					name = Path.GetFileNameWithoutExtension(_fileName)?.Replace("\n", "").Trim();
				}
				return _name;
			}
			set
			{
				if (_name == value) return;
				_name = value;
				IsDirty = true;
				NotifyPropertyChanged("name");
			}
		}

		[XmlIgnore]
		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}

		[XmlIgnore]
		public bool IsDirty
		{
			get { return _isDirty; }
			set
			{
				if (_isDirty != value)
				{
					_isDirty = value;
					NotifyPropertyChanged("IsDirty");
				}
			}
		}

		[XmlIgnore]
		public bool ShowOnMap
		{
			get { return _showOnMap; }
			set
			{
				if (value == _showOnMap) return;
				if (WaypointsNode != null && WaypointsNode.Count > 0)
				{
					WaypointsNode[0].ShowOnMap = value;
				}
				foreach (Route Route in Routes)
				{
					Route.ShowOnMap = value;
				}
				foreach (var trk in Tracks)
				{
					trk.ShowOnMap = value;
					foreach (var trkSeg in trk.trkseg)
					{
						trkSeg.ShowOnMap = value;
					}
				}
				_showOnMap = value;
				NotifyPropertyChanged("ShowOnMap");
				StaticData.ForceRepaint = true;
			}
		}

		[XmlIgnore]
		public override DirtyCollection<TreeViewItemBase> Children
		{
			get
			{
				var children = new DirtyCollection<TreeViewItemBase>();
				foreach (var waypoint in WaypointsNode)
				{
					children.Add(waypoint);
				}
				foreach (var route in Routes)
				{
					children.Add(route);
				}
				foreach (var track in Tracks)
				{
					children.Add(track);
				}
				return children;
			}
			set { }
		}

		[XmlIgnore]
		public DateTime LastAccessedTime { get; set; }

		public metadata metadata
		{
			get
			{
				if (metadataField == null)
				{
					metadataField = new metadata();
				}
				return metadataField;
			}
			set { metadataField = value; }
		}

		[XmlElement("wpt")]
		public DirtyCollection<Waypoint> Waypoints
		{
			get { return wptField; }
			set { wptField = value; }
		}

		[XmlElement("rte")]
		public DirtyCollection<Route> Routes
		{
			get { return rteField; }
			set { rteField = value; }
		}

		[XmlElement("trk")]
		public DirtyCollection<Track> Tracks
		{
			get { return trkField; }
			set { trkField = value; }
		}

		public extensions extensions
		{
			get { return extensionsField; }
			set { extensionsField = value; }
		}

		[XmlAttribute]
		public string version
		{
			get { return versionField; }
			set { versionField = value; }
		}

		[XmlAttribute]
		public string creator
		{
			get { return creatorField; }
			set { creatorField = value; }
		}

		[XmlIgnore]
		public LineStyle LineStyle
		{
			get
			{
				lock (Waypoints)
					foreach (var wpt in Waypoints)
					{
						if (wpt.LineStyle != null) return wpt.LineStyle;
					}
				foreach (var route in Routes)
				{
					lock (route.RoutePoints)
						foreach (var wpt in route.RoutePoints)
						{
							if (wpt.LineStyle != null) return wpt.LineStyle;
						}
				}
				foreach (var track in Tracks)
				{
					foreach (var trkSeg in track.trkseg)
					{
						lock (trkSeg.TrackPoints)
							foreach (var wpt in trkSeg.TrackPoints)
							{
								if (wpt.LineStyle != null) return wpt.LineStyle;
							}
					}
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
				lock (Waypoints)
					foreach (var wpt in Waypoints)
					{
						if (wpt.WpStyle != null) return wpt.WpStyle;
					}
				foreach (var route in Routes)
				{
					lock (route.RoutePoints)
						foreach (var wpt in route.RoutePoints)
						{
							if (wpt.WpStyle != null) return wpt.WpStyle;
						}
				}
				foreach (var track in Tracks)
				{
					foreach (var trkSeg in track.trkseg)
					{
						lock (trkSeg.TrackPoints)
							foreach (var wpt in trkSeg.TrackPoints)
							{
								if (wpt.WpStyle != null) return wpt.WpStyle;
							}
					}
				}
				return wpStyle;
			}
			set
			{
				if (wpStyle == value) return;
				wpStyle = value;
				IsDirty = true;
			}
		}

		[XmlIgnore]
		public List<string> WpStyles
		{
			get
			{
				var wpStyles = new HashSet<string>();
				lock (Waypoints)
					foreach (var wpt in Waypoints)
					{
						wpStyles.Add(wpt.WpStyleName);
					}
				foreach (var route in Routes)
				{
					lock (route.RoutePoints)
						foreach (var wpt in route.RoutePoints)
						{
							wpStyles.Add(wpt.WpStyleName);
						}
				}
				foreach (var track in Tracks)
				{
					foreach (var trkSeg in track.trkseg)
					{
						lock (trkSeg.TrackPoints)
							foreach (var wpt in trkSeg.TrackPoints)
							{
								wpStyles.Add(wpt.WpStyleName);
							}
					}
				}
				return wpStyles.ToList();
			}
		}

		[XmlIgnore]
		public string WpStyleMostCommon
		{
			get
			{
				var wpStyles = new List<string>();
				lock (Waypoints)
					foreach (var wpt in Waypoints)
					{
						wpStyles.Add(wpt.WpStyleName);
					}
				foreach (var route in Routes)
				{
					lock (route.RoutePoints)
						foreach (var wpt in route.RoutePoints)
						{
							wpStyles.Add(wpt.WpStyleName);
						}
				}
				foreach (var track in Tracks)
				{
					foreach (var trkSeg in track.trkseg)
					{
						lock (trkSeg.TrackPoints)
							foreach (var wpt in trkSeg.TrackPoints)
							{
								wpStyles.Add(wpt.WpStyleName);
							}
					}
				}
				if (wpStyles.Count < 1) return "";
				return wpStyles.GroupBy(x => x)
					.Select(g => new {g, count = g.Count()})
					.OrderByDescending(a => a.count)
					.Select(a => new{a.g.Key, count = a.count})
					.First()
					.Key;
			}
		}

		[XmlIgnore]
		public string LineStyleMostCommon
		{
			get
			{
				var lineStyles = new List<string>();
				foreach (var route in Routes)
				{
					foreach (var wpt in route.RoutePoints)
					{
						lineStyles.Add(wpt.LineStyleName);
					}
				}
				foreach (var track in Tracks)
				{
					foreach (var trkSeg in track.trkseg)
					{
						lock (trkSeg.TrackPoints)
							foreach (var wpt in trkSeg.TrackPoints)
							{
								lineStyles.Add(wpt.LineStyleName);
							}
					}
				}
				if (lineStyles.Count < 1) return "";
				return lineStyles.GroupBy(x => x)
					.Select(g => new { g, count = g.Count() })
					.OrderByDescending(a => a.count)
					.Select(a => new { a.g.Key, count = a.count })
					.First()
					.Key;
			}
		}

		[XmlIgnore]
		public List<string> LineStyles
		{
			get
			{
				var lineStyles = new HashSet<string>();
				lock (Waypoints)
					foreach (var wpt in Waypoints)
					{
						lineStyles.Add(wpt.LineStyleName);
					}
				foreach (var route in Routes)
				{
					lock (route.RoutePoints)
						foreach (var wpt in route.RoutePoints)
						{
							lineStyles.Add(wpt.LineStyleName);
						}
				}
				foreach (var track in Tracks)
				{
					foreach (var trkSeg in track.trkseg)
					{
						lock (trkSeg.TrackPoints)
							foreach (var wpt in trkSeg.TrackPoints)
							{
								lineStyles.Add(wpt.LineStyleName);
							}
					}
				}
				return lineStyles.ToList();
			}
		}

		[XmlIgnore]
		public string WaypointsCount
		{
			get { return Waypoints.Count.ToString(); }
		}

		[XmlIgnore]
		public string RoutesCount
		{
			get { return Routes.Count.ToString(); }
		}

		[XmlIgnore]
		public string RoutePointCount
		{
			get
			{
				var points = 0;
				foreach (var route in Routes)
				{
					points += route.RoutePoints.Count;
				}
				return points.ToString();
			}
		}

		[XmlIgnore]
		public string TrackCount
		{
			get { return Tracks.Count.ToString(); }
		}

		[XmlIgnore]
		public string TrackSegCount
		{
			get
			{
				var segs = 0;
				foreach (var trk in Tracks)
				{
					segs += trk.trkseg.Count;
				}
				return segs.ToString();
			}
		}

		[XmlIgnore]
		public string TrackPointCount
		{
			get
			{
				var points = 0;
				foreach (var track in Tracks)
				{
					foreach (var trkSeg in track.trkseg)
					{
						points += trkSeg.TrackPoints.Count;
					}
				}
				return points.ToString();
			}
		}

		#endregion

		public Waypoint GetFirstWaypointWithTimeStamp()
		{
			if (Tracks != null)
			{
				foreach (var track in Tracks)
				{
					if (track.trkseg != null)
					{
						foreach (var trkseg in track.trkseg)
						{
							if (trkseg.TrackPoints != null)
							{
								lock (trkseg.TrackPoints)
									foreach (var trackPoint in trkseg.TrackPoints)
									{
										if (trackPoint.time != DateTime.MinValue) return trackPoint;
									}
							}
						}
					}
				}
			}
			if (Routes != null)
			{
				foreach (var route in Routes)
				{
					if (route.RoutePoints != null)
					{
						lock (route.RoutePoints)
							foreach (var rtePt in route.RoutePoints)
							{
								if (rtePt.time != DateTime.MinValue) return rtePt;
							}
					}
				}
			}
			if (Waypoints != null)
			{
				lock (Waypoints)
					foreach (var wpt in Waypoints)
					{
						if (wpt.time != DateTime.MinValue) return wpt;
					}
			}
			return null;
		}

		public void SetWpStyleWpsNode(string aStyleName)
		{
			var wpStyle = MelvatraStyleManager.GetWpStyle(aStyleName);
			WpStyle = wpStyle;
			lock (Waypoints)
				Parallel.ForEach(Waypoints,
					waypoint =>
					{
						waypoint.WpStyle = wpStyle;
					});
		}

		public void SetWpStyleExtension(string aStyleName)
		{
			MelvatraStyleXMLHelper.SetStyleExtensionWp(ref extensionsField, aStyleName);
		}

		public void SetWpStyle(string aStyleName)
		{
			var wpStyle = MelvatraStyleManager.GetWpStyle(aStyleName);
			WpStyle = wpStyle;
			lock (Waypoints)
			{
				Parallel.ForEach(Waypoints,
					waypoint =>
					{
						waypoint.WpStyle = wpStyle;
					});
			}
			foreach (var route in Routes)
			{
				route.WpStyle = wpStyle;
				lock (route.RoutePoints)
					Parallel.ForEach(route.RoutePoints,
						routeRoutePoint =>
						{
							routeRoutePoint.WpStyle = wpStyle;
						});
			}
			foreach (var track in Tracks)
			{
				track.WpStyle = wpStyle;
				foreach (var trkSeg in track.trkseg)
				{
					trkSeg.WpStyle = wpStyle;
					lock (trkSeg.TrackPoints)
						Parallel.ForEach(trkSeg.TrackPoints,
							trksegTrackPoint =>
							{
								trksegTrackPoint.WpStyle = wpStyle;
							});
				}
			}
		}

		public void SetLineStyleExtension(string aStyleName)
		{
			MelvatraStyleXMLHelper.SetStyleExtensionLine(ref extensionsField, aStyleName);
		}

		public void SetLineStyle(string aStyleName)
		{
			var lineStyle = MelvatraStyleManager.GetLineStyle(aStyleName);
			LineStyle = lineStyle;
			lock (Waypoints)
			{
				Parallel.ForEach(Waypoints,
					waypoint =>
					{
						waypoint.LineStyle = lineStyle;
					});
			}
			foreach (var route in Routes)
			{
				route.LineStyle = lineStyle;
				lock (route.RoutePoints)
					Parallel.ForEach(route.RoutePoints,
						routeRoutePoint =>
						{
							routeRoutePoint.LineStyle = lineStyle;
						});
			}
			foreach (var track in Tracks)
			{
				track.LineStyle = lineStyle;
				foreach (var trkSeg in track.trkseg)
				{
					trkSeg.LineStyle = lineStyle;
					lock (trkSeg.TrackPoints)
						Parallel.ForEach(trkSeg.TrackPoints,
							trksegTrackPoint =>
							{
								trksegTrackPoint.LineStyle = lineStyle;
							});
				}
			}
		}

		private void IsDirty_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsDirty") IsDirty = true;
			if (e.PropertyName == "Children") NotifyPropertyChanged("Children");
			if (e.PropertyName == "Waypoints") NotifyPropertyChanged("Waypoints");
			if (e.PropertyName == "ShowOnMap")
			{
				if (WaypointsNode != null && WaypointsNode.Count > 0 && WaypointsNode[0].ShowOnMap)
				{
					_showOnMap = true;
					NotifyPropertyChanged("ShowOnMap");
					return;
				}
				foreach (var route in Routes)
				{
					if (route.ShowOnMap)
					{
						_showOnMap = true;
						NotifyPropertyChanged("ShowOnMap");
						return;
					}
				}
				foreach (var track in Tracks)
				{
					if (track.ShowOnMap)
					{
						_showOnMap = true;
						NotifyPropertyChanged("ShowOnMap");
						return;
					}
					foreach (var trkSeg in track.trkseg)
					{
						if (trkSeg.ShowOnMap)
						{
							_showOnMap = true;
							NotifyPropertyChanged("ShowOnMap");
							return;
						}
					}
				}
				_showOnMap = false;
				NotifyPropertyChanged("ShowOnMap");
			}
			if (e.PropertyName == "IsSelected") NotifyPropertyChanged("IsSelected");
		}

		private void changed(object sender, NotifyCollectionChangedEventArgs args)
		{
			IsDirty = true;
			if (Waypoints.Count < 1)
			{
				WaypointsNode?.Clear();
			}
			else
			{
				if (WaypointsNode.Count < 1)
				{
					WaypointsNode.Add(new Waypoints(Id));
				}
			}
			NotifyPropertyChanged("Children");
			NotifyPropertyChanged("Waypoints");
		}


		public static GPX Load(string fileName, bool aSetExtensions = true)
		{
			if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) return null;
			var fileText = File.ReadAllText(fileName);
			if (string.IsNullOrEmpty(fileText)) return null;
			GPX gpx;
			try
			{
				gpx = SerializationHelper.XmlDeserialize<GPX>(fileText);
			}
			catch (Exception)
			{
				if (fileText.Contains("<gpx>"))
					fileText =
						fileText.Replace("<gpx>",
							"<gpx xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"  xsi:schemaLocation=\"http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd\" version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\">");
				if (fileText.Contains("<GPX>"))
					fileText =
						fileText.Replace("<GPX>",
							"<gpx xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"  xsi:schemaLocation=\"http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd\" version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\">");
				try
				{
					gpx = SerializationHelper.XmlDeserialize<GPX>(fileText);
				}
				catch (Exception)
				{
					return null;
				}
			}
			try
			{
				if (aSetExtensions)
				{
					gpx.SetMelvatraStylesFromExtensions();
					gpx.SetAdjustedTimes();
				}
				gpx.IsDirty = false;
			}
			catch (Exception)
			{
				return null;
			}
			return gpx;
		}

		public static GPX LoadFromCompressedBytes(byte[] aBytes)
		{
			var gpx =
				SerializationHelper.XmlDeserialize<GPX>(ZlibBytes.Unzip(aBytes));
			gpx.SetMelvatraStylesFromExtensions();
			gpx.SetAdjustedTimes();
			gpx.IsDirty = false;
			return gpx;
		}

		public void CleanMelvatraStyles()
		{
			WpStyle defaultWpStyle = WpStyle;
			if (WpStyle == null || !MelvatraStyleManager.WpStyles.ContainsKey(WpStyle.Name.ToLowerInvariant()))
			{
				defaultWpStyle =
					MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultWpIconStyle);
				WpStyle = defaultWpStyle;
			}
			LineStyle defaultLineStyle = LineStyle;
			if (LineStyle == null || !MelvatraStyleManager.LineStyles.ContainsKey(LineStyle.Name.ToLowerInvariant()))
			{
				defaultLineStyle = MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultRtLineStyle);
				LineStyle = defaultLineStyle;
			}
			lock (Waypoints)
				foreach (var waypoint in Waypoints)
				{
					if (waypoint.WpStyle == null ||
						!MelvatraStyleManager.WpStyles.ContainsKey(waypoint.WpStyle.Name.ToLowerInvariant()))
						waypoint.WpStyle = defaultWpStyle;
					if (waypoint.LineStyle == null ||
						!MelvatraStyleManager.LineStyles.ContainsKey(waypoint.LineStyle.Name.ToLowerInvariant()))
						waypoint.LineStyle = defaultLineStyle;
				}
			foreach (var route in Routes)
			{
				if (route.WpStyle == null ||
					!MelvatraStyleManager.WpStyles.ContainsKey(route.WpStyle.Name.ToLowerInvariant()))
					route.WpStyle = defaultWpStyle;
				if (route.LineStyle == null ||
					!MelvatraStyleManager.LineStyles.ContainsKey(route.LineStyle.Name.ToLowerInvariant()))
					route.LineStyle = defaultLineStyle;
				lock (route.RoutePoints)
					foreach (var waypoint in route.RoutePoints)
					{
						if (waypoint.WpStyle == null ||
							!MelvatraStyleManager.WpStyles.ContainsKey(waypoint.WpStyle.Name.ToLowerInvariant()))
							waypoint.WpStyle = route.WpStyle;
						if (waypoint.LineStyle == null ||
						    !MelvatraStyleManager.LineStyles.ContainsKey(waypoint.LineStyle.Name.ToLowerInvariant()))
							waypoint.LineStyle = route.LineStyle;
					}
			}
			foreach (var track in Tracks)
			{
				if (track.WpStyle == null ||
					!MelvatraStyleManager.WpStyles.ContainsKey(track.WpStyle.Name.ToLowerInvariant()))
					track.WpStyle = defaultWpStyle;
				if (track.LineStyle == null ||
					!MelvatraStyleManager.LineStyles.ContainsKey(track.LineStyle.Name.ToLowerInvariant()))
					track.LineStyle = defaultLineStyle;
				foreach (var trkSeg in track.trkseg)
				{
					if (trkSeg.WpStyle == null ||
						!MelvatraStyleManager.WpStyles.ContainsKey(trkSeg.WpStyle.Name.ToLowerInvariant()))
						trkSeg.WpStyle = track.WpStyle;
					if (trkSeg.LineStyle == null ||
					    !MelvatraStyleManager.LineStyles.ContainsKey(trkSeg.LineStyle.Name.ToLowerInvariant()))
						trkSeg.LineStyle = track.LineStyle;
					lock (trkSeg.TrackPoints)
						foreach (var trackPoint in trkSeg.TrackPoints)
						{
							if (trackPoint.WpStyle == null ||
								!MelvatraStyleManager.WpStyles.ContainsKey(trackPoint.WpStyle.Name.ToLowerInvariant()))
								trackPoint.WpStyle = trkSeg.WpStyle;
							if (trackPoint.LineStyle == null ||
							    !MelvatraStyleManager.LineStyles.ContainsKey(trackPoint.LineStyle.Name.ToLowerInvariant ()))
								trackPoint.LineStyle = trkSeg.LineStyle;
						}
				}
			}
		}

		public void SetAdjustedTimes()
		{
			var adjustHrs = AdjustHours;
			if (adjustHrs == 0) return;
			if (Tracks != null)
			{
				foreach (var track in Tracks)
				{
					if (track.trkseg != null)
					{
						foreach (var trkseg in track.trkseg)
						{
							if (trkseg.TrackPoints != null)
							{
								lock (trkseg.TrackPoints)
								{
									foreach (var trackPoint in trkseg.TrackPoints)
									{
										trackPoint.SetAdjustedTime(adjustHrs);
									}
								}
							}
						}
					}
				}
			}
			if (Routes != null)
			{
				foreach (var route in Routes)
				{
					if (route.RoutePoints != null)
					{
						lock (route.RoutePoints)
							foreach (var rtePt in route.RoutePoints)
							{
								rtePt.SetAdjustedTime(adjustHrs);
							}
					}
				}
			}
			if (Waypoints != null)
			{
				lock (Waypoints)
					foreach (var wpt in Waypoints)
					{
						wpt.SetAdjustedTime(adjustHrs);
					}
			}
		}

		public void SetMelvatraStylesFromExtensions()
		{
			var wpStyleExtension = extensions?.GetWpStyleExtension();
			var gpxWpStyle = (string.IsNullOrEmpty(wpStyleExtension) || !MelvatraStyleManager.WpStyles.ContainsKey(wpStyleExtension.ToLowerInvariant()))
				? MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultWpIconStyle)
				: MelvatraStyleManager.GetWpStyle(wpStyleExtension);
			WpStyle = gpxWpStyle;
			var lineStyleExtension = extensions?.GetLineStyleExtension();
			var gpxLineStyle = (string.IsNullOrEmpty(lineStyleExtension) || !MelvatraStyleManager.LineStyles.ContainsKey(lineStyleExtension.ToLowerInvariant()))
				? MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultRtLineStyle)
				: MelvatraStyleManager.GetLineStyle(lineStyleExtension);
			LineStyle = gpxLineStyle;
			lock (Waypoints)
				Parallel.ForEach(Waypoints,
					waypoint =>
					{
						var wptWpStyleExtension = waypoint.extensions?.GetWpStyleExtension();
						waypoint.WpStyle = (string.IsNullOrEmpty(wptWpStyleExtension) || !MelvatraStyleManager.WpStyles.ContainsKey(wptWpStyleExtension.ToLowerInvariant()))
							? gpxWpStyle
							: MelvatraStyleManager.GetWpStyle(wptWpStyleExtension);
						var wptLineStyleExtension = waypoint.extensions?.GetLineStyleExtension();
						waypoint.LineStyle = (string.IsNullOrEmpty(wptLineStyleExtension) || !MelvatraStyleManager.LineStyles.ContainsKey(wptLineStyleExtension.ToLowerInvariant()))
							? gpxLineStyle
							: MelvatraStyleManager.GetLineStyle(wptLineStyleExtension);
                    });
			lock (Routes)
			{
				foreach (var route in Routes)
				{
					var routeWpStyleExtension = route.extensions?.GetWpStyleExtension();
					var routeWpStyle = (string.IsNullOrEmpty(routeWpStyleExtension) || !MelvatraStyleManager.WpStyles.ContainsKey(routeWpStyleExtension.ToLowerInvariant()))
						? gpxWpStyle
						: MelvatraStyleManager.GetWpStyle(routeWpStyleExtension);
					route.WpStyle = routeWpStyle;
					var routeLineStyleExtension = route.extensions?.GetLineStyleExtension();
					var routeLineStyle = (string.IsNullOrEmpty(routeLineStyleExtension) || !MelvatraStyleManager.LineStyles.ContainsKey(routeLineStyleExtension.ToLowerInvariant()))
						? gpxLineStyle
						: MelvatraStyleManager.GetLineStyle(routeLineStyleExtension);
					route.LineStyle = routeLineStyle;
					lock (route.RoutePoints)
						Parallel.ForEach(route.RoutePoints,
							rtePt =>
							{
								var rtePtWpStyleExtension = rtePt.extensions?.GetWpStyleExtension();
								rtePt.WpStyle = (string.IsNullOrEmpty(rtePtWpStyleExtension) || !MelvatraStyleManager.WpStyles.ContainsKey(rtePtWpStyleExtension.ToLowerInvariant()))
									? routeWpStyle
									: MelvatraStyleManager.GetWpStyle(rtePtWpStyleExtension);
								var rtePtLineStyleExtension = rtePt.extensions?.GetLineStyleExtension();
								rtePt.LineStyle = (string.IsNullOrEmpty(rtePtLineStyleExtension) || !MelvatraStyleManager.LineStyles.ContainsKey(rtePtLineStyleExtension.ToLowerInvariant()))
									? routeLineStyle
									: MelvatraStyleManager.GetLineStyle(rtePtLineStyleExtension);
                            });
				}
			}
			lock (Tracks)
			{
				foreach (var track in Tracks)
				{
					var trackWpStyleExtension = track.extensions?.GetWpStyleExtension();
					var defaultTrackWpStyle = string.IsNullOrEmpty(wpStyleExtension) ? MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultTkIconStyle) : gpxWpStyle;
					var tkWpStyle = (string.IsNullOrEmpty(trackWpStyleExtension) || !MelvatraStyleManager.WpStyles.ContainsKey(trackWpStyleExtension.ToLowerInvariant()))
						? defaultTrackWpStyle
						: MelvatraStyleManager.GetWpStyle(trackWpStyleExtension);
					track.WpStyle = tkWpStyle;
					var trackLineStyleExtension = track.extensions?.GetLineStyleExtension();
					var defaultTrackLineStyle = string.IsNullOrEmpty(lineStyleExtension) ? MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultTkLineStyle) : gpxLineStyle;
					var tkLineStyle = (string.IsNullOrEmpty(trackLineStyleExtension) || !MelvatraStyleManager.LineStyles.ContainsKey(trackLineStyleExtension.ToLowerInvariant()))
						? defaultTrackLineStyle
						: MelvatraStyleManager.GetLineStyle(trackLineStyleExtension);
					track.LineStyle = tkLineStyle;
					lock (track.trkseg)
					{
						foreach (var trkSeg in track.trkseg)
						{
							var trkSegWpStyleExtension = trkSeg.extensions?.GetWpStyleExtension();
							var tktkSegWpStyle = (string.IsNullOrEmpty(trkSegWpStyleExtension) || !MelvatraStyleManager.WpStyles.ContainsKey(trkSegWpStyleExtension.ToLowerInvariant()))
								? tkWpStyle
								: MelvatraStyleManager.GetWpStyle(trkSegWpStyleExtension);
							trkSeg.WpStyle = tktkSegWpStyle;
							var trkSegLineStyleExtension = trkSeg.extensions?.GetLineStyleExtension();
							var tktkSegLineStyle = (string.IsNullOrEmpty(trkSegLineStyleExtension) || !MelvatraStyleManager.LineStyles.ContainsKey(trkSegLineStyleExtension.ToLowerInvariant()))
								? tkLineStyle
								: MelvatraStyleManager.GetLineStyle(trkSegLineStyleExtension);
							trkSeg.LineStyle = tktkSegLineStyle;
							lock (trkSeg.TrackPoints)
								Parallel.ForEach(trkSeg.TrackPoints,
									trkPt =>
									{
										var trkPtWpStyleExtension = trkPt.extensions?.GetWpStyleExtension();
										trkPt.WpStyle = (string.IsNullOrEmpty(trkPtWpStyleExtension) || !MelvatraStyleManager.WpStyles.ContainsKey(trkPtWpStyleExtension.ToLowerInvariant()))
											? tktkSegWpStyle
											: MelvatraStyleManager.GetWpStyle(trkPtWpStyleExtension);
										var trkPtLineStyleExtension = trkPt.extensions?.GetLineStyleExtension();
										trkPt.LineStyle = (string.IsNullOrEmpty(trkPtLineStyleExtension) || !MelvatraStyleManager.LineStyles.ContainsKey(trkPtLineStyleExtension.ToLowerInvariant()))
											? tktkSegLineStyle
											: MelvatraStyleManager.GetLineStyle(trkPtLineStyleExtension);
									});
						}
					}
				}
			}
		}

		public void SetMelvatraExtensionsFromStyles()
		{
			var wpStyleMostCommon = WpStyleMostCommon;
			SetWpStyleExtension(wpStyleMostCommon);
			var lineStyleMostCommon = LineStyleMostCommon;
			SetLineStyleExtension(lineStyleMostCommon);
			lock (Waypoints)
				foreach (var wpt in Waypoints)
				{
					wpt.SetWpStyleExtension(string.Equals(wpStyleMostCommon, wpt.WpStyleName, StringComparison.OrdinalIgnoreCase) ? "" : wpt.WpStyleName);
					wpt.SetLineStyleExtension("");
				}
			foreach (var route in Routes)
			{
				var rteWpStyleMostCommon = route.WpStyleMostCommon;
				var rteWpStyleExtension = string.Equals(rteWpStyleMostCommon, wpStyleMostCommon, StringComparison.OrdinalIgnoreCase) ? "" : rteWpStyleMostCommon;
				route.SetWpStyleExtension(rteWpStyleExtension);
				var rteLineStyleMostCommon = route.LineStyleMostCommon;
				var rteLineStyleExtension = string.Equals(rteLineStyleMostCommon, lineStyleMostCommon, StringComparison.OrdinalIgnoreCase) ? "" : rteLineStyleMostCommon;
				route.SetLineStyleExtension(rteLineStyleExtension);
				lock (route.RoutePoints)
					foreach (var rtePt in route.RoutePoints)
					{
						rtePt.SetWpStyleExtension(string.Equals(rteWpStyleMostCommon, rtePt.WpStyleName, StringComparison.OrdinalIgnoreCase) ? "" : rtePt.WpStyleName);
						rtePt.SetLineStyleExtension(string.Equals(rteLineStyleMostCommon, rtePt.LineStyleName, StringComparison.OrdinalIgnoreCase) ? "" : rtePt.LineStyleName);
					}
			}
			foreach (var track in Tracks)
			{
				var tkWpStyleMostCommon = track.WpStyleMostCommon;
				var trackWpStyleExtension = string.Equals(tkWpStyleMostCommon, wpStyleMostCommon, StringComparison.OrdinalIgnoreCase) ? "" : tkWpStyleMostCommon;
				track.SetWpStyleExtension(trackWpStyleExtension);
				var tkLineStyleMostCommon = track.LineStyleMostCommon;
				var trackLineStyleExtension = string.Equals(tkLineStyleMostCommon, lineStyleMostCommon, StringComparison.OrdinalIgnoreCase) ? "" : tkLineStyleMostCommon;
				track.SetLineStyleExtension(trackLineStyleExtension);
				foreach (var trkSeg in track.trkseg)
				{
					var trkSegWpStyleMostCommon = trkSeg.WpStyleMostCommon;
					var trkSegWpStyleExtension = string.Equals(trkSegWpStyleMostCommon, tkWpStyleMostCommon, StringComparison.OrdinalIgnoreCase) ? "" : trkSegWpStyleMostCommon;
					trkSeg.SetWpStyleExtension(trkSegWpStyleExtension);
					var trkSegLineStyleMostCommon = trkSeg.LineStyleMostCommon;
					var trkSegLineStyleExtension = string.Equals(trkSegLineStyleMostCommon, tkLineStyleMostCommon, StringComparison.OrdinalIgnoreCase) ? "" : trkSegLineStyleMostCommon;
					trkSeg.SetLineStyleExtension(trkSegLineStyleExtension);
					lock (trkSeg.TrackPoints)
						foreach (var trkPt in trkSeg.TrackPoints)
						{
							trkPt.SetWpStyleExtension(string.Equals(trkSegWpStyleMostCommon, trkPt.WpStyleName, StringComparison.OrdinalIgnoreCase) ? "" : trkPt.WpStyleName);
							trkPt.SetLineStyleExtension(string.Equals(trkSegLineStyleMostCommon, trkPt.LineStyleName, StringComparison.OrdinalIgnoreCase) ? "" : trkPt.LineStyleName);
						}
				}
			}
		}

		public Waypoint Start()
		{
			if (rteField != null && rteField.Any())
			{
				for (int i = 0; i < rteField.Count(); i++)
				{
					var rte = rteField[i];
					lock (rte.RoutePoints)
						if (rte.RoutePoints != null && rte.RoutePoints.Any())
						{
							return rte.RoutePoints[0];
						}
				}
			}
			if (trkField != null && trkField.Any())
			{
				for (int i = 0; i < trkField.Count(); i++)
				{
					var trk = trkField[i];
					if (trk.trkseg != null && trk.trkseg.Any())
					{
						for (int j = 0; j < trk.trkseg.Count; j++)
						{
							var seg = trk.trkseg[j];
							if (seg.TrackPoints != null)
							{
								lock (seg.TrackPoints)
									if (seg.TrackPoints.Any())
									{
										return seg.TrackPoints[0];
									}
							}
						}
					}
				}
			}
			if (wptField != null && wptField.Any())
			{
				return wptField[0];
			}
			return null;
		} 

		public bool Save()
		{
			return Save(FileName);
		}

		public bool Save(string filePath)
		{
			try
			{
				SetMelvatraExtensionsFromStyles();
				var xmlFile = SerializationHelper.XmlSerialize(this);
				File.WriteAllText(filePath, xmlFile);
				IsDirty = false;
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		public byte[] SaveToCompressedBytes()
		{
			return ZlibBytes.Zip(SerializationHelper.XmlSerialize(this));
		}

		public void StartTrack()
		{

		}

		public void ContinueTrack()
		{
		}

		public void SetTrackLocation()
		{
		}

		public void StopTrack()
		{
		}

		public bool IsEmpty()
		{
            var hasNoWaypoints = false;
			lock (Waypoints)
				hasNoWaypoints = (Waypoints.Count == 0 && Routes.Count == 0 && Tracks.Count == 0);
			return hasNoWaypoints;
		}

		public Route CreateNewRoute(string aRouteName)
		{
			var route = new Route
			{
				name = $"New Route {DateTime.Now.ToShortTimeString()}"
			};
			Routes.Add(route);
			return route;
		}

		private int? _adjustHours;

		public void AddWaypoint(Waypoint waypoint)
		{
			waypoint.WpStyle = MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultWpIconStyle);
			waypoint.LineStyle = MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultRtLineStyle);
			lock (Waypoints)
				Waypoints.Add(waypoint);
		}

		public List<PixelPoint> PixelPointList(int aMtzi)
		{
			var pixelPoints = new List<PixelPoint>();
			foreach (var route in Routes)
			{
				pixelPoints.AddRange(route.PixelPointList(aMtzi));
			}
			foreach (var track in Tracks)
			{
				pixelPoints.AddRange(track.PixelPointList(aMtzi));
			}
			return pixelPoints;
		}

		public async Task LoadIcons()
		{
			var symbols = new HashSet<string>();
			lock (Waypoints)
				foreach (var wpt in Waypoints)
				{
					if (!string.IsNullOrEmpty(wpt.sym))
					{
						symbols.Add(wpt.sym);
					}
				}
			foreach (var route in Routes)
			{
				lock (route.RoutePoints)
					foreach (var wpt in route.RoutePoints)
					{
						if (!string.IsNullOrEmpty(wpt.sym))
						{
							symbols.Add(wpt.sym);
						}
					}
			}
			foreach (var track in Tracks)
			{
				foreach (var trackSeg in track.trkseg)
				{
					lock (trackSeg.TrackPoints)
						foreach (var wpt in trackSeg.TrackPoints)
						{
							if (!string.IsNullOrEmpty(wpt.sym))
							{
								symbols.Add(wpt.sym);
							}
						}
				}
			}
			foreach (var symbol in symbols.ToList())
			{
				await IconManager.LoadBytes(symbol);
			}
		}

		public override void CalculateStats()
		{
			double totalDistance = 0, hiddenDistance = 0;
			double minHeight = double.MaxValue, maxHeight = double.MinValue;
			double ascent = 0, descent = 0, area = 0;
			TimeSpan estimatedTime = new TimeSpan(0);
			foreach (var route in Routes)
			{
				totalDistance += route.TotalDistance;
				hiddenDistance += route.TotalHiddenDistance;
				minHeight = Math.Min(minHeight, route.CumulativeMinHeight);
				maxHeight = Math.Max(maxHeight, route.CumulativeMaxHeight);
				ascent += route.TotalAscent;
				descent += route.TotalDescent;
				estimatedTime += route.TotalEstimatedTime;
				area += route.Area;
			}
			foreach (var track in Tracks)
			{
				totalDistance += track.TotalDistance;
				hiddenDistance += track.TotalHiddenDistance;
				minHeight = Math.Min(minHeight, track.CumulativeMinHeight);
				maxHeight = Math.Max(maxHeight, track.CumulativeMaxHeight);
				ascent += track.TotalAscent;
				descent += track.TotalDescent;
				estimatedTime += track.TotalEstimatedTime;
				area += track.Area;
			}
			_distance = _totalDistance = totalDistance;
			_hiddenDistance = _totalHiddenDistance = hiddenDistance;
			_minHeight = _cumulativeMinHeight = minHeight;
			_maxHeight = _cumulativeMaxHeight = maxHeight;
			_ascent = _totalAscent = ascent;
			_descent = _totalDescent = descent;
			_totalEstimatedTime = _estimatedTime = estimatedTime;
			_area = area;
		}

	}
}
