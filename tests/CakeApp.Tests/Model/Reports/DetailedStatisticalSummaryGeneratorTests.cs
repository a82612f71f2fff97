/*
 * Builds the detailed statistical summary for one captured fit into a .docx file, then reopens the
 * file read-only with the Open XML SDK. It checks the heading paragraphs and the cells of the last
 * table, and then deletes the file.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Model.Reports
{
    using System.Linq;
    using Com.Norritor.Cake.CakeApp.Model.Reports;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;
    using Xunit;

    public class DetailedStatisticalSummaryGeneratorTests
    {
        [Fact]
        public void DocumentHoldsATableOfEachCompartmentWithTheFitsStatistics()
        {
            var model = CapturedFits.ParentA1Model();
            // The return value is not used. The call is made on the model before the summary
            // bindings are read from it.
            CapturedFits.ParentA1Sequence(model);
            var info = CapturedFits.SummariesBindings(model).GetDetailedStatisticalSummaryInfo("Soil A (SFO)");

            var path = CapturedFits.ExportTo(".docx", file => DetailedStatisticalSummaryGenerator.GenerateDetailedStatisticalSummaryDocument(new[] { info }, file, "days"));

            using (var doc = WordprocessingDocument.Open(path, false))
            {
                var body = doc.MainDocumentPart.Document.Body;
                // Only paragraphs with the heading style id are kept, so the heading texts come
                // out in document order: Parent, then A1.
                Assert.Equal(new[] { "Parent", "A1" }, body.Elements<Paragraph>().Where(x => x.ParagraphProperties?.ParagraphStyleId?.Val == OpenXmlDocumentBuildingHelper.HeadingStyleId).Select(x => x.InnerText));
                // The last table in the body is the one for A1, the last heading.
                var a1 = body.Elements<Table>().Last().Elements<TableRow>().ToList();
                // 16 row headers, the rate parameters spanning three rows; one column for the fit.
                Assert.Equal(18, a1.Count);
                Assert.Equal(new[] { "System (code) (ref)", "Soil A" }, a1[0].Elements<TableCell>().Select(x => x.InnerText));
                Assert.Equal("A1: SFO", a1[1].Elements<TableCell>().Last().InnerText);
                // The rate cell is checked as three separate Text runs, not as one joined string.
                Assert.Equal(new[] { "k: 0.0426", "σ: 0.00147", "p < 0.01" }, a1[7].Elements<TableCell>().Last().Descendants<Text>().Select(x => x.Text));
                // The first cell of row 8 carries a VerticalMerge, which shows that the rate
                // header cell spans more than one row.
                Assert.NotNull(a1[8].Elements<TableCell>().First().TableCellProperties.VerticalMerge);
                // The row's InnerText joins the header cell and the value cell with no separator.
                Assert.Equal("DT50 (days)16.3", a1[10].InnerText);
                Assert.Equal("Parent to A1: 0.407", a1[14].Elements<TableCell>().Last().InnerText);
            }

            System.IO.File.Delete(path);
        }
    }
}
