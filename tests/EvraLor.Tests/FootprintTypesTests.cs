/*
 * Pins the colour and label helpers of Footprint_Types: RGBFromHSV for hues 0, 120 and 240 at full
 * saturation and value, its grey without saturation, the seven stops of GradientSpectrum, and the
 * text Name() gives each summary row.
 */
using Footprint_Types;
using Xunit;

namespace EvraLor.Tests
{
    public class FootprintTypesTests
    {
        [Theory]
        [InlineData(0, 255, 0, 0)]
        [InlineData(120, 0, 255, 0)]
        [InlineData(240, 0, 0, 255)]
        public void RGBFromHSV_gives_the_pure_primaries(double hue, int r, int g, int b)
        {
            RGB rgb = HSV.RGBFromHSV(hue, 1, 1);
            Assert.Equal(new[] { r, g, b }, new int[] { rgb.R, rgb.G, rgb.B });
        }

        [Fact]
        public void RGBFromHSV_gives_grey_without_saturation()
        {
            RGB rgb = HSV.RGBFromHSV(200, 0, 0.5);
            // With no saturation every channel is value × 255, so 0.5 gives 127.5, and the test
            // expects it rounded to 128, not cut to 127.
            Assert.Equal(new[] { 128, 128, 128 }, new int[] { rgb.R, rgb.G, rgb.B });
        }

        [Fact]
        public void GradientSpectrum_runs_from_red_back_to_red_in_seven_stops()
        {
            RGB[] stops = HSV.GradientSpectrum();
            Assert.Equal(7, stops.Length);
            foreach (RGB red in new[] { stops[0], stops[6] })
                Assert.Equal(new[] { 255, 0, 0 }, new int[] { red.R, red.G, red.B });
            // The middle stop is cyan, the hue 180 degrees from red, which is repeated at both
            // ends.
            Assert.Equal(new[] { 0, 255, 255 }, new int[] { stops[3].R, stops[3].G, stops[3].B });
        }

        [Theory]
        [InlineData(FootPrint_Summary_Indicator.Not_Used, "Not used")]
        [InlineData(FootPrint_Summary_Indicator.Volume, "Volume")]
        [InlineData(FootPrint_Summary_Indicator.Delta, "Delta")]
        [InlineData(FootPrint_Summary_Indicator.CumDelta, "Cum.Delta")]
        [InlineData(FootPrint_Summary_Indicator.MinDelta, "Min.Delta")]
        [InlineData(FootPrint_Summary_Indicator.MaxDelta, "Max.Delta")]
        [InlineData(FootPrint_Summary_Indicator.Delta_V, "Delta/Vol")]
        public void Each_summary_row_has_its_label(FootPrint_Summary_Indicator row, string label)
        {
            // Name() is not the enum name: CumDelta reads "Cum.Delta", Delta_V "Delta/Vol" and
            // Not_Used "Not used".
            Assert.Equal(label, row.Name());
        }
    }
}
