// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): a data point.
namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// One point of a series; a NaN value leaves the point out of the drawing.
    /// </summary>
    public class DataPoint
    {
        public DataPoint(double xValue, double yValue)
        {
            XValue = xValue;
            YValues = new[] { yValue };
        }

        public double XValue { get; set; }

        public double[] YValues { get; set; }
    }
}
