using System.Threading.Tasks;
using OMN2.Grids;
using OMN2.Models;
using OMN2.Utils;
using Xunit;

namespace OMN2.Tests
{
    public class SettingsTests : ModelTest
    {
        [Fact]
        public async Task SavedSettingsLoadWithUnitsPrecisionsCentreAndEmail()
        {
            StaticSettings.UnitsDistanceImperial = true;
            StaticSettings.UnitsHeightImperial = true;
            StaticSettings.OsgbPrecision = 6;
            StaticSettings.UtmPrecision = 3;
            StaticSettings.Email = "walker@example.com";

            StaticSettings.Save();
            var loaded = await StaticSettingsXMLHelper.Load(StaticSettings.OMNDir);

            Assert.Equal(GDDistanceUnit.Miles, loaded.DistanceUnit);
            Assert.Equal(OMN2.Grids.GPs.GPHeightUnit.Feet, loaded.HeightUnit);
            Assert.Equal(6, loaded.OsgbPrecision);
            Assert.Equal(3, loaded.UtmPrecision);
            Assert.NotEqual("walker@example.com", loaded.Email);
            Assert.Equal("walker@example.com", Encryption.Decrypt(loaded.Email));
            Assert.Equal(new[] { 13670d, 20795d, 1010d }, new[] { loaded.LeftMapCenterPoint.x, loaded.LeftMapCenterPoint.y, loaded.LeftMapCenterPoint._MapTypeZoomID });
        }
    }
}
