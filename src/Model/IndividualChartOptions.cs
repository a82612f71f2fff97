/*
 * Three-way setting for individual charts, No, Yes or FinalOnly, numbered 0 to 2.
 */
namespace Com.Norritor.Cake.CakeApp.Model
{
    public enum IndividualChartOptions
    {
        No = 0,
        Yes = 1,
        FinalOnly = 2
    }
}
