using System.Threading.Tasks;
using System.IO;
using System.Linq;
using OMN2.Map;
using OMN2.Utils;
using Xunit;

namespace OMN2.Tests
{
    public class GpxFileTests : ModelTest
    {
        private const string Gpx11 = @"<?xml version=""1.0"" encoding=""utf-8""?>
<gpx version=""1.1"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/1"">
  <wpt lat=""54.1"" lon=""-3.1""><name>Alpha</name></wpt>
  <wpt lat=""54.2"" lon=""-3.2""><name>Beta</name></wpt>
  <wpt lat=""54.25"" lon=""-3.25""><name>Gamma</name></wpt>
  <rte><name>Ridge</name>
    <rtept lat=""54.3"" lon=""-3.0""><name>R1</name></rtept>
    <rtept lat=""54.31"" lon=""-3.01""><name>R2</name></rtept>
    <rtept lat=""54.32"" lon=""-3.02""><name>R3</name></rtept>
  </rte>
  <trk><name>Walk</name>
    <trkseg><trkpt lat=""54.4"" lon=""-3""/><trkpt lat=""54.41"" lon=""-3""/></trkseg>
    <trkseg><trkpt lat=""54.5"" lon=""-3""/><trkpt lat=""54.51"" lon=""-3""/><trkpt lat=""54.52"" lon=""-3""/></trkseg>
  </trk>
</gpx>";

        private const string Gpx10 = @"<?xml version=""1.0""?>
<gpx version=""1.0"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/0"">
  <name>Old file</name>
  <author>Ann Walker</author>
  <wpt lat=""54.2"" lon=""-3.0""><name>Cairn</name><url>http://example.com/cairn</url></wpt>
  <trk><name>Old walk</name>
    <trkseg><trkpt lat=""54.0"" lon=""-3.0""><ele>100</ele></trkpt><trkpt lat=""54.01"" lon=""-3.0""/></trkseg>
    <trkseg><trkpt lat=""54.1"" lon=""-3.0""/></trkseg>
  </trk>
</gpx>";

        private GPX SaveAndReadBack(GPX aGpx)
        {
            aGpx.FileName = Path.Combine(Home, "saved.gpx");
            Assert.True(GPXManager.SaveToFile(aGpx));
            return GPXManager.LoadGPXDataFromFile(aGpx.FileName);
        }

        [Fact]
        public async Task Gpx11FileKeepsPointsNamesAndSegmentsThroughSave()
        {
            var gpx = await GPXManager.LoadGPXFile(WriteFile("walk.gpx", Gpx11));
            Assert.Null(GPXManager.GetGpxID(Path.Combine(Home, "not-open.gpx")));

            var saved = SaveAndReadBack(gpx);

            Assert.Contains("encoding=\"utf-8\"", File.ReadAllText(gpx.FileName));
            Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, saved.Waypoints.Select(w => w.name));
            Assert.Equal(new[] { 54.1m, 54.2m, 54.25m }, saved.Waypoints.Select(w => w.lat));
            Assert.Equal("Ridge", saved.Routes.Single().name);
            Assert.Equal(new[] { "R1", "R2", "R3" }, saved.Routes.Single().RoutePoints.Select(w => w.name));
            Assert.Equal(-3.01m, saved.Routes.Single().RoutePoints[1].lon);
            var track = saved.Tracks.Single();
            Assert.Equal("Walk", track.name);
            Assert.Equal(new[] { 2, 3 }, track.trkseg.Select(s => s.TrackPoints.Count));
            Assert.Equal(54.52m, track.trkseg[1].TrackPoints[2].lat);
        }

        [Fact]
        public async Task Gpx10FileBecomes11AndKeepsEveryTrackSegment()
        {
            var gpx = await GPXManager.LoadGPXFile(WriteFile("old.gpx", Gpx10));

            Assert.Equal("1.1", gpx.version);
            Assert.Equal("Old file", gpx.metadata.name);
            Assert.Equal("Ann Walker", gpx.metadata.author.name);
            Assert.Equal("http://example.com/cairn", gpx.Waypoints.Single().link.Single().href);
            var segments = gpx.Tracks.Single().trkseg;
            Assert.Equal(new[] { 2, 1 }, segments.Select(s => s.TrackPoints.Count));
            Assert.Equal(100m, segments[0].TrackPoints[0].ele);

            var saved = SaveAndReadBack(gpx);
            Assert.Contains("http://www.topografix.com/GPX/1/1", File.ReadAllText(gpx.FileName));
            Assert.Equal(new[] { 2, 1 }, saved.Tracks.Single().trkseg.Select(s => s.TrackPoints.Count));
        }

        [Fact]
        public async Task StylesSetOnASelectedRouteAreSavedAndReadBack()
        {
            var gpx = await GPXManager.LoadGPXFile(WriteFile("walk.gpx", Gpx11));
            GPXManager.SelectItemById(gpx.Routes.Single().Id);

            GPXManager.SetWpStyleOnSelections("Large Icon");
            GPXManager.SetLineStyleOnSelectedObjects("Thick Magenta");
            var saved = SaveAndReadBack(gpx);

            Assert.All(saved.Routes.Single().RoutePoints, w =>
            {
                Assert.Equal("Large Icon", w.WpStyleName);
                Assert.Equal("Thick Magenta", w.LineStyleName);
            });
            Assert.All(saved.Waypoints, w => Assert.NotEqual("Large Icon", w.WpStyleName));
        }

        [Fact]
        public async Task StyleIsAddedToAPointThatAlreadyHasOtherExtensions()
        {
            var text = Gpx11.Replace(@"<name>R1</name>", @"<name>R1</name><extensions><other xmlns=""urn:x"">1</other></extensions>");
            var gpx = await GPXManager.LoadGPXFile(WriteFile("walk.gpx", text));
            var point = gpx.Routes.Single().RoutePoints[0];
            GPXManager.SelectItemById(point.Id);

            GPXManager.SetWpStyleOnSelections("Large Icon");
            var saved = SaveAndReadBack(gpx);

            Assert.Equal("Large Icon", saved.Routes.Single().RoutePoints[0].WpStyleName);
            Assert.NotEqual("Large Icon", saved.Routes.Single().RoutePoints[1].WpStyleName);
        }

        [Fact]
        public async Task SelectedWaypointsDroppedBelowTheLastOfThemKeepTheirPlace()
        {
            var gpx = await GPXManager.LoadGPXFile(WriteFile("walk.gpx", Gpx11));
            gpx.Waypoints[1].IsSelected = true;
            gpx.Waypoints[2].IsSelected = true;

            GPXManager.ReorderWaypoints(gpx.Waypoints[2], false);

            Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, gpx.Waypoints.Select(w => w.name));
        }

        [Fact]
        public async Task ExitWithAutoSaveIsRefusedWhenAChangedFileCannotBeSaved()
        {
            var gpx = await GPXManager.LoadGPXFile(WriteFile("walk.gpx", Gpx11));
            gpx.FileName = Path.Combine(Home, "gone", "walk.gpx");
            gpx.IsDirty = true;
            StaticSettings.AutoSave = true;

            Assert.False(await GPXManager.AllowExit("Save changes?", "Exit"));
        }
    }
}
