/*
 * Builds an Excel report of up to three single-compartment kinetic fits, such as SFO, DFOP and
 * IORE, by filling a workbook template. The two public entry points accept either one three-step
 * EPA fit sequence or up to three one-step sequences. Both wrap each fit in a
 * FitResultsForSpreadsheet holding a display name and an optional model type. Both then call
 * GenerateSpreadsheet, which validates that all fits share the same observed data, orders the fits
 * into SFO, DFOP, IORE slots where types are known, and writes the Summary, Residual Charts, Data
 * and Predicted Curve Data sheets. Last, it sets the workbook to recalculate fully when opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Com.Norritor.Cake.CakeApp.Execution;
using Com.Norritor.Cake.CakeApp.Utilities;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;

namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    internal class NaftaSpreadsheetGenerator : INaftaSpreadsheetGenerator
    {
        /// <summary>
        /// Workbook template that every generated package starts from; it is read on each call to
        /// GenerateSpreadsheet, so one instance can produce many reports.
        /// </summary>
        private readonly FileInfo template;

        public NaftaSpreadsheetGenerator(FileInfo template)
        {
            this.template = template;
        }

        /// <summary>
        /// Pairs one fit's results with the label shown in chart titles and column headers, and
        /// with the model type used for slot ordering and summary-row matching.
        /// </summary>
        private class FitResultsForSpreadsheet
        {
            /// <summary>
            /// Used by the three-step path: the label is the step's own name and ModelType stays
            /// null, so ordering is skipped and the summary rows are matched by the name text
            /// instead.
            /// </summary>
            public FitResultsForSpreadsheet(FitResults fitResults)
            {
                this.FitResults = fitResults;
                this.ResultsDisplayName = fitResults.Name;
            }

            /// <summary>
            /// Used by the custom path, where each sequence must hold exactly one step; Single
            /// throws otherwise.
            /// </summary>
            public FitResultsForSpreadsheet(CompletedFitSequence completedFitSequence)
            {
                this.FitResults = completedFitSequence.Steps.Single();
                // Greedy pattern that captures the text inside the final parenthesised suffix, so
                // "1 Compartment, Metrics Visible to USEPA (SFO)" gives the label "SFO"; a name
                // with no such suffix is used whole.
                Match match = Regex.Match(completedFitSequence.DisplayName, @".* \((.*)\)");
                this.ResultsDisplayName = match.Success ? match.Groups[1].Value : completedFitSequence.DisplayName;
                this.ModelType = completedFitSequence.InitialModelState.Model.Type;
            }

            public FitResults FitResults { get; private set; }

            public string ResultsDisplayName { get; private set; }

            public ModelType? ModelType { get; private set; }
        }

        /// <summary>
        /// Reports a standard three-step NAFTA sequence, with one column set per step and the
        /// sequence's display name as the summary chart title.
        /// </summary>
        public ExcelPackage GenerateNaftaSpreadsheet(CompletedFitSequence naftaFitSequence)
        {
            if (naftaFitSequence == null)
            {
                throw new ArgumentNullException("naftaFitSequence");
            }

            // Every step must be an EPA fit; this check runs before the count check, so a sequence
            // failing both reports the EPA error.
            if (naftaFitSequence.Steps.Any(x => !x.IsEpaFit))
            {
                throw new ArgumentException("Not a valid NAFTA fit sequence.");
            }

            if (naftaFitSequence.Steps.Count != 3)
            {
                throw new ArgumentException("Unexpected number of fit steps in NAFTA fit sequence.");
            }

            // Steps keep their sequence order here, and because ModelType is null for these
            // wrappers, ImposeCanonicalOrdering leaves that order unchanged.
            FitResultsForSpreadsheet[] fitResultsForSpreadsheets =
            {
                new FitResultsForSpreadsheet(naftaFitSequence.Steps[0]),
                new FitResultsForSpreadsheet(naftaFitSequence.Steps[1]),
                new FitResultsForSpreadsheet(naftaFitSequence.Steps[2])
            };

            // This is the standard NAFTA/EPA Report
            return GenerateSpreadsheet(naftaFitSequence.DisplayName,
                fitResultsForSpreadsheets[0],
                fitResultsForSpreadsheets[Math.Min(1, fitResultsForSpreadsheets.Length - 1)],
                fitResultsForSpreadsheets[Math.Min(2, fitResultsForSpreadsheets.Length - 1)]);
        }

        /// <summary>
        /// Combines separately run one-step sequences into one report; the second and third are
        /// optional, and the report then has one or two filled slots with the rest blanked.
        /// </summary>
        public ExcelPackage GenerateCustomNaftaSpreadsheet(CompletedFitSequence firstFitSequence,
            CompletedFitSequence secondFitSequence = null, CompletedFitSequence thirdFitSequence = null)
        {
            if (firstFitSequence == null)
            {
                throw new ArgumentNullException("firstFitSequence");
            }

            // Each supplied sequence must have exactly one step, which the
            // FitResultsForSpreadsheet constructor also depends on.
            if (firstFitSequence.Steps.Count != 1 ||
                (secondFitSequence != null && secondFitSequence.Steps.Count != 1) ||
                (thirdFitSequence != null && thirdFitSequence.Steps.Count != 1))
            {
                throw new ArgumentException("Not a valid NAFTA fit sequence.");
            }

            // Trim off the last bit containing the type of fit, so it shows up nicely on the report.
            // Example: 1 Compartment, Metrics Visible to USEPA (SFO) becomes 1 Compartment, Metrics Visible to USEPA
            Match match = Regex.Match(firstFitSequence.DisplayName, @"(.*) \(.*\)");
            // Only the first sequence's name supplies the caption; names of the other sequences
            // appear only as slot labels.
            string caption = match.Success ? match.Groups[1].Value : firstFitSequence.DisplayName;

            return GenerateSpreadsheet(caption,
                new FitResultsForSpreadsheet(firstFitSequence),
                secondFitSequence != null ? new FitResultsForSpreadsheet(secondFitSequence) : null,
                thirdFitSequence != null ? new FitResultsForSpreadsheet(thirdFitSequence) : null);
        }

        /// <summary>
        /// Central pipeline shared by both entry points; the caller owns the returned package and
        /// is responsible for saving and disposing it.
        /// </summary>
        private ExcelPackage GenerateSpreadsheet(string displayName,
            FitResultsForSpreadsheet firstFitResults, FitResultsForSpreadsheet secondFitResults = null, FitResultsForSpreadsheet thirdFitResults = null)
        {
            // Validation runs before the nulls are filtered out, so a missing second fit with a
            // present third fit is still checked.
            ValidateFitResultsForSpreadsheet(firstFitResults.FitResults, secondFitResults?.FitResults, thirdFitResults?.FitResults);
            // Dropping the nulls compacts the list, so a null second fit with a present third fit
            // places the third fit in slot 1.
            List<FitResultsForSpreadsheet> fitResultsForSpreadsheets = new[]
                {
                    firstFitResults,
                    secondFitResults,
                    thirdFitResults
                }
                .Where(x => x != null)
                .ToList();

            // Ordering must precede the sheet writers, because they all address slots by list
            // index.
            ImposeCanonicalOrdering(fitResultsForSpreadsheets);
            ExcelPackage excelPackage = new ExcelPackage(template, true);
            // The summary writer reads observations from the first list entry; the validation
            // above is what makes that entry stand in for all fits.
            WriteSummarySheet(excelPackage, displayName, fitResultsForSpreadsheets);
            WriteResidualChartsSheet(excelPackage, fitResultsForSpreadsheets);
            WriteDataSheet(excelPackage, fitResultsForSpreadsheets);
            WritePredictedCurvesSheet(excelPackage, fitResultsForSpreadsheets);
            // Runs last, after all cell values are written, so Excel recomputes the template
            // formulas and charts from the new data on open.
            EnsureRecalculationOnLoad(excelPackage);
            return excelPackage;
        }

        /// <summary>
        /// Enforces two rules: each fit has exactly one compartment result, and each later fit's
        /// (time, observed) pairs equal the first fit's pairs in the same order and count.
        /// </summary>
        private static void ValidateFitResultsForSpreadsheet(FitResults firstFitResults, FitResults secondFitResults, FitResults thirdFitResults)
        {
            if (firstFitResults == null)
            {
                throw new ArgumentNullException("firstFitResults");
            }

            if ((firstFitResults.DataResults.Count != 1) ||
                (secondFitResults != null && secondFitResults.DataResults.Count != 1) ||
                (thirdFitResults != null && thirdFitResults.DataResults.Count != 1))
            {
                throw new ArgumentException("Wrong number of compartments.");
            }

            CompartmentResults firstFitCompartmentResults = firstFitResults.DataResults.Single().Value;
            // Materialised with ToList because it is compared against up to two other sequences;
            // Observed is indexed by the position of each time.
            List<PointD> firstFitPoints = firstFitCompartmentResults.Times.Select((t, i) => new PointD(t, firstFitCompartmentResults.Observed[i])).ToList();

            if (secondFitResults != null)
            {
                CompartmentResults secondFitCompartmentResults = secondFitResults.DataResults.Single().Value;
                IEnumerable<PointD> secondFitPoints = secondFitCompartmentResults.Times.Select((t, i) => new PointD(t, secondFitCompartmentResults.Observed[i]));
                // SequenceEqual also fails when the lengths differ, so a fit with an extra or
                // missing time point is rejected.
                if (!firstFitPoints.SequenceEqual(secondFitPoints))
                {
                    throw new ArgumentException("Second and first data sets do not match.");
                }
            }

            if (thirdFitResults != null)
            {
                CompartmentResults thirdFitCompartmentResults = thirdFitResults.DataResults.Single().Value;
                IEnumerable<PointD> thirdFitPoints = thirdFitCompartmentResults.Times.Select((t, i) => new PointD(t, thirdFitCompartmentResults.Observed[i]));
                if (!firstFitPoints.SequenceEqual(thirdFitPoints))
                {
                    throw new ArgumentException("Third and first data sets do not match.");
                }
            }
        }

        /// <summary>
        /// Moves a typed SFO fit to slot 0, DFOP to slot 1 and IORE to slot 2 in three passes;
        /// untyped entries block a pass for their own slot. Example: [DFOP, IORE, SFO] becomes
        /// [SFO, IORE, DFOP] after the first pass and [SFO, DFOP, IORE] after the second.
        /// </summary>
        private static void ImposeCanonicalOrdering(IList<FitResultsForSpreadsheet> resultsForSpreadsheet)
        {
            // Skipped when slot 0 has no type, which always holds on the three-step path.
            if (resultsForSpreadsheet[0].ModelType.HasValue && resultsForSpreadsheet[0].ModelType != ModelType.SFO)
            {
                FitResultsForSpreadsheet sfoFit =
                    resultsForSpreadsheet.FirstOrDefault(x => x.ModelType.HasValue && x.ModelType == ModelType.SFO);
                if (sfoFit != null)
                {
                    resultsForSpreadsheet.Swap(0, resultsForSpreadsheet.IndexOf(sfoFit));
                }
            }

            // The DFOP search spans the whole list, including slot 0; slot 0 already holds the SFO
            // fit when one exists, so only a list with no SFO fit can move DFOP out of slot 0.
            if ((resultsForSpreadsheet.Count > 1) &&
                resultsForSpreadsheet[1].ModelType.HasValue && resultsForSpreadsheet[1].ModelType != ModelType.DFOP)
            {
                FitResultsForSpreadsheet dfopFit =
                    resultsForSpreadsheet.FirstOrDefault(x => x.ModelType.HasValue && x.ModelType == ModelType.DFOP);
                if (dfopFit != null)
                {
                    resultsForSpreadsheet.Swap(1, resultsForSpreadsheet.IndexOf(dfopFit));
                }
            }

            if ((resultsForSpreadsheet.Count > 2) &&
                resultsForSpreadsheet[2].ModelType.HasValue && resultsForSpreadsheet[2].ModelType != ModelType.IORE)
            {
                FitResultsForSpreadsheet ioreFit =
                    resultsForSpreadsheet.FirstOrDefault(x => x.ModelType.HasValue && x.ModelType == ModelType.IORE);
                if (ioreFit != null)
                {
                    resultsForSpreadsheet.Swap(2, resultsForSpreadsheet.IndexOf(ioreFit));
                }
            }
        }

        /// <summary>
        /// Finds the template chart by its placeholder title and replaces that title; First throws
        /// if no chart has that exact title, and after renaming the placeholder is gone, so each
        /// placeholder can be set once per package.
        /// </summary>
        private static void SetChartTitle(ExcelWorksheet worksheet, string currentTitle, string newTitle)
        {
            ExcelChart chart = worksheet.Drawings.OfType<ExcelChart>()
                .First(x => x.Title.Text.Equals(currentTitle, StringComparison.InvariantCulture));
            chart.Title.Text = newTitle;
        }

        /// <summary>
        /// Writes observed time and concentration pairs down two columns, one row per point,
        /// starting at the given cells; both row counters advance together, so rows stay aligned
        /// even when the two start rows differ.
        /// </summary>
        private static void WriteObservations(FitResults fitResults, ExcelWorksheet sheet,
            ExcelRange timeColumnStartingCell, ExcelRange concentrationColumnStartingCell)
        {
            int row = timeColumnStartingCell.Start.Row;
            int timeColumn = timeColumnStartingCell.Start.Column;
            int concentrationRow = concentrationColumnStartingCell.Start.Row;
            int concentrationColumn = concentrationColumnStartingCell.Start.Column;

            CompartmentResults compartmentResults = fitResults.DataResults.Single().Value;
            List<PointD> times = compartmentResults.Times.Select((t, i) => new PointD(t, compartmentResults.Observed[i])).ToList();
            foreach (PointD timePair in times)
            {
                sheet.Cells[row, timeColumn].Value = timePair.X;
                // NaN observations leave the concentration cell blank, while their time is still
                // written, so gaps in the data appear as empty cells beside a time.
                if (!double.IsNaN(timePair.Y))
                {
                    sheet.Cells[concentrationRow, concentrationColumn].Value = timePair.Y;
                }
                ++row;
                ++concentrationRow;
            }
        }

        /// <summary>
        /// Sets the workbook's calculation properties so Excel performs a full recalculation both
        /// on load and on every calculation.
        /// </summary>
        private static void EnsureRecalculationOnLoad(ExcelPackage excelPackage)
        {
            excelPackage.Workbook.CalcMode = ExcelCalcMode.Automatic;
            // Assumes the calcPr element sits among the children of the document's second child
            // node; First throws if calcPr is absent.
            XmlNode calcPr = excelPackage.Workbook.WorkbookXml.ChildNodes[1].ChildNodes.OfType<XmlNode>().First(x => x.Name == "calcPr");
            // Existing attributes are removed before fresh ones are appended, so each attribute
            // ends up present exactly once with the value true, whether or not the template had
            // it.
            calcPr.Attributes.Remove(calcPr.Attributes["fullCalcOnLoad"]);
            calcPr.Attributes.Remove(calcPr.Attributes["forceFullCalc"]);
            XmlAttribute fullCalcOnLoad = excelPackage.Workbook.WorkbookXml.CreateAttribute("fullCalcOnLoad");
            XmlAttribute forcefullCalc = excelPackage.Workbook.WorkbookXml.CreateAttribute("forceFullCalc");
            fullCalcOnLoad.Value = "true";
            forcefullCalc.Value = "true";
            calcPr.Attributes.Append(fullCalcOnLoad);
            calcPr.Attributes.Append(forcefullCalc);
        }

        /// <summary>
        /// Writes each point's fitted value and residual down two columns; Residuals is indexed by
        /// Fitted's positions, and NaN in either column leaves that cell blank.
        /// </summary>
        private static void WritePredictedValuesAndResiduals(FitResults fitResults, ExcelWorksheet sheet,
            ExcelRange predictedValueColumnStartingCell, ExcelRange residualColumnStartingCell)
        {
            int row = predictedValueColumnStartingCell.Start.Row;
            int predictedValueColumn = predictedValueColumnStartingCell.Start.Column;
            int residualRow = residualColumnStartingCell.Start.Row;
            int residualColumn = residualColumnStartingCell.Start.Column;

            CompartmentResults compartmentResults = fitResults.DataResults.Single().Value;
            List<PointD> values = compartmentResults.Fitted.Select((x, i) => new PointD(x, compartmentResults.Residuals[i])).ToList();
            foreach (PointD valuePair in values)
            {
                if (!double.IsNaN(valuePair.X))
                {
                    sheet.Cells[row, predictedValueColumn].Value = valuePair.X;
                }

                if (!double.IsNaN(valuePair.Y))
                {
                    sheet.Cells[residualRow, residualColumn].Value = valuePair.Y;
                }

                ++row;
                ++residualRow;
            }
        }

        /// <summary>
        /// Writes the model's predicted curve, which uses the fit's ModelTimes grid, not the
        /// observation times, so the number of rows can differ from the Data sheet.
        /// </summary>
        private static void WritePredictedCurveData(FitResults fitResults, ExcelWorksheet sheet,
            ExcelRange timeColumnStartingCell, ExcelRange valueColumnStartingCell)
        {
            int row = timeColumnStartingCell.Start.Row;
            int timeColumn = timeColumnStartingCell.Start.Column;
            int predictedValueRow = valueColumnStartingCell.Start.Row;
            int predictedValueColumn = valueColumnStartingCell.Start.Column;

            CompartmentResults compartmentResults = fitResults.DataResults.Single().Value;
            // Modelled is indexed in step with ModelTimes, so both must have at least as many
            // entries as ModelTimes.
            List<PointD> values = fitResults.ModelTimes.Select((x, i) => new PointD(x, compartmentResults.Modelled[i])).ToList();
            foreach (PointD valuePair in values)
            {
                sheet.Cells[row, timeColumn].Value = valuePair.X;
                if (!double.IsNaN(valuePair.Y))
                {
                    sheet.Cells[predictedValueRow, predictedValueColumn].Value = valuePair.Y;
                }

                ++row;
                ++predictedValueRow;
            }
        }

        /// <summary>
        /// Fills the Summary sheet: chart title, observed data from A4 and B4, and one parameter
        /// row per model type starting at E26.
        /// </summary>
        private static void WriteSummarySheet(ExcelPackage excelPackage, string displayName,
            IList<FitResultsForSpreadsheet> resultsForSpreadsheet)
        {
            ExcelWorksheet sheet = excelPackage.Workbook.Worksheets["Summary"];
            SetChartTitle(sheet, "<DATA SET>", displayName);

            // Observations come from the first fit; validation guarantees that every fit has the
            // same observations.
            ExcelRange timeColumnStartingCell = sheet.Cells["A4"];
            ExcelRange concentrationColumnStartingCell =
                sheet.Cells["B4"];
            WriteObservations(resultsForSpreadsheet.First().FitResults, sheet, timeColumnStartingCell,
                concentrationColumnStartingCell);

            ExcelRange summarySheetParameterValuesStartingCell =
                sheet.Cells["E26"];

            int row = summarySheetParameterValuesStartingCell.Start.Row;
            int column = summarySheetParameterValuesStartingCell.Start.Column;

            // A fit counts as SFO by its ModelType when one is set, otherwise by its label
            // containing "SFO"; FirstOrDefault keeps the first match, and a missing model leaves
            // its summary row untouched.
            FitResults sfoFit = resultsForSpreadsheet
                .Where(x => (!x.ModelType.HasValue && x.ResultsDisplayName.Contains("SFO")) ||
                            (x.ModelType.HasValue && x.ModelType.Value == ModelType.SFO))
                .Select(x => x.FitResults).FirstOrDefault();
            FitResults dfopFit = resultsForSpreadsheet
                .Where(x => (!x.ModelType.HasValue && x.ResultsDisplayName.Contains("DFOP")) ||
                            (x.ModelType.HasValue && x.ModelType.Value == ModelType.DFOP))
                .Select(x => x.FitResults).FirstOrDefault();
            FitResults ioreFit = resultsForSpreadsheet
                .Where(x => (!x.ModelType.HasValue && x.ResultsDisplayName.Contains("IORE")) ||
                            (x.ModelType.HasValue && x.ModelType.Value == ModelType.IORE))
                .Select(x => x.FitResults).FirstOrDefault();

            // SFO row 26 uses columns E to I: DT50 in E, DT90 in F, the chi-squared error in G,
            // the initial parent amount in H and the rate in I.
            if (sfoFit != null)
            {
                CompartmentResults sfoCompartmentResults = sfoFit.DataResults.Single().Value;
                sheet.Cells[row, column].Value = sfoCompartmentResults.Dt50;
                sheet.Cells[row, column + 1].Value = sfoCompartmentResults.Dt90;
                // A null Chi2 writes a null value, giving an empty cell.
                sheet.Cells[row, column + 2].Value = sfoCompartmentResults.Chi2?.Error;
                sheet.Cells[row, column + 3].Value = TryGetParameterValue(sfoFit, FitResultsParameterNames.Parent0);
                sheet.Cells[row, column + 4].Value = TryGetParameterValue(sfoFit, FitResultsParameterNames.ParentK);
            }

            if (dfopFit != null)
            {
                CompartmentResults dfopCompartmentResults = dfopFit.DataResults.Single().Value;
                sheet.Cells[row + 1, column].Value = dfopCompartmentResults.Dt50;
                sheet.Cells[row + 1, column + 1].Value = dfopCompartmentResults.Dt90;
                sheet.Cells[row + 1, column + 2].Value = dfopCompartmentResults.Chi2?.Error;
                sheet.Cells[row + 1, column + 3].Value = TryGetParameterValue(dfopFit, FitResultsParameterNames.Parent0);
                sheet.Cells[row + 1, column + 6].Value = TryGetParameterValue(dfopFit, FitResultsParameterNames.ParentK1);
                sheet.Cells[row + 1, column + 7].Value = TryGetParameterValue(dfopFit, FitResultsParameterNames.ParentK2);
                sheet.Cells[row + 1, column + 8].Value = TryGetParameterValue(dfopFit, FitResultsParameterNames.ParentG);
            }

            if (ioreFit != null)
            {
                CompartmentResults ioreCompartmentResults = ioreFit.DataResults.Single().Value;
                sheet.Cells[row + 2, column].Value = ioreCompartmentResults.Dt50;
                sheet.Cells[row + 2, column + 1].Value = ioreCompartmentResults.Dt90;
                sheet.Cells[row + 2, column + 2].Value = ioreCompartmentResults.Chi2?.Error;
                sheet.Cells[row + 2, column + 3].Value = TryGetParameterValue(ioreFit, FitResultsParameterNames.Parent0);
                sheet.Cells[row + 2, column + 4].Value = TryGetParameterValue(ioreFit, FitResultsParameterNames.ParentK);
                sheet.Cells[row + 2, column + 5].Value = TryGetParameterValue(ioreFit, FitResultsParameterNames.N);
            }
        }

        /// <summary>
        /// Renames the three template residual charts to their slot labels; a slot with no fit gets
        /// an empty title, and all three placeholders must exist.
        /// </summary>
        private static void WriteResidualChartsSheet(ExcelPackage excelPackage,
            IList<FitResultsForSpreadsheet> resultsForSpreadsheet)
        {
            ExcelWorksheet sheet = excelPackage.Workbook.Worksheets["Residual Charts"];
            for (int i = 0; i < 3; ++i)
            {
                SetChartTitle(sheet, NaftaSpreadsheetConstants.ResidualsChartTitles[i], i < resultsForSpreadsheet.Count ? resultsForSpreadsheet[i].ResultsDisplayName : string.Empty);
            }
        }

        private static void WriteDataSheet(ExcelPackage excelPackage,
            IList<FitResultsForSpreadsheet> resultsForSpreadsheet)
        {
            // Observations go to A3 and B3 once, shared by all slots; each slot then gets its own
            // fitted and residual columns.
            ExcelWorksheet sheet = excelPackage.Workbook.Worksheets["Data"];
            ExcelRange timeColumnStartingCell = sheet.Cells["A3"];
            ExcelRange concentrationColumnStartingCell =
                sheet.Cells["B3"];
            WriteObservations(resultsForSpreadsheet.First().FitResults, sheet, timeColumnStartingCell,
                concentrationColumnStartingCell);

            for (int i = 0; i < 3; ++i)
            {
                ExcelRange predictedValueStartingCell =
                    sheet.Cells[NaftaSpreadsheetConstants.DataSheetPredictedValuesStartingCells[i]];
                ExcelRange residualsStartingCell = sheet.Cells[NaftaSpreadsheetConstants.DataSheetResidualsStartingCells[i]];
                ExcelRange resultsNameStartingCell = sheet.Cells[NaftaSpreadsheetConstants.DataSheetResultsNames[i]];
                // Unused slots get an empty label and no values, leaving any template content in
                // their columns as it was.
                if (i < resultsForSpreadsheet.Count)
                {
                    resultsNameStartingCell.Value = resultsForSpreadsheet[i].ResultsDisplayName;
                    WritePredictedValuesAndResiduals(resultsForSpreadsheet[i].FitResults, sheet, predictedValueStartingCell,
                        residualsStartingCell);
                }
                else
                {
                    resultsNameStartingCell.Value = string.Empty;
                }
            }
        }

        /// <summary>
        /// Fills up to three predicted-curve column pairs, one per slot, each with its own time and
        /// value columns, because model time grids may differ between fits.
        /// </summary>
        private static void WritePredictedCurvesSheet(ExcelPackage excelPackage, IList<FitResultsForSpreadsheet> resultsForSpreadsheet)
        {
            ExcelWorksheet sheet = excelPackage.Workbook.Worksheets["Predicted Curve Data"];
            // Set up the predicted curves.

            for (int i = 0; i < 3; ++i)
            {
                ExcelRange timeColumnStartingCell = sheet.Cells[NaftaSpreadsheetConstants.PredictedDataTimeStartingCells[i]];
                ExcelRange valueColumnStartingCell =
                    sheet.Cells[NaftaSpreadsheetConstants.PredictedDataValueStartingCells[i]];
                ExcelRange resultsNameStartingCell =
                    sheet.Cells[NaftaSpreadsheetConstants.PredictedSheetResultsNames[i]];
                if (i < resultsForSpreadsheet.Count)
                {
                    resultsNameStartingCell.Value = resultsForSpreadsheet[i].ResultsDisplayName;
                    WritePredictedCurveData(resultsForSpreadsheet[i].FitResults, sheet, timeColumnStartingCell,
                        valueColumnStartingCell);
                }
                else
                {
                    resultsNameStartingCell.Value = string.Empty;
                }
            }
        }

        /// <summary>
        /// Looks up a parameter as a fitted mean first, then as a fixed initial value, and returns
        /// null when neither exists, which leaves the cell blank. A free initial value that was not
        /// fitted is not reported.
        /// </summary>
        private static double? TryGetParameterValue(FitResults fitResults, string fitResultsKey)
        {
            if (fitResults.FittedMeans.ContainsKey(fitResultsKey))
            {
                return fitResults.FittedMeans[fitResultsKey];
            }

            if (fitResults.Initials.ContainsKey(fitResultsKey) && fitResults.Initials[fitResultsKey].IsFixed)
            {
                return fitResults.Initials[fitResultsKey].InitialValue;
            }

            // Only when the key is exactly "N" is the "N_Parent" key tried as well, in the same
            // order: fitted mean, then fixed initial value.
            if (fitResultsKey.Equals("N"))
            {
                if (fitResults.FittedMeans.ContainsKey(fitResultsKey + "_Parent"))
                {
                    return fitResults.FittedMeans[fitResultsKey + "_Parent"];
                }

                if (fitResults.Initials.ContainsKey(fitResultsKey + "_Parent") && fitResults.Initials[fitResultsKey + "_Parent"].IsFixed)
                {
                    return fitResults.Initials[fitResultsKey + "_Parent"].InitialValue;
                }
            }

            return null;
        }
    }
}
