// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): the annotation
// type, which the program names in a using alias only and never creates.
namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// Base of chart annotations. Nothing in the program adds one, so the chart draws none.
    /// </summary>
    public abstract class Annotation : ChartNamedElement
    {
    }
}
