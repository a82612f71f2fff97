/*
 * Builds RTF report text for kinetic fit results. One instance covers a single FitResults: it
 * holds the model, the pre-fit compartment state, the results, the options and a ChartGenerator,
 * and GenerateRtf appends the step heading, charts, initial values, estimated values and
 * data-result tables to one StringBuilder in a fixed order. The static methods frame that content:
 * GetSequenceHeader and GetSequenceFooter surround the steps of a sequence, and WrapReport adds
 * the document header, the study information and the final closing brace, so content passed to it
 * must consist of balanced RTF groups. Tables are built through TableGenerator.MakeTable with a
 * row-formatter lambda, and numbers through StringFormatter using ReportLocale. Chart generation
 * can also show a modal warning dialog and set a flag on the results.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Com.Norritor.Cake.CakeApp.Execution;
using Com.Norritor.Cake.CakeApp.Model.TopologyImage;
using Com.Norritor.Cake.CakeApp.UI;
using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    /// <summary>
    /// Summary description for ReportGenerator.
    /// </summary>
    public class ReportGenerator
    {
        /// <summary>
        /// The RTF Unicode flags needed to encode the é character
        /// </summary>
        public const string RtfHeader = @"{\rtf1\ansi\ansicpg1252\deff0\deflang2057\fs20\uc1" + "{\\fonttbl{\\f0\\froman Times New Roman;}{\\f1\\fswiss Arial;}{\\f2\\fmodern Courier New;}{\\f3\\froman\\fcharset2Symbol;}}" +
                                        "{\\colortbl\\red0\\green0\\blue0;\\red140\\green140\\blue140;}\n"; 
        /// <summary>
        /// Only read here. It supplies study time and measurement units for table headings and is
        /// handed to the ChartGenerator.
        /// </summary>
        private readonly DataModel model;
        /// <summary>
        /// Compartment state captured before fitting. Its ImplicitFlowFractionsMap drives the
        /// implicit flow-fraction rows and the sink suggestion in flow-fraction warnings.
        /// </summary>
        private readonly Compartment initialModelState;
        /// <summary>
        /// Source of the printed values. Chart generation writes
        /// InapplicableCompartmentsWarningAlreadyShown back into this object.
        /// </summary>
        private readonly FitResults results;
        /// <summary>
        /// Read for the optimiser type, which picks the sum-of-squares label and decides whether
        /// the MCMC seed is printed. It must be non-null when the sum of squares is reported.
        /// </summary>
        private readonly FitOptions options;
        /// <summary>
        /// Built once per generator from the same model and results, so its charts always describe
        /// the results this instance reports.
        /// </summary>
        private readonly ChartGenerator chartGenerator;

        /// <summary>
        /// Provides detailed analytical results for a single fit step and creates
        /// and RTF report that can be saved to disk.
        /// </summary>
        /// <param name="model">The current <see cref="DataModel"/>. Not altered during the generation of the report.</param>
        /// <param name="initialModelState">The initial model state for this fit step, captured before fitting occured.</param>
        /// <param name="results">The <see cref="FitResults"/> for the current model fit.</param>
        /// <param name="options">The <see cref="FitOptions"/> used for the analysis.</param>;
        /// <param name="locale">Culture used for report formatting</param>
        public ReportGenerator(DataModel model, Compartment initialModelState, FitResults results, FitOptions options, CultureInfo locale)
        {
            this.model = model;
            this.initialModelState = initialModelState;
            this.results = results;
            // The chart generator takes only model and results, so it does not see ReportLocale.
            chartGenerator = new ChartGenerator(model, results);
            this.options = options;
            // ReportLocale stays settable after construction. Every number formatted by the
            // instance methods reads it at call time, so changing it before GenerateRtf changes
            // the output.
            this.ReportLocale = locale;
        }

        /// <summary>
        /// The culture used to format culture-dependant  content. 
        /// </summary>
        public CultureInfo ReportLocale { get; set; }

        /// <summary>
        /// Generates an RTF header for a Sequence
        /// </summary>
        /// <param name="seq">The CompletedFitSequence</param>
        /// <param name="locale">The culture used to format many values - pass the culture of the current user display culture</param>
        /// <param name="showDataSetName">If <c>true</c> the dataset name the sequence was based on is shown.</param>
        public static string GetSequenceHeader(CompletedFitSequence seq, CultureInfo locale, bool showDataSetName = true)
        {
            // Only seq itself is checked. seq.Options is dereferenced below without a check, and
            // so is seq.Steps when an initial state exists.
            if (seq == null)
            {
                throw new ArgumentNullException("seq");
            }
            StringBuilder sb = new StringBuilder();
            if (showDataSetName)
            {
                // WrapReport also emits this level-1 heading when it receives a non-null sequence,
                // so using both with the default flag prints the name twice.
                sb.AppendLine(StringFormatter.WrapAsHeading(seq.DisplayName, 1));
            }

            // The topology drawing comes from the flattened compartment tree of the stored initial
            // state. Without that state the Topology line is left empty rather than failing.
            string topologyImage = seq.InitialModelState == null ? string.Empty : ImageGenerator.GetImageRtf(TopologyImageGenerator.DrawTopology(seq.InitialModelState.FlattenedTree, new TopologyGraphicsProvider()));

            // OptimiserText throws ArgumentException for any optimiser type other than OLS, IRLS
            // or MCMC, so an unknown type aborts the whole header.
            sb.AppendLine("{" + StringFormatter.StyleText(4) + "Model Setup:\\par}" +
                          @"Topology:\line" + topologyImage + @"\line Optimiser: " + seq.Options.OptimiserType.ToString() + " (" + OptimiserText(seq.Options) + @")\line Extra Solver Option: " +
                          seq.Options.UseExtraSolver.GetDescription() + @"\par");

            // No initial state saved on a sequence created through the EPA UI!
            if (seq.InitialModelState != null)
            {
                // only list the initial values table if the sequence is non-epa
                if (seq.Steps.All(x => !x.IsEpaFit))
                {
                    sb.Append("{" + StringFormatter.StyleText(4) + "Initial Values of Sequence Parameters:" + @"\par}");
                    Dictionary<string, ModelParam> modelParamValues = new Dictionary<string, ModelParam>();
                    // Fills the dictionary with the initial state's parameters, keyed by name,
                    // which is the form MakeInitialsTable takes.
                    seq.InitialModelState.SaveParameterStateTo(modelParamValues);

                    // The IORE column of the initials table is requested only when automatic setup
                    // was enabled for the matching model type: automatic IORE parameters with an
                    // IORE model, or an automatic hockey-stick break point with an HS model.
                    bool showIore = (seq.Options.UseAutomaticIoreParameters && seq.InitialModelState.Model.Type == ModelType.IORE) ||
                                    (seq.Options.UseAutomaticHockeyStickBreakPoint && seq.InitialModelState.Model.Type == ModelType.HS);

                    sb.Append(TableGenerator.MakeInitialsTable(modelParamValues, locale, showIore)); // initial values table
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Generates an RTF footer for a Sequence
        /// </summary>
        /// <param name="seq"></param>
        public static string GetSequenceFooter(CompletedFitSequence seq)
        {
            if (seq == null)
            {
                throw new ArgumentNullException("seq");
            }
            // The whole footer is one brace group in the End Notes style, so its formatting ends
            // with it. Both version strings are escaped because they are inserted as data.
            return "{" + StringFormatter.StyleText("End Notes") + @"{\b Sequence Creation Information: \b0}\line Fit generated by CAKE version " + StringFormatter.EscapeRtf(seq.GeneratorCakeVersion) +
                   @"\line running on " + StringFormatter.EscapeRtf(seq.RVersion) + @"\par }\n";
        }

        /// <summary>
        /// Creates a complete RTF document given the inner 'nakedRtf' content.
        /// </summary>
        /// <param name="nakedRtf">The RTF report content</param>
        /// <param name="seq">The sequence (may be <see langword="null"/> if only a single step is exported)</param>
        /// <param name="model">The DataModel (used to obtain study information and version numbers)</param>
        /// <param name="securityClassifier">The "Protectively Marked" string for this study</param>
        /// <param name="culture">The CultureInfo in which to render the date of the study</param>
        /// <param name="dateTimeProvider">Date and time provider used for testing</param>
        public static string WrapReport(string nakedRtf, CompletedFitSequence seq, DataModel model, string securityClassifier, CultureInfo culture, IDateTimeProvider dateTimeProvider)
        {
            // Only model is checked. A null seq just skips the sequence heading and a null
            // nakedRtf appends nothing, while culture and dateTimeProvider are used unchecked.
            if (model == null) { throw new ArgumentNullException("model"); }

            StringBuilder sb = new StringBuilder();
            // RtfHeader opens the outermost document group, and the brace that closes it is the
            // last character appended in this method. Page size, stylesheet and the page footer
            // group carrying the escaped security marking must come before any body text.
            sb.AppendLine(RtfHeader + GetPageSizeRtf() + StringFormatter.GetRtfStylesheet() + "{\\footer" + StringFormatter.StyleText("Footer") +
                          StringFormatter.EscapeRtf(securityClassifier) + "}");
            // Title and Subtitle are each their own styled group. The StyleText(0) after them
            // applies to the body text that follows.
            sb.AppendLine("{" + StringFormatter.StyleText(1) + "CAKE Kinetic Evaluation Report\\par}" + "{" + StringFormatter.StyleText("Subtitle") + "Study: " +
                          StringFormatter.EscapeRtf(model.StudyOptions.Name) + @"\par}" + StringFormatter.StyleText(0));

            if (seq != null)
            {
                sb.AppendLine(StringFormatter.WrapAsHeading(seq.DisplayName, 1));
            }

            // The description is written only when non-empty; otherwise AppendLine adds a bare
            // newline, which RTF readers treat as insignificant. Description and Comments must be
            // non-null, since Length is read directly.
            sb.AppendLine((model.StudyOptions.Description.Length > 0
                              ? StringFormatter.EscapeRtf(model.StudyOptions.Description) + @"\par "
                              : string.Empty));

            if (model.StudyOptions.Comments.Length > 0)
            {
                sb.AppendLine(StringFormatter.EscapeRtf(model.StudyOptions.Comments) + @"\par ");
            }

            // Both dates use the culture's long date pattern and pass through Unicode escaping
            // rather than plain escaping. Month and day names in many cultures contain characters
            // outside the ANSI code page declared in RtfHeader. The current date comes from the
            // injected provider, so a test can fix it.
            sb.AppendLine(@"Study date: " + StringFormatter.GetRtfUnicodeEscapedString(model.StudyOptions.Date.ToString(culture.DateTimeFormat.LongDatePattern, culture)) +
                          @"\line Report generated: " +
                          StringFormatter.GetRtfUnicodeEscapedString(dateTimeProvider.GetCurrentDateTime().ToString(culture.DateTimeFormat.LongDatePattern, culture)) + @"\par ");

            // Inserted verbatim. It must have balanced groups, or the final closing brace below
            // would close the wrong group.
            sb.Append(nakedRtf);

            // End-notes group with the application and runtime versions. The lone "}" at the end
            // closes the group opened by RtfHeader, so nothing may be appended after it.
            sb.AppendLine("{" + StringFormatter.StyleText("End Notes") + "{\\b Report Information:}" + @"\line Report generated by CAKE version " +
                          StringFormatter.EscapeRtf(VersionInfo.CakeVersion) + @"\line CAKE developed by Northwind Modelling (formerly Mitetec), part of Fentavio Engineering; sponsored by Norritor" + @"\line Runtime: " +
                          StringFormatter.EscapeRtf(VersionInfo.NetVersion) + @"\par}" + "\n" + "}");
            return sb.ToString();
        }

        /// <summary>
        /// Generates the main RTF document string
        /// </summary>
        /// <param name="advanced">If <c>true</c> shows detailed statistical information</param>
        /// <param name="graphs">If <c>true</c> shows graphical information</param>
        /// <param name="individualGraphOptions"></param>
        /// <param name="metaboliteExtraCurves"></param>
        /// <returns>The RTF document as a string</returns>
        public string GenerateRtf(bool advanced, bool graphs, IndividualChartOptions individualGraphOptions,
            ICollection<FitMetCurve> metaboliteExtraCurves = null)
        {
            // When no curve set is passed, DT1000_FFM_DATA is the only extra metabolite curve. An
            // empty collection is kept as it is and means no extra curves.
            metaboliteExtraCurves = metaboliteExtraCurves ?? new[] { FitMetCurve.DT1000_FFM_DATA }; //Default to offical view. 
            // Individual per-compartment charts are drawn for Yes, or for FinalOnly when this is
            // the final step. Any other option value gives none.
            var fitStepIndividualCharts = (individualGraphOptions == IndividualChartOptions.Yes) || (results.Final && individualGraphOptions == IndividualChartOptions.FinalOnly);
            StringBuilder reportStringBuilder = new StringBuilder();

            // Section order is: step heading and reference table, charts, initial values,
            // estimated values, then data statistics. Each section after the charts is skipped
            // when its source collection is empty.
            GenerateRtfHeaderInformation(reportStringBuilder);
            GenerateRtfCharts(reportStringBuilder, graphs, fitStepIndividualCharts, metaboliteExtraCurves);

            if (results.Initials.Any())
            {
                reportStringBuilder.AppendLine("{" + StringFormatter.StyleText(4) + "Initial Values for this Step:" + @"\par}");

                // Called without the IORE column flag that the sequence header passes, using the
                // report locale for numbers.
                reportStringBuilder.Append(TableGenerator.MakeInitialsTable(results.Initials, ReportLocale)); // initial values table

                // The normalisation note is only reachable when initials exist, so it always sits
                // directly under the initials table.
                if (results.FlowFractionsNormalized)
                {
                    reportStringBuilder.AppendLine(@"{{\b Note: Initial Flow Fractions for this step summed to more than 1.} They have been normalised to permissible values prior to optimisation, or as close to this as any fixed values allow.\par}");
                }
            }

            if (results.FittedMeans.Any())
            {
                // A fit that produced no fitted means skips the estimated-values table together
                // with all of its notes.
                GenerateRtfEstimatedValues(reportStringBuilder, advanced);
            }

            if (results.DataResults.Any())
            {
                GenerateRtfDataResults(reportStringBuilder, advanced);
            }

            return reportStringBuilder.ToString();
        }
        /// <summary>
        /// Describes the options used for the optimiser.
        /// </summary>
        private static string OptimiserText(FitOptions options)
        {
            // Each optimiser lists only the limits it uses. OLS gives its iteration cap and
            // tolerance; IRLS adds its own outer iteration cap and tolerance; MCMC gives only its
            // iteration count.
            switch (options.OptimiserType)
            {
                case OptimiserType.OLS:
                    return "Max. Its. " + options.FitStepIterations + ", Tol. " + options.ConvergenceTolerance;
                case OptimiserType.IRLS:
                    return "IRLS Its. " + options.IrlsMaxIterations + ", IRLS Tol. " + options.IrlsTolerance + ", Max. Its. " + options.FitStepIterations + ", Tol. " + options.ConvergenceTolerance;
                case OptimiserType.MCMC:
                    return "Max. Iterations " + options.McmcIterations;
                default:
                    // This exception propagates out of GetSequenceHeader, which calls this method
                    // unguarded.
                    throw new ArgumentException("Invalid optimiser type " + options.OptimiserType);
            }
        }

        /// <summary>
        /// Returns the RTF that defines the page size, derived by looking at the <see cref="System.Drawing.Printing.PageSettings"/>
        /// </summary>
        static string GetPageSizeRtf()
        {
            // Converts centimetres to whole twips, rounding up, so 21 cm becomes the ceiling of 21
            // × TwipsPerCm.
            Func<float, int> ToTwips = x => (int)Math.Ceiling(ChartGenerator.TwipsPerCm * x); // From http://www.biblioscape.com/rtf15_spec.htm. 567 twips is 1cm.

            // We're going to assume that if the paper size is A4, then the printer's hard and soft margins are such that
            // we have access to a printable area, even though those are based on the printer and not the paper size.
            if (CAKEConfigurationManager.ApplicationConfiguration.PreferredPaperSize == PreferredPaperSize.USLetter)
            {
                // For US Letter no page-size control words are written, leaving page size and
                // margins to the RTF reader's defaults.
                return string.Empty;
            }

            // The rectangle holds four margins in centimetres, not a position and size. X is the
            // left margin, Y the top, Width is used as the right margin and Height as the bottom
            // margin.
            RectangleF hardMargin = new RectangleF(3.17f, 2.54f, 1.95f, 4.95f);

            // The page is 21 by 29.7 cm. The trailing space ends the last control word so the
            // stylesheet appended next is not read as part of its number.
            return @"\paperw" + ToTwips(21f) + @"\paperh" + ToTwips(29.7f) + @"\margl" + ToTwips(hardMargin.Left) + @"\margr" + ToTwips(hardMargin.Width) + @"\margt" +
                   ToTwips(hardMargin.Top) + @"\margb" + ToTwips(hardMargin.Height) + " ";
        }

        /// <summary>
        /// Formats one estimated-value row as RTF cells: the name left-aligned, the numbers
        /// right-aligned through NumRtf with 10 and 3 passed through. Implicit values are wrapped
        /// in a group using \cf1, the grey second entry of RtfHeader's colour table, and report
        /// missing statistics as NotDetermined. Other rows use NotRecorded, except the t-test,
        /// which is NotApplicable unless the name contains a lowercase k. The confidence cells are
        /// emitted only when requested, and must match the heading count the caller chose.
        /// </summary>
        private static string EstimatedValueFormatter(EstimatedValue estimatedValue, bool withConfidenceIntervals, CultureInfo locale)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(@"\ql ");
            if (estimatedValue.IsImplicit)
            {
                sb.Append(@"{\cf1 ");
            }
            sb.Append(StringFormatter.EscapeRtf(estimatedValue.Name));
            sb.Append(@"\cell\qr ");
            sb.Append(StringFormatter.NumRtf(estimatedValue.Value, 10, 3, locale));
            sb.Append(@"\cell\qr ");
            sb.Append(StringFormatter.NumRtf(estimatedValue.Sigma, 10, 3, locale, estimatedValue.IsImplicit ? MissingValueType.NotDetermined : MissingValueType.NotRecorded));

            sb.Append(@"\cell\qr ");
            // A t-test value exactly equal to this constant prints the word negligible instead of
            // a number. The comparison is exact, so any other tiny value is printed numerically.
            sb.Append(estimatedValue.TTest == 0.0000000000000002 ? "negligible" : StringFormatter.NumRtf(estimatedValue.TTest, 10, 3, locale, estimatedValue.IsImplicit ? MissingValueType.NotDetermined : (estimatedValue.Name.Contains("k") ? MissingValueType.NotRecorded : MissingValueType.NotApplicable)));

            if (withConfidenceIntervals)
            {
                sb.Append(@"\cell\qr ");
                sb.Append(StringFormatter.NumRtf(estimatedValue.Lower90CI, 10, 3, locale, estimatedValue.IsImplicit ? MissingValueType.NotDetermined : MissingValueType.NotRecorded));
                sb.Append(@"\cell\qr ");
                sb.Append(StringFormatter.NumRtf(estimatedValue.Upper90CI, 10, 3, locale, estimatedValue.IsImplicit ? MissingValueType.NotDetermined : MissingValueType.NotRecorded));
                sb.Append(@"\cell\qr ");
                sb.Append(StringFormatter.NumRtf(estimatedValue.Lower95CI, 10, 3, locale, estimatedValue.IsImplicit ? MissingValueType.NotDetermined : MissingValueType.NotRecorded));
                sb.Append(@"\cell\qr ");
                sb.Append(StringFormatter.NumRtf(estimatedValue.Upper95CI, 10, 3, locale, estimatedValue.IsImplicit ? MissingValueType.NotDetermined : MissingValueType.NotRecorded));
            }
            // This \cell closes the last cell. The grey group is closed only after it, so the
            // colour covers the text of every cell in the row.
            sb.Append(@"\cell");

            if (estimatedValue.IsImplicit)
            {
                sb.Append("}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes the level-2 step heading, status lines about which solvers ran, and a reference
        /// table pairing each compartment name with its export name. For IORE fits it also reports
        /// whether FOMC fitted means seeded the initials and whether the extra solver ran for that
        /// FOMC fit. Each status line is printed only when its nullable flag has a value.
        /// </summary>
        private void GenerateRtfHeaderInformation(StringBuilder reportStringBuilder)
        {
            reportStringBuilder.AppendLine(StringFormatter.WrapAsHeading("Fit step: " + StringFormatter.EscapeRtf(results.Name), 2));

            // Create and populate a list of status messages to show in the document
            List<string> statusMessages = new List<string>();

            if (results.RootModelType == ModelType.IORE)
            {
                if (results.UsedFomcFittedMeansForIoreInitials.HasValue)
                {
                    statusMessages.Add("Used fitted means from an FOMC model fit as initials in the IORE fit: " + StringFormatter.EscapeRtf(results.UsedFomcFittedMeansForIoreInitials.Value ? "Yes" : "No"));
                }
                if (results.UsedExtraSolverWhenFittingPrecursorModel.HasValue)
                {
                    statusMessages.Add("Used Extra Solver for FOMC model fit: " + StringFormatter.EscapeRtf(results.UsedExtraSolverWhenFittingPrecursorModel.Value ? "Yes" : "No"));
                }
            }

            if (results.UsedExtraSolver.HasValue)
            {
                // RootModelType is nullable. Without it the model name is omitted, giving "Used
                // Extra Solver: Yes" instead of "Used Extra Solver for IORE model fit: Yes".
                string modelMessage = results.RootModelType == null ? string.Empty : string.Format(" for {0} model fit", results.RootModelType.Value);
                statusMessages.Add("Used Extra Solver" + modelMessage + ": " + StringFormatter.EscapeRtf(results.UsedExtraSolver.Value ? "Yes" : "No") + @"\par");
            }

            // Messages are separated by RTF line breaks, and only the extra-solver message ends
            // with \par. With no messages at all, an empty line is appended.
            reportStringBuilder.AppendLine(string.Join("\r\n\\line ", statusMessages));

            // Distinct (Name, ExportName) pairs from the data results, ordered by Name with the
            // shared compartment comparer. Identical pairs from different compartments collapse
            // into one row. The query is lazy and is evaluated again by Any and by ToList.
            var compartmentNames = results.DataResults.Values.Select(o => Tuple.Create(o.Name, o.ExportName)).Distinct().OrderBy(x => x.Item1, CompartmentNameComparer);

            if (compartmentNames.Any())
            {
                reportStringBuilder.AppendLine("{" + StringFormatter.StyleText(4) + "Reference Table:\\par}");
                // The row formatter prints the name left-aligned and the export name
                // right-aligned. The column values 1843 and 4800 are passed to MakeTable as they
                // stand.
                reportStringBuilder.Append(TableGenerator.MakeTable(compartmentNames.ToList(), new[] { "Compartment", "Name" }, kvp => @"\ql " + StringFormatter.EscapeRtf(kvp.Item1) + @"\cell\qr " + StringFormatter.EscapeRtf(kvp.Item2) + @"\cell", new[] { 1843, 4800 }));
            }
        }

        /// <summary>
        /// Writes the Graphical Summary section. When graphable data exists, the captions are
        /// written even if graphs is false, so a report without images still lists the chart
        /// headings. Per-compartment main and residual charts need graphs, individual charts
        /// enabled and more than one compartment; a single-compartment step gets only the combined
        /// charts.
        /// </summary>
        private void GenerateRtfCharts(StringBuilder reportStringBuilder, bool graphs, bool individualGraphs, ICollection<FitMetCurve> metaboliteExtraCurves)
        {
            var sortedCompartments = results.DataResults.Select(kvp => kvp.Key).ToList();
            // Sorted with Compartment.NameSortComparer, not the static comparer that orders the
            // tables below.
            sortedCompartments.Sort(Compartment.NameSortComparer);

            reportStringBuilder.AppendLine("{" + StringFormatter.StyleText(4) + "Graphical Summary:" + @"\par}");

            if (HasGraphableData())
            {
                reportStringBuilder.AppendLine("{" + StringFormatter.StyleText("Table Caption") + "Observations and Fitted Model:\\par}");

                if (graphs)
                {
                    // GetMainChart returns a pair. Only the chart is used here; its list of
                    // compartments with unusable extra curves is not read for the combined chart.
                    reportStringBuilder.AppendLine(chartGenerator.GetChartRtf(chartGenerator.GetMainChart().Item1) + @"\par");
                }

                reportStringBuilder.AppendLine("{" + StringFormatter.StyleText("Table Caption") + "Residuals:" + @"\par}");

                if (graphs)
                {
                    reportStringBuilder.AppendLine(chartGenerator.GetChartRtf(chartGenerator.GetResidualChart()) + @"\par");
                }

                if (graphs && individualGraphs && results.DataResults.Count > 1)
                {
                    var invalidMetCurveCompartments = new List<string>();

                    // And a graph for each individually...
                    foreach (var compartmentName in sortedCompartments)
                    {
                        reportStringBuilder.AppendLine("{" + StringFormatter.StyleText("Table Caption") + "Compartment " + StringFormatter.EscapeRtf(compartmentName) + ":" + @"\par}");

                        // The DFOP note is written only when a DT1000 curve was requested and this
                        // compartment is listed among the DFOP-fitted primary metabolites.
                        if (metaboliteExtraCurves.Contains(FitMetCurve.DT1000_FFM1) || metaboliteExtraCurves.Contains(FitMetCurve.DT1000_FFM_DATA))
                        {
                            if (results.DfopPrimaryMetaboliteNames.Contains(compartmentName))
                            {
                                reportStringBuilder.AppendLine(@"This compartment was fitted with DFOP. DT50 = 1000 has been applied to the k2 parameter." + @"\par");
                            }
                        }

                        var chartResults = chartGenerator.GetMainChart(compartmentName, metaboliteExtraCurves);
                        var chart = chartResults.Item1;

                        // Item2 lists compartments whose extra metabolite curves could not be
                        // applied. These lists are gathered across all individual charts so a
                        // single warning can name them all.
                        var invalidMetCurveCompartmentsForChart = chartResults.Item2;


                        reportStringBuilder.Append(chartGenerator.GetChartRtf(chart));
                        invalidMetCurveCompartments.AddRange(invalidMetCurveCompartmentsForChart);
                        reportStringBuilder.Append(chartGenerator.GetChartRtf(chartGenerator.GetResidualChart(compartmentName, metaboliteExtraCurves)));
                        reportStringBuilder.AppendLine(@"\par");
                    }

                    // The dialog blocks report generation until it is dismissed. Because the flag
                    // is stored on results, a later report built from the same results also skips
                    // the dialog.
                    if (invalidMetCurveCompartments.Any() && !results.InapplicableCompartmentsWarningAlreadyShown)
                    {
                        results.InapplicableCompartmentsWarningAlreadyShown = true; // Only show it for the first step fit in a sequence, otherwise annoying

                        MessageBox.Show(
                            string.Format(CultureInfo.InvariantCulture, "The DT50 is > 1000 (compartments: {0}). Extra metabolite curves may simulate lower residues.", string.Join(", ", invalidMetCurveCompartments.ToArray())), "DT50 > 1000",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                }
            }
            else
            {
                // When no compartment has any observation, the step's error message takes the
                // place of the charts. It is set in \fs16, which is 8 point, inside its own group
                // so the smaller size does not carry into later text.
                reportStringBuilder.AppendLine("{" + @"There was no graphable data for this fit step, because the fit failed to complete successfully.\line\fs16" +
                                               StringFormatter.EscapeRtf(results.ErrorMessage) + @"\par}");
            }
        }

        private void GenerateRtfEstimatedValues(StringBuilder rtfStringBuilder, bool advanced)
        {
            rtfStringBuilder.AppendLine("{" + StringFormatter.StyleText(4) + "Estimated Values:" + @"\par}");

            var list = results.FittedMeans.Select(kvp =>
                                                        new EstimatedValue
                                                        {
                                                            Name = kvp.Key,
                                                            Value = kvp.Value,
                                                            Sigma = results.FittedErrors.ContainsKey(kvp.Key) ? results.FittedErrors[kvp.Key] : double.NaN,
                                                            TTest = results.FittedTTests.ContainsKey(kvp.Key) ? results.FittedTTests[kvp.Key] : double.NaN,
                                                            Lower90CI = results.FittedLower90CI.ContainsKey(kvp.Key) ? results.FittedLower90CI[kvp.Key] : double.NaN,
                                                            Upper90CI = results.FittedUpper90CI.ContainsKey(kvp.Key) ? results.FittedUpper90CI[kvp.Key] : double.NaN,
                                                            Lower95CI = results.FittedLower95CI.ContainsKey(kvp.Key) ? results.FittedLower95CI[kvp.Key] : double.NaN,
                                                            Upper95CI = results.FittedUpper95CI.ContainsKey(kvp.Key) ? results.FittedUpper95CI[kvp.Key] : double.NaN
                                                        })
                                .ToList();
            AddImplicitFittedFlowFractions(list);

            // Join keeps the order of results.Initials, so parameters appear in the same order as
            // the initials table; fitted values without an initial entry follow in fitted order.
            // For example, initials [M0, k, f] with fitted [k, M0, g] give M0, k, g.
            var sortedFitted = results.Initials.Join(list, initialValue => initialValue.Key, fittedValue => fittedValue.Name, (initialValue, fittedValue) => fittedValue).ToList();
            sortedFitted.AddRange(list.Where(x => sortedFitted.All(y => y.Name != x.Name)).ToList());

            list = sortedFitted;

            // Eight column values, 1600, 2700, … 8300 (x × 1100 + 500 for x = 1..8). The
            // four-column table receives the same array.
            var columns = Enumerable.Range(1, 8).Select(x => x * 1100 + 500).ToArray();

            // The eight-column layout is used only for advanced output when at least one lower 95%
            // bound exists. Otherwise the interval columns are dropped from both the headings and
            // the rows, so the counts still match.
            if (advanced && results.FittedLower95CI.Count > 0)
            {
                // {\f3s} prints the letter s in the Symbol font, f3 in RtfHeader's font table,
                // which shows a Greek sigma as the heading of the Sigma column.
                var headings = new[] { "Parameter", StringFormatter.EscapeRtf("Value"), @"{\f3s}", "Prob. > t", "Lower (90%) CI", "Upper (90%) CI", "Lower (95%) CI", "Upper (95%) CI" };
                rtfStringBuilder.Append(TableGenerator.MakeTable(list, headings, ev => EstimatedValueFormatter(ev, true, ReportLocale), columns));
            }
            else
            {
                var headings = new[] { "Parameter", StringFormatter.EscapeRtf("Value"), @"{\f3s}", "Prob. > t" };
                rtfStringBuilder.Append(TableGenerator.MakeTable(list, headings, ev => EstimatedValueFormatter(ev, false, ReportLocale), columns));
            }

            if (results.FittedMeansIsInvalid)
            {
                (bool results, string parameterValues) scanResults = results.ContainsDegenerateHigherOrderModel();
                string message;
                if (scanResults.results)
                {
                    message = @"This may be because the higher-order model fitted is close to an SFO fit: " + scanResults.parameterValues + ".";
                }
                else if (!results.UsedExtraSolver.HasValue || !results.UsedExtraSolver.Value)
                {
                    message = @"Try running the fit with the extra solver enabled.";
                }
                else
                {
                    message = @"This usually means that there was insufficient data provided or the model setup was inappropriate.";
                }

                rtfStringBuilder.AppendLine(@"{Note: Statistics may be missing because the covariance matrix could not be fully calculated.\line " + message + @"\par}");
            }

            if (results.Penalties.Count > 0)
            {
                foreach (KeyValuePair<string, double> entry in results.Penalties)
                {
                    // Special-case handling for FF penalties!
                    if (entry.Key.StartsWith("FF_", StringComparison.InvariantCulture))
                    {
                        // For example, the key "FF_Met1" gives "Met1".
                        string cName = entry.Key.Substring(3);

                        // Check to see whether the sink is disabled, in which case we can suggest that as a solution to the problem
                        string suggestionText = (initialModelState.ImplicitFlowFractionsMap.Keys.All(x => !x.StartsWith("f_" + cName, StringComparison.InvariantCulture)) ?
                            " Consider rerunning the fit with the sink disabled for " + cName + "." : string.Empty);

                        // The penalty value is divided by 10 and shown with two decimals, so a
                        // penalty of 25 prints as 2.50%.
                        rtfStringBuilder.AppendLine(@"{{\b WARNING: Flow fractions for " + StringFormatter.EscapeRtf(cName) + @" sum to more than 1} (by " +
                            StringFormatter.NumRtf(entry.Value/10, "F2", ReportLocale) + @"%)." + suggestionText + @"\par}");
                    }
                }
            }

            if (results.DfopParametersHaveBeenTransformed)
            {
                rtfStringBuilder.AppendLine(@"{Note: Some DFOP parameters have been transformed to enforce convention of k1 as fast rate.\line \par}");
            }
        }

        /// <summary>
        /// Adds an implicit row for each initial parameter that is marked implicit, is not fixed,
        /// has no fitted mean and has an entry in the initial state's implicit map. Each value is
        /// computed from the rows already in the collection, so an implicit fraction added earlier
        /// in the loop can feed a later one.
        /// </summary>
        private void AddImplicitFittedFlowFractions(ICollection<EstimatedValue> fittedParameters)
        {
            var flowFractionNames = results.Initials.Where(x => x.Value.IsImplicit && (x.Value.IsFixed == false) && results.FittedMeans.All(y => y.Key != x.Key)).Select(x => x.Key);

            var implicitFlowFractionsMap = initialModelState.ImplicitFlowFractionsMap;
            // The loop enumerates results.Initials, not the collection being extended, so adding
            // rows inside it does not disturb the enumeration.
            foreach (var implicitFlowFraction in flowFractionNames.Where(x => implicitFlowFractionsMap.ContainsKey(x)))
            {
                // add implicit flow fraction
                fittedParameters.Add(new EstimatedValue
                {
                    Name = implicitFlowFraction,
                    Value = CalculateImplicitFlowFractionValue(implicitFlowFraction, implicitFlowFractionsMap, fittedParameters),
                    IsImplicit = true
                });
            }
        }

        /// <summary>
        /// Returns 1 minus the sibling flow fractions mapped to this implicit fraction, taking a
        /// sibling's fitted value when present and otherwise its fixed initial value. For example,
        /// siblings fitted at 0.3 and fixed at 0.2 give 0.5. A sibling that is neither fitted nor a
        /// fixed initial makes Single throw InvalidOperationException, and so do duplicate names in
        /// SingleOrDefault. The result is not clamped, so it is negative when the siblings sum
        /// above 1.
        /// </summary>
        private double CalculateImplicitFlowFractionValue(string implicitFlowFraction, IDictionary<string, IEnumerable<string>> implicitFlowFractionsMap, ICollection<EstimatedValue> fittedParameters)
        {
            var implicitFlowFractionValue = 1.0;
            foreach (var flowFraction in implicitFlowFractionsMap[implicitFlowFraction])
            {
                var fittedParameter = fittedParameters.SingleOrDefault(x => x.Name == flowFraction);
                if (fittedParameter != null)
                {
                    implicitFlowFractionValue -= fittedParameter.Value;
                    continue;
                }

                var fixedParameter = results.Initials.Single(x => x.Key == flowFraction && x.Value.IsFixed);
                implicitFlowFractionValue -= fixedParameter.Value.InitialValue;
            }
            return implicitFlowFractionValue;
        }

        /// <summary>
        /// Writes the statistics sections in order: sum of squared residuals, chi-squared and decay
        /// times. Advanced output then adds r² and efficiency, the MCMC seed and parameter
        /// correlations. The observed-versus-predicted tables close every output mode.
        /// </summary>
        private void GenerateRtfDataResults(StringBuilder rtfStringBuilder, bool advanced)
        {
            GenerateRtfSumOfSquaredResiduals(rtfStringBuilder);
            GenerateRtfChiSquared(rtfStringBuilder);
            GenerateRtfDecayTimes(rtfStringBuilder);
            if (advanced)
            {
                GenerateRtfRSquaredAndEfficiency(rtfStringBuilder);
                if (options != null && options.OptimiserType == OptimiserType.MCMC
                    && results != null && results.MCMCSeed > 0) // 0 is the default seed which means MCMC didn't run
                {
                    rtfStringBuilder.Append("{MCMC Random Seed: " + results.MCMCSeed + @"\par}");
                }

                if (results.ParamCorrelations.Any())
                {
                    // Called only for a non-empty correlation set, which keeps Max in the
                    // correlation loop from running on an empty sequence.
                    GenerateRtfParameterCorrelations(rtfStringBuilder);
                }
            }

            GenerateRtfObservedAgainstPredicted(rtfStringBuilder);
        }

        /// <summary>
        /// Writes one observed, predicted and residual table per compartment, in the shared
        /// compartment order. A compartment is skipped without any note when its times, fitted
        /// values and residuals differ in count. Observed is read at the same row numbers, so it
        /// needs at least as many entries as Times.
        /// </summary>
        private void GenerateRtfObservedAgainstPredicted(StringBuilder rtfStringBuilder)
        {
            rtfStringBuilder.AppendLine(
                "{" + StringFormatter.StyleText(4) + @"Observed v. Predicted:\b0\par}");
            foreach (var kvp in results.DataResults.OrderBy(x => x.Key, CompartmentNameComparer))
            {
                if (kvp.Value.Times.Count == kvp.Value.Fitted.Count && kvp.Value.Times.Count == kvp.Value.Residuals.Count)
                {
                    // The caption opens two groups. The inner one ends with \par}, and the outer
                    // one encloses the table and is closed by the lone brace appended after it.
                    rtfStringBuilder.AppendLine(
                        "{{" + StringFormatter.StyleText("Table Caption") + "Compartment " + StringFormatter.EscapeRtf(kvp.Key) + @"\b0\par}");

                    // The rows are only the indices 0..n-1, so the row formatter can read the four
                    // parallel lists at the same position.
                    var rows = new int[kvp.Value.Times.Count];

                    for (int i = 0; i < kvp.Value.Times.Count; i++)
                    {
                        rows[i] = i;
                    }

                    string[] headings = new[]
                    {
                        "Time (" + StringFormatter.EscapeRtf(model.StudyOptions.TimeUnits) + ")", "Value (" + StringFormatter.EscapeRtf(model.StudyOptions.MeasurementUnits) + ")", "Predicted Value",
                        "Residual"
                    };

                    rtfStringBuilder.Append(TableGenerator.MakeTable(
                        rows,
                        headings,
                        i =>
                        @"\qr " + StringFormatter.NumRtf(kvp.Value.Times[i], ReportLocale, 4, MissingValueType.NotDetermined) + @"\cell\qr " + StringFormatter.NumRtf(kvp.Value.Observed[i], ReportLocale, 4, MissingValueType.NotDetermined) + @"\cell\qr " +
                        StringFormatter.NumRtf(kvp.Value.Fitted[i], ReportLocale, 4, MissingValueType.NotDetermined) + @"\cell\qr " + StringFormatter.NumRtf(kvp.Value.Residuals[i], ReportLocale, 4, MissingValueType.NotDetermined) + @"\cell",
                        null,
                        false));

                    rtfStringBuilder.Append(@"}");
                }
            }
        }

        /// <summary>
        /// Writes the correlation matrix in slices of five columns, so a wide matrix is split
        /// across several tables. In each slice, every row keeps the entries at positions i to i+4
        /// of its own dictionary, and the headings are the distinct names among those entries. With
        /// 12 parameters, i runs 0, 5, 10, giving tables of 5, 5 and 2 value columns; the second
        /// and third are preceded by a continuation caption.
        /// </summary>
        private void GenerateRtfParameterCorrelations(StringBuilder rtfStringBuilder)
        {
            rtfStringBuilder.AppendLine("{" + StringFormatter.StyleText(4) + @"Parameter Correlation:\b0\par}");

            // Six column values, 1600 to 9600 in steps of 1600: one label column plus up to five
            // value columns.
            var columns = Enumerable.Range(1, 6).Select(x => x * 1600).ToArray();

            // The bound is the longest row. Max would throw on an empty dictionary, which the
            // caller's Any check rules out.
            for (int i = 0; i < results.ParamCorrelations.Values.Max(x => x.Count); i += 5)
            {
                if (i > 0) // Second (or greater) iteration
                {
                    // Add an (Continues...) message to handle pagination of very many parameters
                    rtfStringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, @"{{{0}(Continues...)\b0\par}}", StringFormatter.StyleText(7)));
                }

                Dictionary<string, Dictionary<string, double>> subSetDictionary = results.ParamCorrelations.ToDictionary(x => x.Key, x => x.Value.Skip(i).Take(5).ToDictionary(y => y.Key, y => y.Value));
                var paramNames = new List<string>(subSetDictionary.Values.SelectMany(x => x.Keys).Distinct());
                var headings = new string[paramNames.Count + 1];
                paramNames.CopyTo(headings, 1);
                headings[0] = string.Empty;

                rtfStringBuilder.Append(TableGenerator.MakeTable(
                    subSetDictionary,
                    headings,
                    row =>
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(@"\b\ql " + StringFormatter.EscapeRtf(row.Key) + @"\b0\cell\qr ");
                        foreach (var param in paramNames)
                        {
                            // A heading name absent from this row prints as NaN with NotDetermined
                            // handling.
                            sb.Append(StringFormatter.NumRtf(row.Value.ContainsKey(param) ? row.Value[param] : double.NaN, ReportLocale, 4, MissingValueType.NotDetermined) + @"\cell ");
                        }
                        return sb.ToString();
                    },
                    columns));
            }

            // The note is added when any correlation is NaN, or when any row's entry count differs
            // from the number of rows, so the matrix is not square. The message choice follows the
            // same order as the estimated-values note.
            if (results.ParamCorrelations.SelectMany(x => x.Value).Any(x => double.IsNaN(x.Value)) || results.ParamCorrelations.Any(x => x.Value.Count != results.ParamCorrelations.Count))
            {
                (bool results, string parameterValues) scanResults = results.ContainsDegenerateHigherOrderModel();
                string message;
                if (scanResults.results)
                {
                    message = @"This may be because the higher-order model fitted is close to an SFO fit: " + scanResults.parameterValues + ".";
                }
                else if (!results.UsedExtraSolver.HasValue || !results.UsedExtraSolver.Value)
                {
                    message = @"Try running the fit with the extra solver enabled.";
                }
                else
                {
                    message = @"This usually means that there was insufficient data provided or the model setup was inappropriate.";
                }

                rtfStringBuilder.AppendLine(@"{Note: Correlation values are missing because the covariance matrix could not be fully calculated.\line " + message + @"\par}");
            }
        }

        /// <summary>
        /// Writes a table of observed-versus-predicted r² and model efficiency. The first row is
        /// "All data" from the step totals, followed by one row per compartment in the shared
        /// order. PointD serves only as a pair, with X holding r² and Y holding efficiency.
        /// </summary>
        private void GenerateRtfRSquaredAndEfficiency(StringBuilder rtfStringBuilder)
        {
            rtfStringBuilder.AppendLine("{" + StringFormatter.StyleText(4) + @"Additional Statistics:\b0\par}");

            var kvps = new List<KeyValuePair<string, PointD>> { new KeyValuePair<string, PointD>("All data", new PointD(results.ObservedPredictedR2, results.ModelEfficiency)) };

            foreach (var kvp in results.DataResults.OrderBy(x => x.Key, CompartmentNameComparer))
            {
                kvps.Add(new KeyValuePair<string, PointD>(kvp.Key, new PointD(kvp.Value.ObservedPredictedR2, kvp.Value.ModelEfficiency)));
            }

            rtfStringBuilder.Append(TableGenerator.MakeTable(
                kvps,
                new[] { "Parameter", @"r\'B2 (Obs v Pred)", "Efficiency" },
                kvp => @"\ql " + StringFormatter.EscapeRtf(kvp.Key) + @"\cell\qr " + StringFormatter.NumRtf(kvp.Value.X, ReportLocale, 4, MissingValueType.NotDetermined) + @"\cell\qr " +
                       StringFormatter.NumRtf(kvp.Value.Y, ReportLocale, 4, MissingValueType.NotDetermined) + @"\cell"));
        }

        /// <summary>
        /// Builds the headings first, then one value list per compartment in the same order. The k1
        /// and k2 DT50 columns appear for every compartment when any compartment has a non-NaN k1
        /// or k2 DT50. The IORE and FOMC representative columns appear when their step-level value
        /// is non-NaN, and hold a number only in the row named exactly "Parent". Values are matched
        /// to headings by position only.
        /// </summary>
        private void GenerateRtfDecayTimes(StringBuilder rtfStringBuilder)
        {
            List<string> headings = new List<string>();
            Dictionary<string, List<double?>> decayKvps = new Dictionary<string, List<double?>>();
            bool includesK1andK2HalfLives = results.DataResults.Any(x => !double.IsNaN((x.Value.Dt50K1)) || !double.IsNaN(x.Value.Dt50K2));

            headings.Add("Compartment");

            if (includesK1andK2HalfLives)
            {
                headings.Add(StringFormatter.EscapeRtf("DT50 (overall " + model.StudyOptions.TimeUnits + ")"));
                headings.Add(StringFormatter.EscapeRtf("DT90 (overall " + model.StudyOptions.TimeUnits + ")"));
                headings.Add(StringFormatter.EscapeRtf("k1 DT50 (" + model.StudyOptions.TimeUnits + ")"));
                headings.Add(StringFormatter.EscapeRtf("k2 DT50 (" + model.StudyOptions.TimeUnits + ")"));
            }
            else
            {
                headings.Add(StringFormatter.EscapeRtf("DT50 (" + model.StudyOptions.TimeUnits + ")"));
                headings.Add(StringFormatter.EscapeRtf("DT90 (" + model.StudyOptions.TimeUnits + ")"));
            }

            if (!double.IsNaN(results.IoreRepresentativeHalfLife))
            {
                headings.Add(StringFormatter.EscapeRtf("t_IORE (" + model.StudyOptions.TimeUnits + ")"));
            }
            if (!double.IsNaN(results.FomcRepresentativeHalfLife))
            {
                headings.Add(StringFormatter.EscapeRtf("DT90 / 3.32 (" + model.StudyOptions.TimeUnits + ")"));
            }

            bool isParentFomcFit = false;

            foreach (var compartmentName in results.DataResults.Keys.OrderBy(x => x, CompartmentNameComparer))
            {
                List<double?> decayTimes = new List<double?>();

                CompartmentResults compartmentResults = results.DataResults[compartmentName];
                // Dt50 and Dt90 are added as they are, so a NaN stays NaN, while the k1 and k2
                // NaNs below become null. DecayNumRtf receives both forms.
                decayTimes.Add(compartmentResults.Dt50);
                decayTimes.Add(compartmentResults.Dt90);

                if (includesK1andK2HalfLives)
                {
                    decayTimes.Add(double.IsNaN(compartmentResults.Dt50K1) ? null : (double?)compartmentResults.Dt50K1);
                    decayTimes.Add(double.IsNaN(compartmentResults.Dt50K2) ? null : (double?)compartmentResults.Dt50K2);
                }
                if (!double.IsNaN(results.IoreRepresentativeHalfLife))
                {
                    double? tIore = null;
                    if (compartmentName.Equals("Parent", StringComparison.InvariantCulture))
                        tIore = results.IoreRepresentativeHalfLife;
                    decayTimes.Add(tIore);
                }

                if (!double.IsNaN(results.FomcRepresentativeHalfLife))
                {
                    double? dt90Fomc = null;
                    if (compartmentName.Equals("Parent", StringComparison.InvariantCulture))
                    {
                        dt90Fomc = results.FomcRepresentativeHalfLife;
                    }
                    else
                    {
                        // The flag is set by any row other than Parent while the FOMC column is
                        // shown, that is, whenever some row leaves that column blank. It triggers
                        // the note at the end.
                        isParentFomcFit = true;
                    }
                    decayTimes.Add(dt90Fomc);
                }

                decayKvps.Add(compartmentName, decayTimes);
            }

            rtfStringBuilder.AppendLine("{" + StringFormatter.StyleText(4) + "Decay Times:" + @"\par}");
            rtfStringBuilder.Append(TableGenerator.MakeTable(
                    decayKvps,
                    headings.ToArray(),
                    kvp => @"\ql " + StringFormatter.EscapeRtf(kvp.Key)
                    + kvp.Value.Aggregate(string.Empty, (s, v) => s + @"\cell\qr " + StringFormatter.DecayNumRtf(v, 3, ReportLocale))
                    + @"\cell"));

            // Null and NaN compare as false here, so only real negative numbers trigger the
            // warning.
            if (decayKvps.Any(s => s.Value.Any((d => d < 0))))
            {
                rtfStringBuilder.AppendLine("{" + @"\b Note: \b0 A negative DT value is an indication that there might be something wrong with the data." + @"\par}");
            }

            if (isParentFomcFit)
            {
                rtfStringBuilder.AppendLine("{" + @"Note: DT90/3.32 is FOCUS-reportable value for FOMC and is not shown for other models." + @"\par}");
            }
        }

        /// <summary>
        /// Prints one bold line with the step's sum of squared residuals, and nothing at all when
        /// it is NaN. The label says penalised fit cost when any penalty exists, re-weighted when
        /// IRLS fitted more than one compartment, and plain otherwise.
        /// </summary>
        private void GenerateRtfSumOfSquaredResiduals(StringBuilder rtfStringBuilder)
        {
            if (!double.IsNaN(results.SumOfSquaredResiduals))
            {
                string text;
                if (results.Penalties.Any())
                {
                    text = "Fit Cost (penalised)";
                }
                else if (options.OptimiserType == OptimiserType.IRLS && results.DataResults.Count > 1)
                {
                    text = "Re-Weighted Sum of Squared Residuals";
                }
                else
                {
                    text = "Sum of Squared Residuals";
                }

                rtfStringBuilder.AppendLine("{" + @"\b " + text + @": \b0 " + StringFormatter.NumRtf(results.SumOfSquaredResiduals, ReportLocale, 4, MissingValueType.NotDetermined) + @"\par}");
            }
        }

        /// <summary>
        /// Writes the chi-squared error table: "All data" from results.Chi2, then each compartment
        /// in the shared order. Missing errors use each Chi2's own MissingValueType, while degrees
        /// of freedom use NotDetermined.
        /// </summary>
        private void GenerateRtfChiSquared(StringBuilder rtfStringBuilder)
        {
            // {\f3c} prints c in the Symbol font, a Greek chi, and \'B2 adds a superscript two.
            rtfStringBuilder.AppendLine("{" + StringFormatter.StyleText(4) + @"{\f3c}\'B2\par}");

            List<KeyValuePair<string, Chi2>> kvps = new List<KeyValuePair<string, Chi2>> { new KeyValuePair<string, Chi2>("All data", results.Chi2) };

            foreach (var kvp in results.DataResults.OrderBy(x => x.Key, CompartmentNameComparer))
            {
                kvps.Add(new KeyValuePair<string, Chi2>(kvp.Key, kvp.Value.Chi2));
            }

            rtfStringBuilder.Append(TableGenerator.MakeTable(
                kvps,
                new[] { "Parameter", "Error %", "Degrees of Freedom" },
                kvp => @"\ql " + StringFormatter.EscapeRtf(kvp.Key) + @"\cell\qr " + StringFormatter.NumRtf(kvp.Value.Error, ReportLocale, 3, kvp.Value.MissingValueType) + @"\cell\qr " +
                       StringFormatter.NumRtf(kvp.Value.DegreesOfFreedom, ReportLocale, 3, MissingValueType.NotDetermined) + @"\cell"));

            // The note appears when any row, the All data row included, has zero or negative
            // degrees of freedom.
            if (results.Chi2.DegreesOfFreedom <= 0 || kvps.Any(kvp => kvp.Value.DegreesOfFreedom <= 0))
            {
                rtfStringBuilder.AppendLine("{" + @"\b Note: \b0 Where Degrees of Freedom is 0 or fewer, there are insufficient non-replicate data points to calculate the error." + @"\par}");
            }
        }

        /// <summary>
        /// True when at least one compartment has at least one observation. An empty DataResults
        /// gives false, which sends GenerateRtfCharts to the failure message.
        /// </summary>
        private bool HasGraphableData()
        {
            return results.DataResults.Values.Any(res => res.Observed.Count > 0);
        }

        /// <summary>
        /// One shared ordering for the reference, observed-versus-predicted, r², chi-squared and
        /// decay tables, so all of them list compartments in the same sequence.
        /// </summary>
        private static readonly ParentThenAlphabeticallyComparer CompartmentNameComparer = new ParentThenAlphabeticallyComparer();
    }
}
