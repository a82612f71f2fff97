// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): a chart area.
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// The plot with its horizontal and vertical axes, on which the series are drawn.
    /// </summary>
    public class ChartArea : ChartNamedElement
    {
        public Color BackColor { get; set; } = Color.Empty;

        public Axis AxisX { get; } = new Axis();

        public Axis AxisY { get; } = new Axis();

        public Axis[] Axes => new[] { AxisX, AxisY };
    }
}
