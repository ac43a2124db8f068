using Valvonix;
using Xunit;

namespace Jalvarex.Tests
{
    // The scale bar of the Home map.
    public class DroidViewsTests
    {
        [Fact]
        public void MapScaleShowsTheLongestRoundDistanceTheBarSpans()
        {
            var scale = new MapScaleView(null);
            scale.Update(17, 48.85);
            Assert.Equal("50 m", scale.Text);
            scale.Update(10, 0);
            Assert.Equal("10 km", scale.Text);
        }
    }
}
