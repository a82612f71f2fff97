/*
 * Builds fitted-versus-observed and residual charts from a DataModel and FitResults, and turns a
 * rendered chart into an RTF image string. Each public overload either plots every compartment in
 * the results at 6000 by 4000, or one named compartment with extra curves at 3000 by 2000, and
 * passes the work to a private builder. The builder sorts the compartments, wraps the Chart in a
 * FitChart, fills series for each compartment and then calls UpdateScaledElements. Every FitChart
 * from every ChartGenerator is given the same static Chart instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using Com.Norritor.Cake.CakeApp.Execution;
using Com.Norritor.Cake.CakeApp.UI;
using Annotation = System.Windows.Forms.DataVisualization.Charting.Annotation;

namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    public class ChartGenerator
    {
        /// <summary>
        /// Twips are 1/1440 inch; GetChartRtf uses this to size the RTF picture.
        /// </summary>
        public const int TwipsPerInch = 1440;
        public const int HmmPerInch = 2540;
        public const int TwipsPerCm = 567;

        /// <summary>
        /// Created on first use by GetChartObject and then shared by all instances of this class.
        /// </summary>
        private static Chart chartObject;

        private readonly FitResults results;

        private readonly DataModel model;

        public ChartGenerator(DataModel model, FitResults results)
        {
            this.model = model;
            this.results = results;
        }

        /// <summary>
        /// Renders the chart as EmfDual into memory and hands ImageGenerator the stream and the
        /// picture size in twips.
        /// </summary>
        public string GetChartRtf(CakeApp.UI.FitChart c)
        {
            MemoryStream stream = new MemoryStream();
            c.Chart.SaveImage(stream, ChartImageFormat.EmfDual);
            // Rewinds the stream after writing so that ImageGenerator reads from the first byte
            // rather than from the end.
            stream.Position = 0;
            // Chart size divided by 1000 is treated as inches, shrunk to 95% and converted to
            // twips; a 6000-wide chart gives 6 × 0.95 × 1440 = 8208 twips.
            int widthTwips = (int) ((c.Chart.Width / 1000f) * 0.95 * TwipsPerInch);
            int heightTwips = (int) ((c.Chart.Height / 1000f) * 0.95 * TwipsPerInch);
            return ImageGenerator.GetImageRtf(stream, widthTwips, heightTwips);
        }

        public (FitChart chart, List<string> compartmentsTooBigToBePlotted) GetMainChart()
        {
            // ToList gives a fresh list, so the in-place sort in the builder never reorders the
            // results' keys.
            return GetMainChart(results.DataResults.Keys.ToList(), 6000, 4000, Enumerable.Empty<FitMetCurve>());
        }

        public (FitChart chart, List<string> compartmentsTooBigToBePlotted) GetMainChart(string name, ICollection<FitMetCurve> curves)
        {
            return GetMainChart(new List<string> { name }, 3000, 2000, curves);
        }

        public FitChart GetResidualChart()
        {
            return GetResidualChart(results.DataResults.Keys.ToList(), 6000, 4000, Enumerable.Empty<FitMetCurve>());
        }

        public FitChart GetResidualChart(string name, ICollection<FitMetCurve> curves)
        {
            return GetResidualChart(new List<string> { name }, 3000, 2000, curves);
        }

        /// <summary>
        /// Creates the Chart on the first call and returns the same object on every later call.
        /// </summary>
        private static Chart GetChartObject()
        {
            return chartObject ?? (chartObject = new Chart());
        }
        
        /// <summary>
        /// Series 0 holds the observed data and series 1 the fit; each extra curve is recomputed
        /// for each compartment. A compartment is added to the returned list once for each of its
        /// curves that GetFitMetCurve reports as too big.
        /// </summary>
        private (FitChart chart, List<string> compartmentsTooBigToBePlotted) GetMainChart(List<string> compartments, int width, int height, 
                                                                                          IEnumerable<FitMetCurve> curves)
        {
            bool showLegend = true;

            // Sorts the caller's list in place.
            compartments.Sort(Compartment.NameSortComparer);

            FitChart fitChart = new FitChart(model, GetChartObject(), compartments, FitChartMode.ObservedAndFit, curves)
                { Chart = { Width = width, Height = height } };

            FitCurveModel fitCurveModel = new FitCurveModel(results);

            List<string> compartmentsTooBigToBePlotted = new List<string>();

            foreach (string compartment in compartments)
            {
                fitChart.SetSeries(compartment, 0, results.GetObserved(compartment));
                fitChart.SetSeries(compartment, 1, results.GetFit(compartment));
                foreach (FitMetCurve c in curves)
                {
                    (List<PointD> data, bool tooBigToBePlotted) = fitCurveModel.GetFitMetCurve(compartment, c, showLegend);
                    fitChart.SetMetCurve(c, data);
                    if (tooBigToBePlotted)
                    {
                        compartmentsTooBigToBePlotted.Add(compartment);
                        // After the first too-big curve, later GetFitMetCurve calls get false for
                        // their legend flag.
                        showLegend = false;
                    }
                }
            }
            // Runs once, after every series and curve is set.
            fitChart.UpdateScaledElements();
            return (fitChart, compartmentsTooBigToBePlotted);
        }
    
        /// <summary>
        /// Puts each compartment's residuals in series 0. The curves go only to the FitChart
        /// constructor and are not plotted here.
        /// </summary>
        private FitChart GetResidualChart(List<string> compartments, int width, int height, IEnumerable<FitMetCurve> curves)
        {
            compartments.Sort(Compartment.NameSortComparer);

            FitChart fitChart = new FitChart(model, GetChartObject(), compartments, FitChartMode.Residuals, curves)
                { Chart = { Width = width, Height = height } };
            foreach (string compartment in compartments)
            {
                fitChart.SetSeries(compartment, 0, results.GetResiduals(compartment));
            }

            fitChart.UpdateScaledElements();
            return fitChart;
        }
    }
}
