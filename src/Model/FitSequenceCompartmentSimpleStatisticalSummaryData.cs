/*
 * Builds one text row of fit statistics for a single compartment of a fit. The base constructor
 * computes the shared values first; this constructor then fills the initial value, fitted
 * parameters, p-values and both 95% confidence bounds as multi-line strings and collects them into
 * ExportRow. GetFittedValues reads estimates through the base GetParameterValue, while
 * GetParameterValuesFromDictionary reads one FitResults dictionary and picks a missing-value kind
 * for each parameter. Both methods read the base FlowFractions tuple and end with the same three
 * flow-fraction lines, which keeps each parameter on the same line position in every cell.
 */
namespace Com.Norritor.Cake.CakeApp.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Com.Norritor.Cake.CakeApp.Execution;
    using Com.Norritor.Cake.CakeApp.Utilities;

    /// <summary>
    /// The simple statistical summary data for a decay equation.
    /// </summary>
    public class FitSequenceCompartmentSimpleStatisticalSummaryData : FitSequenceCompartmentSummaryData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FitSequenceCompartmentSimpleStatisticalSummaryData"/> class.
        /// </summary>
        /// <param name="fitResults">The fit results.</param>
        /// <param name="initialModelState">Initial state of the model.</param>
        /// <param name="modelType">Type of the model.</param>
        /// <param name="compartment">The compartment.</param>
        /// <param name="fitName">Name of the fit.</param>
        public FitSequenceCompartmentSimpleStatisticalSummaryData(FitResults fitResults, Compartment initialModelState, ModelType modelType, string compartment, string fitName)
            : base(fitName, initialModelState, fitResults, modelType, compartment)
        {
            // The base constructor has already set ModelType, so this only prefixes the
            // compartment; a base value "SFO" for compartment "Parent" becomes "Parent: SFO".
            this.ModelType = compartment + ": " + this.ModelType;
            // The initial amount is stored under "<compartment>_0" and is passed the same name
            // twice; a missing value is marked NotDetermined here with no fixed-parameter check.
            this.InitialValue = FormatNumberAsString(GetParameterValue(compartment + "_0", compartment + "_0", fitResults), MissingValueType.NotDetermined);
            this.FittedValues = this.GetFittedValues(fitResults, modelType, compartment);
            // Passing true marks the p-value pass: missing non-rate parameters (g, tb, alpha,
            // beta, N and flow fractions) become NotRelevantForFormation instead of NotDetermined,
            // while rate constants never get that kind.
            this.PValues = this.GetParameterValuesFromDictionary(fitResults.FittedTTests, fitResults, modelType, compartment, true);
            // Confidence bounds pass false, so every missing parameter that was not fixed is
            // reported as NotDetermined.
            this.LowerCI = this.GetParameterValuesFromDictionary(fitResults.FittedLower95CI, fitResults, modelType, compartment, false);
            this.UpperCI = this.GetParameterValuesFromDictionary(fitResults.FittedUpper95CI, fitResults, modelType, compartment, false);
            // Ten cells in a fixed column order; ChiSq, Dt50 and Dt90 come from the base class.
            this.ExportRow = new List<string>() { this.FitName, this.ModelType, this.InitialValue, this.FittedValues, this.ChiSq, this.PValues, this.LowerCI, this.UpperCI, this.Dt50, this.Dt90 };
        }

        /// <summary>
        /// Set only in the constructor, in the column order fixed there.
        /// </summary>
        public List<string> ExportRow { get; }

        public string InitialValue { get; }

        /// <summary>
        /// Multi-line: one "name: value" line per model parameter, followed by three flow-fraction
        /// lines.
        /// </summary>
        public string FittedValues { get; }

        /// <summary>
        /// Values only, without names, in the same line order as FittedValues.
        /// </summary>
        public string PValues { get; }

        public string LowerCI { get; }

        public string UpperCI { get; }

        /// <summary>
        /// Parameter keys differ by model: SFO, DFOP and the IORE rate pass
        /// "&lt;name&gt;_&lt;compartment&gt;" as both names to GetParameterValue, while HS, FOMC
        /// and the IORE exponent N pass a bare name first and the suffixed name second.
        /// </summary>
        private string GetFittedValues(FitResults fitResults, ModelType modelType, string compartment)
        {
            string rateString;

            switch (modelType)
            {
                case Com.Norritor.Cake.CakeApp.Model.ModelType.SFO:
                    var kFormatted = FormatNumberAsString(GetParameterValue("k_" + compartment, "k_" + compartment, fitResults));
                    rateString = "k: " + kFormatted;
                    break;
                case Com.Norritor.Cake.CakeApp.Model.ModelType.DFOP:
                    var k1Formatted = FormatNumberAsString(GetParameterValue("k1_" + compartment, "k1_" + compartment, fitResults));
                    var k2Formatted = FormatNumberAsString(GetParameterValue("k2_" + compartment, "k2_" + compartment, fitResults));
                    var gFormatted = FormatNumberAsString(GetParameterValue("g_" + compartment, "g_" + compartment, fitResults));
                    rateString = "k1: " + k1Formatted + Environment.NewLine + "k2: " + k2Formatted + Environment.NewLine + "g: " + gFormatted;
                    break;
                case Com.Norritor.Cake.CakeApp.Model.ModelType.HS:
                    var k1FormattedHS = FormatNumberAsString(GetParameterValue("k1", "k1_" + compartment, fitResults));
                    var k2FormattedHS = FormatNumberAsString(GetParameterValue("k2", "k2_" + compartment, fitResults));
                    var tbFormatted = FormatNumberAsString(GetParameterValue("tb", "tb_" + compartment, fitResults));
                    rateString = "k1: " + k1FormattedHS + Environment.NewLine + "k2: " + k2FormattedHS + Environment.NewLine + "tb: " + tbFormatted;
                    break;
                case Com.Norritor.Cake.CakeApp.Model.ModelType.FOMC:
                    var alphaFormatted = FormatNumberAsString(GetParameterValue("alpha", "alpha_" + compartment, fitResults));
                    var betaFormatted = FormatNumberAsString(GetParameterValue("beta", "beta_" + compartment, fitResults));
                    rateString = "α: " + alphaFormatted + Environment.NewLine + "β: " + betaFormatted;
                    break;
                case Com.Norritor.Cake.CakeApp.Model.ModelType.IORE:
                    var k_ioreFormatted = FormatNumberAsString(GetParameterValue("k_" + compartment, "k_" + compartment, fitResults));
                    var NFormatted = FormatNumberAsString(GetParameterValue("N", "N_" + compartment, fitResults));
                    rateString = "k: " + k_ioreFormatted + Environment.NewLine + "N: " + NFormatted;
                    break;
                default:
                    // Only the five listed model types are supported; any other value throws out
                    // of the constructor, so no summary is built.
                    throw new ArgumentException("Argument modelType not a valid instance of ModelType");
            }

            // A flow fraction of "N/A" becomes an empty line rather than being dropped, so an SFO
            // result with no flow fractions still has four lines: "k: …" and three empty ones.
            var f1 = this.FlowFractions.Item1 == "N/A" ? string.Empty : this.FlowFractions.Item1;
            var f2 = this.FlowFractions.Item2 == "N/A" ? string.Empty : this.FlowFractions.Item2;
            var f3 = this.FlowFractions.Item3 == "N/A" ? string.Empty : this.FlowFractions.Item3;
            rateString = rateString + Environment.NewLine + f1 + Environment.NewLine + f2 + Environment.NewLine + f3;

            return rateString;
        }

        /// <summary>
        /// Builds the value cell for one statistics dictionary (t-test p-values or a confidence
        /// bound), using the same line layout as GetFittedValues. The missing-value kind is chosen
        /// per parameter: FixedParameter if the fit held it fixed, otherwise
        /// NotRelevantForFormation for non-rate parameters when onlyKParametersRequired is true,
        /// otherwise NotDetermined.
        /// </summary>
        private string GetParameterValuesFromDictionary(Dictionary<string, double> dict, FitResults fitResults, ModelType modelType, string compartment, bool onlyKParametersRequired)
        {
            string rateString;
            switch (modelType)
            {
                case Com.Norritor.Cake.CakeApp.Model.ModelType.SFO:
                    // SFO has only the rate constant, so this gives a single value line before the
                    // flow-fraction lines.
                    rateString = GetValueFromDictionary(dict, "k_" + compartment, FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "k_" + compartment) ? MissingValueType.FixedParameter : MissingValueType.NotDetermined) ?? "";
                    break;
                case Com.Norritor.Cake.CakeApp.Model.ModelType.DFOP:
                    var k1 = GetValueFromDictionary(dict, "k1_" + compartment, FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "k1_" + compartment) ? MissingValueType.FixedParameter : MissingValueType.NotDetermined);
                    var k2 = GetValueFromDictionary(dict, "k2_" + compartment, FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "k2_" + compartment) ? MissingValueType.FixedParameter : MissingValueType.NotDetermined);
                    var g = GetValueFromDictionary(dict, "g_" + compartment, FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "g_" + compartment) ? MissingValueType.FixedParameter : (onlyKParametersRequired ? MissingValueType.NotRelevantForFormation : MissingValueType.NotDetermined));
                    rateString = k1 + Environment.NewLine + k2 + Environment.NewLine + g;
                    break;
                case Com.Norritor.Cake.CakeApp.Model.ModelType.HS:
                    // HS values are looked up under the bare keys "k1", "k2" and "tb", but a
                    // parameter counts as fixed if either its bare or its compartment-suffixed
                    // name was fixed.
                    var k1HS = GetValueFromDictionary(dict, "k1", FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "k1") || FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "k1_" + compartment) ? MissingValueType.FixedParameter : MissingValueType.NotDetermined);
                    var k2HS = GetValueFromDictionary(dict, "k2", FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "k2") || FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "k2_" + compartment) ? MissingValueType.FixedParameter : MissingValueType.NotDetermined);
                    var tb = GetValueFromDictionary(dict, "tb", FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "tb") || FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "tb_" + compartment) ? MissingValueType.FixedParameter : (onlyKParametersRequired ? MissingValueType.NotRelevantForFormation : MissingValueType.NotDetermined));
                    rateString = k1HS + Environment.NewLine + k2HS + Environment.NewLine + tb;
                    break;
                case Com.Norritor.Cake.CakeApp.Model.ModelType.FOMC:
                    // FOMC values are looked up under the bare keys "alpha" and "beta", while the
                    // fixed check uses only the suffixed names.
                    var alpha = GetValueFromDictionary(dict, "alpha", FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "alpha_" + compartment) ? MissingValueType.FixedParameter : (onlyKParametersRequired ? MissingValueType.NotRelevantForFormation : MissingValueType.NotDetermined));
                    var beta = GetValueFromDictionary(dict, "beta", FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "beta_" + compartment) ? MissingValueType.FixedParameter : (onlyKParametersRequired ? MissingValueType.NotRelevantForFormation : MissingValueType.NotDetermined));
                    rateString = alpha + Environment.NewLine + beta;
                    break;
                case Com.Norritor.Cake.CakeApp.Model.ModelType.IORE:
                    var k_iore = GetValueFromDictionary(dict, "k_" + compartment, FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "k_" + compartment) ? MissingValueType.FixedParameter : MissingValueType.NotDetermined);
                    var N = GetValueFromDictionary(dict, "N", FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "N") || FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, "N_" + compartment) ? MissingValueType.FixedParameter : (onlyKParametersRequired ? MissingValueType.NotRelevantForFormation : MissingValueType.NotDetermined));
                    rateString = k_iore + Environment.NewLine + N;
                    break;
                default:
                    throw new ArgumentException("Argument modelType not a valid instance of ModelType");
            }

            // Flow-fraction keys come from the initial parameter names. Each name matching the
            // compartment's pattern is kept and sorted by its first capture group with
            // ParentThenAlphabeticallyComparer. The matched text is then used as the dictionary
            // key, and names in ImplicitFlowFractions are always shown as fixed.
            var flowFractionValues = fitResults.Initials.Keys
                .Select(x => Regex.Match(x, GetFlowFractionRegexString(compartment)))
                .Where(x => x.Success)
                .OrderBy(
                x => x.Groups[1].Value,
                new ParentThenAlphabeticallyComparer())
                .Select(
                x => GetValueFromDictionary(dict, x.Value, ImplicitFlowFractions.Contains(x.Value) || FitSequenceCompartmentSummaryData.ParameterWasFixed(fitResults, x.Value) ? MissingValueType.FixedParameter : (onlyKParametersRequired ? MissingValueType.NotRelevantForFormation : MissingValueType.NotDetermined)))
                .ToList();

            // Item k of FlowFractions reads the k-th sorted match. Any item that is not "N/A"
            // needs at least that many matches, otherwise ElementAt throws
            // ArgumentOutOfRangeException.
            var f1 = this.FlowFractions.Item1 == "N/A" ? string.Empty : flowFractionValues.ElementAt(0);
            var f2 = this.FlowFractions.Item2 == "N/A" ? string.Empty : flowFractionValues.ElementAt(1);
            var f3 = this.FlowFractions.Item3 == "N/A" ? string.Empty : flowFractionValues.ElementAt(2);
            rateString = rateString + Environment.NewLine + f1 + Environment.NewLine + f2 + Environment.NewLine + f3;

            return rateString;
        }

        /// <summary>
        /// A key absent from the dictionary becomes NaN and is handed to FormatNumberAsString along
        /// with the caller's missing-value kind; a present key is formatted with that same kind.
        /// </summary>
        private static string GetValueFromDictionary(Dictionary<string, double> dict, string parameterName, MissingValueType missingValueType)
        {
            return FormatNumberAsString(dict.ContainsKey(parameterName) ? dict[parameterName] : double.NaN, missingValueType);
        }
    }
}
