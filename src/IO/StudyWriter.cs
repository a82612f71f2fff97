/*
 * Turns a DataModel into one block of text built in a fixed order: Version, StudyOptions,
 * FitOptions, ComponentNames, one DataSet per data set, the Topology sections, the DataGroup
 * sections and then every completed fit. All output goes through Section and the string Add
 * overload, which escapes values and drops nulls; the other Add overloads first turn a number,
 * flag, enum or list into a string. The StringBuilder is shared instance state that Write clears
 * first. Sections refer to each other by list position: a data group names its topology by its
 * place among the Topology sections and its data sets by their place in model.Data, so the order
 * of the loops matters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Com.Norritor.Cake.CakeApp.Execution;
using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.IO
{
    /// <summary>
    /// Writes a whole study as text that <see cref="StudyReader"/> reads back: a Version line,
    /// then sections that each start with a "[Name]" line and hold "Key=Value" lines. Numbers are
    /// invariant and exact, a list of them is separated by ';', and a line whose value is null is
    /// left out. In values a backslash, carriage return and line feed are written as \\, \r and \n.
    /// </summary>
    public class StudyWriter : IWriter
    {
        private readonly DataModel model;
        /// <summary>
        /// Every Section and Add call appends here, and Write returns the whole of it at the end.
        /// </summary>
        private readonly StringBuilder text = new StringBuilder();

        public StudyWriter(DataModel model)
        {
            this.model = model;
        }

        /// <summary>
        /// Writes the study to path as UTF-8.
        /// </summary>
        public static void WriteFile(string path, DataModel model)
        {
            // UTF8Encoding(false) writes the text without a byte order mark.
            File.WriteAllText(path, new StudyWriter(model).Write(), new UTF8Encoding(false));
        }

        public string Write()
        {
            // Without this, a second Write on the same instance would put a second copy after the
            // first.
            text.Clear();
            Add("Version", VersionInfo.CakeVersion);

            var options = model.StudyOptions;
            Section("StudyOptions");
            Add("Name", options.Name);
            Add("Description", options.Description);
            // The "o" round-trip format keeps the full date and time precision and the
            // DateTimeKind information.
            Add("Date", options.Date.ToString("o", CultureInfo.InvariantCulture));
            Add("MeasurementUnits", options.MeasurementUnits);
            Add("TimeUnits", options.TimeUnits);
            Add("SecurityClassifier", options.SecurityClassifier);
            Add("Comments", options.Comments);
            Add("AdvancedReports", options.AdvancedReports);
            Add("IndividualCharts", options.IndividualCharts);

            Section("FitOptions");
            AddFitOptions(model.FitOptions);

            Section("ComponentNames");
            foreach (var name in model.ComponentNameMap)
            {
                Add(name.Key, name.Value);
            }

            foreach (var dataSet in model.Data)
            {
                Section("DataSet");
                Add("Name", dataSet.Name);
                foreach (var observation in dataSet.Data)
                {
                    // Time comes first, then one "name=value" pair for each concentration, all
                    // joined by ';', e.g. "Observation=<time>;A=<a>;B=<b>".
                    Add("Observation", string.Join(";", new[] { IoUtils.Format(observation.Time) }
                        .Concat(observation.Concentrations.Select(x => x.Key + "=" + IoUtils.Format(x.Value)))));
                }
            }

            // The default topology is always the first; a group that shares it names it by index 0.
            var topologies = new List<Topology> { model.DefaultTopology };
            // Except keeps the default topology out of the added part, so it stays at index 0, and
            // it yields each topology once, in the order data groups first use it. For example, G1
            // on the default topology and G2 and G3 sharing T give the list [default, T], and both
            // G2 and G3 write Topology=1.
            topologies.AddRange(model.DataGroups.Select(model.GetTopology).Except(topologies).Distinct());
            foreach (var topology in topologies)
            {
                Section("Topology");
                // Every parent gets a section, and the first parent is the tree whose descendants
                // and links are written.
                WriteCompartments(topology.ParentCompartments, topology.ParentCompartments[0]);
            }

            foreach (var dataGroup in model.DataGroups)
            {
                Section("DataGroup");
                Add("Name", dataGroup.DisplayName);
                // This is the scheme's position in ColorSchemes; List.IndexOf gives -1 for a
                // scheme that is not in it.
                Add("ColorScheme", DataGroupColorSchemes.ColorSchemes.ToList().IndexOf(dataGroup.ColorScheme));
                // This index matches the order of the Topology sections written above.
                Add("Topology", topologies.IndexOf(model.GetTopology(dataGroup)));
                foreach (var dataSet in model.DataGroupAssignments.Where(x => x.Value == dataGroup))
                {
                    // The data set is written as its position in model.Data, which is the order of
                    // the DataSet sections.
                    Add("DataSet", model.Data.IndexOf(dataSet.Key));
                }
            }

            foreach (var sequence in model.CompletedFits)
            {
                WriteFit(sequence);
            }

            return text.ToString();
        }

        private void WriteFit(CompletedFitSequence sequence)
        {
            Section("Fit");
            Add("DisplayName", sequence.DisplayName);
            Add("DataIndex", sequence.DataIndex);
            Add("RVersion", sequence.RVersion);
            Add("GeneratorCakeVersion", sequence.GeneratorCakeVersion);
            AddFitOptions(sequence.Options);
            // A fit without an initial model state writes no Compartment sections; with one, that
            // state is both the only top-level compartment and the source of the links.
            if (sequence.InitialModelState != null)
            {
                WriteCompartments(new[] { sequence.InitialModelState }, sequence.InitialModelState);
            }

            foreach (var step in sequence.Steps)
            {
                Section("Results");
                Add("Name", step.Name);
                // A null model type gives a null string, so the line is left out.
                Add("RootModelType", step.RootModelType?.ToString());
                Add("IsEpaFit", step.IsEpaFit);
                // An empty name list joins to an empty string, not null, so the line is still
                // written with an empty value.
                Add("DfopPrimaryMetaboliteNames", string.Join(";", step.DfopPrimaryMetaboliteNames));
                Add("Chi2", step.Chi2);
                Add("ObservedPredictedR2", step.ObservedPredictedR2);
                Add("ModelEfficiency", step.ModelEfficiency);
                Add("SumOfSquaredResiduals", step.SumOfSquaredResiduals);
                Add("ResidualStandardError", step.ResidualStandardError);
                Add("DegreesOfFreedom", step.DegreesOfFreedom);
                Add("IoreRepresentativeHalfLife", step.IoreRepresentativeHalfLife);
                Add("FomcRepresentativeHalfLife", step.FomcRepresentativeHalfLife);
                Add("MCMCSeed", step.MCMCSeed);
                Add("ErrorMessage", step.ErrorMessage);
                Add("FlowFractionsNormalized", step.FlowFractionsNormalized);
                Add("UsedExtraSolver", step.UsedExtraSolver);
                Add("UsedFomcModelForIoreFit", step.UsedFomcModelForIoreFit);
                Add("UsedFomcFittedMeansForIoreInitials", step.UsedFomcFittedMeansForIoreInitials);
                Add("UsedExtraSolverWhenFittingPrecursorModel", step.UsedExtraSolverWhenFittingPrecursorModel);
                Add("InapplicableCompartmentsWarningAlreadyShown", step.InapplicableCompartmentsWarningAlreadyShown);
                Add("DfopParametersHaveBeenTransformed", step.DfopParametersHaveBeenTransformed);
                Add("ModelTimes", step.ModelTimes);
                AddValues("FittedMeans", step.FittedMeans);
                AddValues("FittedErrors", step.FittedErrors);
                AddValues("FittedTTests", step.FittedTTests);
                AddValues("FittedLower90CI", step.FittedLower90CI);
                AddValues("FittedUpper90CI", step.FittedUpper90CI);
                AddValues("FittedLower95CI", step.FittedLower95CI);
                AddValues("FittedUpper95CI", step.FittedUpper95CI);
                AddValues("Penalties", step.Penalties);
                // Each cell of the correlation matrix becomes one "row;column;value" line, so n
                // parameters give up to n×n lines.
                foreach (var row in step.ParamCorrelations)
                {
                    foreach (var value in row.Value)
                    {
                        Add("ParamCorrelations", row.Key + ";" + value.Key + ";" + IoUtils.Format(value.Value));
                    }
                }

                foreach (var initial in step.Initials)
                {
                    // Initials use the same "value;lower;upper;fixed;implicit" form as the
                    // compartment parameters.
                    Add("Initials", initial.Key + ";" + Save(initial.Value));
                }

                foreach (var curve in step.ExtraDataResults)
                {
                    foreach (var point in curve.Value)
                    {
                        // Each point becomes its own line, with the curve name before the point's
                        // saved text.
                        Add("ExtraDataResults", curve.Key + ";" + point.Save());
                    }
                }

                foreach (var results in step.DataResults.Values)
                {
                    // These sections come after every Key line of the step, so each belongs to the
                    // Results section written before it.
                    Section("CompartmentResults");
                    Add("Name", results.Name);
                    Add("ExportName", results.ExportName);
                    Add("Completed", results.Completed);
                    Add("Dt50", results.Dt50);
                    Add("Dt90", results.Dt90);
                    Add("Dt50K1", results.Dt50K1);
                    Add("Dt50K2", results.Dt50K2);
                    Add("Times", results.Times);
                    Add("Observed", results.Observed);
                    Add("Fitted", results.Fitted);
                    Add("Residuals", results.Residuals);
                    Add("Modelled", results.Modelled);
                    Add("Chi2", results.Chi2);
                    Add("ObservedPredictedR2", results.ObservedPredictedR2);
                    Add("ModelEfficiency", results.ModelEfficiency);
                }
            }
        }

        /// <summary>
        /// One section for each compartment; the metabolite links of the shared tree are written
        /// with the compartments of linksFrom's tree only, after every top-level compartment.
        /// </summary>
        private void WriteCompartments(IEnumerable<Compartment> topLevel, Compartment linksFrom)
        {
            // The first element of the flattened tree is skipped, and the top-level compartments
            // are written in its place.
            var tree = linksFrom.FlattenedTree;
            foreach (var compartment in topLevel.Concat(tree.Skip(1)))
            {
                Section("Compartment");
                Add("Name", compartment.Name);
                Add("ExportedName", compartment.ExportedName);
                Add("Model", compartment.Model.Type);
                Add("TopLevel", compartment.Model.TopLevel);
                Add("HasSink", compartment.HasSink);
                foreach (var parameter in compartment.Model.Parameters)
                {
                    Add("Parameter", parameter.Key + ";" + Save(parameter.Value));
                }

                // Among the top-level compartments only linksFrom writes Metabolite lines, so a
                // shared tree's links are written once. For example, parents P1 and P2 with
                // linksFrom P1 and a child M: P1 and M carry Metabolite lines, and P2 does not.
                if (compartment == linksFrom || !topLevel.Contains(compartment))
                {
                    foreach (var metabolite in compartment.Metabolites)
                    {
                        // The flow fraction is keyed by the metabolite object and written in the
                        // parameter format.
                        Add("Metabolite", metabolite.Name + ";" + Save(compartment.FlowFractions[metabolite]));
                    }
                }
            }
        }

        private void AddFitOptions(FitOptions options)
        {
            Add("OptimiserType", options.OptimiserType);
            Add("ConvergenceTolerance", options.ConvergenceTolerance);
            Add("FitStepIterations", options.FitStepIterations);
            Add("IrlsMaxIterations", options.IrlsMaxIterations);
            Add("IrlsTolerance", options.IrlsTolerance);
            Add("McmcIterations", options.McmcIterations);
            // A null seed turns into a null string, so the line is left out, and a seed that is
            // set is written in invariant format.
            Add("McmcRandomSeed", options.McmcRandomSeed?.ToString(CultureInfo.InvariantCulture));
            Add("UseExtraSolver", options.UseExtraSolver);
            Add("UseAutomaticHockeyStickBreakPoint", options.UseAutomaticHockeyStickBreakPoint);
            Add("UseAutomaticIoreParameters", options.UseAutomaticIoreParameters);
        }

        /// <summary>
        /// "value;lower;upper;fixed;implicit", an empty limit meaning none.
        /// </summary>
        private static string Save(ModelParam parameter)
        {
            // Parts are joined in a fixed order, and a missing limit leaves an empty field. For
            // example, initial 0.1, lower 0, no upper, not fixed and not implicit give
            // "<0.1>;<0>;;False;False".
            return string.Join(";", IoUtils.Format(parameter.InitialValue),
                parameter.LowerLimit.HasValue ? IoUtils.Format(parameter.LowerLimit.Value) : string.Empty,
                parameter.UpperLimit.HasValue ? IoUtils.Format(parameter.UpperLimit.Value) : string.Empty,
                parameter.IsFixed, parameter.IsImplicit);
        }

        private void AddValues(string key, Dictionary<string, double> values)
        {
            foreach (var value in values)
            {
                Add(key, value.Key + ";" + IoUtils.Format(value.Value));
            }
        }

        private void Add(string key, Chi2 chi2)
        {
            // The three Chi2 values are written in this order as one ';' list: error, parameters,
            // degrees of freedom.
            Add(key, new List<double> { chi2.Error, chi2.Parameters, chi2.DegreesOfFreedom });
        }

        private void Add(string key, IEnumerable<double> values)
        {
            // Each value is formatted by IoUtils.Format, so the list is invariant, and an empty
            // list gives an empty value.
            Add(key, string.Join(";", values.Select(IoUtils.Format)));
        }

        private void Add(string key, double value)
        {
            Add(key, IoUtils.Format(value));
        }

        private void Add(string key, int value)
        {
            Add(key, value.ToString(CultureInfo.InvariantCulture));
        }

        private void Add(string key, bool? value)
        {
            // A null flag leaves the line out, and a set flag is written as "True" or "False".
            Add(key, value?.ToString());
        }

        private void Add(string key, Enum value)
        {
            // The enum member name is written, not its number.
            Add(key, value.ToString());
        }

        private void Section(string name)
        {
            text.Append('[').Append(name).AppendLine("]");
        }

        private void Add(string key, string value)
        {
            if (value != null)
            {
                // Backslashes are doubled before CR and LF are turned into \r and \n; in the other
                // order, the backslashes just added would be doubled too. For example, a\b, a line
                // feed and then c become a\\b\nc.
                text.Append(key).Append('=')
                    .AppendLine(value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n"));
            }
        }
    }
}
