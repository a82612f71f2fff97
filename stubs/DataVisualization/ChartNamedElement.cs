// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): base of the
// named chart elements.
namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// A chart element that its collection can find by name.
    /// </summary>
    public abstract class ChartNamedElement
    {
        public string Name { get; set; } = "";
    }
}
