/*
 * Builds a Word document with one table per compartment, where each fit's statistics form one row,
 * then opens the saved file with Process.Start. Compartments are gathered from all input
 * dictionaries, deduplicated and ordered with ParentThenAlphabeticallyComparer. Each compartment
 * gets a heading, a table from AddSummaryDataTableToDocument, and the failed-fit footnote when any
 * of its lines has CompartmentMissingFromFitResults set.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Com.Norritor.Cake.CakeApp.Utilities;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;

namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    public static class SimpleStatisticalSummaryGenerator
    {
        public static void GenerateSimpleStatisticalSummaryDocument(
            IEnumerable<Dictionary<string, FitSequenceCompartmentSimpleStatisticalSummaryData>> summaryData,
            string fileName,
            string timeUnits)
        {
            using (WordprocessingDocument doc = WordprocessingDocument.Create(fileName, WordprocessingDocumentType.Document))
            {
                MainDocumentPart mainPart = doc.AddMainDocumentPart();

                doc.AddHeadingStyleToDocument();

                mainPart.Document = new Document(new Body());

                // Group result data by compartment.
                var compartments =
                    from x in summaryData
                    from key in x.Keys
                    select key;

                var orderedCompartments = compartments.Distinct().OrderBy(x => x, new ParentThenAlphabeticallyComparer());

                int compartmentIndex = 0;
                foreach (var compartment in orderedCompartments)
                {
                    // Add a page break if this is not the first statistics page.
                    if (compartmentIndex > 0)
                    {
                        mainPart.Document.Body.NewPage();
                    }

                    // Add the compartment heading.
                    mainPart.Document.Body.AppendChild(OpenXmlDocumentBuildingHelper.MakeHeading(compartment));

                    // This is a deferred query, so it runs again for the table and again for the
                    // Any check. Each run yields one line per dictionary holding the compartment,
                    // in input order.
                    var summaryLines =
                        from x in summaryData
                        where x.ContainsKey(compartment)
                        select x[compartment];

                    AddSummaryDataTableToDocument(summaryLines, mainPart, timeUnits);

                    if (summaryLines.Any(lines => lines.CompartmentMissingFromFitResults))
                    {
                        // Add footnote.
                        Paragraph note = new Paragraph(new Run(new Text(FitSummaryExportConstants.FitFailedWarningText)));
                        mainPart.Document.Body.AppendChild(note);
                    }

                    compartmentIndex++;
                }

                mainPart.Document.Save();
            }

            // This runs after the using block has disposed the document, so the file is complete
            // and closed before it is opened.
            Process.Start(fileName);
        }

        /// <summary>
        /// Writes one bold header row, then one row per fit in input order. Every row uses the same
        /// column widths.
        /// </summary>
        private static void AddSummaryDataTableToDocument(
            IEnumerable<FitSequenceCompartmentSimpleStatisticalSummaryData> summaryData,
            MainDocumentPart mainPart,
            string timeUnits)
        {
            List<List<string>> statsRows = summaryData.Select(x => x.ExportRow).ToList();

            Table table = OpenXmlDocumentBuildingHelper.StartNewFormattedTable();

            Dictionary<string, int> headersAndWidths = GetColumnHeaders(timeUnits);

            // Keys and Values of one dictionary enumerate in matching order, so each header stays
            // paired with its width.
            table.AppendRowToTable(headersAndWidths.Keys, bold: true, widths: headersAndWidths.Values);

            foreach (var row in statsRows)
            {
                // Cells in each ExportRow map to the header columns by position.
                table.AppendRowToTable(row, bold: false, widths: headersAndWidths.Values);
            }

            mainPart.Document.Body.AppendChild(table);
        }

        /// <summary>
        /// Maps each header text to its column width, with timeUnit inserted into the DT50 and DT90
        /// headers.
        /// </summary>
        private static Dictionary<string, int> GetColumnHeaders(string timeUnit)
        {
            return new Dictionary<string, int>
            {
                { "System", 1500 },
                { "Kinetic Model", 1500 },
                { "M0", 500 },
                { "Parameter (k, k1, k2, g, tb, α, β)", 2000 },
                { "Chi-sq error", 750 },
                { "Prob >t", 750 },
                { "Lower 95% CI", 750 },
                { "Upper 95% CI", 750 },
                { $"DT50 ({timeUnit})", 500 },
                { $"DT90 ({timeUnit})", 500 },
            };
        }
    }
}
