// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): a series' points.
using System.Collections.ObjectModel;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// The points of a series in the order they are drawn.
    /// </summary>
    public class DataPointCollection : Collection<DataPoint>
    {
        public void AddXY(double xValue, double yValue)
        {
            Add(new DataPoint(xValue, yValue));
        }
    }
}
