/*
 * Chart modes: observed data with the fit, or residuals.
 */
namespace Com.Norritor.Cake.CakeApp.UI
{
    public enum FitChartMode
    {
        ObservedAndFit,
        Residuals
    }
}
