using System.Collections.Generic;
using Com.Norritor.Cake.CakeApp.UI;

namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    /// <summary>
    /// Gives the extra metabolite curves of a fit step for its charts. R prints them beside the
    /// model curve (CakeDoPlot), one column per metabolite and curve named
    /// "&lt;compartment&gt;_&lt;curve&gt;", e.g. "A1_DT1000_FFM1"; FitStep keeps such columns in
    /// FitResults.ExtraDataResults. The DT1000 curves simulate the metabolite with a DT50 of 1000
    /// (on k2 for DFOP); DT_DATA_FFM1 with its fitted degradation and a formation fraction of 1.
    /// </summary>
    public class FitCurveModel
    {
        /// <summary>
        /// The DT50 that the DT1000 curves assume.
        /// </summary>
        public const double AssumedDt50 = 1000;

        private readonly FitResults results;

        public FitCurveModel(FitResults results)
        {
            this.results = results;
        }

        /// <summary>
        /// Returns the curve's points for the compartment, empty when R gave none (the parent has
        /// none). A DT1000 curve of a compartment whose fitted DT50 is above 1000 would show it
        /// degrading faster than the fit does, so it is not plotted: its points are empty and
        /// tooBigToBePlotted is true. The points themselves do not depend on
        /// <paramref name="showLegend"/>, which tells whether the chart's legend is still shown.
        /// </summary>
        public (List<PointD> data, bool tooBigToBePlotted) GetFitMetCurve(string compartment, FitMetCurve curve, bool showLegend)
        {
            bool assumesDt1000 = curve == FitMetCurve.DT1000_FFM1 || curve == FitMetCurve.DT1000_FFM_DATA;
            if (assumesDt1000 && results.DataResults.TryGetValue(compartment, out CompartmentResults compartmentResults) && compartmentResults.Dt50 > AssumedDt50)
            {
                return (new List<PointD>(), true);
            }

            return results.ExtraDataResults.TryGetValue(ColumnName(compartment, curve), out List<PointD> points)
                ? (new List<PointD>(points), false)
                : (new List<PointD>(), false);
        }

        /// <summary>
        /// The name of the R output column holding the curve for the compartment.
        /// </summary>
        public static string ColumnName(string compartment, FitMetCurve curve)
        {
            switch (curve)
            {
                case FitMetCurve.DT1000_FFM1:
                    return compartment + "_DT1000_FFM1";
                case FitMetCurve.DT1000_FFM_DATA:
                    return compartment + "_DT1000_FFM_DATA";
                case FitMetCurve.DT_DATA_FFM1:
                    return compartment + "_DT_DATA_FFM1";
                default:
                    return compartment + "_" + curve;
            }
        }
    }
}
