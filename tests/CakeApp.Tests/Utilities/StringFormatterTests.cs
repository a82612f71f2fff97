/*
 * Checks number formatting with the invariant culture: rounding to significant figures, marking
 * missing values by their kind, capping decay times in RTF text, and escaping RTF special
 * characters.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Utilities
{
    using System.Globalization;
    using Com.Norritor.Cake.CakeApp.Model;
    using Com.Norritor.Cake.CakeApp.Utilities;
    using Xunit;

    public class StringFormatterTests
    {
        [Fact]
        public void NumbersKeepTheirSignificantFiguresAndMissingOnesSayWhy()
        {
            var culture = CultureInfo.InvariantCulture;

            // 0.069315 kept to three significant figures is 0.0693.
            Assert.Equal("0.0693", StringFormatter.Num(0.069315, culture, 3, MissingValueType.NotDetermined));
            // NaN is shown by its missing-value kind, here N/A.
            Assert.Equal("N/A", StringFormatter.Num(double.NaN, culture, 3, MissingValueType.NotApplicable));
            Assert.Equal("12.5000", StringFormatter.Num(12.5, 10, 4, culture, MissingValueType.NotDetermined, 3));
            // A decay time of 20000 is shown as ">10,000".
            Assert.Equal(">10,000", StringFormatter.DecayNumRtf(20000, 3, culture));
            // A null decay time is shown as N/D.
            Assert.Equal("N/D", StringFormatter.DecayNumRtf(null, 3, culture));
        }

        [Fact]
        public void RtfTextIsEscaped()
        {
            Assert.Equal(@"a\{b\}\\c\line \u945?", StringFormatter.EscapeRtf("a{b}\\c\nα"));
            Assert.Equal(string.Empty, StringFormatter.EscapeRtf(null));
        }
    }
}
