// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): a chart title.
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// A line of text centred above the chart area; titles stack in collection order.
    /// </summary>
    public class Title : ChartNamedElement
    {
        public string Text { get; set; } = "";

        public Font Font { get; set; } = Chart.ElementFont;

        public Color ForeColor { get; set; } = Color.Black;
    }
}
