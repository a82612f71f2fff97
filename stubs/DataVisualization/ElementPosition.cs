// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): an element's
// place on the chart.
namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// A rectangle in relative chart coordinates: percent of the chart's width and height.
    /// </summary>
    public class ElementPosition
    {
        internal ElementPosition(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; }

        public float Y { get; }

        public float Width { get; }

        public float Height { get; }

        public float Right => X + Width;
    }
}
