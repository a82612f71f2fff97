// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): axis grid lines.
namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// Light grey lines across the plot at each labelled value of the axis.
    /// </summary>
    public class Grid
    {
        public bool Enabled { get; set; } = true;
    }
}
