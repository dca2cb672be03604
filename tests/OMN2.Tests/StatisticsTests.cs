using System.Threading.Tasks;
using System.Linq;
using OMN2.Map;
using Xunit;

namespace OMN2.Tests
{
    public class StatisticsTests : ModelTest
    {
        private const string Route = @"<?xml version=""1.0"" encoding=""utf-8""?>
<gpx version=""1.1"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/1"">
  <rte><name>North</name>
    <rtept lat=""54.00"" lon=""-3""/><rtept lat=""54.01"" lon=""-3""/><rtept lat=""54.02"" lon=""-3""/>
  </rte>
</gpx>";

        [Fact]
        public async Task RouteStatisticsAddUpTheLegs()
        {
            var gpx = await GPXManager.LoadGPXFile(WriteFile("north.gpx", Route));
            var route = gpx.Routes.Single();

            // 0.01 degree of latitude near 54 degrees north is 1113 m on the WGS84 ellipsoid.
            Assert.InRange(route.RoutePoints[1].Distance, 1112, 1114);
            Assert.InRange(route.TotalDistance, 2224, 2228);
            Assert.Equal("2.23 km", route.DistanceFormatted);
            Assert.InRange(gpx.TotalDistance, 2224, 2228);
        }
    }
}
