/*
 * Builds a Word document of detailed fit statistics with one section per compartment, then opens
 * the saved file with Process.Start. The public method collects every compartment key across the
 * input dictionaries, orders them, and for each one writes a heading followed by tables from
 * AddSummaryDataTablesToDocument. Each table begins with StartNewStatsTable, whose first column
 * holds the row headers, and then gets up to FitsPerPage data columns, one per fit. Page breaks go
 * between compartments, between table chunks, and between the single-fit and repeated-fit
 * sections, but never before the first or after the last.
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
    public static class DetailedStatisticalSummaryGenerator
    {
        /// <summary>
        /// Number of fit columns per table, and also the number of rows that the rate-parameter
        /// header is split into.
        /// </summary>
        private const int FitsPerPage = 3;

        /// <summary>
        /// Width passed for each fit's data column; the header column uses the smaller
        /// NarrowCellWidth.
        /// </summary>
        private const int WideCellWidth = 3000;

        private const int NarrowCellWidth = 2500;

        /// <summary>
        /// Each dictionary maps a compartment name to one fit's data, and a dictionary without a
        /// given compartment adds nothing to that compartment's section.
        /// </summary>
        public static void GenerateDetailedStatisticalSummaryDocument(
            IEnumerable<IDictionary<string, FitSequenceCompartmentDetailedStatisticalSummaryData>> summaryData,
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

                // Distinct gives each compartment a single section even when several dictionaries
                // share it; ParentThenAlphabeticallyComparer sets the section order.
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
                    
                    // One line for each dictionary holding this compartment, in input order.
                    var summaryLines =
                        from x in summaryData
                        where x.ContainsKey(compartment)
                        select x[compartment];

                    // Lines are grouped by FitName with the smallest groups first, so names that
                    // occur once come before repeated names.
                    var orderedByFitLines =
                        from x in summaryLines
                        group x by x.FitName into fitGroup
                        orderby fitGroup.Count()
                        select fitGroup;

                    // Unmerged fits with multi progression exports first.
                    var multiProgressionFitsToExport =
                        from x in orderedByFitLines 
                        where x.Count() == 1 
                        from y in x
                        select y;

                    // Each fit name that occurs more than once becomes its own section with
                    // mergeTableHeader set. Example: lines named A, B, A export B in the first
                    // section, then the group {A, A} on its own page.
                    var mergedFitsToExport =
                        from x in orderedByFitLines 
                        where x.Count() > 1
                        select x;

                    // The break after the single-fit section is added only when repeated groups
                    // follow, so no blank page is left at the end.
                    if (multiProgressionFitsToExport.Any())
                    {
                        AddSummaryDataTablesToDocument(multiProgressionFitsToExport, mainPart, compartment, timeUnits, false);
                        if (mergedFitsToExport.Any())
                        {
                            mainPart.Document.Body.NewPage();
                        }
                    }

                    // Then merged fits.
                    int totalPagesForCompartment = mergedFitsToExport.Count();
                    int pageIndex = 0;
                    foreach (var mergedFits in mergedFitsToExport)
                    {
                        AddSummaryDataTablesToDocument(mergedFits, mainPart, compartment, timeUnits, true);
                        // Example: with three repeated groups, breaks follow only the first and
                        // second.
                        if (pageIndex < totalPagesForCompartment - 1)
                        {
                            mainPart.Document.Body.NewPage();
                        }
                        
                        pageIndex++;
                    }

                    compartmentIndex++;
                }

                mainPart.Document.Save();
            }

            // This runs after the using block has disposed the document, so the file is fully
            // written and closed before it is opened.
            Process.Start(fileName);
        }

        /// <summary>
        /// Splits the fits into tables of FitsPerPage columns each and passes mergeTableHeader to
        /// every column.
        /// </summary>
        private static void AddSummaryDataTablesToDocument(
            IEnumerable<FitSequenceCompartmentDetailedStatisticalSummaryData> summaryData,
            MainDocumentPart mainPart,
            string compartment,
            string timeUnits,
            bool mergeTableHeader)
        {
            // Holds ExportColumn in input order, so index i + j here and in summaryData.ElementAt
            // refer to the same fit.
            List<IEnumerable<string>> statsColumns = summaryData.Select(x => x.ExportColumn).ToList();

            // Example: 7 columns give chunks at i = 0, 3 and 6 with 3, 3 and 1 columns, and a page
            // break before the second and third.
            for (int i = 0; i < statsColumns.Count; i += FitsPerPage)
            {
                if (i != 0)
                {
                    mainPart.Document.Body.NewPage();
                }

                // Only the exact name "Parent" gets the parent headers; every other compartment
                // gets the metabolite headers with their formation-fraction rows.
                Table tableForColumns = compartment == "Parent" 
                    ? StartNewStatsTable(true, timeUnits)
                    : StartNewStatsTable(false, timeUnits);

                // Reset for each chunk, so the footnote follows only tables that contain a failed
                // fit.
                bool anyMissing = false;
                // The second bound stops the final, shorter chunk at the end of the list.
                for (int j = 0; j < FitsPerPage && i + j < statsColumns.Count; j++)
                {
                    tableForColumns.AppendStringColumnToTable(statsColumns.ElementAt(i + j), WideCellWidth, mergeTableHeader);
                    anyMissing |= summaryData.ElementAt(i + j).CompartmentMissingFromFitResults;
                }

                mainPart.Document.Body.AppendChild(tableForColumns);

                if (anyMissing)
                {
                    // Add footnote.
                    Paragraph note = new Paragraph(new Run(new Text(FitSummaryExportConstants.FitFailedWarningText)));
                    mainPart.Document.Body.AppendChild(note);
                }
            }
        }

        /// <summary>
        /// Builds the header column, one row per header, and adds extra rows for the rate-parameter
        /// header.
        /// </summary>
        private static Table StartNewStatsTable(bool isParent, string timeUnits)
        {
            Table table = OpenXmlDocumentBuildingHelper.StartNewFormattedTable();

            IEnumerable<string> headers = isParent
                    ? GetParentRowHeaders(timeUnits)
                    : GetMetaboliteRowHeaders(timeUnits);

            foreach (var header in headers)
            {
                if (header.StartsWith("Rate Parameters", System.StringComparison.InvariantCulture))
                {
                    // The first of the FitsPerPage cells gets true and the others get false. The
                    // 13 parent headers therefore give 15 rows, and the 16 metabolite headers give
                    // 18.
                    for (int i = 0; i < FitsPerPage; i++)
                    {
                        // The rate parameter header spans several rows, merged vertically.
                        TableCell cell = OpenXmlDocumentBuildingHelper.BuildTextTableCell(header, bold: true, width: NarrowCellWidth);
                        OpenXmlDocumentBuildingHelper.MergeCellVertically(cell, i == 0);
                        table.AppendChild(new TableRow(cell));
                    }
                }
                else
                {
                    table.AppendChild(new TableRow(OpenXmlDocumentBuildingHelper.BuildTextTableCell(header, bold: true, width: NarrowCellWidth)));
                }
            }

            return table;
        }

        /// <summary>
        /// Same as the metabolite list except that it has no Formation Fraction rows.
        /// </summary>
        private static List<string> GetParentRowHeaders(string timeUnits)
        {
            return new List<string>
            {
                "System (code) (ref)",
                "Kinetic Model",
                "CAKE output location\n(report page)",
                "Visual Fit",
                "Residuals (visual)",
                "Chi-sq error",
                "Initial value:\nvalue / (obs. range) / standard error",
                "Rate Parameters:\nvalue / standard error / probability\n(trigger: 0.05)",
                $"DT50 ({timeUnits})",
                $"DT90 ({timeUnits})",
                "FOCUS decision step (Trigger)",
                $"Representative DT50 ({timeUnits})",
                "FOCUS decision step (Modelling)"
            };
        }

        private static List<string> GetMetaboliteRowHeaders(string timeUnits)
        {
            return new List<string>
            {
                "System (code) (ref)",
                "Kinetic Model",
                "CAKE output location\n(report page)",
                "Visual Fit",
                "Residuals (visual)",
                "Chi-sq error",
                "Initial value:\nvalue / (obs. range) / standard error",
                "Rate Parameters:\nvalue / standard error / probability\n(trigger: 0.05)",
                $"DT50 ({timeUnits})",
                $"DT90 ({timeUnits})",
                "FOCUS decision step (Trigger)",
                $"Representative DT50 ({timeUnits})",
                "Formation Fraction 1",
                "Formation Fraction 2",
                "Formation Fraction 3",
                "FOCUS decision step (Modelling)"
            };
        }
    }
}
