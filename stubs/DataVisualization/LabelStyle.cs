// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): axis labels.
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// How the values along an axis are written.
    /// </summary>
    public class LabelStyle
    {
        public Font Font { get; set; } = Chart.ElementFont;
    }
}
