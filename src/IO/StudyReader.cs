/*
 * Lines arrive through ReadLine, and each "Key=Value" line is buffered in entries until the next
 * "[Section]" header or Complete builds the section from them. Compartment sections after a
 * Topology or Fit header collect into the current tree through topology, root, metabolites and
 * links. Metabolite links and a pending Fit sequence are resolved only when a non-Compartment
 * header or Complete ends that tree. Results sections then attach to the latest sequence, and
 * CompartmentResults sections attach to the latest Results. The caller must feed every line in
 * order and then call Complete exactly once; any failure surfaces as InvalidDataException.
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
    /// Reads the text <see cref="StudyWriter"/> wrote into an empty data model, one line at a
    /// time. The first line must give the version, and a file from a newer version is refused.
    /// Each section is built when the next one starts; a key a section leaves out keeps its
    /// default. The compartments after a Topology or Fit section form its tree, whose metabolite
    /// links are made once the tree is complete.
    /// </summary>
    public class StudyReader : IReader
    {
        /// <summary>
        /// Target of everything read; DataGroup and Results sections index into its Data list, so
        /// data sets must come before them in the file.
        /// </summary>
        private readonly DataModel model;
        /// <summary>
        /// The current section's pairs in file order; repeated keys such as Observation or
        /// Parameter are all kept, and the list is cleared after each section is built.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Topologies in file order, so a DataGroup's "Topology" number is a position in this list.
        /// </summary>
        private readonly List<Topology> topologies = new List<Topology>();
        /// <summary>
        /// Non-top-level compartments of the current tree by name; a later compartment with the
        /// same name replaces the earlier one as a link target.
        /// </summary>
        private readonly Dictionary<string, Compartment> metabolites = new Dictionary<string, Compartment>();
        /// <summary>
        /// Pairs each owning compartment with a metabolite name and flow-fraction text; links wait
        /// until EndTree because the metabolite may appear later in the file.
        /// </summary>
        private readonly List<Tuple<Compartment, string, string>> links = new List<Tuple<Compartment, string, string>>();
        /// <summary>
        /// Counts every line, blank ones included, with the version line as 1, so error messages
        /// can name a line of the file.
        /// </summary>
        private int lineNumber;
        /// <summary>
        /// Null until the first header, and a key line arriving while it is null is rejected.
        /// </summary>
        private string section;
        /// <summary>
        /// Set by a Topology section and cleared by EndTree; while set, top-level compartments are
        /// looked up in it rather than created.
        /// </summary>
        private Topology topology;
        /// <summary>
        /// The top-level compartment created for a Fit section's tree; it becomes the sequence's
        /// tree.
        /// </summary>
        private Compartment root;
        /// <summary>
        /// A copy of the Fit section's entries, held until its tree is complete.
        /// </summary>
        private List<KeyValuePair<string, string>> fitEntries;
        /// <summary>
        /// The most recently created sequence; each Results section reads its DataIndex and appends
        /// a step to it.
        /// </summary>
        private CompletedFitSequence fit;
        /// <summary>
        /// The most recent Results section; CompartmentResults sections are stored in its
        /// DataResults.
        /// </summary>
        private FitResults results;

        public StudyReader(DataModel model)
        {
            this.model = model;
        }

        /// <summary>
        /// Reads the UTF-8 study file at path into the model.
        /// </summary>
        public static void ReadFile(string path, DataModel model)
        {
            var reader = new StudyReader(model);
            foreach (var line in File.ReadLines(path, Encoding.UTF8))
            {
                reader.ReadLine(line);
            }

            // Builds the final section and tree, which no later header would otherwise trigger.
            reader.Complete();
        }

        public void ReadLine(string line)
        {
            lineNumber++;
            if (lineNumber == 1)
            {
                // An ordinal check with no trimming, so even a leading space makes the file
                // unreadable.
                if (!line.StartsWith("Version=", StringComparison.Ordinal))
                {
                    throw new InvalidDataException("This file is not a study file.");
                }

                // A file from a newer version throws InvalidOperationException; older ones are read.
                try
                {
                    VersionInfo.Verify(line.Substring("Version=".Length), true, true);
                }
                catch (Exception e) when (!(e is InvalidOperationException))
                {
                    // Any other exception from the check is taken to mean the first line holds no
                    // usable version, while InvalidOperationException propagates unwrapped.
                    throw new InvalidDataException("This file is not a study file.", e);
                }

                // The version line adds no entry and leaves section null.
                return;
            }

            try
            {
                // The header must be the whole line: "[Fit]" sets section to "Fit", while " [Fit]"
                // is treated as a key line.
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    // Builds the section that is ending before section changes, since EndSection
                    // switches on the old name.
                    EndSection();
                    section = line.Substring(1, line.Length - 2);
                    // Compartment headers continue the current tree; any other header ends it, so
                    // a Fit's sequence exists once the following "[Results]" header is read.
                    if (section != "Compartment")
                    {
                        EndTree();
                    }
                }
                else if (line.Length > 0)
                {
                    // Splits at the first '=', so "Name=a=b" gives key "Name" and value "a=b"; -1
                    // (no '=') and 0 (empty key) are rejected.
                    var split = line.IndexOf('=');
                    if (split < 1 || section == null)
                    {
                        throw new FormatException("Expected a \"Key=Value\" line in a section.");
                    }

                    entries.Add(new KeyValuePair<string, string>(line.Substring(0, split), Unescape(line.Substring(split + 1))));
                }
            }
            catch (Exception e) when (!(e is InvalidDataException))
            {
                // Section errors only appear when the next header or Complete runs EndSection, so
                // the reported line is that header rather than the bad entry.
                throw Error(e);
            }
        }

        /// <summary>
        /// Errors here report the number of the last line read.
        /// </summary>
        public void Complete()
        {
            try
            {
                EndSection();
                EndTree();
            }
            catch (Exception e) when (!(e is InvalidDataException))
            {
                throw Error(e);
            }
        }

        private InvalidDataException Error(Exception e)
        {
            return new InvalidDataException($"The study file cannot be read (line {lineNumber}): {e.Message}", e);
        }

        /// <summary>
        /// Switches on the section just finished and builds it from entries; an unknown name throws
        /// even if the section had no entries.
        /// </summary>
        private void EndSection()
        {
            switch (section)
            {
                case null:
                    break;
                case "StudyOptions":
                    var options = model.StudyOptions;
                    Set("Name", x => options.Name = x);
                    Set("Description", x => options.Description = x);
                    // Round-trip parsing keeps the DateTimeKind that was written.
                    Set("Date", x => options.Date = DateTime.Parse(x, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
                    Set("MeasurementUnits", x => options.MeasurementUnits = x);
                    Set("TimeUnits", x => options.TimeUnits = x);
                    Set("SecurityClassifier", x => options.SecurityClassifier = x);
                    Set("Comments", x => options.Comments = x);
                    Set("AdvancedReports", x => options.AdvancedReports = bool.Parse(x));
                    Set("IndividualCharts", x => options.IndividualCharts = Parse<IndividualChartOptions>(x));
                    break;
                case "FitOptions":
                    ReadFitOptions(model.FitOptions);
                    break;
                // A repeated key overwrites the earlier value.
                case "ComponentNames":
                    foreach (var name in entries)
                    {
                        model.ComponentNameMap[name.Key] = name.Value;
                    }

                    break;
                case "DataSet":
                    var dataSet = new DataSet(model);
                    Set("Name", x => dataSet.Name = x);
                    // Each value is "time;name=value;...", for example "1.5;Parent=80;M1=NA" gives
                    // time 1.5, Parent 80 and M1 NaN.
                    foreach (var fields in All("Observation").Select(x => x.Split(';')))
                    {
                        var observation = new Observation(IoUtils.ReadNumber(fields[0]), Enumerable.Empty<string>());
                        foreach (var value in fields.Skip(1).Select(x => x.Split('=')))
                        {
                            observation.SetValue(value[0], IoUtils.ReadNumber(value[1]));
                        }

                        dataSet.Data.Add(observation);
                    }

                    // Appended in file order, which is the numbering that DataGroup "DataSet"
                    // entries and a Fit's DataIndex refer to.
                    model.Data.Add(dataSet);
                    break;
                case "Topology":
                    // Top-level compartments read after this header are looked up among this
                    // topology's ParentCompartments by model type.
                    topology = new Topology();
                    if (topologies.Count == 0)
                    {
                        model.DefaultTopology = topology;
                    }

                    topologies.Add(topology);
                    break;
                case "Compartment":
                    ReadCompartment();
                    break;
                case "DataGroup":
                    // ColorScheme, Topology and each DataSet entry are zero-based positions; a
                    // missing key gives Integer(null) and an error.
                    var dataGroup = new DataGroup(Get("Name"), DataGroupColorSchemes.ColorSchemes.ElementAt(Integer(Get("ColorScheme"))));
                    model.DataGroups.Add(dataGroup);
                    model.DataGroupToTopologyDictionary[dataGroup] = topologies[Integer(Get("Topology"))];
                    foreach (var index in All("DataSet"))
                    {
                        // A data set listed by two groups ends up assigned to the later one.
                        model.DataGroupAssignments[model.Data[Integer(index)]] = dataGroup;
                    }

                    break;
                // The entries are copied because entries is cleared when this method ends.
                case "Fit":
                    // Built once its tree is read, since the sequence takes the tree when created.
                    fitEntries = entries.ToList();
                    break;
                case "Results":
                    // The "[Results]" header has already run EndTree, so fit holds the sequence of
                    // the Fit section before it.
                    ReadResults();
                    break;
                case "CompartmentResults":
                    var compartmentResults = new CompartmentResults(Get("Name"), Get("ExportName"));
                    Set("Completed", x => compartmentResults.Completed = bool.Parse(x));
                    Set("Dt50", x => compartmentResults.Dt50 = IoUtils.ReadNumber(x));
                    Set("Dt90", x => compartmentResults.Dt90 = IoUtils.ReadNumber(x));
                    Set("Dt50K1", x => compartmentResults.Dt50K1 = IoUtils.ReadNumber(x));
                    Set("Dt50K2", x => compartmentResults.Dt50K2 = IoUtils.ReadNumber(x));
                    Set("Times", x => compartmentResults.Times.AddRange(Numbers(x)));
                    Set("Observed", x => compartmentResults.Observed.AddRange(Numbers(x)));
                    Set("Fitted", x => compartmentResults.Fitted.AddRange(Numbers(x)));
                    Set("Residuals", x => compartmentResults.Residuals.AddRange(Numbers(x)));
                    Set("Modelled", x => compartmentResults.Modelled.AddRange(Numbers(x)));
                    Set("Chi2", x => compartmentResults.Chi2 = ReadChi2(x));
                    Set("ObservedPredictedR2", x => compartmentResults.ObservedPredictedR2 = IoUtils.ReadNumber(x));
                    Set("ModelEfficiency", x => compartmentResults.ModelEfficiency = IoUtils.ReadNumber(x));
                    // A second result with the same Name replaces the first.
                    results.DataResults[compartmentResults.Name] = compartmentResults;
                    break;
                default:
                    throw new FormatException($"Unknown section [{section}].");
            }

            entries.Clear();
        }

        /// <summary>
        /// A top-level compartment of a topology is its parent for that model type; any other
        /// compartment is new.
        /// </summary>
        private void ReadCompartment()
        {
            // Name, Model and TopLevel are required, since Enum.Parse and bool.Parse throw on
            // null.
            var name = Get("Name");
            var type = Parse<ModelType>(Get("Model"));
            var topLevel = bool.Parse(Get("TopLevel"));
            Compartment compartment;
            // Inside a topology, a top-level compartment reuses the existing parent of its model
            // type and ignores Name; outside one, it becomes the root of a Fit tree, and a later
            // top-level compartment replaces it.
            if (topLevel && topology != null)
            {
                // First throws when the topology has no parent of that model type.
                compartment = topology.ParentCompartments.First(x => x.Model.Type == type);
            }
            else
            {
                compartment = new Compartment(name, new CompModel(type, topLevel));
                if (topLevel)
                {
                    root = compartment;
                }
                else
                {
                    metabolites[name] = compartment;
                }
            }

            Set("ExportedName", x => compartment.ExportedName = x);
            Set("HasSink", x => compartment.HasSink = bool.Parse(x));
            // The text "k;0.1;0;;False;False" gives parameter k with value 0.1, lower limit 0, no
            // upper limit, not fixed and not implicit.
            foreach (var parameter in All("Parameter"))
            {
                var split = parameter.IndexOf(';');
                compartment.Model.Parameters[parameter.Substring(0, split)] = ReadParameter(parameter.Substring(split + 1));
            }

            // Each entry is "metabolite name;flow fraction", stored until EndTree links it.
            foreach (var link in All("Metabolite"))
            {
                var split = link.IndexOf(';');
                links.Add(Tuple.Create(compartment, link.Substring(0, split), link.Substring(split + 1)));
            }
        }

        /// <summary>
        /// Links the compartments of the tree just read and, after a Fit section, creates the
        /// sequence with that tree.
        /// </summary>
        private void EndTree()
        {
            // A link naming no metabolite of this tree throws KeyNotFoundException.
            foreach (var link in links)
            {
                var metabolite = metabolites[link.Item2];
                link.Item1.AddMetabolite(metabolite);
                link.Item1.FlowFractions[metabolite] = ReadParameter(link.Item3);
            }

            if (fitEntries != null)
            {
                // entries is empty here because EndSection runs and clears it before every EndTree
                // call, so after this it holds only the Fit section.
                entries.AddRange(fitEntries);
                var options = new FitOptions();
                ReadFitOptions(options);
                // Each fit reads its own FitOptions from its section, starting from defaults, not
                // from the model's options.
                fit = new CompletedFitSequence(Get("DisplayName"), model, Integer(Get("DataIndex")), root, options, Get("RVersion"), Get("GeneratorCakeVersion"));
                model.CompletedFits.Add(fit);
                entries.Clear();
                fitEntries = null;
            }

            // Resets the tree, so top-level compartments after a later Fit header are created anew
            // instead of matched against a topology.
            links.Clear();
            metabolites.Clear();
            topology = null;
            root = null;
        }

        private void ReadResults()
        {
            // A semicolon-separated list; when the key is missing or empty, the list is empty.
            var names = Get("DfopPrimaryMetaboliteNames");
            // The data set stays null when DataIndex lies past the data sets read.
            results = new FitResults(Parse<ModelType>(Get("RootModelType")), Get("Name"),
                fit.DataIndex < model.Data.Count ? model.Data[fit.DataIndex] : null, bool.Parse(Get("IsEpaFit")),
                string.IsNullOrEmpty(names) ? new string[0] : names.Split(';'));
            Set("Chi2", x => results.Chi2 = ReadChi2(x));
            Set("ObservedPredictedR2", x => results.ObservedPredictedR2 = IoUtils.ReadNumber(x));
            Set("ModelEfficiency", x => results.ModelEfficiency = IoUtils.ReadNumber(x));
            Set("SumOfSquaredResiduals", x => results.SumOfSquaredResiduals = IoUtils.ReadNumber(x));
            Set("ResidualStandardError", x => results.ResidualStandardError = IoUtils.ReadNumber(x));
            Set("DegreesOfFreedom", x => results.DegreesOfFreedom = IoUtils.ReadNumber(x));
            Set("IoreRepresentativeHalfLife", x => results.IoreRepresentativeHalfLife = IoUtils.ReadNumber(x));
            Set("FomcRepresentativeHalfLife", x => results.FomcRepresentativeHalfLife = IoUtils.ReadNumber(x));
            Set("MCMCSeed", x => results.MCMCSeed = Integer(x));
            Set("ErrorMessage", x => results.ErrorMessage = x);
            Set("FlowFractionsNormalized", x => results.FlowFractionsNormalized = bool.Parse(x));
            Set("UsedExtraSolver", x => results.UsedExtraSolver = bool.Parse(x));
            Set("UsedFomcModelForIoreFit", x => results.UsedFomcModelForIoreFit = bool.Parse(x));
            Set("UsedFomcFittedMeansForIoreInitials", x => results.UsedFomcFittedMeansForIoreInitials = bool.Parse(x));
            Set("UsedExtraSolverWhenFittingPrecursorModel", x => results.UsedExtraSolverWhenFittingPrecursorModel = bool.Parse(x));
            Set("InapplicableCompartmentsWarningAlreadyShown", x => results.InapplicableCompartmentsWarningAlreadyShown = bool.Parse(x));
            Set("DfopParametersHaveBeenTransformed", x => results.DfopParametersHaveBeenTransformed = bool.Parse(x));
            Set("ModelTimes", x => results.ModelTimes.AddRange(Numbers(x)));
            ReadValues("FittedMeans", results.FittedMeans);
            ReadValues("FittedErrors", results.FittedErrors);
            ReadValues("FittedTTests", results.FittedTTests);
            ReadValues("FittedLower90CI", results.FittedLower90CI);
            ReadValues("FittedUpper90CI", results.FittedUpper90CI);
            ReadValues("FittedLower95CI", results.FittedLower95CI);
            ReadValues("FittedUpper95CI", results.FittedUpper95CI);
            ReadValues("Penalties", results.Penalties);
            // Each entry is "row;column;value", and the inner dictionary is created the first time
            // a row name appears.
            foreach (var fields in All("ParamCorrelations").Select(x => x.Split(';')))
            {
                if (!results.ParamCorrelations.ContainsKey(fields[0]))
                {
                    results.ParamCorrelations[fields[0]] = new Dictionary<string, double>();
                }

                results.ParamCorrelations[fields[0]][fields[1]] = IoUtils.ReadNumber(fields[2]);
            }

            foreach (var initial in All("Initials"))
            {
                var split = initial.IndexOf(';');
                results.Initials[initial.Substring(0, split)] = ReadParameter(initial.Substring(split + 1));
            }

            // Each entry is "series name;point", and points are appended to their series in file
            // order.
            foreach (var point in All("ExtraDataResults"))
            {
                var split = point.IndexOf(';');
                var name = point.Substring(0, split);
                if (!results.ExtraDataResults.ContainsKey(name))
                {
                    results.ExtraDataResults[name] = new List<PointD>();
                }

                results.ExtraDataResults[name].Add((PointD)new PointD(0, 0).Read(point.Substring(split + 1)));
            }

            // Each Results section adds one step to the latest sequence, in file order.
            fit.Steps.Add(results);
        }

        /// <summary>
        /// Used for the model's options and for each fit's own; a key that is absent keeps its
        /// current value.
        /// </summary>
        private void ReadFitOptions(FitOptions options)
        {
            Set("OptimiserType", x => options.OptimiserType = Parse<OptimiserType>(x));
            Set("ConvergenceTolerance", x => options.ConvergenceTolerance = IoUtils.ReadNumber(x));
            Set("FitStepIterations", x => options.FitStepIterations = Integer(x));
            Set("IrlsMaxIterations", x => options.IrlsMaxIterations = Integer(x));
            Set("IrlsTolerance", x => options.IrlsTolerance = IoUtils.ReadNumber(x));
            Set("McmcIterations", x => options.McmcIterations = Integer(x));
            Set("McmcRandomSeed", x => options.McmcRandomSeed = Integer(x));
            Set("UseExtraSolver", x => options.UseExtraSolver = Parse<ExtraSolverOptions>(x));
            Set("UseAutomaticHockeyStickBreakPoint", x => options.UseAutomaticHockeyStickBreakPoint = bool.Parse(x));
            Set("UseAutomaticIoreParameters", x => options.UseAutomaticIoreParameters = bool.Parse(x));
        }

        /// <summary>
        /// Each entry is "name;number", and a repeated name keeps the last number.
        /// </summary>
        private void ReadValues(string key, Dictionary<string, double> values)
        {
            foreach (var value in All(key))
            {
                var split = value.IndexOf(';');
                values[value.Substring(0, split)] = IoUtils.ReadNumber(value.Substring(split + 1));
            }
        }

        /// <summary>
        /// Reads "value;lower;upper;fixed;implicit", an empty limit meaning none.
        /// </summary>
        private static ModelParam ReadParameter(string text)
        {
            // Exactly the five fields are required; fewer throw IndexOutOfRangeException, and the
            // booleans accept any casing of True or False.
            var fields = text.Split(';');
            return new ModelParam(IoUtils.ReadNumber(fields[0]),
                fields[1].Length == 0 ? (double?)null : IoUtils.ReadNumber(fields[1]),
                fields[2].Length == 0 ? (double?)null : IoUtils.ReadNumber(fields[2]),
                bool.Parse(fields[3]))
            {
                IsImplicit = bool.Parse(fields[4])
            };
        }

        /// <summary>
        /// Reads "error;parameters;degrees of freedom"; with fewer than three numbers the indexing
        /// throws.
        /// </summary>
        private static Chi2 ReadChi2(string text)
        {
            var values = Numbers(text);
            return new Chi2 { Error = values[0], Parameters = values[1], DegreesOfFreedom = values[2] };
        }

        private static List<double> Numbers(string text)
        {
            // Blank fields are dropped, so a missing value must be written as "NA" to keep the
            // later numbers in place.
            return text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(IoUtils.ReadNumber).ToList();
        }

        private static int Integer(string text)
        {
            return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        private static T Parse<T>(string text)
        {
            // Case-sensitive, and a numeric string is accepted as the underlying value.
            return (T)Enum.Parse(typeof(T), text);
        }

        /// <summary>
        /// The section's last value for the key, or null when it has none.
        /// </summary>
        private string Get(string key)
        {
            // A repeated single-value key takes its last value.
            return All(key).LastOrDefault();
        }

        private IEnumerable<string> All(string key)
        {
            // Lazy, so it reads entries as they stand when enumerated.
            return entries.Where(x => x.Key == key).Select(x => x.Value);
        }

        private void Set(string key, Action<string> set)
        {
            // An absent key leaves the target untouched, keeping its default.
            var value = Get(key);
            if (value != null)
            {
                set(value);
            }
        }

        /// <summary>
        /// "\n" and "\r" become line breaks and any other escaped character stands for itself:
        /// "a\\b" gives "a\b", and a lone trailing backslash is kept.
        /// </summary>
        private static string Unescape(string text)
        {
            var result = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    i++;
                    result.Append(text[i] == 'n' ? '\n' : text[i] == 'r' ? '\r' : text[i]);
                }
                else
                {
                    result.Append(text[i]);
                }
            }

            return result.ToString();
        }
    }
}
