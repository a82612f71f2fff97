/*
 * Fills the program's NAFTA workbook template with captured fits and checks chart titles and cell
 * values on the Summary, Residual Charts, Data and Predicted Curve Data sheets. Each workbook is
 * saved to a temporary file and read back before it is checked, so the assertions see what a saved
 * file holds. One test gathers SFO, DFOP and IORE steps into one sequence. The other passes
 * separate DFOP and SFO sequences and checks that the IORE slots stay empty.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Model.Reports
{
    using System.IO;
    using System.Linq;
    using Com.Norritor.Cake.CakeApp.Model;
    using Com.Norritor.Cake.CakeApp.Model.Reports;
    using OfficeOpenXml;
    using OfficeOpenXml.Drawing.Chart;
    using Xunit;

    public class NaftaSpreadsheetGeneratorTests
    {
        /// <summary>
        /// Both tests read the template from the location the program uses.
        /// </summary>
        private static readonly FileInfo Template = new FileInfo(Program.NaftaTemplateFileLocation);

        /// <summary>
        /// Saves the package as the program does and reads the file back into a new package.
        /// </summary>
        private static ExcelPackage SavedAndReadBack(ExcelPackage package)
        {
            // A random file name in the temporary folder keeps separate runs from writing to the
            // same file.
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx"));
            package.SaveAs(file);
            package.Dispose();
            // The whole file is read into memory first, so the temporary file can be deleted
            // before the package is built from the stream.
            using (var stream = new MemoryStream(File.ReadAllBytes(file.FullName)))
            {
                file.Delete();
                return new ExcelPackage(stream);
            }
        }

        /// <summary>
        /// OfType skips drawings that are not charts, and the titles keep the order of the
        /// drawings.
        /// </summary>
        private static string[] ChartTitles(ExcelWorksheet sheet) => sheet.Drawings.OfType<ExcelChart>().Select(x => x.Title.Text).ToArray();

        [Fact]
        public void CombinedEpaFitFillsEverySheetOfTheTemplate()
        {
            var model = CapturedFits.ParentA1Model();
            // Three parent-only steps are added below in the order SFO, DFOP, IORE, which is the
            // order the residual chart titles are checked in.
            var sequence = new CompletedFitSequence("Soil A (NAFTA Process)", model, 0, null, new FitOptions(), "R", "1.0");
            foreach (var type in new[] { ModelType.SFO, ModelType.DFOP, ModelType.IORE })
            {
                sequence.Steps.Add(CapturedFits.ParentOnlySequence(model, type, true).Steps[0]);
            }

            using (var book = SavedAndReadBack(new NaftaSpreadsheetGenerator(Template).GenerateNaftaSpreadsheet(sequence)))
            {
                var summary = book.Workbook.Worksheets["Summary"];
                Assert.Equal(new[] { "Soil A (NAFTA Process)" }, ChartTitles(summary));
                // Value is an object, so each assertion passes only if the cell holds a double
                // equal to the expected value, not a string or an integer.
                Assert.Equal(56.0, summary.Cells["A9"].Value);
                Assert.Equal(0.5, summary.Cells["B9"].Value);
                Assert.Equal(6.895233, summary.Cells["E26"].Value);
                Assert.Equal(0.32701, summary.Cells["G26"].Value);
                Assert.Equal(0.1005256, summary.Cells["I26"].Value);
                Assert.Equal(0.1444922, summary.Cells["K27"].Value);
                Assert.Equal(0.1551375, summary.Cells["M27"].Value);
                Assert.Equal(1.022542, summary.Cells["J28"].Value);
                Assert.Equal(new[] { "SFO", "DFOP", "IORE" }, ChartTitles(book.Workbook.Worksheets["Residual Charts"]));

                var data = book.Workbook.Worksheets["Data"];
                Assert.Equal("IORE", data.Cells["G1"].Value);
                Assert.Equal(101.2044, data.Cells["E3"].Value);
                Assert.Equal(0.06455291, data.Cells["F8"].Value);
                var curves = book.Workbook.Worksheets["Predicted Curve Data"];
                Assert.Equal("DFOP", curves.Cells["C1"].Value);
                Assert.Equal(1.12, curves.Cells["C5"].Value);
                Assert.Equal(90.27266, curves.Cells["D5"].Value);
            }
        }

        [Fact]
        public void SingleFitsTakeTheirModelsSlotsAndLeaveTheRestBlank()
        {
            var model = CapturedFits.ParentA1Model();
            var dfop = CapturedFits.ParentOnlySequence(model, ModelType.DFOP);
            var sfo = CapturedFits.ParentOnlySequence(model, ModelType.SFO);

            // DFOP is passed before SFO, yet SFO lands in column C and in the first residual
            // chart. This shows that each fit goes to its model's slot, not to its argument
            // position.
            using (var book = SavedAndReadBack(new NaftaSpreadsheetGenerator(Template).GenerateCustomNaftaSpreadsheet(dfop, sfo)))
            {
                Assert.Equal(new[] { "Soil A" }, ChartTitles(book.Workbook.Worksheets["Summary"]));
                // With no IORE fit, the third residual chart is still there, with an empty title.
                Assert.Equal(new[] { "SFO", "DFOP", string.Empty }, ChartTitles(book.Workbook.Worksheets["Residual Charts"]));
                var data = book.Workbook.Worksheets["Data"];
                Assert.Equal("SFO", data.Cells["C1"].Value);
                Assert.Equal(101.052, data.Cells["C3"].Value);
                // The unused IORE header may be null or empty, and the coalesce lets either pass.
                Assert.Equal(string.Empty, data.Cells["G1"].Value ?? string.Empty);
                Assert.Null(book.Workbook.Worksheets["Summary"].Cells["E28"].Value);
            }
        }
    }
}
