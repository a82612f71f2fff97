/*
 * Checks the extra metabolite curves built from captured fit results. One is drawn as its own
 * tagged series on the A1 chart, and the DT1000 curves are dropped once a compartment's DT50 is
 * raised above that span.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Model.Reports
{
    using System.Linq;
    using Com.Norritor.Cake.CakeApp.Model.Reports;
    using Com.Norritor.Cake.CakeApp.UI;
    using Xunit;

    public class FitCurveModelTests
    {
        [Fact]
        public void ExtraMetaboliteCurveFromROutputIsDrawnOnTheCompartmentChart()
        {
            var model = CapturedFits.ParentA1Model();
            var results = CapturedFits.ParentA1Sequence(model).Steps[0];

            // GetMainChart returns the chart together with a collection of curves that were too
            // big. That collection must be empty here.
            var (chart, tooBig) = new ChartGenerator(model, results).GetMainChart("A1", new[] { FitMetCurve.DT1000_FFM_DATA });

            Assert.Empty(tooBig);
            // The series is found by its Tag, which holds the curve's enum name as a string.
            var curve = chart.Chart.Series.Single(x => (string)x.Tag == "DT1000_FFM_DATA");
            Assert.Equal(new[] { 0.1614247, 2.413961, 4.54218 }, curve.Points.Select(x => x.YValues[0]));
            Assert.Equal(new[] { 0, 0.56, 1.12 }, curve.Points.Select(x => x.XValue));
            // The same curve asked for on the parent compartment gives no points.
            Assert.Empty(new FitCurveModel(results).GetFitMetCurve("Parent", FitMetCurve.DT1000_FFM1, true).data);
        }

        [Fact]
        public void Dt1000CurvesAreLeftOutForACompartmentSlowerThanThat()
        {
            var model = CapturedFits.ParentA1Model();
            var results = CapturedFits.ParentA1Sequence(model).Steps[0];
            // Raising A1's DT50 to 1500 puts it beyond 1000, so both DT1000 curves come back empty
            // with the flag set, while DT_DATA_FFM1 keeps its three points.
            results.DataResults["A1"].Dt50 = 1500;
            var curves = new FitCurveModel(results);

            Assert.Equal((0, true), Count(curves.GetFitMetCurve("A1", FitMetCurve.DT1000_FFM1, true)));
            Assert.Equal((0, true), Count(curves.GetFitMetCurve("A1", FitMetCurve.DT1000_FFM_DATA, true)));
            Assert.Equal((3, false), Count(curves.GetFitMetCurve("A1", FitMetCurve.DT_DATA_FFM1, true)));
        }

        /// <summary>
        /// Reduces a curve tuple to its point count and flag, so a whole result can be compared in
        /// one Assert.Equal.
        /// </summary>
        private static (int, bool) Count((System.Collections.Generic.List<CakeApp.Model.PointD> data, bool tooBig) curve) => (curve.data.Count, curve.tooBig);
    }
}
