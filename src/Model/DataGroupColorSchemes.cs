using System.Collections.Generic;
using System.Drawing;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// One colour scheme for each of the (at most five) data groups; the first uses the topology
    /// view's own default colours.
    /// </summary>
    public static class DataGroupColorSchemes
    {
        private static readonly List<ColorScheme> Schemes = new List<ColorScheme>
        {
            new ColorScheme(Color.FromArgb(130, 200, 220), Color.FromArgb(0, 160, 190), Color.FromArgb(0, 0, 128), Color.FromArgb(215, 238, 245)),
            new ColorScheme(Color.FromArgb(150, 215, 140), Color.FromArgb(60, 160, 50), Color.FromArgb(0, 90, 0), Color.FromArgb(222, 242, 218)),
            new ColorScheme(Color.FromArgb(245, 195, 120), Color.FromArgb(220, 130, 20), Color.FromArgb(130, 60, 0), Color.FromArgb(252, 234, 208)),
            new ColorScheme(Color.FromArgb(200, 170, 230), Color.FromArgb(130, 80, 180), Color.FromArgb(70, 0, 110), Color.FromArgb(236, 226, 246)),
            new ColorScheme(Color.FromArgb(240, 160, 160), Color.FromArgb(200, 60, 60), Color.FromArgb(120, 0, 0), Color.FromArgb(250, 224, 224))
        };

        public static IEnumerable<ColorScheme> ColorSchemes => Schemes;
    }
}
