// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): a chart legend.
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// Lists every series shown in the legend, with its symbol and text, along one chart edge.
    /// </summary>
    public class Legend : ChartNamedElement
    {
        public Docking Docking { get; set; } = Docking.Right;

        public Color BackColor { get; set; } = Color.Empty;

        public bool Enabled { get; set; } = true;

        public Font Font { get; set; } = Chart.ElementFont;
    }
}
