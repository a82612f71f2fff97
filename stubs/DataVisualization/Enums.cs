// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): the enumerations
// the program uses.
namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// How a series is drawn: markers only, or a line through its points.
    /// </summary>
    public enum SeriesChartType
    {
        Point,
        Line
    }

    /// <summary>
    /// Marker shape; None draws no markers on a line series and circles on a point series.
    /// </summary>
    public enum MarkerStyle
    {
        None,
        Square,
        Circle,
        Diamond,
        Triangle,
        Cross
    }

    /// <summary>
    /// Line pattern of a series; the values match System.Drawing.Drawing2D.DashStyle.
    /// </summary>
    public enum ChartDashStyle
    {
        Solid = 0,
        Dash = 1,
        Dot = 2,
        DashDot = 3,
        DashDotDot = 4
    }

    /// <summary>
    /// The chart edge a legend is placed against.
    /// </summary>
    public enum Docking
    {
        Top,
        Right,
        Bottom,
        Left
    }

    /// <summary>
    /// The kind of a legend cell handed to Chart.PostPaint.
    /// </summary>
    public enum LegendCellType
    {
        Text,
        SeriesSymbol
    }

    /// <summary>
    /// Formats Chart.SaveImage writes: a PNG picture, or an enhanced metafile holding that picture.
    /// </summary>
    public enum ChartImageFormat
    {
        Png,
        Emf,
        EmfDual
    }
}
