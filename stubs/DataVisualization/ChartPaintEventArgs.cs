// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): arguments of
// Chart.PostPaint.
namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// Names the element just drawn, where it lies (relative coordinates) and the surface to draw
    /// on.
    /// </summary>
    public class ChartPaintEventArgs : EventArgs
    {
        internal ChartPaintEventArgs(object chartElement, ElementPosition position, ChartGraphics chartGraphics)
        {
            ChartElement = chartElement;
            Position = position;
            ChartGraphics = chartGraphics;
        }

        public object ChartElement { get; }

        public ElementPosition Position { get; }

        public ChartGraphics ChartGraphics { get; }
    }
}
