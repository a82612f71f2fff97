namespace Com.Norritor.Cake.CakeApp.Tests.UI.Forms
{
    using System.Windows.Forms;
    using Com.Norritor.Cake.CakeApp.UI.Forms;
    using Xunit;
    using static Com.Norritor.Cake.CakeApp.Tests.UI.Dialogs;

    public class SplashScreenTests
    {
        [Fact]
        public void TheAboutBoxShowsTheVersionTheLicenceLinkAndAClosingButton()
        {
            string version = null, licence = null;
            var closable = false;
            Answer<SplashScreen>(x =>
            {
                version = Find<Label>(x, "versionLabel").Text;
                var link = Find<LinkLabel>(x, "copyrightStatement");
                // LinkArea gives the start and length of the linked run, so this cuts out only the
                // clickable words.
                licence = link.Text.Substring(link.LinkArea.Start, link.LinkArea.Length);
                closable = Find<Button>(x, "closeButton").Visible;
                x.Close();
            });

            // A null owner is passed here.
            SplashScreen.ShowAbout(null);

            Assert.Equal("Version " + VersionInfo.CakeVersion, version);
            Assert.Equal("the licence", licence);
            Assert.True(closable);
        }
    }
}
