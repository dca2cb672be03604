/*
 * The distance, height, ascent, time and area figures shared by points, routes, tracks,
 * segments and files. Each figure is kept in a nullable field: null means not worked out yet,
 * and reading the figure runs CalculateStats, which each subclass writes. StatsReset clears them
 * all. A point's figures run from the point before it; a collection's are those of its last
 * point. Nothing here is written into the GPX file.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using OMN2.Map;
using OMN2Core.Utils;

namespace OMN2Core.GPX.GPX11
{
    public abstract class Statistics
    {
        private const double EarthRadius = 6371008.8;

        protected internal double? _distance;
        protected internal double? _bearing;
        protected internal double? _hiddenDistance;
        protected internal double? _totalDistance;
        protected internal double? _totalHiddenDistance;
        protected internal double? _minHeight;
        protected internal double? _maxHeight;
        protected internal double? _cumulativeMinHeight;
        protected internal double? _cumulativeMaxHeight;
        protected internal double? _ascent;
        protected internal double? _descent;
        protected internal double? _totalAscent;
        protected internal double? _totalDescent;
        protected internal TimeSpan? _estimatedTime;
        protected internal TimeSpan? _totalEstimatedTime;
        protected internal double? _area;

        public abstract void CalculateStats();

        private T Calculated<T>(Func<T?> aField, T aDefault) where T : struct
        {
            if (aField() == null)
                CalculateStats();
            return aField() ?? aDefault;
        }

        [XmlIgnore]
        public double Distance { get => Calculated(() => _distance, 0); set => _distance = value; }

        [XmlIgnore]
        public double? Bearing { get { if (_bearing == null) CalculateStats(); return _bearing; } set => _bearing = value; }

        [XmlIgnore]
        public double HiddenDistance { get => Calculated(() => _hiddenDistance, 0); set => _hiddenDistance = value; }

        [XmlIgnore]
        public double TotalDistance { get => Calculated(() => _totalDistance, 0); set => _totalDistance = value; }

        public double TotalHiddenDistance => Calculated(() => _totalHiddenDistance, 0);

        public double MinHeight => Calculated(() => _minHeight, double.MaxValue);

        public double MaxHeight => Calculated(() => _maxHeight, double.MinValue);

        public double CumulativeMinHeight => Calculated(() => _cumulativeMinHeight, double.MaxValue);

        public double CumulativeMaxHeight => Calculated(() => _cumulativeMaxHeight, double.MinValue);

        public double Ascent => Calculated(() => _ascent, 0);

        public double Descent => Calculated(() => _descent, 0);

        public double TotalAscent => Calculated(() => _totalAscent, 0);

        public double TotalDescent => Calculated(() => _totalDescent, 0);

        public TimeSpan EstimatedTime => Calculated(() => _estimatedTime, TimeSpan.Zero);

        public TimeSpan TotalEstimatedTime => Calculated(() => _totalEstimatedTime, TimeSpan.Zero);

        public double Area => Calculated(() => _area, 0);

        public string DistanceFormatted => DisplayStrings.Distance(Distance);

        public string HiddenDistanceFormatted => DisplayStrings.Distance(HiddenDistance);

        public string CumulativeDistanceFormatted => DisplayStrings.Distance(TotalDistance);

        public string CumulativeHiddenDistanceFormatted => DisplayStrings.Distance(TotalHiddenDistance);

        public string BearingFormatted => DisplayStrings.Bearing(Bearing);

        public string MinHeightFormatted => DisplayStrings.Height(MinHeight);

        public string MaxHeightFormatted => DisplayStrings.Height(MaxHeight);

        public string AscentFormatted => DisplayStrings.Height(Ascent);

        public string DescentFormatted => DisplayStrings.Height(Descent);

        public string TotalAscentFormatted => DisplayStrings.Height(TotalAscent);

        public string TotalDescentFormatted => DisplayStrings.Height(TotalDescent);

        public string EstimatedTimeFormatted => DisplayStrings.TimeSpan(EstimatedTime);

        public string TotalEstimatedTimeFormatted => DisplayStrings.TimeSpan(TotalEstimatedTime);

        public string AreaFormatted => DisplayStrings.Area(Area);

        public void StatsReset()
        {
            _distance = _bearing = _hiddenDistance = _totalDistance = _totalHiddenDistance = null;
            _minHeight = _maxHeight = _cumulativeMinHeight = _cumulativeMaxHeight = null;
            _ascent = _descent = _totalAscent = _totalDescent = null;
            _estimatedTime = _totalEstimatedTime = null;
            _area = null;
        }

        /// <summary>
        /// Works out every point in order, so each point's totals build on the one before it, and
        /// takes the last point's totals and height range. The area is that of the polygon the
        /// points outline, closed from the last point back to the first.
        /// </summary>
        protected void CalculateCollectionStats(DirtyCollection<Waypoint> aPoints)
        {
            Waypoint[] points;
            lock (aPoints)
                points = aPoints.ToArray();

            foreach (var point in points)
            {
                var unused = point.TotalDistance;
            }

            var last = points.LastOrDefault();
            _distance = _totalDistance = last?._totalDistance ?? 0;
            _hiddenDistance = _totalHiddenDistance = last?._totalHiddenDistance ?? 0;
            _minHeight = _cumulativeMinHeight = last?._cumulativeMinHeight ?? double.MaxValue;
            _maxHeight = _cumulativeMaxHeight = last?._cumulativeMaxHeight ?? double.MinValue;
            _ascent = _totalAscent = last?._totalAscent ?? 0;
            _descent = _totalDescent = last?._totalDescent ?? 0;
            _estimatedTime = _totalEstimatedTime = last?._totalEstimatedTime ?? TimeSpan.Zero;
            _area = PolygonArea(points);
        }

        private static double PolygonArea(Waypoint[] aPoints)
        {
            if (aPoints.Length < 3)
                return 0;

            var cosLat = Math.Cos(aPoints.Average(p => (double)p.lat) * Math.PI / 180);
            double sum = 0;
            for (int i = 0; i < aPoints.Length; i++)
            {
                var a = aPoints[i];
                var b = aPoints[(i + 1) % aPoints.Length];
                sum += (double)a.lon * cosLat * (double)b.lat - (double)b.lon * cosLat * (double)a.lat;
            }
            var radiansSquared = Math.PI / 180 * Math.PI / 180;
            return Math.Abs(sum) / 2 * radiansSquared * EarthRadius * EarthRadius;
        }
    }
}
