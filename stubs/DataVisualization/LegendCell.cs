// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): a legend cell.
namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// A cell of a legend entry (its symbol or its text), handed to Chart.PostPaint after it is
    /// drawn.
    /// </summary>
    public class LegendCell
    {
        internal LegendCell(LegendCellType cellType, LegendItem legendItem)
        {
            CellType = cellType;
            LegendItem = legendItem;
        }

        public LegendCellType CellType { get; }

        public LegendItem LegendItem { get; }
    }
}
