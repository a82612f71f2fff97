// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): a data series.
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// A set of points drawn as markers or as a line, with its legend entry.
    /// </summary>
    public class Series : ChartNamedElement
    {
        public SeriesChartType ChartType { get; set; } = SeriesChartType.Point;

        public Color Color { get; set; } = Color.Black;

        public int MarkerSize { get; set; } = 5;

        public MarkerStyle MarkerStyle { get; set; } = MarkerStyle.None;

        public int BorderWidth { get; set; } = 1;

        public ChartDashStyle BorderDashStyle { get; set; } = ChartDashStyle.Solid;

        /// <summary>
        /// The font of point labels; the chart draws no point labels, so it only carries the value.
        /// </summary>
        public Font Font { get; set; } = Chart.ElementFont;

        /// <summary>
        /// The legend text; empty shows the name.
        /// </summary>
        public string LegendText { get; set; } = "";

        public bool IsVisibleInLegend { get; set; } = true;

        /// <summary>
        /// Any value of the caller's; not saved by the serializer.
        /// </summary>
        public object Tag { get; set; }

        public DataPointCollection Points { get; } = new DataPointCollection();
    }
}
