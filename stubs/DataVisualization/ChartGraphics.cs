// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): the drawing
// surface handed to paint handlers.
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// The graphics the chart is drawn on, in chart pixels, and the conversion from relative
    /// (percent) coordinates to them.
    /// </summary>
    public class ChartGraphics
    {
        private readonly SizeF chartSize;

        internal ChartGraphics(Graphics graphics, SizeF chartSize)
        {
            Graphics = graphics;
            this.chartSize = chartSize;
        }

        public Graphics Graphics { get; }

        public PointF GetAbsolutePoint(PointF point)
        {
            return new PointF(point.X * chartSize.Width / 100f, point.Y * chartSize.Height / 100f);
        }
    }
}
