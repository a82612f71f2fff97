/*
 * Builds the detailed statistical summary of one compartment of a fit step as text. The
 * constructor runs the base summary, prefixes the compartment name to the model type text, formats
 * the initial value with the range observed at time 0, and formats up to three parameters chosen
 * by model type, each with its standard error and then a p-value or confidence interval. It then
 * lays these out with the base values in ExportColumn. Missing numbers read as not applicable when
 * the parameter was fixed and as not determined otherwise.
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
    public class FitSequenceCompartmentDetailedStatisticalSummaryData : FitSequenceCompartmentSummaryData
    {
        public FitSequenceCompartmentDetailedStatisticalSummaryData(FitResults fitResults, Compartment initialModelState, ModelType modelType, string compartment, string fitName) : base(fitName, initialModelState, fitResults, modelType, compartment)
        {
            // Reads ModelType as it stands after the base constructor and prefixes the
            // compartment, e.g. "A1: " followed by that text.
            ModelType = $"{compartment}: {ModelType}";
            InitialValueData = GetParentInitialValueData(fitResults, compartment);
            RateParametersData = GetRateParametersData(fitResults, modelType, compartment);

            // Only compartments other than "Parent" get the three flow-fraction entries, placed
            // before FocusDecisionStepModelling: 18 entries against 15 for "Parent".
            ExportColumn = compartment != "Parent"
                               ? new List<string>
                                   {
                                       FitName,
                                       ModelType,
                                       CakeOutputLocation,
                                       VisualFit,
                                       VisualResiduals,
                                       ChiSq,
                                       InitialValueData,
                                       RateParametersData.Item1,
                                       RateParametersData.Item2,
                                       RateParametersData.Item3,
                                       Dt50,
                                       Dt90,
                                       FocusDecisionStepTrigger,
                                       RepresentativeDt50,
                                       FlowFractions.Item1,
                                       FlowFractions.Item2,
                                       FlowFractions.Item3,
                                       FocusDecisionStepModelling
                                   }
                               : new List<string>
                                   {
                                       FitName,
                                       ModelType,
                                       CakeOutputLocation,
                                       VisualFit,
                                       VisualResiduals,
                                       ChiSq,
                                       InitialValueData,
                                       RateParametersData.Item1,
                                       RateParametersData.Item2,
                                       RateParametersData.Item3,
                                       Dt50,
                                       Dt90,
                                       FocusDecisionStepTrigger,
                                       RepresentativeDt50,
                                       FocusDecisionStepModelling
                                   };
        }

        public IEnumerable<string> ExportColumn { get; }
        public string InitialValueData { get; }

        /// <summary>
        /// Slots a model type does not use hold empty strings, e.g. the third slot for SFO.
        /// </summary>
        public (string RateParameter1, string RateParameter2, string RateParameter3) RateParametersData { get; private set; }

        /// <summary>
        /// These five entries are always empty strings; they only hold their places in
        /// ExportColumn.
        /// </summary>
        public string CakeOutputLocation => string.Empty;
        public string VisualFit => string.Empty;
        public string VisualResiduals => string.Empty;
        public string FocusDecisionStepTrigger => string.Empty;
        public string FocusDecisionStepModelling => string.Empty;

        /// <summary>
        /// Returns three lines: "ini: " with the fitted initial value, the min–max range of the
        /// time-0 observations in brackets, and "σ: " with its standard error.
        /// </summary>
        private static string GetParentInitialValueData(FitResults fitResults, string compartment)
        {
            var initialStringValue =
                FormatNumberAsString(GetParameterValue($"{compartment}_0", $"{compartment}_0", fitResults), MissingValueType.NotDetermined);

            // Pairs each observed value with the time at the same index, so Times and Observed
            // must line up. Only an exact time of 0 counts. A compartment without results, or with
            // no observation at time 0, gives "(No Range)", e.g. observations 98.1 and 101.4 at
            // time 0 and 80 at time 3 give the range of 98.1 to 101.4.
            var range = fitResults.DataResults.ContainsKey(compartment)
                            ? fitResults.DataResults[compartment].Observed
                                .Where((obs, i) => fitResults.DataResults[compartment].Times.ElementAt(i) == 0d)
                                .ToList()
                            : new List<double>();

            var obsInitialsRangesforTime0 = range.Any()
                                                ? $"({StringFormatter.Num(range.Min(), 10, 4, CultureInfo.CurrentCulture, MissingValueType.NotDetermined, 3)} - {StringFormatter.Num(range.Max(), 10, 4, CultureInfo.CurrentCulture, MissingValueType.NotDetermined, 3)})"
                                                : "(No Range)";

            // The standard error reads as not applicable when the initial value was fixed, and as
            // not determined when it is missing for any other reason.
            var sigmaValue = FormatNumberAsString(
                fitResults.FittedErrors.ContainsKey($"{compartment}_0") ? fitResults.FittedErrors[$"{compartment}_0"] : double.NaN,
                ParameterWasFixed(fitResults, $"{compartment}_0") ? MissingValueType.NotApplicable : MissingValueType.NotDetermined);

            return $"ini: {initialStringValue}{Environment.NewLine}{obsInitialsRangesforTime0}{Environment.NewLine}σ: {sigmaValue}";
        }

        /// <summary>
        /// SFO and DFOP use compartment-suffixed names such as "k1_A1". HS and FOMC use unsuffixed
        /// names, and IORE always uses "k_Parent" and "N". Any other model type throws
        /// ArgumentException.
        /// </summary>
        private static (string RateParameter1, string RateParameter2, string RateParameter3) GetRateParametersData(FitResults fitResults, ModelType modelType, string compartment)
        {
            switch (modelType)
            {
                // Qualified with the namespace because inside this class the bare name ModelType
                // means the member, not the enum.
                case Model.ModelType.SFO:
                    var k = GetSingleRateParameterData(fitResults, $"k_{compartment}", "k");
                    return (k, string.Empty, string.Empty);

                case Model.ModelType.DFOP:
                    var k1 = GetSingleRateParameterData(fitResults, $"k1_{compartment}", "k1");
                    var k2 = GetSingleRateParameterData(fitResults, $"k2_{compartment}", "k2");
                    var g = GetSingleRateParameterData(fitResults, $"g_{compartment}", "g");
                    return (k1, k2, g);

                case Model.ModelType.HS:
                    var k1_hs = GetSingleRateParameterData(fitResults, "k1", "k1");
                    var k2_hs = GetSingleRateParameterData(fitResults, "k2", "k2");
                    var tb = GetSingleRateParameterData(fitResults, "tb", "tb");
                    return (k1_hs, k2_hs, tb);

                case Model.ModelType.FOMC:
                    var alpha = GetSingleRateParameterData(fitResults, "alpha", "α");
                    var beta = GetSingleRateParameterData(fitResults, "beta", "β");
                    return (alpha, beta, string.Empty);

                case Model.ModelType.IORE:
                    var kp = GetSingleRateParameterData(fitResults, "k_Parent", "kP");
                    var n = GetSingleRateParameterData(fitResults, "N", "N");
                    return (kp, n, string.Empty);

                default:
                    throw new ArgumentException("Argument modelType not a valid instance of ModelType");
            }
        }

        /// <summary>
        /// Gives "short: value", "σ: error" and, for some parameters, a third line.
        /// </summary>
        private static string GetSingleRateParameterData(FitResults fitResults, string parameterName, string parameterShortName)
        {
            // Any name starting with "k" counts as a rate, e.g. "k_A1" and HS's "k1", and so gets
            // a p-value line.
            var isRateType = parameterName.StartsWith("k", StringComparison.InvariantCulture);
            var isConfidenceIntervalType = new List<string> { "alpha", "beta", "N" }.Contains(parameterName);

            // These names are looked up in the initials with "_Parent" appended, e.g. "alpha"
            // becomes "alpha_Parent", while the fitted value, error and p-value use the plain
            // name.
            var hasParentSuffix = new List<string> { "alpha", "beta", "k1", "k2", "tb", "N" }.Contains(parameterName);
            var initialsName = hasParentSuffix ? parameterName + "_Parent" : parameterName;

            var compartmentInitValue = GetParameterValue(parameterName, initialsName, fitResults);
            var compartmentSigmaValue = fitResults.FittedErrors.ContainsKey(parameterName) ? fitResults.FittedErrors[parameterName] : double.NaN;
            // A fixed flag under either name makes every missing number of this parameter read as
            // not applicable.
            var missingValueType = ParameterWasFixed(fitResults, parameterName) || ParameterWasFixed(fitResults, initialsName)
                                       ? MissingValueType.NotApplicable
                                       : MissingValueType.NotDetermined;

            var initValuestring = FormatNumberAsString(compartmentInitValue, missingValueType);
            var sigmaString = FormatNumberAsString(compartmentSigmaValue, missingValueType);
            string extendedString;

            if (isRateType)
            {
                var tvalue = fitResults.FittedTTests.ContainsKey(parameterName) ? fitResults.FittedTTests[parameterName] : double.NaN;
                extendedString = Environment.NewLine + "p " + DisplayPValue(tvalue, 0.01, missingValueType);
            }
            else if (isConfidenceIntervalType)
            {
                // Passes 1 for the IORE exponent N and 0 for alpha and beta.
                var singularValue = parameterName == "N" ? 1d : 0d;
                extendedString = Environment.NewLine + DisplayConfidenceInterval(parameterName, initialsName, singularValue, fitResults);
            }
            else
            {
                // Names that are neither rates nor in the confidence list, e.g. "g_A1" or "tb",
                // end after the σ line.
                extendedString = string.Empty;
            }

            return $"{parameterShortName}: {initValuestring}{Environment.NewLine}σ: {sigmaString}{extendedString}";
        }
    }
}
