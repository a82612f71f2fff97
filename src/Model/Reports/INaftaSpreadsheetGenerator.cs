using OfficeOpenXml;

namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    /// <summary>
    /// Paper size for generated reports; NotSet leaves the choice open.
    /// </summary>
    enum PreferredPaperSize
    {
        NotSet, A4, USLetter
    }

    /// <summary>
    /// Builds EPPlus workbooks from completed fit sequences; the caller owns and must dispose each
    /// package that is returned.
    /// </summary>
    internal interface INaftaSpreadsheetGenerator
    {
        /// <summary>
        /// Generates an NAFTA spreadsheet for the parameters specified.
        /// </summary>
        /// <param name="naftaFitSequence">The CompletedFitSequence that the report will be based on.</param>
        /// <returns>A disposable ExcelPackage object which can then be saved.</returns>
        ExcelPackage GenerateNaftaSpreadsheet(CompletedFitSequence naftaFitSequence);

        /// <summary>
        /// Generates a Custom NAFTA Dashboard spreadsheet for the collection of fit sequences.
        /// </summary>
        /// <param name="firstFitSequence">The primary CompletedFitSequence that the dashboard will be based on.</param>
        /// <param name="secondFitSequence">The second CompletedFitSequence that the dashboard will be based on.</param>
        /// <param name="thirdFitSequence">The third CompletedFitSequence that the dashboard will be based on.</param>
        /// <returns>A disposable ExcelPackage object which can then be saved.</returns>
        ExcelPackage GenerateCustomNaftaSpreadsheet(CompletedFitSequence firstFitSequence, CompletedFitSequence secondFitSequence = null, CompletedFitSequence thirdFitSequence = null);
    }
}
