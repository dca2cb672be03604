using System.Threading.Tasks;
using System.IO;
using System.Linq;
using System.Text;
using OMN2.Map;
using OMN2.Models.Legacy;
using OMN2.Utils;
using VeldeLia;
using Xunit;

namespace OMN2.Tests
{
    public class StatisticsTests : ModelTest
    {
        private const string Route = @"<?xml version=""1.0"" encoding=""utf-8""?>
<gpx version=""1.1"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/1"">
  <rte><name>North and back</name>
    <rtept lat=""54.10"" lon=""-2.5""/><rtept lat=""54.11"" lon=""-2.5""/><rtept lat=""54.12"" lon=""-2.5""/><rtept lat=""54.11"" lon=""-2.5""/>
  </rte>
</gpx>";

        // The height map: one-degree packages of 1201 x 1201 big-endian heights, north row first.
        private const string HeightMapType = @"<NewDataSet><mapTypeZooms><mapTypeID>60</mapTypeID><name>Heights</name>
<scale>0</scale><tileFormat>0</tileFormat><mapDatum>4</mapDatum><shortName>NASA</shortName><mapTypeZoomID>1060</mapTypeZoomID>
<mapTypeID1>60</mapTypeID1><zoom>1</zoom><tileSide>1201</tileSide><cmPerPixel>100000</cmPerPixel><pkgSize>1</pkgSize>
<CmTileSide>100000</CmTileSide><cartographer>0</cartographer></mapTypeZooms></NewDataSet>";

        // A height package for 54N 3W where the ground rises 1200 m per degree northwards.
        private static void WriteHeightPackage()
        {
            MapTypes.Load(Encoding.UTF8.GetBytes(HeightMapType));
            var heights = new byte[1201 * 1201 * 2];
            for (int i = 0; i < 1201 * 1201; i++)
            {
                var height = 1200 - i / 1201;
                heights[2 * i] = (byte)(height >> 8);
                heights[2 * i + 1] = (byte)height;
            }
            var folder = Directory.CreateDirectory(Path.Combine(StaticSettings.PackagesFolder, "NASA", "1", "1", "1", "-3"));
            var indices = new Indices(1, 1);
            using (var package = File.Create(Path.Combine(folder.FullName, "-3_54.pkg")))
            {
                MapPackage.WriteheaderAndIndices(package, new MapPackageHeader(), indices);
                indices.AllIndices[0, 0].Offset = MapPackage.AddToPackage(package, new MemoryStream(heights), "N54W003.hgt");
                MapPackage.WriteheaderAndIndices(package, new MapPackageHeader(), indices);
            }
        }

        [Fact]
        public async Task RouteStatisticsAddUpTheLegs()
        {
            WriteHeightPackage();
            var gpx = await GPXManager.LoadGPXFile(WriteFile("north.gpx", Route));
            var route = gpx.Routes.Single();

            // 0.01 degree of latitude near 54 degrees north is 1113 m on the WGS84 ellipsoid.
            Assert.InRange(route.RoutePoints[1].Distance, 1112, 1114);
            Assert.InRange(route.TotalDistance, 3336, 3342);
            Assert.Equal("3.34 km", route.DistanceFormatted);
            Assert.InRange(gpx.TotalDistance, 3336, 3342);
            // Up from 120 m to 144 m, then down to 132 m.
            Assert.InRange(route.TotalAscent, 23.9, 24.1);
            Assert.InRange(route.TotalDescent, 11.9, 12.1);
            Assert.InRange(route.RoutePoints[2].MaxHeight, 143.9, 144.1);
        }
    }
}
