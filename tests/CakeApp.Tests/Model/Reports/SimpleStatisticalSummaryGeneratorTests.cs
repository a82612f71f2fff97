/*
 * Writes the simple statistical summary for one captured fit to a .docx file and checks the first
 * of its two tables. That table has a header row and one row for the fit, and the test checks a
 * column width and values in fixed column positions. The file is deleted afterwards.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Model.Reports
{
    using System.Linq;
    using Com.Norritor.Cake.CakeApp.Model.Reports;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;
    using Xunit;

    public class SimpleStatisticalSummaryGeneratorTests
    {
        [Fact]
        public void DocumentHoldsARowOfEachFitUnderTheColumnHeaders()
        {
            var model = CapturedFits.ParentA1Model();
            CapturedFits.ParentA1Sequence(model);
            var info = CapturedFits.SummariesBindings(model).GetSimpleStatisticalSummaryInfo("Soil A (SFO)");

            var path = CapturedFits.ExportTo(".docx", file => SimpleStatisticalSummaryGenerator.GenerateSimpleStatisticalSummaryDocument(new[] { info }, file, "days"));

            using (var doc = WordprocessingDocument.Open(path, false))
            {
                var tables = doc.MainDocumentPart.Document.Body.Elements<Table>().ToList();
                Assert.Equal(2, tables.Count);
                var rows = tables[0].Elements<TableRow>().ToList();
                // One header row plus one row for the single info passed in.
                Assert.Equal(2, rows.Count);
                Assert.Equal("DT50 (days)", rows[0].Elements<TableCell>().ElementAt(8).InnerText);
                // Open XML stores cell widths as strings, so the width is compared as text.
                Assert.Equal("500", rows[0].Elements<TableCell>().ElementAt(8).TableCellProperties.TableCellWidth.Width);
                var parent = rows[1].Elements<TableCell>().Select(x => x.InnerText).ToList();
                Assert.Equal("Soil A", parent[0]);
                // Column 8 is the DT50 column named in the header, and column 9 is the column that
                // follows it.
                Assert.Equal("6.89", parent[8]);
                Assert.Equal("22.9", parent[9]);
            }

            System.IO.File.Delete(path);
        }
    }
}
