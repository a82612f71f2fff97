/*
 * Marker for failed fits, and the footnote text that quotes it, shared by both summary generators.
 */
namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    internal class FitSummaryExportConstants
    {
        public const string FitFailedIndicator = "†";

        public const string FitFailedWarningText = "Note: some exported fits did not complete successfully. These are indicated by a \"" + FitFailedIndicator + "\".";
    }
}
