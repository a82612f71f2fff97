using System.Collections.Generic;
using Com.Norritor.Cake.CakeApp.Execution;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// What R reported for one compartment in one fit step: the observed data with the fitted
    /// values and residuals, the modelled curve, decay times and goodness-of-fit statistics.
    /// Times, Observed, Fitted and Residuals are parallel lists; Modelled pairs with the step's
    /// ModelTimes. Values not reported stay NaN.
    /// </summary>
    public class CompartmentResults : IResultsWithStatistics
    {
        /// <param name="name">The compartment name R uses, e.g. "A1"</param>
        /// <param name="exportName">The name the user gave the compartment, e.g. "M1"</param>
        public CompartmentResults(string name, string exportName)
        {
            Name = name;
            ExportName = exportName;
        }

        public string Name { get; }

        public string ExportName { get; }

        /// <summary>
        /// Set once R has said the fit is complete.
        /// </summary>
        public bool Completed { get; set; }

        public double Dt50 { get; set; } = double.NaN;

        public double Dt90 { get; set; } = double.NaN;

        /// <summary>
        /// The half-lives of the k1 and k2 phases of a DFOP or hockey-stick compartment.
        /// </summary>
        public double Dt50K1 { get; set; } = double.NaN;

        public double Dt50K2 { get; set; } = double.NaN;

        public List<double> Times { get; } = new List<double>();

        public List<double> Observed { get; } = new List<double>();

        public List<double> Fitted { get; } = new List<double>();

        public List<double> Residuals { get; } = new List<double>();

        public List<double> Modelled { get; } = new List<double>();

        public Chi2 Chi2 { get; set; } = new Chi2();

        public double ObservedPredictedR2 { get; set; } = double.NaN;

        public double ModelEfficiency { get; set; } = double.NaN;
    }
}
