namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    /// <summary>
    /// Chart titles and cell addresses of NAFTATemplate.xlsx that NaftaSpreadsheetGenerator writes
    /// to. Each array holds one entry per fit slot: SFO, DFOP and IORE, in that order. They must
    /// match the template shipped next to the executable.
    /// </summary>
    internal static class NaftaSpreadsheetConstants
    {
        /// <summary>
        /// Placeholder titles of the three charts on the "Residual Charts" sheet.
        /// </summary>
        public static readonly string[] ResidualsChartTitles = { "<RESIDUALS 1>", "<RESIDUALS 2>", "<RESIDUALS 3>" };

        /// <summary>
        /// "Data" sheet: the cell holding each fit's name, above its two columns.
        /// </summary>
        public static readonly string[] DataSheetResultsNames = { "C1", "E1", "G1" };

        /// <summary>
        /// "Data" sheet: the first predicted value of each fit, on the row of the first observation.
        /// </summary>
        public static readonly string[] DataSheetPredictedValuesStartingCells = { "C3", "E3", "G3" };

        /// <summary>
        /// "Data" sheet: the first residual of each fit, on the row of the first observation.
        /// </summary>
        public static readonly string[] DataSheetResidualsStartingCells = { "D3", "F3", "H3" };

        /// <summary>
        /// "Predicted Curve Data" sheet: the cell holding each fit's name, above its two columns.
        /// </summary>
        public static readonly string[] PredictedSheetResultsNames = { "A1", "C1", "E1" };

        /// <summary>
        /// "Predicted Curve Data" sheet: the first model time of each fit.
        /// </summary>
        public static readonly string[] PredictedDataTimeStartingCells = { "A3", "C3", "E3" };

        /// <summary>
        /// "Predicted Curve Data" sheet: the first modelled value of each fit.
        /// </summary>
        public static readonly string[] PredictedDataValueStartingCells = { "B3", "D3", "F3" };
    }
}
