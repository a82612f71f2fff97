/*
 * Turns one fit's results for one compartment into the display strings of a summary report row:
 * chi-squared error, rate parameters with p-values or confidence-interval notes, up to three
 * incoming flow fractions, DT50, DT90 and a representative DT50. All work happens in the
 * constructor, which calls the static helpers in turn. The helpers read only FitResults and share
 * one rule: a parameter value is the fitted mean, else a fixed initial value, else NaN. Missing
 * p-values and confidence intervals read NotApplicable when the parameter was fixed and
 * NotDetermined otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Com.Norritor.Cake.CakeApp.Execution;
using Com.Norritor.Cake.CakeApp.Model.Reports;
using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.Model
{
    public class FitSequenceCompartmentSummaryData
    {
        /// <summary>
        /// The constructor assigns every string property below on both of its branches, so none
        /// keeps its empty default after construction.
        /// </summary>
        public string FitName { get; set; } = string.Empty;
        public string ModelType { get; set; } = string.Empty;
        public string ChiSq { get; set; } = string.Empty;
        public string RateParametersEstimateAndProbability { get; set; } = string.Empty;

        public string Dt50 { get; set; } = string.Empty;
        public string Dt90 { get; set; } = string.Empty;
        public string RepresentativeDt50 { get; set; } = string.Empty;

        public FitSequenceCompartmentSummaryData(string fitName, Compartment initialModelState, FitResults fitResults, ModelType compartmentModelType, string compartment)
        {
            // Only the compartment named "Parent" may use a model type other than SFO or DFOP.
            // Because of this check, the HS, FOMC and IORE branches further down only ever receive
            // "Parent".
            if (compartment != "Parent" && !new List<ModelType> { Model.ModelType.SFO, Model.ModelType.DFOP }.Contains(compartmentModelType))
                throw new ArgumentException($"The given model type {compartmentModelType} is not compatible with the given compartment {compartment}");

            // Decided first because it picks the name suffix and which branch below fills the
            // error and decay-time fields.
            CompartmentMissingFromFitResults = !fitResults.DataResults.ContainsKey(compartment);
            FitName = fitName + (CompartmentMissingFromFitResults ? "†" : string.Empty);
            ModelType = compartmentModelType.ToString();
            ExtraSolver = fitResults.UsedExtraSolver;

            // Rate parameters come from FittedMeans, Initials and the t-tests, not from
            // DataResults, so they are built even when the compartment is missing.
            RateParametersEstimateAndProbability = GetRateParametersText(fitResults, compartmentModelType, compartment);

            // The list must exist before GetFlowFractions runs, because that method appends the
            // implicit flow-fraction names to it.
            ImplicitFlowFractions = new List<string>();
            FlowFractions = GetFlowFractions(fitResults, initialModelState, compartment, ImplicitFlowFractions);

            if (CompartmentMissingFromFitResults)
            {
                // In this branch the private FitResults property is not assigned and stays null.
                ChiSq = StringFormatter.ToReportString(MissingValueType.NotApplicable);
                Dt50 = StringFormatter.ToReportString(MissingValueType.NotApplicable);
                Dt90 = StringFormatter.ToReportString(MissingValueType.NotApplicable);
                RepresentativeDt50 = StringFormatter.ToReportString(MissingValueType.NotApplicable);
            }
            else
            {
                // Indexing DataResults[compartment] is only valid in this branch.
                // GetRepresentativeDt50 also indexes it for SFO, so that call must stay here.
                FitResults = fitResults;
                var chi = fitResults.DataResults[compartment].Chi2;
                // The error is formatted with the chi-squared entry's own missing-value type, not
                // a fixed one.
                ChiSq = FormatNumberAsString(chi.Error, chi.MissingValueType);
                Dt50 = FormatNumberAsString(fitResults.DataResults[compartment].Dt50, MissingValueType.NotDetermined, isDecayTime: true);
                Dt90 = FormatNumberAsString(fitResults.DataResults[compartment].Dt90, MissingValueType.NotDetermined, isDecayTime: true);
                RepresentativeDt50 = FormatNumberAsString(GetRepresentativeDt50(fitResults, compartmentModelType, compartment), MissingValueType.NotDetermined, isDecayTime: true);
            }
        }

        /// <summary>
        /// Copied from FitResults.UsedExtraSolver; nullable as received.
        /// </summary>
        public bool? ExtraSolver { get; set; }
        /// <summary>
        /// Each slot holds "Source to Target: value" or the NotApplicable string when there are
        /// fewer than three fractions.
        /// </summary>
        public (string FlowFractionName1, string FlowFractionName2, string FlowFractionName3) FlowFractions { get; }
        public IList<string> ImplicitFlowFractions { get; }
        /// <summary>
        /// True appends "†" to FitName and makes ChiSq, Dt50, Dt90 and RepresentativeDt50
        /// NotApplicable.
        /// </summary>
        public bool CompartmentMissingFromFitResults { get; }

        FitResults FitResults { get; }

        /// <summary>
        /// With threshold 0.01, p = 0.003 gives "&lt; 0.01" and p = 0.2 gives "= " plus the
        /// formatted number. A NaN p fails the comparison and yields "= " plus the missing-value
        /// string.
        /// </summary>
        protected static string DisplayPValue(double p, double threshold, MissingValueType missingValueType)
        {
            return p < threshold ? $"< {threshold}" : $"= {FormatNumberAsString(p, missingValueType)}";
        }

        /// <summary>
        /// A parameter absent from Initials counts as not fixed.
        /// </summary>
        protected static bool ParameterWasFixed(FitResults fitResults, string parameterName)
        {
            return fitResults.Initials.ContainsKey(parameterName) && fitResults.Initials[parameterName].IsFixed;
        }

        /// <summary>
        /// Compares singularValue with the 90% and 95% bounds and reports the narrowest band that
        /// contains it. A bound absent from its dictionary is treated as NaN.
        /// </summary>
        protected static string DisplayConfidenceInterval(string parameterName, string initialsParameterName, double singularValue, FitResults fitResults)
        {
            var lower90 = fitResults.FittedLower90CI.ContainsKey(parameterName) ? fitResults.FittedLower90CI[parameterName] : double.NaN;
            var lower95 = fitResults.FittedLower95CI.ContainsKey(parameterName) ? fitResults.FittedLower95CI[parameterName] : double.NaN;
            var upper90 = fitResults.FittedUpper90CI.ContainsKey(parameterName) ? fitResults.FittedUpper90CI[parameterName] : double.NaN;
            var upper95 = fitResults.FittedUpper95CI.ContainsKey(parameterName) ? fitResults.FittedUpper95CI[parameterName] : double.NaN;

            var ci = new[] { lower95, lower90, upper90, upper95 };
            // The bounds must be present and non-decreasing in the order lower95, lower90,
            // upper90, upper95. The NaN test comes first because comparisons with NaN are always
            // false.
            if (ci.Any(x => double.IsNaN(x))
                || !ci.SequenceEqual(ci.OrderBy(x => x)))
            {
                if (ParameterWasFixed(fitResults, initialsParameterName))
                    return "CIs " + StringFormatter.ToReportString(MissingValueType.NotApplicable);
                return "CIs " + StringFormatter.ToReportString(MissingValueType.NotDetermined);
            }
            else if (singularValue > upper95 || singularValue < lower95)
                return $"95th %ile CI does not contain {singularValue}";
            else if (singularValue > upper90 || singularValue < lower90)
                return $"95th %ile CI contains {singularValue}";

            return $"90th %ile CI contains {singularValue}";
        }

        /// <summary>
        /// NaN becomes the missing-value string. The check order matters: the decay-time cap
        /// applies only above 10000, so exactly 10000, and any non-decay value of 10000 or more,
        /// goes to StringFormatter.Num.
        /// </summary>
        protected static string FormatNumberAsString(double value, MissingValueType missingValueType = MissingValueType.NotDetermined, bool isDecayTime = false)
        {
            if (double.IsNaN(value))
                return StringFormatter.ToReportString(missingValueType);

            // In a culture whose group separator is a comma this reads ">10,000"; the separator
            // follows CultureInfo.CurrentCulture.
            if (isDecayTime && value > 10000d)
                return ">10" + CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator + "000";

            // Values from 1000 up to but not including 10000 are rounded to whole numbers, halves
            // away from zero, and printed without grouping: 1234.5 gives "1235".
            if (value >= 1000d && value < 10000d)
                return Math.Round(value, 0, MidpointRounding.AwayFromZero).ToString(CultureInfo.CurrentCulture);

            return StringFormatter.Num(value, CultureInfo.CurrentCulture, 3, MissingValueType.NotDetermined);
        }

        /// <summary>
        /// Lookup order is the fitted mean first, then the initial value if that parameter was
        /// fixed, otherwise NaN. Example: k fixed at 0.1 and absent from FittedMeans returns 0.1.
        /// </summary>
        protected static double GetParameterValue(string fittedMeansParameterName, string initialsParameterName, FitResults fitResults)
        {
            if (fitResults.FittedMeans.ContainsKey(fittedMeansParameterName))
                return fitResults.FittedMeans[fittedMeansParameterName];

            if (fitResults.Initials.ContainsKey(initialsParameterName) && ParameterWasFixed(fitResults, initialsParameterName))
                return fitResults.Initials[initialsParameterName].InitialValue;

            return double.NaN;
        }

        /// <summary>
        /// Group 1 is the source and group 2 the target. Because ".+" is greedy, "f_A_to_B_to_C"
        /// with compartment "C" gives source "A_to_B".
        /// </summary>
        protected static string GetFlowFractionRegexString(string compartment)
        {
            // flow fractions are named like: f_Soil_to_Thifensulfuron_methyl
            return $"^f_(.+)_to_({compartment})$";
        }

        private static string GetRateParametersText(FitResults fitResults, ModelType modelType, string compartment)
        {
            var rateParameters = new StringBuilder();

            // A parameter counts as fixed under either of its two names. Without a t-test entry,
            // only the missing-value string follows "p = ".
            Func<string, string, string> getPValue = (parameterName, parameterInitialsName) =>
            {
                var missingValueType = ParameterWasFixed(fitResults, parameterName) || ParameterWasFixed(fitResults, parameterInitialsName)
                                           ? MissingValueType.NotApplicable
                                           : MissingValueType.NotDetermined;
                return fitResults.FittedTTests.ContainsKey(parameterName)
                           ? $"p {DisplayPValue(fitResults.FittedTTests[parameterName], 0.01, missingValueType)}"
                           : $"p = {StringFormatter.ToReportString(missingValueType)}";
            };

            switch (modelType)
            {
                case Model.ModelType.SFO:
                    var kName = $"k_{compartment}";
                    // SFO gives a single line, such as "k: <value>, p < 0.01".
                    rateParameters.Append($"k: {FormatNumberAsString(GetParameterValue(kName, kName, fitResults), MissingValueType.NotDetermined)}, ");
                    rateParameters.Append(getPValue(kName, kName));
                    break;

                case Model.ModelType.DFOP:
                    var k1Name = $"k1_{compartment}";
                    var k2Name = $"k2_{compartment}";

                    rateParameters.Append($"k1: {FormatNumberAsString(GetParameterValue(k1Name, k1Name, fitResults), MissingValueType.NotDetermined)}, ");
                    // AppendLine puts k2 on a new line, so two-rate models produce two lines of
                    // text.
                    rateParameters.AppendLine(getPValue(k1Name, k1Name));

                    rateParameters.Append($"k2: {FormatNumberAsString(GetParameterValue(k2Name, k2Name, fitResults), MissingValueType.NotDetermined)}, ");
                    rateParameters.Append(getPValue(k2Name, k2Name));
                    break;

                case Model.ModelType.HS:
                    // HS looks up fitted means under the bare names "k1" and "k2", but initial
                    // values under names suffixed with the compartment.
                    rateParameters.Append($"k1: {FormatNumberAsString(GetParameterValue("k1", "k1_" + compartment, fitResults), MissingValueType.NotDetermined)}, ");
                    rateParameters.AppendLine(getPValue("k1", "k1_" + compartment));

                    rateParameters.Append($"k2: {FormatNumberAsString(GetParameterValue("k2", "k2_" + compartment, fitResults), MissingValueType.NotDetermined)}, ");
                    rateParameters.Append(getPValue("k2", "k2_" + compartment));
                    break;

                case Model.ModelType.FOMC:
                    rateParameters.Append($"α: {FormatNumberAsString(GetParameterValue("alpha", "alpha_" + compartment, fitResults), MissingValueType.NotDetermined)}, ");
                    // α and β get a confidence-interval note tested against 0 instead of a
                    // p-value.
                    rateParameters.AppendLine(DisplayConfidenceInterval("alpha", "alpha_" + compartment, 0d, fitResults));

                    rateParameters.Append($"β: {FormatNumberAsString(GetParameterValue("beta", "beta_" + compartment, fitResults), MissingValueType.NotDetermined)}, ");
                    rateParameters.Append(DisplayConfidenceInterval("beta", "beta_" + compartment, 0d, fitResults));
                    break;

                case Model.ModelType.IORE:
                    rateParameters.Append($"N: {FormatNumberAsString(GetParameterValue("N", "N_" + compartment, fitResults), MissingValueType.NotDetermined)}, ");
                    // N is tested against 1, the order at which IORE reduces to first-order decay.
                    rateParameters.AppendLine(DisplayConfidenceInterval("N", "N_" + compartment, 1d, fitResults));

                    // kName was declared in the SFO section; that declaration is in scope for the
                    // whole switch block, so this line assigns it rather than declaring it again.
                    kName = $"k_{compartment}";
                    rateParameters.Append($"k: {FormatNumberAsString(GetParameterValue(kName, kName, fitResults), MissingValueType.NotDetermined)}, ");
                    rateParameters.Append(getPValue(kName, kName));
                    break;

                // Any model type besides the five handled here throws.
                default:
                    throw new ArgumentException("Argument modelType not a valid instance of ModelType");
            }

            return rateParameters.ToString();
        }

        private static double GetRepresentativeDt50(FitResults fitResults, ModelType modelType, string compartment)
        {
            switch (modelType)
            {
                case Model.ModelType.SFO:
                    return fitResults.DataResults[compartment].Dt50;

                case Model.ModelType.DFOP:
                    // The smaller rate gives the longer half-life: k1 = 0.5 and k2 = 0.01 give ln
                    // 2 / 0.01 ≈ 69.3. If either rate is NaN, Math.Min returns NaN, which is
                    // reported as NotDetermined. A minimum of 0 gives infinity, which is reported
                    // as ">10,000".
                    return Math.Log(2d, Math.E) / Math.Min(GetParameterValue("k1_" + compartment, "k1_" + compartment, fitResults), GetParameterValue("k2_" + compartment, "k2_" + compartment, fitResults));

                case Model.ModelType.HS:
                    return Math.Log(2d, Math.E) / Math.Min(GetParameterValue("k1", "k1_" + compartment, fitResults), GetParameterValue("k2", "k2_" + compartment, fitResults));

                case Model.ModelType.FOMC:
                    // FOMC and IORE use half-lives already computed in FitResults.
                    return fitResults.FomcRepresentativeHalfLife;

                case Model.ModelType.IORE:
                    return fitResults.IoreRepresentativeHalfLife;

                default:
                    throw new ArgumentException("Argument modelType not a valid instance of ModelType");
            }
        }

        private static (string FlowFractionName1, string FlowFractionName2, string FlowFractionName3) GetFlowFractions(
            FitResults fitResults,
            Compartment initialModelState,
            string compartment,
            IList<string> implicitFlowFractionNames)
        {
            // Each Initials key that names a flow fraction into this compartment is mapped to its
            // Match and to its value under the fitted-mean-then-fixed rule.
            var keyToFlowFractionValue = fitResults.Initials.Keys
                .Select(x => Regex.Match(x, GetFlowFractionRegexString(compartment)))
                .Where(x => x.Success)
                .ToDictionary(x => x, x => GetParameterValue(x.Value, x.Value, fitResults));

            var fractions = initialModelState.ImplicitFlowFractionsMap;

            // Keys are copied with ToList before the loop writes values back into the same
            // dictionary. Every implicit name is recorded in the caller's list, even when its
            // value is not recomputed.
            foreach (var match in keyToFlowFractionValue.Keys.Where(match => fitResults.Initials[match.Value].IsImplicit).ToList())
            {
                var implicitFractionName = match.Value;
                implicitFlowFractionNames.Add(implicitFractionName);
                if (!ParameterWasFixed(fitResults, implicitFractionName) && !fitResults.FittedMeans.ContainsKey(implicitFractionName) && fractions.ContainsKey(implicitFractionName))
                {
                    // Siblings without a fitted mean must be fixed in Initials, or Single throws.
                    // Example: siblings 0.3 and 0.2 give an implicit fraction of 0.5.
                    double sum = fractions[implicitFractionName].Sum(x => fitResults.FittedMeans.ContainsKey(x) ? fitResults.FittedMeans[x] : fitResults.Initials.Single(y => y.Key == x && y.Value.IsFixed).Value.InitialValue);
                    double complement = 1d - sum;
                    keyToFlowFractionValue[match] = complement;
                }
            }

            // Ordered by source name with ParentThenAlphabeticallyComparer. Only the first three
            // are returned; any further fractions are dropped.
            var orderedFlowFractions = keyToFlowFractionValue.OrderBy(x => x.Key.Groups[1].Value, new ParentThenAlphabeticallyComparer()).Select(x => $"{FormatFlowFraction(x.Key)}: {FormatNumberAsString(x.Value, MissingValueType.NotDetermined)}").ToList();
            return (
                orderedFlowFractions.Count > 0 ? orderedFlowFractions[0] : StringFormatter.ToReportString(MissingValueType.NotApplicable),
                orderedFlowFractions.Count > 1 ? orderedFlowFractions[1] : StringFormatter.ToReportString(MissingValueType.NotApplicable),
                orderedFlowFractions.Count > 2 ? orderedFlowFractions[2] : StringFormatter.ToReportString(MissingValueType.NotApplicable));
        }

        private static string FormatFlowFraction(Match match)
        {
            // this should turn f_Soil_to_Thifensulfuron_methyl into Soil to Thifensulfuron_methyl
            return $"{match.Groups[1].Value} to {match.Groups[2].Value}";
        }
    }
}
