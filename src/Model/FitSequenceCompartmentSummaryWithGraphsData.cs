/*
 * Builds a per-compartment summary that pairs fit statistics with PNG images of the fit chart and
 * the residual chart. The constructor first renders both charts into memory streams, then prefixes
 * the model type with the compartment and formats the initial value and the g or tb parameter. It
 * next splits the base class's rate-parameter text into exactly two cells and assembles
 * ExportColumn. The column layout depends on the compartment name: "Parent" leaves out the three
 * flow-fraction cells.
 */
namespace Com.Norritor.Cake.CakeApp.Model
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms.DataVisualization.Charting;
    using Com.Norritor.Cake.CakeApp.Execution;
    using Com.Norritor.Cake.CakeApp.Model.Reports;
    using Drawing = System.Drawing;

    /// <summary>
    /// Fit sequence compartment summary data with graphs.
    /// </summary>
    public class FitSequenceCompartmentSummaryWithGraphsData : FitSequenceCompartmentSummaryData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FitSequenceCompartmentSummaryWithGraphsData"/> class.
        /// </summary>
        /// <param name="fitResults">The fit results.</param>
        /// <param name="initialModelState">The initial model state.</param>
        /// <param name="compartmentModelType">Type of the model.</param>
        /// <param name="compartment">The compartment.</param>
        /// <param name="source">The source data model.</param>
        /// <param name="fitName">Name of the fit.</param>
        public FitSequenceCompartmentSummaryWithGraphsData(FitResults fitResults, Compartment initialModelState, ModelType compartmentModelType, string compartment, DataModel source, string fitName)
            : base(fitName, initialModelState, fitResults, compartmentModelType, compartment)
        {
            // Charts are rendered before any string work; a compartment with no entry in
            // DataResults still gets placeholder images, so Charts always holds two streams after
            // construction.
            this.Charts = GetFitAndResidualsChartsAsMemoryStreams(source, fitResults, compartment);
            this.ModelType = compartment + ": " + this.ModelType;
            // Marked FixedParameter when "<compartment>_0" was held fixed in the fit, otherwise
            // NotDetermined.
            this.InitialValue = FormatNumberAsString(GetParameterValue(compartment + "_0", compartment + "_0", fitResults), FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, compartment + "_0") ? MissingValueType.FixedParameter : MissingValueType.NotDetermined);
            // Only DFOP (g) and HS (tb) have this extra parameter; every other model gets the
            // literal "N/A" in that cell.
            if (compartmentModelType == Com.Norritor.Cake.CakeApp.Model.ModelType.DFOP)
            {
                this.GTbValue = "g: " + FormatNumberAsString(GetParameterValue("g_" + compartment, "g_" + compartment, fitResults), ParameterWasFixed(fitResults, "g_" + compartment) ? MissingValueType.FixedParameter : MissingValueType.NotDetermined);
            }
            else if (compartmentModelType == Com.Norritor.Cake.CakeApp.Model.ModelType.HS)
            {
                // The tb value is read through the bare and suffixed names, but only
                // "tb_<compartment>" decides whether it counts as fixed.
                this.GTbValue = "tb: " + FormatNumberAsString(GetParameterValue("tb", "tb_" + compartment, fitResults), FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "tb_" + compartment) ? MissingValueType.FixedParameter : MissingValueType.NotDetermined);
            }
            else
            {
                this.GTbValue = "N/A";
            }

            // The base text is split into lines, and inside each line ", " becomes a line break;
            // for example "a, b" + NewLine + "c" gives two cells, "a⏎b" and "c".
            var splitRateParametersEstimateAndProbability = this.RateParametersEstimateAndProbability.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.None).Select(x => x.Replace(", ", System.Environment.NewLine)).ToList();

            // A single-line base text is padded with a blank cell so both rate cells always exist.
            while (splitRateParametersEstimateAndProbability.Count < 2)
            {
                splitRateParametersEstimateAndProbability.Add(" ");
            }

            // A base text with more than one line break gives more than two cells, which is
            // rejected here instead of being cut down to two.
            if (splitRateParametersEstimateAndProbability.Count != 2)
            {
                throw new System.InvalidOperationException("Number of rate parameter rows not as expected.");
            }

            // Non-parent compartments get 15 cells, including the three flow fractions; "Parent"
            // gets 12 cells without them.
            if (compartment != "Parent")
            {
                this.ExportColumn = new List<string>()
                {
                    this.FitName,
                    this.ModelType,
                    this.VisualFit,
                    this.InitialValue,
                    this.ChiSq,
                    splitRateParametersEstimateAndProbability[0],
                    splitRateParametersEstimateAndProbability[1],
                    this.GTbValue,
                    this.Dt50,
                    this.Dt90,
                    this.RepresentativeDt50,
                    this.FlowFractions.Item1,
                    this.FlowFractions.Item2,
                    this.FlowFractions.Item3,
                    this.FocusDecisionStep
                };
            }
            else
            {
                this.ExportColumn = new List<string>()
                {
                    this.FitName,
                    this.ModelType,
                    this.VisualFit,
                    this.InitialValue,
                    this.ChiSq,
                    splitRateParametersEstimateAndProbability[0],
                    splitRateParametersEstimateAndProbability[1],
                    this.GTbValue,
                    this.Dt50,
                    this.Dt90,
                    this.RepresentativeDt50,
                    this.FocusDecisionStep
                };
            }
        }

        /// <summary>
        /// Gets the initial value.
        /// </summary>
        /// <value>The initial value.</value>
        public string InitialValue { get; }

        /// <summary>
        /// Gets the GTb value.
        /// </summary>
        /// <value>The g or tb value.</value>
        public string GTbValue { get; }

        /// <summary>
        /// Gets the export column.
        /// </summary>
        /// <value>The export column.</value>
        public IEnumerable<string> ExportColumn { get; }

        /// <summary>
        /// Gets the visual fit.
        /// </summary>
        /// <value>The visual fit.</value>
        public string VisualFit => string.Empty;

        /// <summary>
        /// Gets the focus decision step.
        /// </summary>
        /// <value>The focus decision step.</value>
        public string FocusDecisionStep => string.Empty;

        /// <summary>
        /// Gets the charts.
        /// </summary>
        /// <value>The charts.</value>
        public (MemoryStream FitChartMemoryStream, MemoryStream ResidualChartMemoryStream) Charts { get; }

        /// <summary>
        /// Gets the fit and residuals charts as memory streams.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="fitStep">The fit step.</param>
        /// <param name="compartment">The compartment.</param>
        /// <returns>Tuple of memory streams.</returns>
        private static (MemoryStream, MemoryStream) GetFitAndResidualsChartsAsMemoryStreams(DataModel source, FitResults fitStep, string compartment)
        {
            // One generator, built from the source data and this fit, produces both charts.
            var graphsReportGenerator = new ChartGenerator(source, fitStep);

            MemoryStream fitMemoryStream;
            MemoryStream residualMemoryStream;

            fitMemoryStream = new MemoryStream();
            residualMemoryStream = new MemoryStream();

            // Only compartments with data results can be charted. Both charts get an empty curve
            // list and a white background before being written as PNG.
            if (fitStep.DataResults.ContainsKey(compartment))
            {
                var mainChart = graphsReportGenerator.GetMainChart(compartment, new List<Com.Norritor.Cake.CakeApp.UI.FitMetCurve>()).Item1.Chart;
                mainChart.BackColor = Drawing.Color.White;
                mainChart.SaveImage(fitMemoryStream, Drawing.Imaging.ImageFormat.Png);

                var residualChart = graphsReportGenerator.GetResidualChart(compartment, new List<Com.Norritor.Cake.CakeApp.UI.FitMetCurve>()).Chart;
                residualChart.BackColor = Drawing.Color.White;
                residualChart.SaveImage(residualMemoryStream, Drawing.Imaging.ImageFormat.Png);
            }
            else
            {
                // Without results, a single blank chart titled "No Fit Found." in red is written
                // into both streams, so each stream still holds an image.
                var mainChart = new Chart
                {
                    BackColor = Drawing.Color.White
                };
                var title = new Title
                {
                    Font = new Drawing.Font("Microsoft Sans Serif", 12F, Drawing.FontStyle.Regular),
                    Text = "No Fit Found.",
                    ForeColor = Drawing.Color.Red
                };
                mainChart.Titles.Add(title);
                mainChart.SaveImage(fitMemoryStream, Drawing.Imaging.ImageFormat.Png);
                mainChart.SaveImage(residualMemoryStream, Drawing.Imaging.ImageFormat.Png);
                // The temporary chart and its title font are disposed once both images are
                // written; the streams stay open and pass to the caller.
                mainChart.Dispose();
                title.Font.Dispose();
            }

            // Item1 is the fit image and Item2 the residual image, matching the names in Charts.
            return (fitMemoryStream, residualMemoryStream);
        }
    }
}
