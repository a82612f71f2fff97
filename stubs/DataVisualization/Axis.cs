// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): a chart axis.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// One axis of a chart area. Minimum and Maximum left at NaN are taken from the data and
    /// rounded out to whole label intervals. Crossing is the value on this axis where the other
    /// axis is drawn; at NaN it is drawn at this axis's minimum.
    /// </summary>
    public class Axis
    {
        public string Title { get; set; } = "";

        public Font TitleFont { get; set; } = Chart.ElementFont;

        public StringAlignment TitleAlignment { get; set; } = StringAlignment.Center;

        public double Minimum { get; set; } = double.NaN;

        public double Maximum { get; set; } = double.NaN;

        public double Crossing { get; set; } = double.NaN;

        public int LineWidth { get; set; } = 1;

        public Grid MajorGrid { get; } = new Grid();

        public LabelStyle LabelStyle { get; } = new LabelStyle();

        /// <summary>
        /// The range drawn and the distance between labels, for the given data values.
        /// </summary>
        internal (double Min, double Max, double Interval) GetRange(IEnumerable<double> values)
        {
            var data = values.Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToList();
            double min = Minimum, max = Maximum;
            if (double.IsNaN(min))
            {
                min = data.Count > 0 ? data.Min() : double.IsNaN(max) ? 0 : max - 1;
            }

            if (double.IsNaN(max))
            {
                max = data.Count > 0 ? data.Max() : min + 1;
            }

            if (max <= min)
            {
                // A single value, or data wholly below a fixed minimum: show one unit above.
                max = min + (min == 0 ? 1 : Math.Abs(min));
            }

            double raw = (max - min) / 5, magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double step = raw / magnitude;
            double interval = (step <= 1 ? 1 : step <= 2 ? 2 : step <= 5 ? 5 : 10) * magnitude;

            if (double.IsNaN(Minimum))
            {
                min = Math.Floor(min / interval) * interval;
            }

            if (double.IsNaN(Maximum))
            {
                max = Math.Ceiling(max / interval) * interval;
            }

            return (min, max, interval);
        }
    }
}
