using System.Drawing;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// The colours that mark one data group in the topology, parameter and data views.
    /// </summary>
    public class ColorScheme
    {
        public ColorScheme(Color compartmentFillColor, Color activeSinkColor, Color compartmentSelectedBoundaryColor, Color tableHighlightColor)
        {
            CompartmentFillColor = compartmentFillColor;
            ActiveSinkColor = activeSinkColor;
            CompartmentSelectedBoundaryColor = compartmentSelectedBoundaryColor;
            TableHighlightColor = tableHighlightColor;
        }

        public Color CompartmentFillColor { get; }

        public Color ActiveSinkColor { get; }

        public Color CompartmentSelectedBoundaryColor { get; }

        public Color TableHighlightColor { get; }
    }
}
