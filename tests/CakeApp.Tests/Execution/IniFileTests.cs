/*
 * Checks that IniFile reads a key from the named section only, trims spaces from the key and
 * value, skips comment lines, and returns an empty string for a missing key or a missing file.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Execution
{
    using System.IO;
    using Com.Norritor.Cake.CakeApp.Execution;
    using Xunit;

    public class IniFileTests
    {
        [Fact]
        public void ReadsTheValueOfAKeyAndEmptyWhenTheKeyOrFileIsMissing()
        {
            var path = Path.GetTempFileName();
            try
            {
                // Location also appears under [Other]. Under [R], a ';' comment line comes before
                // a Location key with spaces around the name and the value.
                File.WriteAllText(path, "[Other]\nLocation=wrong\n\n[R]\n; where R is\nLocation = /opt/R \nVersion=4.2\n");
                var ini = new IniFile(path);

                Assert.Equal("/opt/R", ini.IniReadValue("R", "Location"));
                Assert.Equal(string.Empty, ini.IniReadValue("R", "Missing"));
                Assert.Equal(string.Empty, new IniFile(path + ".missing").IniReadValue("R", "Location"));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
