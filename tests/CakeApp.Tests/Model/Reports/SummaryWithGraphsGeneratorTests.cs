/*
 * Writes the summary with graphs for one captured fit to a .docx file and checks the tables for
 * the second compartment. The test follows each chart image through its relationship id to the
 * embedded part and decodes it to check the pixel size.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Model.Reports
{
    using System.Linq;
    using Com.Norritor.Cake.CakeApp.Model.Reports;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;
    using Xunit;

    public class SummaryWithGraphsGeneratorTests
    {
        [Fact]
        public void DocumentHoldsTheStatisticsAndTheChartsOfEachCompartment()
        {
            var model = CapturedFits.ParentA1Model();
            CapturedFits.ParentA1Sequence(model);
            var info = CapturedFits.SummariesBindings(model).GetSummaryWithGraphsInfo("Soil A (SFO)");

            var path = CapturedFits.ExportTo(".docx", file => SummaryWithGraphsGenerator.GenerateSummaryWithGraphsDocument(new[] { info }, file, "days"));

            using (var doc = WordprocessingDocument.Open(path, false))
            {
                var tables = doc.MainDocumentPart.Document.Body.Elements<Table>().ToList();
                // A statistics table and a charts table per compartment.
                Assert.Equal(4, tables.Count);
                // The third table is the second compartment's statistics, and its header row ends
                // with the study name.
                Assert.Equal("Soil A", tables[2].Elements<TableRow>().First().Elements<TableCell>().Last().InnerText);
                // Each row of the chart table must hold exactly one Blip in its last cell,
                // otherwise Single throws. Embed holds the relationship id of the image part.
                var charts = tables[3].Elements<TableRow>().Select(x => x.Elements<TableCell>().Last().Descendants<DocumentFormat.OpenXml.Drawing.Blip>().Single().Embed.Value).ToList();
                Assert.Equal(2, charts.Count);
                foreach (var id in charts)
                {
                    // GetPartById resolves the id to the image part, and System.Drawing decodes
                    // its stream so the width and height can be read.
                    using (var png = doc.MainDocumentPart.GetPartById(id).GetStream())
                    using (var image = new System.Drawing.Bitmap(png))
                    {
                        Assert.Equal(3000, image.Width);
                        Assert.Equal(2000, image.Height);
                    }
                }
            }

            System.IO.File.Delete(path);
        }
    }
}
