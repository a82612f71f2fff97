/*
 * Checks IoUtils number reading: how missing and unreadable values turn into NaN or an exception
 * depending on the flag, that a formatted value reads back exactly, and that local-culture numbers
 * are tried before invariant ones.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.IO
{
    using System;
    using System.Globalization;
    using System.Threading;
    using Com.Norritor.Cake.CakeApp.IO;
    using Xunit;

    public class IoUtilsTests
    {
        [Fact]
        public void MissingValuesReadAsNaNOnlyWhenAccepted()
        {
            // With the flag true, " NA " and "" give NaN, but "abc" throws. With the flag false,
            // "abc" gives NaN.
            Assert.True(double.IsNaN(IoUtils.ReadNumber(" NA ", CultureInfo.InvariantCulture, true)));
            Assert.True(double.IsNaN(IoUtils.ReadNumber("", CultureInfo.InvariantCulture, true)));
            Assert.True(double.IsNaN(IoUtils.ReadNumber("abc", CultureInfo.InvariantCulture, false)));
            Assert.Throws<FormatException>(() => IoUtils.ReadNumber("abc", CultureInfo.InvariantCulture, true));
            // Format and ReadNumber round-trip this double exactly, with no digits lost.
            Assert.Equal(0.84551240822557006, IoUtils.ReadNumber(IoUtils.Format(0.84551240822557006)));
        }

        [Fact]
        public void LocalNumbersAreTriedBeforeInvariantOnes()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                // Under de-DE, "1,5" reads as 1.5, and "1.5" also gives 1.5 rather than a German
                // reading of the dot as a thousands separator.
                Assert.Equal(1.5, IoUtils.ReadNumberLocalOrInvariant("1,5", false));
                Assert.Equal(1.5, IoUtils.ReadNumberLocalOrInvariant("1.5", false));
                Assert.Equal(1500, IoUtils.ReadNumberLocalOrInvariant("1.5e3", false));
                // With the flag true, "n/a" gives NaN, while "1;5" still throws.
                Assert.True(double.IsNaN(IoUtils.ReadNumberLocalOrInvariant("n/a", true)));
                Assert.Throws<FormatException>(() => IoUtils.ReadNumberLocalOrInvariant("1;5", true));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
