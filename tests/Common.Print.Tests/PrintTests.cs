/*
 * Checks the PageSizeTypes helpers and the macro keys. Sizes are in 96ths of an inch, and passing
 * false swaps width and height. Ratio compares a page with a Letter page plus margins. Every text
 * macro key must start with $.
 */
using System;
using System.Linq;
using System.Windows;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Xunit;

namespace Common.Print.Tests
{
    public class PageSizeTests
    {
        [Fact]
        public void SizesAreIn96thsOfAnInchAndLandscapeSwapsThem()
        {
            // Letter is 8.5 by 11 inches, so 8.5 × 96 = 816 and 11 × 96 = 1056.
            Assert.Equal(new Size(816, 1056), PageSizeTypes.Letter.Size());
            // A4 is 210 mm wide: 210 / 25.4 inches × 96 ≈ 793.70.
            Assert.Equal(210 / 25.4 * 96, PageSizeTypes.A4.Size().Width, 6);
            Assert.Equal(new Size(PageSizeTypes.A4.Size().Height, PageSizeTypes.A4.Size().Width), PageSizeTypes.A4.Size(false));
            // The zero value is no page size and throws.
            Assert.Throws<Exception>(() => ((PageSizeTypes)0).Size());
        }

        [Fact]
        public void RatioIsToALetterPagePlusMargins()
        {
            Assert.Equal(1, PageSizeTypes.Letter.Ratio());
            Assert.Equal(793.7007874015749 / 816, PageSizeTypes.A4.Ratio(), 6);
            // The margin width is added to Letter's width: 816 / 836.
            Assert.Equal(816.0 / (816 + 20), PageSizeTypes.Letter.Ratio(new Size(20, 40)), 6);
            // Landscape compares the heights.
            Assert.Equal(1122.5196850393702 / (1056 + 40), PageSizeTypes.A4.Ratio(new Size(20, 40), false), 6);
        }
    }

    public class MacroTests
    {
        // The replacement only touches text runs holding one of these keys.
        [Fact]
        public void EveryPlaceholderIsListedInItsDollarForm()
        {
            // A null argument is enough to read the dictionary's keys.
            var keys = new TextMacroProcessor(null).MacroDictionary.Keys;

            Assert.All(keys, k => Assert.StartsWith("$", k));
            Assert.Subset(keys.ToHashSet(), new[] { "$cname", "$caddress1", "$pdate", "$audcalibration", "$splmeter" }.ToHashSet());
        }
    }
}
