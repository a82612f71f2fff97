using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Com.Norritor.Cake.CakeApp.Execution;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// The results of one fit step as FitStep parses them from R's output: the fitted parameters
    /// with their statistics, the initial values the step was sent with, and the per-compartment
    /// data. Parameter keys are the names R uses (e.g. "k_Parent", "f_Parent_to_A1", "Parent_0"),
    /// compartment keys are the internal compartment names.
    /// </summary>
    public class FitResults : IResultsWithStatistics
    {
        /// <summary>
        /// Relative difference under which two rates count as equal, and distance from a bound
        /// under which a fraction or exponent counts as on it, when checking for a higher-order
        /// model that has collapsed into SFO.
        /// </summary>
        private const double DegenerateTolerance = 0.01;

        public FitResults(ModelType rootModelType, string name, DataSet data, bool isEpaFit, IEnumerable<string> dfopMetaboliteNames)
        {
            RootModelType = rootModelType;
            Name = name;
            IsEpaFit = isEpaFit;
            DfopPrimaryMetaboliteNames = dfopMetaboliteNames.ToList();
        }

        /// <summary>
        /// The step name: the fitted compartments joined with "+", "Final", or the model type of a
        /// combined EPA step.
        /// </summary>
        public string Name { get; }

        public ModelType? RootModelType { get; }

        public bool IsEpaFit { get; }

        /// <summary>
        /// The last step of a sequence, the one whose results stand for the whole sequence.
        /// </summary>
        public bool Final => Name == FitStep.FinalStepName;

        public IEnumerable<string> DfopPrimaryMetaboliteNames { get; }

        public Dictionary<string, CompartmentResults> DataResults { get; } = new Dictionary<string, CompartmentResults>();

        /// <summary>
        /// Curves R plotted that are not compartments of the fit, keyed by their column name.
        /// </summary>
        public Dictionary<string, List<PointD>> ExtraDataResults { get; } = new Dictionary<string, List<PointD>>();

        public List<double> ModelTimes { get; } = new List<double>();

        public Dictionary<string, double> FittedMeans { get; } = new Dictionary<string, double>();

        public Dictionary<string, double> FittedErrors { get; } = new Dictionary<string, double>();

        /// <summary>
        /// The p-values of the t-tests of the fitted parameters.
        /// </summary>
        public Dictionary<string, double> FittedTTests { get; } = new Dictionary<string, double>();

        public Dictionary<string, double> FittedLower90CI { get; } = new Dictionary<string, double>();

        public Dictionary<string, double> FittedUpper90CI { get; } = new Dictionary<string, double>();

        public Dictionary<string, double> FittedLower95CI { get; } = new Dictionary<string, double>();

        public Dictionary<string, double> FittedUpper95CI { get; } = new Dictionary<string, double>();

        public Dictionary<string, Dictionary<string, double>> ParamCorrelations { get; } = new Dictionary<string, Dictionary<string, double>>();

        public Dictionary<string, double> Penalties { get; } = new Dictionary<string, double>();

        /// <summary>
        /// The parameter state the step was sent to R with, fixed and implicit flags included.
        /// </summary>
        public Dictionary<string, ModelParam> Initials { get; } = new Dictionary<string, ModelParam>();

        public Chi2 Chi2 { get; set; } = new Chi2();

        public double ObservedPredictedR2 { get; set; } = double.NaN;

        public double ModelEfficiency { get; set; } = double.NaN;

        public double SumOfSquaredResiduals { get; set; } = double.NaN;

        public double ResidualStandardError { get; set; } = double.NaN;

        public double DegreesOfFreedom { get; set; } = double.NaN;

        public double IoreRepresentativeHalfLife { get; set; } = double.NaN;

        public double FomcRepresentativeHalfLife { get; set; } = double.NaN;

        /// <summary>
        /// The MCMC random seed R used; 0 when MCMC did not run.
        /// </summary>
        public int MCMCSeed { get; set; }

        public string ErrorMessage { get; set; }

        public bool FlowFractionsNormalized { get; set; }

        public bool? UsedExtraSolver { get; set; }

        public bool UsedFomcModelForIoreFit { get; set; }

        public bool? UsedFomcFittedMeansForIoreInitials { get; set; }

        public bool? UsedExtraSolverWhenFittingPrecursorModel { get; set; }

        public bool InapplicableCompartmentsWarningAlreadyShown { get; set; }

        /// <summary>
        /// Set by <see cref="EnsureK1IsDfopFastRate"/> when it swapped any DFOP phases.
        /// </summary>
        public bool DfopParametersHaveBeenTransformed { get; internal set; }

        /// <summary>
        /// The internal compartment names with the names the user gave them.
        /// </summary>
        public Dictionary<string, string> ModelMapping => DataResults.Values.ToDictionary(x => x.Name, x => x.ExportName);

        /// <summary>
        /// True when R could not give the statistics of every fitted parameter, which happens when
        /// the covariance matrix could not be fully calculated.
        /// </summary>
        public bool FittedMeansIsInvalid =>
            FittedMeans.Values.Any(double.IsNaN) || FittedErrors.Values.Any(double.IsNaN) || FittedTTests.Values.Any(double.IsNaN);

        /// <summary>
        /// For each compartment with a sink whose fitted formation fractions add up to 1, so that
        /// nothing goes to the sink, those fractions keyed by name in compartment order. A
        /// compartment without a sink has an implicit last fraction among its initials.
        /// </summary>
        public List<IDictionary<string, double>> FormationFractionsOptimisedTo1WithSink
        {
            get
            {
                var fractionsBySource = FittedMeans
                    .Select(x => new { Match = Regex.Match(x.Key, "^f_(.*?)_to_[^_]+$"), x.Key, x.Value })
                    .Where(x => x.Match.Success)
                    .GroupBy(x => x.Match.Groups[1].Value);

                return fractionsBySource
                    .Where(group => !Initials.Any(x => x.Key.StartsWith("f_" + group.Key + "_to_", StringComparison.InvariantCulture) && x.Value.IsImplicit))
                    .Where(group => group.Sum(x => x.Value) >= 1 - 1e-4)
                    .Select(group => (IDictionary<string, double>)group.OrderBy(x => x.Key, StringComparer.InvariantCulture).ToDictionary(x => x.Key, x => x.Value))
                    .ToList();
            }
        }

        /// <summary>
        /// Within a sequence a step is known by its name, so the results of a rerun of a step
        /// stand in for the results of its earlier run.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is FitResults other && string.Equals(Name, other.Name, StringComparison.InvariantCulture);
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public List<PointD> GetObserved(string compartment)
        {
            return DataResults.TryGetValue(compartment, out var results)
                ? results.Times.Zip(results.Observed, (x, y) => new PointD(x, y)).ToList()
                : new List<PointD>();
        }

        /// <summary>
        /// The modelled curve of the compartment at the model times.
        /// </summary>
        public List<PointD> GetFit(string compartment)
        {
            return DataResults.TryGetValue(compartment, out var results)
                ? ModelTimes.Zip(results.Modelled, (x, y) => new PointD(x, y)).ToList()
                : new List<PointD>();
        }

        public List<PointD> GetResiduals(string compartment)
        {
            return DataResults.TryGetValue(compartment, out var results)
                ? results.Times.Zip(results.Residuals, (x, y) => new PointD(x, y)).ToList()
                : new List<PointD>();
        }

        /// <summary>
        /// By convention k1 is the fast rate of a DFOP compartment. Where R returned k1 &lt; k2,
        /// swaps the two phases: k1 and k2 with their statistics and half-lives, g becomes 1 - g
        /// (its p-value no longer applies and becomes NaN) and g's correlations change sign.
        /// </summary>
        public void EnsureK1IsDfopFastRate()
        {
            foreach (var k1Name in FittedMeans.Keys.Where(x => x.StartsWith("k1_", StringComparison.InvariantCulture)).ToList())
            {
                var compartment = k1Name.Substring(3);
                var k2Name = "k2_" + compartment;
                var gName = "g_" + compartment;
                if (!FittedMeans.ContainsKey(k2Name) || !FittedMeans.ContainsKey(gName) || !(FittedMeans[k1Name] < FittedMeans[k2Name]))
                {
                    continue;
                }

                foreach (var values in new[] { FittedMeans, FittedErrors, FittedTTests, FittedLower90CI, FittedUpper90CI, FittedLower95CI, FittedUpper95CI })
                {
                    Swap(values, k1Name, k2Name);
                }

                FittedMeans[gName] = 1 - FittedMeans[gName];
                FittedTTests[gName] = double.NaN;
                SwapComplements(FittedLower90CI, FittedUpper90CI, gName);
                SwapComplements(FittedLower95CI, FittedUpper95CI, gName);

                Swap(ParamCorrelations, k1Name, k2Name);
                foreach (var row in ParamCorrelations)
                {
                    Swap(row.Value, k1Name, k2Name);
                    foreach (var column in row.Value.Keys.Where(x => (row.Key == gName) != (x == gName)).ToList())
                    {
                        row.Value[column] = -row.Value[column];
                    }
                }

                if (DataResults.TryGetValue(compartment, out var compartmentResults))
                {
                    var dt50K1 = compartmentResults.Dt50K1;
                    compartmentResults.Dt50K1 = compartmentResults.Dt50K2;
                    compartmentResults.Dt50K2 = dt50K1;
                }

                DfopParametersHaveBeenTransformed = true;
            }
        }

        private static void Swap<T>(IDictionary<string, T> values, string first, string second)
        {
            var hasFirst = values.TryGetValue(first, out var firstValue);
            var hasSecond = values.TryGetValue(second, out var secondValue);
            values.Remove(first);
            values.Remove(second);
            if (hasSecond)
            {
                values[first] = secondValue;
            }

            if (hasFirst)
            {
                values[second] = firstValue;
            }
        }

        /// <summary>
        /// The interval (lower, upper) of g becomes (1 - upper, 1 - lower) for 1 - g.
        /// </summary>
        private static void SwapComplements(IDictionary<string, double> lower, IDictionary<string, double> upper, string name)
        {
            if (lower.TryGetValue(name, out var lowerValue) && upper.TryGetValue(name, out var upperValue))
            {
                lower[name] = 1 - upperValue;
                upper[name] = 1 - lowerValue;
            }
        }

        /// <summary>
        /// Orders the compartments as the model does (parent first) and each compartment's data by
        /// time, keeping observed, fitted and residual values with their times.
        /// </summary>
        public void SortDataBasedOnModel()
        {
            var sorted = DataResults.OrderBy(x => x.Key, Comparer<string>.Create(Compartment.NameSortComparer)).ToList();
            DataResults.Clear();
            foreach (var entry in sorted)
            {
                var results = entry.Value;
                var rows = Enumerable.Range(0, results.Times.Count)
                    .Where(i => i < results.Observed.Count && i < results.Fitted.Count && i < results.Residuals.Count)
                    .OrderBy(i => results.Times[i])
                    .Select(i => new[] { results.Times[i], results.Observed[i], results.Fitted[i], results.Residuals[i] })
                    .ToList();
                var columns = new[] { results.Times, results.Observed, results.Fitted, results.Residuals };
                for (var column = 0; column < columns.Length; column++)
                {
                    columns[column].Clear();
                    columns[column].AddRange(rows.Select(x => x[column]));
                }

                DataResults.Add(entry.Key, results);
            }
        }

        /// <summary>
        /// Checks whether the higher-order parent model came out as SFO in disguise: DFOP or
        /// hockey-stick rates that are equal, a DFOP fraction on 0 or 1, or an IORE exponent of 1.
        /// Returns the parameter values that show it.
        /// </summary>
        public (bool results, string parameterValues) ContainsDegenerateHigherOrderModel()
        {
            var names = new List<string>();
            switch (RootModelType)
            {
                case ModelType.DFOP:
                    if (AreClose(FitResultsParameterNames.ParentK1, FitResultsParameterNames.ParentK2))
                    {
                        names.AddRange(new[] { FitResultsParameterNames.ParentK1, FitResultsParameterNames.ParentK2 });
                    }

                    if (FittedMeans.TryGetValue(FitResultsParameterNames.ParentG, out var g) && (g < DegenerateTolerance || g > 1 - DegenerateTolerance))
                    {
                        names.Add(FitResultsParameterNames.ParentG);
                    }

                    break;
                case ModelType.HS:
                    if (AreClose(ModelParameterNames.k1, ModelParameterNames.k2))
                    {
                        names.AddRange(new[] { ModelParameterNames.k1, ModelParameterNames.k2 });
                    }

                    break;
                case ModelType.IORE:
                    if (FittedMeans.TryGetValue(FitResultsParameterNames.N, out var n) && Math.Abs(n - 1) < DegenerateTolerance)
                    {
                        names.Add(FitResultsParameterNames.N);
                    }

                    break;
            }

            return (names.Any(), string.Join(", ", names.Select(x => x + " = " + FittedMeans[x].ToString("G4", CultureInfo.CurrentCulture))));
        }

        private bool AreClose(string first, string second)
        {
            return FittedMeans.TryGetValue(first, out var a) && FittedMeans.TryGetValue(second, out var b)
                   && Math.Abs(a - b) <= DegenerateTolerance * Math.Max(Math.Abs(a), Math.Abs(b));
        }
    }
}
