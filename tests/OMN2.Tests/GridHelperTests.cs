using System.IO;
using OMN2.Grids;
using OMN2.Helpers;
using Xunit;

namespace OMN2.Tests
{
    public class GridHelperTests
    {
        [Fact]
        public void OldRectangleLayoutReadsBackWhatItWrote()
        {
            var rect = new BaseRect(new BasePoint(100, 200, 1010), new BasePoint(300, 400, 1010));
            var stream = new MemoryStream();
            rect.saveOld(new BinaryWriter(stream));
            stream.Position = 0;
            var read = new BaseRect();
            read.loadOld(new BinaryReader(stream));
            Assert.True(read == rect);
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void PlaceNamesCompareWithoutAccents()
        {
            Assert.True(CharHelper.AreEqual("Ça Ç", "ca c"));
        }
    }
}
