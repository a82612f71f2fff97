/*
 * Configures a copy of a compartment tree for one fitting step, sends the resulting R script to an
 * R controller, and turns the controller's text output into a FitResults object. The constructor
 * applies the per-compartment instructions to the tree: FIXED, FIT_TO_SINK and implicit flow
 * fractions, and compartments with no instruction are pruned. Fit then applies initial values,
 * normalizes flow fractions, registers the parse tables and sends the script. Because Fit creates
 * TextResults and Results, it must run before any ParseText call. After that, each output line
 * reaches ParseText, which reports progress, feeds every parse table and scans for single-line
 * markers. Completion is signalled once per fit through NotifyFitComplete, either from the
 * complete marker or from ProcessClosed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.Execution
{
    /// <summary>
    /// Fit assigns this object as the controller's OutputParser, so each line of R output arrives
    /// through ParseText.
    /// </summary>
    public class FitStep : IROutputParser
    {
        /// <summary>
        /// Returned by Name() when Final is set on a step that is not an EPA step.
        /// </summary>
        public const string FinalStepName = "Final";
        /// <summary>
        /// Written into the fifth parameter column in place of values that begin with '&lt;', so
        /// that the column still parses to a number.
        /// </summary>
        public const double TTestEpsilon = 2.0e-16;

        /// <summary>
        /// The progress value is the last numeric token of a status line, and the identifier is
        /// "MCMC", "OLS" or "IRLS", as chosen in ParseStatus.
        /// </summary>
        public delegate void FitProgressEvent(FitStep source, double progress, string identifier);

        /// <summary>
        /// Raised through NotifyFitComplete with this as the sender and null arguments; the
        /// Completed flag lets it fire at most once until the next start marker.
        /// </summary>
        public event EventHandler FitComplete;
        /// <summary>
        /// Raised from Controller_ProcessExited with both sender and arguments null.
        /// </summary>
        public event EventHandler ErrorOccurred;
        public event FitProgressEvent Progress;

        /// <summary>
        /// Keyed by compartment name; a metabolite with no entry here is removed from the tree when
        /// the state is applied.
        /// </summary>
        public IDictionary<string, FitState> Instructions { get; }

        /// <summary>
        /// Reads the model type of the configured compartment held by this step, not of the
        /// compartment passed to the constructor.
        /// </summary>
        public ModelType RootModelType
        {
            get
            {
                if (root == null)
                {
                    throw new InvalidOperationException("Root compartment not set.");
                }

                return root.Model.Type;
            }
        }

        /// <summary>
        /// Affects only the result of Name(), and through it the name given to each new FitResults.
        /// </summary>
        public bool Final { get; set; }
        /// <summary>
        /// Null until Fit runs; each Fit replaces it, but first reads its MCMC seed so the seed can
        /// carry over.
        /// </summary>
        public FitResults Results { get; private set; }
        /// <summary>
        /// Every raw output line of the current fit, in arrival order; Fit replaces the list on
        /// each call.
        /// </summary>
        public List<string> TextResults { get; private set; }

        /// <summary>
        /// Starts false and is reset by the start marker; NotifyFitComplete sets it after raising
        /// FitComplete.
        /// </summary>
        private bool Completed { get; set; }
        /// <summary>
        /// Makes Name() return the root model type, and is passed on to FitResults.
        /// </summary>
        private bool IsEpaFitStep { get; }

        /// <summary>
        /// Applies the instructions to a new Compartment built from the given root; that object is
        /// the one later configured by Fit and turned into the script.
        /// </summary>
        public FitStep(Compartment root, IDictionary<string, FitState> instructions, bool isEpaFitStep = false)
        {
            Instructions = instructions;
            Results = null;
            IsEpaFitStep = isEpaFitStep;
            this.root = new Compartment(root);
            ApplyState(this.root);
        }

        /// <summary>
        /// Performs the same instruction processing on a new compartment built from the argument
        /// and returns it, leaving this step's own root untouched.
        /// </summary>
        public Compartment Apply(Compartment rootCompartment)
        {
            Compartment result = new Compartment(rootCompartment);
            ApplyState(result);
            return result;
        }

        /// <summary>
        /// Recursively apply the state to the compartment and its metabolites
        /// </summary>
        /// <param name="compartment">Specified compartment</param>
        private void ApplyState(Compartment compartment)
        {
            // The recursion happens in ProcessStateInstructions, which calls back here for each
            // metabolite that keeps an instruction.
            ProcessStateInstructions(compartment);
        }

        /// <summary>
        /// A compartment with no instruction is left unchanged, metabolites included. FIT has no
        /// case in the switch, so fit compartments only go through the metabolite section.
        /// </summary>
        private void ProcessStateInstructions(Compartment compartment)
        {
            if (!Instructions.ContainsKey(compartment.Name))
            {
                return;
            }

            FitState thisState = Instructions[compartment.Name];

            #region Process Specification

            switch (thisState)
            {
                case FitState.FIXED:

                    // Set model parameters to fixed.
                    foreach (string parameter in compartment.Model.Parameters.Keys)
                    {
                        // Every model parameter of a FIXED compartment is fixed; M0 is not touched
                        // here.
                        compartment.Model.Parameters[parameter].IsFixed = true;
                    }

                    // Do the flow fractions need to be fixed? e.g. if all this compartment's metabolites are fixed
                    if (compartment.HasMetabolites)
                    {
                        // Metabolites without an instruction do not count against this flag
                        // because they are removed below. Example: A is FIXED and B has no entry,
                        // so the fractions are fixed.
                        bool allMetabolitesFixed = true;
                        foreach (Compartment metabolite in compartment.Metabolites)
                        {
                            if (Instructions.ContainsKey(metabolite.Name))
                            {
                                if (Instructions[metabolite.Name] != FitState.FIXED)
                                {
                                    allMetabolitesFixed = false;
                                }
                            }
                        }

                        if (allMetabolitesFixed)
                        {
                            // Fixes every flow fraction of the compartment, including fractions to
                            // metabolites that are about to be pruned.
                            foreach (ModelParam flowFraction in compartment.FlowFractions.Values)
                            {
                                flowFraction.IsFixed = true;
                            }
                        }
                    }
                    break;

                // Clearing the list leaves the metabolite section below with nothing to recurse
                // into or prune for this compartment.
                case FitState.FIT_TO_SINK:

                    // Just remove all the metabolites
                    compartment.Metabolites.Clear();

                    if (!compartment.HasSink)
                    {
                        // There is no existing sink so create a pseudo sink
                        compartment.HasPseudoSink = true;
                    }

                    break;
            }

            #endregion Process Specification

            #region Process Metabolites

            if (compartment.HasMetabolites)
            {
                // Removals are collected first and applied after the loop, so the collection is
                // not changed while it is being enumerated.
                List<Compartment> toBeDeleted = new List<Compartment>();
                foreach (Compartment metabolite in compartment.Metabolites)
                {
                    if (Instructions.ContainsKey(metabolite.Name))
                    {
                        // The recursion applies the metabolite's own state and then prunes that
                        // metabolite's own uninstructed children.
                        ApplyState(metabolite);
                    }
                    else
                    {
                        toBeDeleted.Add(metabolite);
                    }
                }

                if (toBeDeleted.Count > 0)
                {
                    foreach (Compartment deleted in toBeDeleted)
                    {
                        compartment.Metabolites.Remove(deleted);
                    }

                    // Any pruning sets a pseudo sink when no real sink exists, and this also makes
                    // the implicit-fraction block below get skipped.
                    if (!compartment.HasSink)
                    {
                        compartment.HasPseudoSink = true;
                    }
                }

                // With neither sink, the fraction of the last metabolite is derived. Example:
                // three metabolites with initials 0.2 and 0.3 for the first two give the last one
                // 1 - 0.5 = 0.5. The index needs a non-empty list.
                if (!compartment.HasSink && !compartment.HasPseudoSink)
                {
                    Compartment lastMetabolite = compartment.Metabolites[compartment.Metabolites.Count - 1];

                    // This is evaluated lazily and summed on the next statement, so it reads the
                    // initial values current at that moment.
                    IEnumerable<ModelParam> priorFlowRateFractions = compartment.Metabolites.Take(compartment.Metabolites.Count - 1).Select(x => compartment.FlowFractions[x]);

                    // For the last metabolite, the flow fraction becomes implied by the other flow fractions
                    compartment.FlowFractions[lastMetabolite].IsImplicit = true;
                    // Calculate the initial value for the flow fraction explicitly from the other flow fractions
                    compartment.FlowFractions[lastMetabolite].InitialValue = 1 - priorFlowRateFractions.Sum(x => x.InitialValue);
                    // Clearing both limits means ConstrainAndSetInitialValue will never clamp this
                    // derived value later.
                    compartment.FlowFractions[lastMetabolite].LowerLimit = null;
                    compartment.FlowFractions[lastMetabolite].UpperLimit = null;
                }
            }

            #endregion Process Metabolites
        }

        /// <summary>
        /// For a normal step, joins with '+' the names whose state is FIT or FIT_TO_SINK, in
        /// dictionary order. Example: {A: FIT, B: FIXED, C: FIT_TO_SINK} gives "A+C". The result is
        /// empty when nothing is fitted.
        /// </summary>
        public string Name()
        {
            if (IsEpaFitStep)
            {
                return root.Model.Type.ToString();
            }

            if (Final)
            {
                return FinalStepName;
            }

            string result = string.Empty;
            foreach (string state in Instructions.Keys)
            {
                if (Instructions[state] == FitState.FIT || Instructions[state] == FitState.FIT_TO_SINK)
                {
                    result += state + "+";
                }
            }

            // Only the trailing separator is removed, so "A+C+" becomes "A+C".
            return result.TrimEnd('+');
        }

        /// <summary>
        /// Clamps the value into whichever limits are set before storing it. Example: limits 0 and
        /// 1 turn 1.4 into 1.0 and -0.2 into 0. A NaN passes through unchanged because both
        /// comparisons are false.
        /// </summary>
        private static void ConstrainAndSetInitialValue(ModelParam parameter, double initialValue)
        {
            if (parameter.LowerLimit.HasValue)
            {
                if (initialValue < parameter.LowerLimit.Value)
                {
                    initialValue = parameter.LowerLimit.Value;
                }
            }

            if (parameter.UpperLimit.HasValue)
            {
                if (initialValue > parameter.UpperLimit.Value)
                {
                    initialValue = parameter.UpperLimit.Value;
                }
            }

            parameter.InitialValue = initialValue;
        }

        /// <summary>
        /// Looks up keys of the form "&lt;name&gt;_0" for M0, plain parameter names, and
        /// "f_&lt;parent&gt;_to_&lt;metabolite&gt;" for flow fractions, then recurses through the
        /// metabolites. A parameter whose key is absent keeps its current value.
        /// </summary>
        public static void ApplyInitials(Compartment root, Dictionary<string, double> initials)
        {
            if (root == null)
            {
                throw new ArgumentNullException(nameof(root));
            }

            if (initials == null)
            {
                throw new ArgumentNullException(nameof(initials));
            }

            // check for m0
            if (initials.ContainsKey(root.Name + "_0"))
            {
                ConstrainAndSetInitialValue(root.Model.M0, initials[root.Name + "_0"]);
            }

            // SFO and DFOP trees are handled entirely by the suffixed-key routine, including all
            // their descendants, whatever the descendants' model types are.
            if (root.Model.Type == ModelType.SFO || root.Model.Type == ModelType.DFOP)
            {
                ApplyInitialsSfoOrDfop(root, initials);
                return;
            }

            // keys are parameter names
            foreach (string parameterName in root.Model.Parameters.Keys)
            {
                // An IORE parameter named K is read from the ParentK key. Every other parameter
                // uses its own name, so the same unsuffixed key reaches every compartment in the
                // recursion that has that parameter.
                string initialsParameterName = root.Model.Type == ModelType.IORE && parameterName == FitResultsParameterNames.K ?
                    FitResultsParameterNames.ParentK : parameterName;

                // apply to model
                if (initials.ContainsKey(initialsParameterName))
                {
                    ConstrainAndSetInitialValue(root.Model.Parameters[parameterName], initials[initialsParameterName]);
                }
            }

            // process decay for metabolites if reqd
            if (root.HasMetabolites)
            {
                foreach (Compartment metabolite in root.Metabolites)
                {
                    // For each metabolite the steps run in order: the flow fraction from this
                    // compartment, then the metabolite's M0, then its own subtree.
                    SetInitialFlowFraction(root, metabolite, initials);

                    // now check for m0 for the metabolites
                    if (initials.ContainsKey(metabolite.Name + "_0"))
                    {
                        ConstrainAndSetInitialValue(metabolite.Model.M0, initials[metabolite.Name + "_0"]);
                    }

                    // If this metabolite is SFO or DFOP, the recursive call sends its whole
                    // subtree into ApplyInitialsSfoOrDfop.
                    ApplyInitials(metabolite, initials);
                }
            }
        }

        /// <summary>
        /// Reads compartment-suffixed keys. Example: an SFO compartment "P" reads "k_P", and a DFOP
        /// compartment reads "k1_P", "k2_P" and "g_P". Other model types match no case and get only
        /// their flow fractions and metabolite M0 values here.
        /// </summary>
        private static void ApplyInitialsSfoOrDfop(Compartment compartment, Dictionary<string, double> initialValues)
        {
            switch (compartment.Model.Type)
            {
                case ModelType.SFO:
                    string sfoRateConstantName = "k_" + compartment.Name;

                    if (initialValues.ContainsKey(sfoRateConstantName))
                    {
                        ConstrainAndSetInitialValue(
                            compartment.Model.Parameters[ModelParameterNames.k],
                            initialValues[sfoRateConstantName]);
                    }

                    break;
                case ModelType.DFOP:
                    string k1Name = "k1_" + compartment.Name;
                    string k2Name = "k2_" + compartment.Name;
                    string gName = "g_" + compartment.Name;

                    // set values
                    if (initialValues.ContainsKey(k1Name))
                    {
                        ConstrainAndSetInitialValue(
                            compartment.Model.Parameters[ModelParameterNames.k1],
                            initialValues[k1Name]);
                    }

                    if (initialValues.ContainsKey(k2Name))
                    {
                        ConstrainAndSetInitialValue(
                            compartment.Model.Parameters[ModelParameterNames.k2],
                            initialValues[k2Name]);
                    }

                    if (initialValues.ContainsKey(gName))
                    {
                        ConstrainAndSetInitialValue(
                            compartment.Model.Parameters[ModelParameterNames.g],
                            initialValues[gName]);
                    }

                    break;
            }

            if (compartment.HasMetabolites)
            {
                foreach (Compartment metabolite in compartment.Metabolites)
                {
                    // process flowfractions
                    SetInitialFlowFraction(compartment, metabolite, initialValues);

                    // now check for m0 for the metabolites
                    if (initialValues.ContainsKey(metabolite.Name + "_0"))
                    {
                        ConstrainAndSetInitialValue(metabolite.Model.M0, initialValues[metabolite.Name + "_0"]);
                    }

                    // Recursion keeps using the suffixed scheme, so a metabolite of another model
                    // type gets no parameter initials from this path.
                    ApplyInitialsSfoOrDfop(metabolite, initialValues);
                }
            }
        }

        /// <summary>
        /// An explicit "f_&lt;root&gt;_to_&lt;metabolite&gt;" key always wins. Otherwise a value is
        /// derived only under a pseudo sink, and only for the last flow fraction in name order.
        /// </summary>
        private static void SetInitialFlowFraction(Compartment root, Compartment metabolite, IReadOnlyDictionary<string, double> initials)
        {
            string key = "f_" + root.Name + "_to_" + metabolite.Name;
            if (initials.ContainsKey(key))
            {
                ConstrainAndSetInitialValue(root.FlowFractions[metabolite], initials[key]);
                return;
            }

            if (root.HasPseudoSink)
            {
                // The last target by ParentThenAlphabeticallyComparer order; this is null when
                // there are no flow fractions, and then no metabolite matches it.
                Compartment lastFlowFractionCompartment = root.FlowFractions.Keys
                    .OrderBy(x => x.Name, new ParentThenAlphabeticallyComparer()).LastOrDefault();
                // The regex captures the parent part of keys like "f_P_to_M1", which gives "P",
                // where the target has no underscore. Other keys capture an empty group. Because
                // the last metabolite returned early if it had a key, only the other metabolites'
                // explicit values are summed.
                IEnumerable<double> allPreviousFlowFractionInitials = initials
                    .Where(x => root.Name.Equals(Regex.Match(x.Key, "^f_(.*?)_to_[^_]+$").Groups[1].Value, StringComparison.InvariantCulture))
                    .Select(x => x.Value);
                // Adds the current initials of fixed fractions other than the last; the two sets
                // are concatenated, not merged.
                IEnumerable<double> allFixedNonLastFlowFractionInitials = root.FlowFractions
                    .Where(x => x.Key != lastFlowFractionCompartment && x.Value.IsFixed)
                    .Select(x => x.Value.InitialValue);

                IEnumerable<double> allFixedFlowFractionInitials =
                    allPreviousFlowFractionInitials.Concat(allFixedNonLastFlowFractionInitials);

                // if there are any flow fractions fixed
                // and this is the last one
                // and no sink
                if (allFixedFlowFractionInitials.Any() && metabolite == lastFlowFractionCompartment)
                {
                    // set the sink flow fraction
                    ModelParam finalFlowFractionParam = root.FlowFractions[metabolite];

                    IEnumerable<ModelParam> allOtherFixedFlowFractionParams = root.FlowFractions
                        .Where(x => x.Key != metabolite)
                        .Select(x => x.Value);

                    finalFlowFractionParam.IsFixed = allOtherFixedFlowFractionParams.All(x => x.IsFixed);
                    finalFlowFractionParam.LowerLimit = 0.0;
                    finalFlowFractionParam.UpperLimit = 1.0;
                    ConstrainAndSetInitialValue(finalFlowFractionParam, Math.Max(1 - (allFixedFlowFractionInitials.Sum()), 0.0));
                }
            }
        }

        /// <summary>
        /// Normalizes the flow fraction initials so that they do not sum to more than one.
        /// </summary>
        /// <param name="root">The root compartment</param>
        /// <param name="instructions">The fit instructions for this step</param>
        /// <param name="stepInitials">The initials for this step</param>
        /// <returns>Returns a boolean indicating whether the initials were normalized</returns>
        public static bool NormalizeFlowFractions(Compartment root, IDictionary<string, FitState> instructions,
            IDictionary<string, double> stepInitials)
        {
            bool wasNormalized = false;

            Func<KeyValuePair<Compartment, ModelParam>, bool> fixedFlowFractionsPredicate;
            // When exactly one instruction is not FIXED, every flow fraction into a compartment
            // other than that one counts as fixed. With empty instructions the count comparison is
            // 0 against -1, so the normal case is used.
            if (instructions.Count(x => x.Value == FitState.FIXED) == instructions.Count - 1)
            {
                // Single succeeds here because the count test above guarantees exactly one
                // non-FIXED entry.
                string unfixedCompartment = instructions.Single(x => x.Value != FitState.FIXED).Key;
                // take the whole thing as fixed including the unfixed one
                fixedFlowFractionsPredicate =
                    x => x.Value.IsFixed || x.Key.Name != unfixedCompartment; // Important != / exceptional case
            }
            else
            {
                fixedFlowFractionsPredicate = x => x.Value.IsFixed; // Important == / normal case
            }

            // Only compartments that have an instruction are checked, each against its own
            // outgoing fractions.
            foreach (Compartment compartment in root.FlattenedTree.Where(x => instructions.Keys.Contains(x.Name)))
            {
                Dictionary<Compartment, ModelParam> flowFractions = compartment.FlowFractions;
                // Fractions to uninstructed targets are ignored. Implicit fractions count only
                // when the step initials give them an explicit key. The query is lazy and is
                // re-run by each use below.
                var nonImplicitFlowFractions = flowFractions
                    .Where(x => instructions.Keys.Contains(x.Key.Name))
                    .Where(x => !x.Value.IsImplicit ||
                                stepInitials.Keys.Contains("f_" + compartment.Name + "_to_" + x.Key.Name));

                double fixedSum = nonImplicitFlowFractions.Where(fixedFlowFractionsPredicate).Sum(x => x.Value.InitialValue);
                var unfixedFlowFractions = nonImplicitFlowFractions.Where(x => !fixedFlowFractionsPredicate.Invoke(x));
                double unfixedSum = unfixedFlowFractions.Sum(x => x.Value.InitialValue);

                // Written as a negation so that a NaN sum also counts as exceeding one and is
                // normalized.
                if (!((fixedSum + unfixedSum) <= 1.0))
                {
                    //Normalize the unfixed only, one at a time
                    var unfixedFlowFractionsOrderedByLargest = unfixedFlowFractions.OrderByDescending(x => x.Value.LowerLimit);
                    // Ordered by LowerLimit descending, and a null limit sorts after any value.
                    // Each step rescales one fraction into the room left over and then moves it
                    // into the fixed total.
                    foreach (var flowFraction in unfixedFlowFractionsOrderedByLargest)
                    {
                        double min = flowFraction.Value.LowerLimit ?? 0.0;
                        // Example: fixed 0.4, unfixed 0.5 and 0.3. The first becomes 0.5 × 0.6 /
                        // 0.8 = 0.375, leaving unfixed 0.3 and fixed 0.775. The second becomes 0.3
                        // × 0.225 / 0.3 = 0.225, for a total of 1.0.
                        double initialValue = unfixedSum == 0 ? 0.0 : (flowFraction.Value.InitialValue * (1.0 - fixedSum) / unfixedSum);

                        unfixedSum -= flowFraction.Value.InitialValue;
                        // Raising a value to its lower limit uses up more room, and the next
                        // fractions are scaled against the updated fixedSum.
                        flowFraction.Value.InitialValue = Math.Max(initialValue, min);
                        fixedSum += flowFraction.Value.InitialValue;
                        wasNormalized = true;
                    }
                }
            }

            return wasNormalized;
        }

        /// <summary>
        /// Can the IORE rate constant be converted into FOMC parameters? If yes then lower-bound initials can be
        /// in effect in the IORE fit.
        /// </summary>
        private bool CanCreateFomcParametersFromIore()
        {
            // Only IORE roots qualify; a null result from the converter means no FOMC parameters
            // can be built from the current values.
            return RootModelType == ModelType.IORE &&
                   FomcIoreParametersConverter.CreateFomcModelParamsFromIore(root.Model.Parameters) != null;
        }

        /// <summary>
        /// Begin the fit
        /// </summary>
        /// <param name="initials">Initial parameter values</param>
        /// <param name="newData">Data to fit to</param>
        /// <param name="newController">R controller</param>
        /// <param name="newOptions">Options</param>
        /// <param name="compartmentNameMapping">Mapping between the R compartment name and the CAKE compartment name</param>
        /// <param name="fitStepOptions">Additional model options</param>
        public void Fit(Dictionary<string, double> initials, DataSet newData, IRController newController,
            FitOptions newOptions, Dictionary<string, string> compartmentNameMapping, FitStepOptions fitStepOptions)
        {
            // A seed already set in the options wins; otherwise the seed parsed from the previous
            // fit's output is written into the caller's options object.
            newOptions.McmcRandomSeed = newOptions.McmcRandomSeed ?? Results?.MCMCSeed;
            TextResults = new List<string>();
            // Name() is evaluated now, so changing Final after this call does not rename these
            // results.
            Results = new FitResults(RootModelType, Name(), newData, IsEpaFitStep, root.GetDfopMetaboliteNames());
            data = newData;
            // Detaches from the previous controller, so its exit no longer raises ErrorOccurred
            // for this step.
            if (controller != null)
            {
                controller.ProcessExited -= Controller_ProcessExited;
            }

            controller = newController;
            controller.OutputParser = this;
            controller.ProcessExited += Controller_ProcessExited;
            options = newOptions;
            // Initials must be applied before normalization reads them. Normalization also gets
            // the raw initials so that it can spot explicit keys for implicit fractions.
            ApplyInitials(root, initials);
            bool didNormaliseFlowFractions = NormalizeFlowFractions(root, Instructions, initials);
            Results.FlowFractionsNormalized = fitStepOptions.DidNormaliseFlowFractionsAlready || didNormaliseFlowFractions;

            // Captures the parameter state after initials and normalization, which is the state
            // the script is built from.
            root.SaveParameterStateTo(Results.Initials);

            lookupNames = compartmentNameMapping;

            // The tables are rebuilt on every Fit. Each one pairs a handler with the marker text
            // it is registered under, and only the model table has an end marker.
            parseTables.Clear();
            parseTables.Add(new ParseTable(ParseDecayTimes, OutputDisappearanceTimesStart, null, 3));
            parseTables.Add(new ParseTable(ParseHalfLife, OutputHalfLivesStart, null, 2));
            parseTables.Add(new ParseTable(ParseModelFit, ModelToR.PLOT_MODEL_START, ModelToR.PLOT_MODEL_END, 2));
            parseTables.Add(new ParseTable(ParseChi2, OutputChi2Start, null, 3));
            parseTables.Add(new ParseTable(ParseCorrelation, OutputParameterCorrelationStart, null, 3));
            parseTables.Add(new ParseTable(ParseFitToData, OutputFitDataStart, null, 6));
            parseTables.Add(new ParseTable(ParseParams, OutputParametersFitStart, null, 2));
            parseTables.Add(new ParseTable(ParseAdditionalStats, OutputAdditionalStatsStart, null, 3));
            parseTables.Add(new ParseTable(ParsePenalties, OutputPenaltiesStart, null, 2));

            // The FOMC path for IORE is used only when it is requested and the current IORE
            // parameters convert; the other options are copied as given.
            FitStepOptions modelFitStepOptions = new FitStepOptions(
                useExtraSolver: fitStepOptions.UseExtraSolver,
                useFomcModelForIoreFit: fitStepOptions.UseFomcModelForIoreFit && CanCreateFomcParametersFromIore(),
                didUseFomcFittedMeansForIoreInitials: fitStepOptions.DidUseFomcFittedMeansForIoreInitials,
                didUseExtraSolverWhenFittingPrecursorModel: fitStepOptions.DidUseExtraSolverWhenFittingPrecursorModel);

            Results.UsedExtraSolver = modelFitStepOptions.UseExtraSolver;
            Results.UsedFomcModelForIoreFit = modelFitStepOptions.UseFomcModelForIoreFit;
            Results.UsedFomcFittedMeansForIoreInitials = modelFitStepOptions.DidUseFomcFittedMeansForIoreInitials;
            Results.UsedExtraSolverWhenFittingPrecursorModel =
                modelFitStepOptions.DidUseExtraSolverWhenFittingPrecursorModel;

            ModelToR modelComponent = new ModelToR(root, data, options, modelFitStepOptions);

            // A fully fixed tree uses the DoFixed body, and any other tree uses DoAll. The wrapper
            // is given the start and complete markers that ParseText watches for, and the appended
            // "f()" calls it.
            string fitScript = ModelToR.MakeWrapper(
                IsFitFixed(root) ? modelComponent.DoFixed : modelComponent.DoAll,
                "f",
                FitStartMessage,
                FitCompleteMessage) + "\nf()";
            newController.SendToR(fitScript);
        }

        /// <summary>
        /// The Dictionary indexer throws KeyNotFoundException when an R compartment name has no
        /// mapping.
        /// </summary>
        private string LookupMappedName(string compartmentName)
        {
            return lookupNames[compartmentName];
        }

        /// <summary>
        /// Field 0 is the compartment, field 1 is DT50 and field 2 is DT90. "&gt;10,000" or "Inf"
        /// sets the value to double.MaxValue, and for DT50 it sets both values. An unparsable value
        /// becomes NaN.
        /// </summary>
        private void ParseDecayTimes(string[] fields, List<string> headers)
        {
            double dt50, dt90;

            if (fields[1].Contains(">10,000") || fields[1].Equals("Inf", StringComparison.InvariantCulture))
            {
                dt50 = double.MaxValue;
                dt90 = double.MaxValue;
            }
            else
            {
                dt50 = double.TryParse(fields[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedDt50) ? parsedDt50 : double.NaN;

                if (fields[2].Contains(">10,000") || fields[2].Equals("Inf", StringComparison.InvariantCulture))
                {
                    dt90 = double.MaxValue;
                }
                else
                {
                    dt90 = double.TryParse(fields[2], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedDt90) ? parsedDt90 : double.NaN;
                }
            }

            // A row is dropped only when both values fail. If only one fails, it is stored as NaN
            // next to the value that did parse.
            if (double.IsNaN(dt50) && double.IsNaN(dt90))
            {
                // all parse failed: can't set anything
                return;
            }

            if (!Results.DataResults.ContainsKey(fields[0]))
            {
                Results.DataResults.Add(fields[0], new CompartmentResults(fields[0], LookupMappedName(fields[0])));
            }

            Results.DataResults[fields[0]].Dt50 = dt50;
            Results.DataResults[fields[0]].Dt90 = dt90;
        }

        /// <summary>
        /// Only the exact text "Inf" maps to double.MaxValue here. The compartment entry is created
        /// before parsing, so it exists even when both values fail.
        /// </summary>
        private void ParseHalfLife(string[] fields, List<string> headers)
        {
            if (!Results.DataResults.ContainsKey(fields[0]))
            {
                Results.DataResults.Add(fields[0], new CompartmentResults(fields[0], LookupMappedName(fields[0])));
            }

            if (fields[1] == "Inf")
            {
                Results.DataResults[fields[0]].Dt50K1 = double.MaxValue;
            }
            else
            {
                Results.DataResults[fields[0]].Dt50K1 =
                    double.TryParse(fields[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double parseResult) ? parseResult : double.NaN;
            }

            if (fields[2] == "Inf")
            {
                Results.DataResults[fields[0]].Dt50K2 = double.MaxValue;
            }
            else
            {
                Results.DataResults[fields[0]].Dt50K2 =
                    double.TryParse(fields[2], NumberStyles.Any, CultureInfo.InvariantCulture, out double parseResult) ? parseResult : double.NaN;
            }
        }

        private void ParseAdditionalStats(string[] fields, List<string> headers)
        {
            // "-Inf" is rewritten as the invariant text for negative infinity, so the TryParse
            // calls below can read it.
            fields = fields.Select(x => x == "-Inf" ? double.NegativeInfinity.ToString(CultureInfo.InvariantCulture) : x).ToArray();

            // The "all" row holds overall statistics. Every other row belongs to a compartment and
            // creates its entry on demand.
            if (fields[0] == "all")
            {
                Results.ObservedPredictedR2 =
                    double.TryParse(fields[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedR2) ? parsedR2 : double.NaN;
                Results.ModelEfficiency =
                    double.TryParse(fields[2], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedEfficiency) ? parsedEfficiency : double.NaN;
            }
            else
            {
                if (!Results.DataResults.ContainsKey(fields[0]))
                {
                    Results.DataResults.Add(fields[0], new CompartmentResults(fields[0], LookupMappedName(fields[0])));
                }

                Results.DataResults[fields[0]].ObservedPredictedR2 =
                    double.TryParse(fields[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedR2) ? parsedR2 : double.NaN;
                Results.DataResults[fields[0]].ModelEfficiency =
                    double.TryParse(fields[2], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedEfficiency) ? parsedEfficiency : double.NaN;
            }
        }

        private void Controller_ProcessExited(object sender, EventArgs e)
        {
            ErrorOccurred?.Invoke(null, null);
        }

        /// <summary>
        /// Recursively validate whether the fit is completed fixed point. Can the fit result be displayed?
        /// </summary>
        /// <param name="root">Compartment</param>
        /// <returns>true if completed fixed point, otherwise false</returns>
        public static bool IsFitFixed(Compartment root)
        {
            if (!root.Model.M0.IsFixed)
            {
                return false;
            }

            foreach (var param in root.Model.Parameters.Values)
            {
                if (!param.IsFixed)
                {
                    return false;
                }
            }

            if (root.HasMetabolites)
            {
                foreach (var flowFraction in root.FlowFractions)
                {
                    if (!flowFraction.Value.IsFixed && root.Metabolites.Contains(flowFraction.Key))
                    {
                        if (root.Metabolites.Last() != flowFraction.Key || root.HasSink)
                        {
                            return false;
                        }
                    }
                }

                foreach (Compartment metabolite in root.Metabolites)
                {
                    if (!IsFitFixed(metabolite))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Each line is echoed and stored, then checked for progress, passed to every parse table,
        /// and then scanned for the single-line markers below.
        /// </summary>
        public void ParseText(string text)
        {
            Console.Out.WriteLine(text);
            TextResults.Add(text);
            ParseStatus(text);

            for (int p = 0; p < parseTables.Count; p++)
            {
                parseTables[p].Parse(text);
            }

            // adding new features mean aditional parse definition needs to be coded here

            if (text.Contains(OutputSumSquaredResiduals))
            {
                // parse sum squared residuals
                string[] fields = text.Split(':');

                // The value is read only when the line splits into exactly two parts, so a line
                // with a second ':' is ignored.
                if (fields.Length == 2)
                {
                    Results.SumOfSquaredResiduals =
                        double.TryParse(fields[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double parseResult)
                            ? parseResult
                            : double.NaN;
                }
            }

            if (text.Contains(OutputResidualStandardError))
            {
                // parse residual standard error
                string[] fields = text.Split(' ');

                // Built for lines such as "Residual standard error: 2.5 on 10 degrees of freedom",
                // which splits into nine tokens. Token 3 is the error (2.5) and token 5 is the
                // degrees of freedom (10).
                if (fields.Length == 9)
                {
                    if (int.TryParse(fields[5], NumberStyles.Any, CultureInfo.InvariantCulture, out int degreesOfFreedom))
                    {
                        Results.DegreesOfFreedom = degreesOfFreedom;
                    }

                    Results.ResidualStandardError = double.TryParse(
                        fields[3],
                        NumberStyles.Any,
                        CultureInfo.InvariantCulture,
                        out double parsedError) ? parsedError : double.NaN;
                }
            }

            if (text.Contains(OutputIoreRepresentativeHalfLifeStart))
            {
                string[] fields = text.Split(':');

                if (fields.Length == 2)
                {
                    Results.IoreRepresentativeHalfLife = double.TryParse(fields[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedValue) ? parsedValue : double.NaN;
                }
            }

            if (text.Contains(OutputFomcBackCalculatedHalfLifeStart))
            {
                string[] fields = text.Split(':');

                if (fields.Length == 2)
                {
                    Results.FomcRepresentativeHalfLife = double.TryParse(fields[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedValue) ? parsedValue : double.NaN;
                }
            }

            if (text.Contains(OutputRandomSeedStart))
            {
                var fields = text.Split(' ');

                // "Random Seed: 1234" splits into three tokens, and token 2 is the seed; a later
                // Fit reuses it when its options carry no seed.
                if (fields.Length > 2 && int.TryParse(fields[2], NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedSeed))
                {
                    Results.MCMCSeed = parsedSeed;
                }
            }

            if (text.StartsWith(OutputErrorInFitCode, StringComparison.InvariantCulture))
            {
                Results.ErrorMessage = text.Substring(OutputErrorInFitCode.Length);
            }

            // Resets the flag so that FitComplete can fire again for the new run.
            if (text.Contains(FitStartMessage))
            {
                Completed = false;
            }

            if (text.Contains(FitCompleteMessage))
            {
                // Marks every compartment seen so far as completed before the results are
                // reordered and listeners are notified.
                foreach (string dataElement in Results.DataResults.Keys)
                {
                    Results.DataResults[dataElement].Completed = true;
                }

                Results.EnsureK1IsDfopFastRate();
                Results.SortDataBasedOnModel();

                NotifyFitComplete();
            }
        }

        /// <summary>
        /// Raises FitComplete when the process closes before the complete marker; it does nothing
        /// if the event already fired.
        /// </summary>
        public void ProcessClosed()
        {
            NotifyFitComplete();
        }

        private void NotifyFitComplete()
        {
            if (!Completed)
            {
                FitComplete?.Invoke(this, null);
                Completed = true;
            }
        }

        /// <summary>
        /// Column 1 is time and column 0 is skipped. A time is added to ModelTimes only when some
        /// header names a known compartment. Other columns go to the matching compartment's
        /// Modelled list, or else into ExtraDataResults as (time, value) points.
        /// </summary>
        private void ParseModelFit(string[] fields, List<string> headers)
        {
            double time = -1.0;
            bool validTime = headers.Any(s => Results.DataResults.ContainsKey(s));

            for (int i = 1; i < fields.Length; i++)
            {
                if (double.TryParse(fields[i], NumberStyles.Any, CultureInfo.InvariantCulture, out double value))
                {
                    if (i == 1)
                    {
                        if (validTime)
                        {
                            Results.ModelTimes.Add(value);
                        }

                        // The time is kept per row. If the time cell fails to parse, extra points
                        // in that row use -1.0.
                        time = value;
                    }
                    else
                    {
                        if (Results.DataResults.ContainsKey(headers[i]))
                        {
                            Results.DataResults[headers[i]].Modelled.Add(value);
                        }
                        else
                        {
                            if (!Results.ExtraDataResults.ContainsKey(headers[i]))
                            {
                                Results.ExtraDataResults.Add(headers[i], new List<PointD>());
                            }

                            Results.ExtraDataResults[headers[i]].Add(new PointD(time, value));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each row fully replaces the earlier correlations for its parameter; header i names the
        /// parameter of column i.
        /// </summary>
        private void ParseCorrelation(string[] fields, List<string> headers)
        {
            Results.ParamCorrelations[fields[0]] = new Dictionary<string, double>();

            for (int i = 1; i < fields.Length; i++)
            {
                Results.ParamCorrelations[fields[0]][headers[i]] =
                    double.TryParse(fields[i], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedValue) ? parsedValue : double.NaN;
            }
        }

        /// <summary>
        /// Field 0 is time, 1 the compartment, 2 observed, 4 fitted and 5 residual. A row is stored
        /// only when all four parse, which keeps the four lists the same length.
        /// </summary>
        private void ParseFitToData(string[] fields, List<string> headers)
        {
            if (!Results.DataResults.ContainsKey(fields[1]))
            {
                Results.DataResults.Add(fields[1], new CompartmentResults(fields[1], LookupMappedName(fields[1])));
            }

            if (double.TryParse(fields[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double time) &&
                double.TryParse(fields[2], NumberStyles.Any, CultureInfo.InvariantCulture, out double observed) &&
                double.TryParse(fields[4], NumberStyles.Any, CultureInfo.InvariantCulture, out double fitted) &&
                double.TryParse(fields[5], NumberStyles.Any, CultureInfo.InvariantCulture, out double residual))
            {
                CompartmentResults dataResults = Results.DataResults[fields[1]];
                dataResults.Times.Add(time);
                dataResults.Observed.Add(observed);
                dataResults.Fitted.Add(fitted);
                dataResults.Residuals.Add(residual);
            }
        }

        /// <summary>
        /// Example: "MCMC Call no. 250" reports progress 250 with identifier "MCMC". A cost line
        /// gives "OLS" and an iteration line gives "IRLS".
        /// </summary>
        private void ParseStatus(string text)
        {
            if (text.StartsWith(OutputIrlsIterationCount, StringComparison.InvariantCulture) ||
                text.StartsWith(OutputModelCostCall, StringComparison.InvariantCulture) ||
                text.StartsWith(OutputMcmcCallNumber, StringComparison.InvariantCulture))
            {
                string identifier;

                if (text.StartsWith(OutputMcmcCallNumber, StringComparison.InvariantCulture))
                {
                    identifier = "MCMC";
                }
                else
                {
                    identifier = text.StartsWith(OutputModelCostCall, StringComparison.InvariantCulture) ? "OLS" : "IRLS";
                }

                string[] fields = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                if (double.TryParse(fields[fields.Length - 1], NumberStyles.Any, CultureInfo.InvariantCulture, out double progress))
                {
                    Progress?.Invoke(this, progress, identifier);
                }
            }
        }

        /// <summary>
        /// With more than four fields, field 0 is the name, 1 the estimate, 2 the standard error
        /// and 4 the t-test; more than eight fields add the 90% and 95% bounds from fields 5 to 8.
        /// A row whose estimate does not parse is dropped.
        /// </summary>
        private void ParseParams(string[] fields, List<string> headers)
        {
            if (fields.Length > 4)
            {
                if (fields[4][0] == '<')
                {
                    fields[4] = TTestEpsilon.ToString(CultureInfo.InvariantCulture);
                }

                if (double.TryParse(fields[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double value))
                {
                    double tValue =
                        double.TryParse(fields[4], NumberStyles.Any, CultureInfo.InvariantCulture, out double tTestParse) ? tTestParse : double.NaN;
                    double stdError =
                        double.TryParse(fields[2], NumberStyles.Any, CultureInfo.InvariantCulture, out double stdErrorParse) ? stdErrorParse : double.NaN;

                    Results.FittedMeans.Add(fields[0], value);
                    Results.FittedTTests.Add(fields[0], tValue);
                    Results.FittedErrors.Add(fields[0], stdError);

                    if (fields.Length > 8)
                    {
                        double lower90CI =
                            double.TryParse(fields[5], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedLower90) ? parsedLower90 : double.NaN;
                        double upper90CI =
                            double.TryParse(fields[6], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedUpper90) ? parsedUpper90 : double.NaN;
                        double lower95CI =
                            double.TryParse(fields[7], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedLower95) ? parsedLower95 : double.NaN;
                        double upper95CI =
                            double.TryParse(fields[8], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedUpper95) ? parsedUpper95 : double.NaN;

                        Results.FittedLower90CI.Add(fields[0], lower90CI);
                        Results.FittedUpper90CI.Add(fields[0], upper90CI);
                        Results.FittedLower95CI.Add(fields[0], lower95CI);
                        Results.FittedUpper95CI.Add(fields[0], upper95CI);
                    }
                }
            }
            else
            {
                // A short row records only the estimate and stores NaN for the error and the
                // t-test.
                if (double.TryParse(fields[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double value))
                {
                    Results.FittedMeans.Add(fields[0], value);
                    Results.FittedErrors.Add(fields[0], double.NaN);
                    Results.FittedTTests.Add(fields[0], double.NaN);
                }
            }
        }

        private void ParseChi2(string[] fields, List<string> headers)
        {
            // A row labelled "All data" splits into two tokens, and merging them into "All_data"
            // shifts the numbers back to fields 1 to 3.
            if (fields[0] == "All" && fields[1] == "data")
            {
                List<string> joinedHeader = new List<string>(fields);
                joinedHeader.RemoveAt(0);
                joinedHeader[0] = "All_data";
                fields = joinedHeader.ToArray();
            }

            Chi2 chi2;

            if (fields[0] == "All_data")
            {
                chi2 = Results.Chi2;
            }
            else
            {
                if (!Results.DataResults.ContainsKey(fields[0]))
                {
                    Results.DataResults[fields[0]] = new CompartmentResults(fields[0], LookupMappedName(fields[0]));
                }

                chi2 = Results.DataResults[fields[0]].Chi2;
            }

            // Fields 1 to 3 are the error, the parameter count and the degrees of freedom; any
            // that fail to parse become NaN.
            chi2.Error = double.TryParse(fields[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double errorParse) ? errorParse : double.NaN;
            chi2.Parameters = double.TryParse(fields[2], NumberStyles.Any, CultureInfo.InvariantCulture, out double parametersParse) ? parametersParse : double.NaN;
            chi2.DegreesOfFreedom = double.TryParse(fields[3], NumberStyles.Any, CultureInfo.InvariantCulture, out double dofParse) ? dofParse : double.NaN;
        }

        private void ParsePenalties(string[] fields, List<string> headers)
        {
            // An unparsable penalty is skipped. A repeated name overwrites the earlier value.
            if (double.TryParse(fields[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double penalty))
            {
                Results.Penalties[fields[0]] = penalty;
            }
        }

        /// <summary>
        /// Rebuilt by every Fit; ParseText offers every line to each table in the order they were
        /// added.
        /// </summary>
        private readonly List<ParseTable> parseTables = new List<ParseTable>();

        private readonly Compartment root;
        /// <summary>
        /// The controller whose ProcessExited event this step is subscribed to; Fit swaps the
        /// subscription whenever a new controller is supplied.
        /// </summary>
        private IRController controller;
        private DataSet data;
        private FitOptions options;

        /// <summary>
        /// Maps R compartment names to CAKE names; LookupMappedName reads it.
        /// </summary>
        private Dictionary<string, string> lookupNames;

        /// <summary>
        /// These marker strings are matched against R output text, so they must stay identical to
        /// the text the script prints.
        /// </summary>
        private const string OutputParametersFitStart = "Optimised parameters:";
        private const string OutputFitDataStart = "Data:";
        private const string OutputChi2Start = "Chi2 error levels in percent:";
        private const string OutputDisappearanceTimesStart = "Estimated disappearance times:";
        private const string OutputHalfLivesStart = "Half Lives for Extra k values:";
        private const string OutputIoreRepresentativeHalfLifeStart = "Representative Half Life for IORE:";
        private const string OutputFomcBackCalculatedHalfLifeStart = "Back-calculated Half Life for FOMC:";
        private const string OutputParameterCorrelationStart = "Parameter correlation:";
        private const string OutputAdditionalStatsStart = "Additional Stats:";
        private const string OutputPenaltiesStart = "Penalties:";
        private const string OutputRandomSeedStart = "Random Seed:";
        private const string OutputSumSquaredResiduals = "Sum of squared residuals:";
        private const string OutputResidualStandardError = "Residual standard error:";
        private const string OutputIrlsIterationCount = "IRLS iteration at ";
        /// <summary>
        /// Both trailing spaces are part of the prefix that ParseStatus matches.
        /// </summary>
        private const string OutputModelCostCall = "Model cost at call  ";
        private const string OutputMcmcCallNumber = "MCMC Call no. ";
        private const string OutputErrorInFitCode = "Error in fit code: ";
        /// <summary>
        /// These markers bracket a run: the first resets Completed, and the second finalizes the
        /// results and raises FitComplete.
        /// </summary>
        private const string FitStartMessage = "<FIT IS STARTING>";
        private const string FitCompleteMessage = "<FIT IS COMPLETE>";
    }
}
