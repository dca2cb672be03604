using OMN2.Grids;
using OMN2.Grids.GPs;
using Xunit;

namespace OMN2.Tests
{
    public class GridTests : ModelTest
    {
        [Fact]
        public void OsgbReferenceToWgs84AndBack()
        {
            // The Ordnance Survey's worked example: 52°39'27.2531"N 1°43'4.5177"E is E 651409.903 N 313177.270.
            var osgb36 = new GP(new GPGrid_OSGBLatLon(52, 39, 27.2531, 1, 43, 4.5177));
            osgb36.ConvertTo(GPDatum.NatGridUK);
            Assert.Equal(651409.903, osgb36.xValue, 0.001);
            Assert.Equal(313177.270, osgb36.yValue, 0.001);

            var gp = new GP(new GPGrid_OSGB("TG5140913177"));
            gp.ConvertTo(GPDatum.WGS84);
            Assert.Equal(52.657977, gp.yValue, 0.000001);
            Assert.Equal(1.716038, gp.xValue, 0.000001);
            gp.ConvertTo(GPDatum.OSGB);
            Assert.Equal("TG 51409 13177", gp.coordinatePoint.ToString(12));

            // Less than a degree west of Greenwich, typed in degrees, minutes and seconds.
            var west = new GP(new GPGrid_OSGBLatLon(51, 28, 40, -0.0, 0, 5.31));
            west.ConvertTo(GPDatum.NatGridUK);
            Assert.Equal(538770.94, west.xValue, 0.01);
            var westHigh = new GP(new GPGrid_OSGBLatLon(51, 28, 40, -0.0, 0, 5.31, 10));
            westHigh.ConvertTo(GPDatum.NatGridUK);
            Assert.Equal(538770.94, westHigh.xValue, 0.01);

            // A grid reference converts to the grids that go through WGS84, and a saved Mercator point converts back.
            var utm = new GP(new GPGrid_OSGB("TG5140913177"));
            utm.ConvertTo(GPDatum.UTM);
            var wgs84Utm = new GP(new GPGrid_WGS84(52.657977, 1.716038, 0));
            wgs84Utm.ConvertTo(GPDatum.UTM);
            Assert.Equal(wgs84Utm.xValue, utm.xValue, 0.1);
            Assert.Equal(wgs84Utm.yValue, utm.yValue, 0.1);
            var merc = new GP(new GPGrid_WGS84(52.657977, 1.716038, 0));
            merc.ConvertTo(GPDatum.SpherMerc);
            var savedMerc = new GP(((GPBase)merc.coordinatePoint).Save());
            savedMerc.ConvertTo(GPDatum.WGS84);
            Assert.Equal(52.657977, savedMerc.yValue, 0.001);

            // A height keeps its value through the datum change and back.
            var high = new GP(new GPGrid_WGS84(52.657977, 1.716038, 100.0));
            high.ConvertTo(GPDatum.NatGridUK);
            high.ConvertTo(GPDatum.WGS84);
            Assert.Equal(100, high.heightValue, 0.05);
        }

        [Fact]
        public void IrishReferenceToLatLonAndBack()
        {
            // Cork lies south of the Irish Grid's true origin at 53°30'N.
            var gp = new GP(new GPGrid_OSI { stringCoordinateValue = "W 67266 71907" });
            gp.ConvertTo(GPDatum.WGS84);
            Assert.Equal(51.898910, gp.yValue, 0.000001);
            Assert.Equal(-8.476270, gp.xValue, 0.000001);
            var wgs84 = (GP)gp.Clone();
            gp.ConvertTo(GPDatum.OSI);
            Assert.Equal("W 67266 71907", gp.coordinatePoint.ToString(12));

            // Go to moves the map to the entry in the map's own grid.
            var entry = new GP(new GPGrid_OSI { stringCoordinateValue = "W 67266 71907" });
            entry.ConvertTo(GPDatum.NatGridUK);
            wgs84.ConvertTo(GPDatum.NatGridUK);
            Assert.Equal(wgs84.xValue, entry.xValue, 0.01);
            Assert.Equal(wgs84.yValue, entry.yValue, 0.01);
        }

        // Flinders Peak and Buninyong, the geodetic survey's published example.
        static readonly GP FlindersPeak = new GP(new GPGrid_WGS84(-37, -57, -3.72030, 144, 25, 29.52440));
        static readonly GP Buninyong = new GP(new GPGrid_WGS84(-37, -39, -10.15610, 143, 55, 35.38390));

        [Fact]
        public void UtmPosition()
        {
            var gp = (GP)FlindersPeak.Clone();
            gp.ConvertTo(GPDatum.UTM);
            var utm = (GPGrid_UTM)gp.coordinatePoint;
            Assert.Equal(55, utm.Zone);
            Assert.False(utm.IsNorth);
            Assert.Equal(273741.297, utm.xValue, 0.01);
            Assert.Equal(5796489.777, utm.yValue, 0.01);

            var back = new GP(new GPGrid_UTM { xValue = 273741.297, yValue = 5796489.777, Zone = 55, IsNorth = false });
            back.ConvertTo(GPDatum.WGS84);
            Assert.Equal(FlindersPeak.yValue, back.yValue, 0.0000001);
            Assert.Equal(FlindersPeak.xValue, back.xValue, 0.0000001);
        }

        [Fact]
        public void Distance()
        {
            Assert.Equal(54972.271, new GD(FlindersPeak, Buninyong).GetFlatDistance, 0.001);

            var square = new GD(new GP(GPDatum.NatGridUK, 400000, 100000), new GP(GPDatum.NatGridUK, 403000, 104000));
            Assert.Equal(5000, square.GetFlatDistance, 0.000001);

            // A point on the line between two others lies no distance from it.
            var onLine = new GD(new GP(GPDatum.WGS84, 5.0, 60.0946573), new GP(GPDatum.WGS84, 0.0, 60.0), new GP(GPDatum.WGS84, 10.0, 60.0));
            Assert.InRange(onLine.GetFlatDistance, 0, 5);
        }
    }
}
