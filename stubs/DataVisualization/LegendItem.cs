// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): a legend entry.
namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// One legend entry, standing for the series it names.
    /// </summary>
    public class LegendItem
    {
        internal LegendItem(string seriesName)
        {
            SeriesName = seriesName;
        }

        public string SeriesName { get; }
    }
}
