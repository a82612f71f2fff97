/*
 * Writes a Word document that summarises fits for each compartment, with statistics tables and
 * chart images, then opens the file and warns if any chart was empty. The input is a sequence of
 * dictionaries keyed by compartment name. The compartments across all of them are merged and
 * ordered, and each one starts on its own page under a heading. Within a compartment, entries are
 * grouped by FitName. Names seen once are laid out together as singles, and each name seen more
 * than once forms a chain laid out on its own with a merged table header.
 * AddSummaryDataTablesToDocument puts two fits on each page, as a statistics table followed by a
 * two-row charts table. It reports empty chart images, and these are OR-ed into one warning flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using Com.Norritor.Cake.CakeApp.Utilities;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    public static class SummaryWithGraphsGenerator
    {
        /// <summary>
        /// Number of fit columns placed side by side in each table; the page loops step by this
        /// amount.
        /// </summary>
        private const int FitsPerPage = 2;
        /// <summary>
        /// Width of fit data and image cells; NarrowCellWidth is used for row-header cells.
        /// </summary>
        private const int WideCellWidth = 3000;
        private const int NarrowCellWidth = 2500;

        [SuppressMessage("ReSharper", "LoopCanBeConvertedToQuery")]
        public static void GenerateSummaryWithGraphsDocument(IEnumerable<IDictionary<string, FitSequenceCompartmentSummaryWithGraphsData>> 
                                                                 summaryData, string fileName, string timeUnits)
        {
            // Set when any section reports an empty fitted chart; it is checked only after the
            // file is saved and opened.
            bool anyTooBig = false;
            // Disposing the document closes the package before Process.Start opens the file below.
            using (WordprocessingDocument doc = WordprocessingDocument.Create(fileName, WordprocessingDocumentType.Document))
            {
                MainDocumentPart mainPart = doc.AddMainDocumentPart();
                OpenXmlDocumentBuildingHelper.AddHeadingStyleToDocument(doc);
                mainPart.Document = new Document(new Body());
                
                // Distinct ensures that a compartment found in several dictionaries gets one
                // section.
                IOrderedEnumerable<string> compartments = summaryData.SelectMany(x => x.Keys).Distinct().OrderBy(x => x, 
                                                                                          new ParentThenAlphabeticallyComparer());
                int index = 0;
                foreach (string compartment in compartments)
                {
                    // A break goes before every compartment except the first, so the document does
                    // not begin with a blank page.
                    if (index > 0)
                    {
                        OpenXmlDocumentBuildingHelper.NewPage(mainPart.Document.Body);
                    }
                    mainPart.Document.Body.AppendChild(OpenXmlDocumentBuildingHelper.MakeHeading(compartment));
                    // Group sizes are ordered ascending, so groups of one come first. Singles are
                    // flattened into one sequence, and the larger groups become chains.
                    var subset = summaryData.Where(x => x.ContainsKey(compartment)).Select(x => x[compartment]).GroupBy(x => x.FitName).OrderBy(x => x.Count());
                    IEnumerable<FitSequenceCompartmentSummaryWithGraphsData> singles = subset.Where(x => x.Count() == 1).SelectMany(x => x);
                    IEnumerable<IGrouping<string, FitSequenceCompartmentSummaryWithGraphsData>> chains = subset.Where(x => x.Count() > 1);
                    if (singles.Any())
                    {
                        anyTooBig |= AddSummaryDataTablesToDocument(singles, mainPart, compartment, timeUnits, false);
                        // A break between singles and chains is added only when both exist.
                        if (chains.Any())
                        {
                            OpenXmlDocumentBuildingHelper.NewPage(mainPart.Document.Body);
                        }
                    }

                    int linkCount = chains.Count();
                    int linkIndex = 0;
                    foreach (IGrouping<string, FitSequenceCompartmentSummaryWithGraphsData> step in chains)
                    {
                        anyTooBig |= AddSummaryDataTablesToDocument(step, mainPart, compartment, timeUnits, true);
                        // A break goes between chains but not after the last one, because the next
                        // compartment adds its own break; for 3 chains, breaks follow the first
                        // and second only.
                        if (linkIndex < linkCount - 1)
                        {
                            OpenXmlDocumentBuildingHelper.NewPage(mainPart.Document.Body);
                        }
                        linkIndex++;
                    }

                    index++;
                }
                mainPart.Document.Save();
            }
            System.Diagnostics.Process.Start(fileName);
            if (anyTooBig)
            {
                MessageBox.Show("Some of the selected fits could not be charted.\nTheir charts will be missing from the export.",
                                "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Lays out the fits in pages of FitsPerPage columns and returns true if any fit in the
        /// whole sequence, not only on one page, has a zero-length first image. Only the first
        /// image is checked, not the residual image.
        /// </summary>
        private static bool AddSummaryDataTablesToDocument(IEnumerable<FitSequenceCompartmentSummaryWithGraphsData> summaryData, 
                                                           MainDocumentPart mainPart, string compartment, string timeUnits, bool mergeTableHeader)
        {
            // Item1 of each chart pair fills the "Fitted vs Observed" row, and Item2 fills the
            // "Residuals" row.
            List<IEnumerable<string>> cellLines = summaryData.Select(x => x.ExportColumn).ToList();
            List<(System.IO.MemoryStream firstImageCell, System.IO.MemoryStream secondImageCell)> charts = 
                summaryData.Select(x => x.Charts).ToList();
            // With 5 fits, the pages start at fits 0, 2 and 4, and the last page has one column.
            for (int fit = 0; fit < cellLines.Count; fit += FitsPerPage)
            {
                if(fit > 0)
                {
                    OpenXmlDocumentBuildingHelper.NewPage(mainPart.Document.Body);
                }
                
                // The parent row layout is chosen only when the compartment name is exactly
                // "Parent"; any other name gets the metabolite rows.
                Table statsTable = StartNewStatsTable(compartment == "Parent", timeUnits);
                bool anyMissing = false;
                // The bound on cellLines.Count stops at the last fit when the final page is not
                // full.
                for (int column = 0; column < FitsPerPage && fit + column < cellLines.Count; column++)
                {
                    statsTable.AppendStringColumnToTable(cellLines.ElementAt(fit + column), WideCellWidth, mergeTableHeader);
                    // Tracked per page, so the warning note follows only the charts of a page that
                    // has a missing compartment.
                    anyMissing |= summaryData.ElementAt(fit + column).CompartmentMissingFromFitResults;
                }
                mainPart.Document.Body.AppendChild(statsTable);


                Table chartsTable = OpenXmlDocumentBuildingHelper.StartNewFormattedTable();
                
                TableRow chartsRow = new TableRow(OpenXmlDocumentBuildingHelper.BuildTextTableCell("Fitted vs Observed", true, NarrowCellWidth));
                TableRow residualsRow = new TableRow(OpenXmlDocumentBuildingHelper.BuildTextTableCell("Residuals", true, NarrowCellWidth));
                chartsTable.AppendChild(chartsRow);
                chartsTable.AppendChild(residualsRow);
                for (int col = 0; col < FitsPerPage && fit + col < cellLines.Count; col++)
                {
                    chartsRow.AppendChild(OpenXmlDocumentBuildingHelper.BuildImageTableCell(charts.ElementAt(fit + col).firstImageCell, 
                                                                                            WideCellWidth, mainPart));
                    residualsRow.AppendChild(OpenXmlDocumentBuildingHelper.BuildImageTableCell(charts.ElementAt(fit + col).secondImageCell,
                                                                                               WideCellWidth, mainPart));
                }
                mainPart.Document.Body.AppendChild(chartsTable);
                if (anyMissing)
                {
                    Paragraph noteOnDagger = new Paragraph(new Run(new Text(FitSummaryExportConstants.FitFailedWarningText)));
                    mainPart.Document.Body.AppendChild(noteOnDagger);
                }
            }

            // A zero-length first image is what counts as a chart that could not be drawn.
            return charts.Any(x => x.firstImageCell.Length == 0);
        }

        /// <summary>
        /// Adds one row per header, holding only the header cell; AppendStringColumnToTable later
        /// adds one column per fit. A header with rowsMerged above 1 gets extra rows with empty
        /// cells flagged true. The last of these passes null, and earlier ones pass Restart, which
        /// only happens when rowsMerged is 3 or more. For the rate-parameter header (2), this adds
        /// one extra row with null.
        /// </summary>
        private static Table StartNewStatsTable(bool isParent, string timeUnits)
        {
            Table statsTable = OpenXmlDocumentBuildingHelper.StartNewFormattedTable();
            IList<(string content, int rowsMerged)> rowHeaders = isParent ? GetParentRowHeaders(timeUnits) : GetMetaboliteRowHeaders(timeUnits);
            foreach ((string content, int rowsMerged) in rowHeaders)
            {
                statsTable.AppendChild(new TableRow(OpenXmlDocumentBuildingHelper.BuildTextTableCell(content, true, NarrowCellWidth,
                                                                                                     rowsMerged > 1)));
                for (int i = 1; i < rowsMerged; i++)
                {
                    statsTable.AppendChild(new TableRow(OpenXmlDocumentBuildingHelper.BuildTextTableCell(string.Empty, false, NarrowCellWidth,
                                                                                                 true, i == rowsMerged - 1 ? 
                                                                                                           (MergedCellValues?) null : 
                                                                                                           MergedCellValues.Restart)));
                }
            }
            return statsTable;
        }
        
        /// <summary>
        /// Eleven headers make 12 rows, because the rate-parameter header spans two.
        /// </summary>
        private static IList<(string content, int rowsMerged)> GetParentRowHeaders(string timeUnits)
        {
            return new List<(string, int)>
            {
                ("System (code) (ref)", 1),
                ("Kinetic Model", 1),
                ("Visual Fit", 1),
                ("M0", 1),
                ("Chi-sq error", 1),
                ("Rate Parameters: value / probability (trigger: 0.05)", 2),
                ("g/tb", 1),
                ("DT50 (" + timeUnits + ")", 1),
                ("DT90 (" + timeUnits + ")", 1),
                ("Representative DT50 (" + timeUnits + ")", 1),
                ("FOCUS decision step", 1)
            };
        }
        
        /// <summary>
        /// The parent headers plus three formation-fraction rows before the FOCUS row: 14 headers
        /// making 15 rows.
        /// </summary>
        private static IList<(string content, int rowsMerged)> GetMetaboliteRowHeaders(string timeUnits)
        {
            return new List<(string, int)>
            {
                ("System (code) (ref)", 1),
                ("Kinetic Model", 1),
                ("Visual Fit", 1),
                ("M0", 1),
                ("Chi-sq error", 1),
                ("Rate Parameters: value / probability (trigger: 0.05)", 2),
                ("g/tb", 1),
                ("DT50 (" + timeUnits + ")", 1),
                ("DT90 (" + timeUnits + ")", 1),
                ("Representative DT50 (" + timeUnits + ")", 1),
                ("Formation Fraction 1", 1),
                ("Formation Fraction 2", 1),
                ("Formation Fraction 3", 1),
                ("FOCUS decision step", 1)
            };
        }
    }
}
