using System.ComponentModel;//required for the datasource dropdowns for bindings in the calculation options
namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// The Description texts are what the calculation options dropdowns show.
    /// </summary>
    public enum ExtraSolverOptions
    {
        [Description("Do Not Use")]
        DoNotUse = 0,
        [Description("Use If Required")]
        UseIfRequired = 1,
        [Description("Use Always")]
        UseAlways = 2
    }
}
