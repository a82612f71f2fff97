using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.Execution
{
    /// <summary>
    /// Convert a data model to R code, using input data and fitting options
    /// </summary>
    internal class ModelToR
    {
        private delegate string ParseParam(ModelParam modelParam);

        #region Fields
        /// <summary>
        /// Holds the compartment tree, the data and the options, and turns them into R assignments
        /// that are named to match the variable names in RunModel.
        /// </summary>
        private readonly Compartment rootCompartment;
        private readonly DataSet dataSet;
        private readonly FitOptions fitOptions;
        private readonly FitStepOptions fitStepOptions;
        /// <summary>
        /// Tracks compartment names already written, so a metabolite reached through several
        /// parents is emitted only once; each generator clears it first.
        /// </summary>
        private readonly Dictionary<string, bool> addedCompartments;
        #endregion

        #region Function names & model variable names

        // this number is used to round the lower and upper limits, so we can differentiate
        // between them and the control parameter
        internal const int BoundMarginSignificantFigures = 6;

        public const string MODEL = "model";
        public const string OBSERVED = "observed";
        public const string PARAMS_INI = "params.ini";
        public const string STATE_INI = "state.ini";
        public const string LOWER = "lower";
        public const string UPPER = "upper";
        public const string FIXED_PARMS = "fixed_parms";
        public const string FIXED_INITIALS = "fixed_initials";
        public const string RESULTS = "fit";
        public const string PLOT_MODEL_START = "<PLOT MODEL START>";
        public const string PLOT_MODEL_END = "<PLOT MODEL END>";
        #endregion

        #region Tracking of compartments already written

        private void ClearAddedCompartments()
        {
            addedCompartments.Clear();
        }

        private void RecordAddedCompartment(Compartment compartment)
        {
            // Dictionary.Add throws on a duplicate name, so callers must check CanAddCompartment
            // before recursing.
            addedCompartments.Add(compartment.Name, true);
        }

        private bool CanAddCompartment(Compartment compartment)
        {
            return !addedCompartments.ContainsKey(compartment.Name);
        }
        #endregion

        #region Model R code constructors

        public ModelToR(Compartment root, DataSet data, FitOptions options, FitStepOptions fitStepOptions)
        {
            this.rootCompartment = root;
            this.dataSet = data;
            this.fitOptions = options;
            this.fitStepOptions = fitStepOptions;
            this.addedCompartments = new Dictionary<string, bool>();
        }

        /// <summary>
        /// Create the CakeModel command for R that is based on model structure
        /// </summary>
        public string CreateModelR
        {
            get
            {
                ClearAddedCompartments();
                // Emits e.g. model<-CakeModel(P=list(type="SFO", to="M1", sink=TRUE),
                // M1=list(type="SFO", sink=TRUE)).
                return "model<-CakeModel("+this.CompartmentsToList(this.rootCompartment)+")";
            }
        }
        #endregion

        #region R initial values, limits and control codes

        private static string AssignList(string varName, string list)
        {
            var result = new StringBuilder();
            result.Append(varName);
            result.Append("<-c(");
            // Removes every trailing comma, so "a=1,b=2," becomes a<-c(a=1,b=2), and an empty list
            // gives a<-c().
            result.Append(list.TrimEnd(new[]{','}));
            result.Append(")");
            return result.ToString();
        }

        /// <summary>
        /// Create a named list of initial parameter values specific to the data model initial values
        /// </summary>
        public string CreateInitParams
        {
            get
            {
                ClearAddedCompartments();
                var paramsList = CreateParamList(this.rootCompartment, ParameterParser);
                // list is recursively built so that each assignment ends in a "," but must build R code like "a=1, b=2, c=3" --- AssignList removes the trailing comma
                return AssignList(PARAMS_INI, paramsList);
            }
        }

        public string CreateLowerLimits
        {
            get
            {
                ClearAddedCompartments();
                var stateIni = BuildStateIni(rootCompartment, ParameterLowerParser);
                // replace m0 with m0_0 since lowest value of m0 is 0, not what was put into P_Table
                stateIni = stateIni.Replace(rootCompartment.Name + "=", rootCompartment.Name + "_0=");

                // Cleared again because BuildStateIni has already recorded the compartments, and
                // CreateParamList records each one without checking.
                ClearAddedCompartments();
                var paramsList = stateIni + CreateParamList(this.rootCompartment, ParameterLowerParser);
                // list is recursively built so that each assignment ends in a "," but must build R code like "a=1, b=2, c=3" --- AssignList removes the trailing comma
                return AssignList(LOWER, paramsList);
            }
        }

        private static string ParameterLowerParser(ModelParam modelParam)
        {
            // In a fixed case, pass empty string back, on to CreateParamList
            // which checks this and just won't include it in the result
            if (modelParam.IsFixed)
            {
                return string.Empty;
            }

            // If not fixed, and has a lower limit, then use it.
            // Note: -Inf still used if not a valid lowerLimit
            return modelParam.LowerLimit.HasValue
                       ? modelParam.LowerLimit.Value.ToString(CultureInfo.InvariantCulture)
                       : @"-Inf";
        }

        public string CreateUpperLimits
        {
            get
            {
                ClearAddedCompartments();

                var stateIni = BuildStateIni(rootCompartment, ParameterUpperParser);
                // replace m0 with m0_0 since lowest value of m0 is 0, not what was put into P_Table
                stateIni = stateIni.Replace(rootCompartment.Name + "=", rootCompartment.Name + "_0=");

                ClearAddedCompartments();

                var paramsList = stateIni + CreateParamList(this.rootCompartment, ParameterUpperParser);
          
                return AssignList(UPPER, paramsList);
            }
        }

        private static string ParameterUpperParser(ModelParam modelParam)
        {
            // In a fixed case, pass empty string back, on to CreateParamList
            // which checks this and just won't include it in the result
            if (modelParam.IsFixed)
            {
                return string.Empty;
            }

            // If not fixed, and has a upper limit, then use it.
            // Note: Inf still used if not a valid upperLimit
            return modelParam.UpperLimit.HasValue
                       ? modelParam.UpperLimit.Value.ToString(CultureInfo.InvariantCulture)
                       : @"Inf";
        }

        public string CreateStateIni
        {
            get
            {
                ClearAddedCompartments();
                var stateIni = BuildStateIni(rootCompartment, ParameterParser);

                return AssignList(STATE_INI, stateIni);
            }
        }

        private static string ParameterParser(ModelParam modelParam)
        {
            var value = modelParam.InitialValue;

            if (!modelParam.IsFixed)
            {
                // Ensure initial values don't exactly equal the lower/upper limits (see EFSA docs, 4.2 Analytical Solution of the Models).
                
                // Keeping the initial value inside the fit limits
                if (modelParam.LowerLimit.HasValue)
                {
                    var roundedValue = MoreMath.RoundToSignificantFigures(value, BoundMarginSignificantFigures);
                    var roundedLowerLimit = MoreMath.RoundToSignificantFigures(modelParam.LowerLimit.Value, BoundMarginSignificantFigures);
                    if (roundedValue <= roundedLowerLimit)
                    {
                        value = modelParam.LowerLimit.Value + MoreMath.GetEpsilonAtSignificantFigures(modelParam.LowerLimit.Value,BoundMarginSignificantFigures);
                    }
                }

                // This uses the value that may already have been moved up, so the upper check wins
                // when the two limits are closer than one unit at 6 significant figures.
                if (modelParam.UpperLimit.HasValue)
                {
                    var roundedValue = MoreMath.RoundToSignificantFigures(value, BoundMarginSignificantFigures);
                    var roundedUpperLimit = MoreMath.RoundToSignificantFigures(modelParam.UpperLimit.Value, BoundMarginSignificantFigures);
                    if (roundedValue >= roundedUpperLimit)
                    {
                        value = modelParam.UpperLimit.Value - MoreMath.GetEpsilonAtSignificantFigures(modelParam.UpperLimit.Value, BoundMarginSignificantFigures);
                    }
                }
            }

            return value.ToString(CultureInfo.InvariantCulture);
        }

        private string BuildStateIni(Compartment compartment, ParseParam parseParameterDelegate)
        {
            // The value comes from the compartment's M0 parameter and is keyed by the compartment
            // name, e.g. "P=100,".
            var stateIni = parseParameterDelegate(compartment.Model.M0);

            // NOTE: if M0 is fixed, the limit parsers return ""
            // and then we cannot add to stateIni here
            if (!string.IsNullOrEmpty(stateIni))
            {
                stateIni = compartment.Name + "=" + stateIni + ",";

                // Only recorded when an entry is written, so a compartment with a fixed M0 may be
                // visited again through another parent.
                RecordAddedCompartment(compartment);
            }

            if (compartment.HasMetabolites)
            {
                foreach (Compartment metabolite in compartment.Metabolites)
                {
                    if (CanAddCompartment(metabolite))
                    {
                        stateIni += BuildStateIni(metabolite, parseParameterDelegate);
                    }
                }
            }

            return stateIni;
        }

        /// <summary>
        /// Build the R code for the list of parameters in the tree of compartments.
        /// </summary>
        /// <param name="node">Current model node</param>
        /// <param name="parsingDelegate">Delegate to use to build each item in the list (as string representation of
        /// ModelParam's InitialValue, LowerLimit, or UpperLimit, for initial values, lower fit limits, and upper fit limits
        /// respectively.</param>
        /// <returns>R code</returns>
        private string CreateParamList(Compartment node, ParseParam parsingDelegate)
        {
            RecordAddedCompartment(node);

            string result = string.Empty;

            var nodeType = node.Model.Type;
            var nodeModels = node.Model.Parameters;

            // The substitution happens here, in the parameter lists and in CompartmentToList
            // alike, so the names always match the model type sent to R.
            if ((nodeType == ModelType.IORE) && fitStepOptions.UseFomcModelForIoreFit)
            {
                // IORE special case: to avoid non-convergence of R exponential function code with small doses and
                // t = 0 data point, the fit steps may use the FOMC model instead - it
                // behaves well in this case.
                // Backtransform from FOMC flexible model to IORE after fit.
                // The result could be a mixture of FOMC for inner compartment and IORE
                // for final compartment - but the important point is that the IORE N is not the whole model's N, it 
                // only matters for the sink.
                nodeType = ModelType.FOMC;
                nodeModels = FomcIoreParametersConverter.CreateFomcModelParamsFromIore(nodeModels);
            }

            switch (nodeType)
            {
                case ModelType.SFO:
                    {
                        var value = parsingDelegate(nodeModels[ModelParameterNames.k]);
                        if (!string.IsNullOrEmpty(value))
                        {
                            // Names follow the pattern k_<compartment>, e.g. k_P=0.1,; IORE's N
                            // has no compartment suffix, so several IORE compartments would write
                            // duplicate N entries.
                            result += "k_" + node.Name + "=" + value + ",";
                        }
                    }
                    break;

                case ModelType.IORE:
                    {
                        var value = parsingDelegate(nodeModels[ModelParameterNames.k]);
                        if (!string.IsNullOrEmpty(value))
                        {
                            result += "k_" + node.Name + "=" + value + ",";
                        }
                        value = parsingDelegate(nodeModels[ModelParameterNames.N]);
                        if (!string.IsNullOrEmpty(value))
                        {
                            result += "N=" + value + ",";
                        }
                    }
                    break;

                case ModelType.DFOP:
                    {
                        var value = parsingDelegate(nodeModels[ModelParameterNames.k1]);
                        if (!string.IsNullOrEmpty(value))
                        {
                            result += "k1_" + node.Name + "=" + value + ",";
                        }
                        value = parsingDelegate(nodeModels[ModelParameterNames.k2]);
                        if (!string.IsNullOrEmpty(value))
                        {
                            result += "k2_" + node.Name + "=" + value + ",";
                        }
                        value = parsingDelegate(nodeModels[ModelParameterNames.g]);
                        if (!string.IsNullOrEmpty(value))
                        {
                            result += "g_" + node.Name + "=" + value + ",";
                        }
                    }
                    break;

                default:
                    // Other model types write their parameter keys as they are, skipping M0, which
                    // belongs to state.ini.
                    foreach (var modelParamKey in nodeModels.Keys)
                    {
                        if (modelParamKey != ModelParameterNames.M0)
                        {
                            var value = parsingDelegate(nodeModels[modelParamKey]);
                            if (!string.IsNullOrEmpty(value))
                            {
                                result += modelParamKey + "=" + value + ",";
                            }
                        }
                    }
                    break;
            }

            if (node.HasMetabolites)
            {
                var metaboliteCount = node.Metabolites.Count;

                for (var metaboliteIndex = 0; metaboliteIndex < metaboliteCount; metaboliteIndex++)
                {
                    // Without a sink, real or the pseudo sink a step sets when it leaves metabolites
                    // out, the last metabolite's fraction is left out, since the fractions must add
                    // up to one and R derives the last one.
                    if((metaboliteIndex < metaboliteCount - 1) || node.HasSink || node.HasPseudoSink)
                    {
                        // flow fraction value
                        var value = parsingDelegate(node.FlowFractions[node.Metabolites[metaboliteIndex]]);
                        if(!string.IsNullOrEmpty(value))
                        {
                            result += "f_"+node.Name+"_to_"+node.Metabolites[metaboliteIndex].Name+"="+ value + ",";
                        }
                    }
                    
                    if (CanAddCompartment(node.Metabolites[metaboliteIndex]))
                    {
                        // recursive call to children
                        result += this.CreateParamList(node.Metabolites[metaboliteIndex], parsingDelegate);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Create the list "fixed_parms" of names of initial values to be fixed
        /// </summary>
        public string FixedParams
        {
            get
            {
                ClearAddedCompartments();
                var modelParams = CreateParamList(this.rootCompartment,
                     delegate(ModelParam modelParam)
                        { 
                        return modelParam.IsFixed ? "T" : "F";
                    }
                );

                // now create list of fixed parameter names only
                var result = string.Empty;
                var modelParamEntries = modelParams.Split(new[] { ',' });
                foreach (var modelParamEntry in modelParamEntries)
                {
                    // Splits "k_P=T" at "=T" to give the name k_P; names are quoted, giving
                    // fixed_parms<-c("k_P").
                    int eqIndex = modelParamEntry.IndexOf("=T", StringComparison.Ordinal);

                    if (eqIndex >= 0)
                    {
                        result += "\"" + modelParamEntry.Substring(0, eqIndex) + "\",";
                    }
                }

                return AssignList(FIXED_PARMS, result);

            }
        }

        /// <summary>
        /// Create the R names list of initial values to be fixed
        /// </summary>
        public string FixedInitials
        {
            get
            {
                ClearAddedCompartments();
                var result = this.FixedInitial(this.rootCompartment);

                return AssignList(FIXED_INITIALS, result);
            }
        }

        /// <summary>
        /// Search recursively in the model tree for initial values that are fixed.
        /// </summary>
        /// <param name="root">Compartment to examine</param>
        /// <returns>R names string representing path to initial value state that is fixed</returns>
        private string FixedInitial(Compartment root)
        {
            var result = string.Empty;
            // Compartments are recorded before their children are visited, so cycles in the
            // metabolite graph end instead of recursing forever.
            RecordAddedCompartment(root);

            if (root.Model.M0.IsFixed)
            {
                result = result + "\"" + root.Name + "\",";
            }
            // Now search for more fixed initial values recursively
            if (root.Metabolites != null)
            {
                foreach (var compartment in root.Metabolites)
                {
                    if (CanAddCompartment(compartment))
                    {
                        result += this.FixedInitial(compartment);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Create the list of compartment definitions, recursively following any linked metabolites
        /// </summary>
        private string CompartmentsToList(Compartment compartment)
        {
            // Write out the tree recursively
            var result = compartment.Name + @"=list(" + CompartmentToList(compartment, fitStepOptions.UseFomcModelForIoreFit) + @")";
            // Recorded after this compartment's text is built but before its metabolites are
            // visited, so a cycle back to it is skipped.
            this.RecordAddedCompartment(compartment);
            // Any metabolites need to be added after this dictionary entry, as a new call.
            if (compartment.Metabolites != null && compartment.Metabolites.Count > 0)
            {
                // Each metabolite is a new list - and they might have multiple metabolites themselves, so recursion is also for multiple metabolites.
                foreach (var metabolite in compartment.Metabolites)
                {
                    if (this.CanAddCompartment(metabolite))
                    {
                        result = result + @", " + this.CompartmentsToList(metabolite);
                    }
                }
            }

            return result;
        }

        private static string CompartmentToList(Compartment compartment, bool useFomcModelForIoreFit)
        {
            // IORE special case handled here for compartment properties as it was handled during code parameter gathering
            var compartmentModelType = (compartment.Model.Type == ModelType.IORE) && useFomcModelForIoreFit
                                    ? ModelType.FOMC
                                    : compartment.Model.Type;

            var result = "type=\"" + compartmentModelType.ToString() + "\", ";
            var metaboliteCount = compartment.Metabolites?.Count;
            if ((metaboliteCount ?? 0) > 0)
            {
                // Metabolites of a compartment are named - and grouped onto a single line.
                if (metaboliteCount == 1)
                {
                    // A single metabolite is written as a plain string, and several as an R vector
                    // c("A","B").
                    result = result + "to=\"" + compartment.Metabolites[0].Name + "\", ";
                }
                else
                {
                    // to=c("desmethyl - met"),
                    var names = string.Join(@",", compartment.Metabolites.Select(m => @"""" + m.Name + @""""));
                    result = result + @"to=c(" + names + @"), ";
                }
            }

            result = result + @"sink=";
            result = result + (compartment.HasSink || compartment.HasPseudoSink ? @"TRUE" : @"FALSE");

            return result;
        }

        #endregion

        #region Generate R code to run the model fit.
        /// <summary>
        /// Create the code strings necessary to run the model fitting the data in R's language.
        /// </summary>
        public string RunModel
        {
            get
            {
                var result = new StringBuilder();
                // Resetting fit first means that a failed fit call leaves NULL rather than the
                // result of an earlier run for the summary and plot.
                result.Append("fit <- NULL\n");

                switch (fitOptions.OptimiserType)
                {
                    case (OptimiserType.OLS):
                        {
                            result.Append("fit<-CakeOlsFit(");
                            result.Append("model,");
                            result.Append("observed,");
                            result.Append("parms.ini=params.ini,");
                            result.Append("state.ini=state.ini,");
                            result.Append("lower=lower,");
                            result.Append("upper=upper,");
                            result.Append("fixed_parms=fixed_parms,");
                            result.Append("fixed_initials=fixed_initials,");
                            result.Append("atol="+fitOptions.ConvergenceTolerance.ToString(CultureInfo.InvariantCulture)+",");
                            // A bool gives "True" or "False", which is upper-cased to R's TRUE or
                            // FALSE.
                            result.Append("useExtraSolver="+fitStepOptions.UseExtraSolver.ToString(CultureInfo.InvariantCulture).ToUpperInvariant()+",");
                            result.Append("control=list(maxiter="+fitOptions.FitStepIterations.ToString(CultureInfo.InvariantCulture)+")");
                            result.Append(")");
                        }
                        break;

                    case (OptimiserType.MCMC):
                        {
                            result.Append("fit<-CakeMcmcFit(");
                            result.Append("model,");
                            result.Append("observed,");
                            result.Append("parms.ini=params.ini,");
                            result.Append("state.ini=state.ini,");
                            result.Append("lower=lower,");
                            result.Append("upper=upper,");
                            result.Append("fixed_parms=fixed_parms,");
                            result.Append("fixed_initials=fixed_initials,");
                            if (fitOptions.McmcRandomSeed.HasValue)
                            {
                                // The seed is formatted with the current culture, unlike the other
                                // numbers; for an integer this makes no difference in common
                                // cultures.
                                result.Append("seed="+fitOptions.McmcRandomSeed.Value+",");
                            }
                            result.Append("niter=" + fitOptions.McmcIterations.ToString(CultureInfo.InvariantCulture) + ",");
                            result.Append("atol=" + fitOptions.ConvergenceTolerance.ToString(CultureInfo.InvariantCulture) + ",");
                            result.Append("useExtraSolver=" + fitStepOptions.UseExtraSolver.ToString(CultureInfo.InvariantCulture).ToUpperInvariant() + ",");
                            result.Append("control=list(maxiter="+fitOptions.FitStepIterations.ToString(CultureInfo.InvariantCulture)+")");
                            result.Append(")");
                        }
                        break;

                    // Unknown optimiser types fall through to IRLS.
                    default:
                    case (OptimiserType.IRLS):
                        {
                            result.Append("fit<-CakeIrlsFit(");
                            result.Append("model,");
                            result.Append("observed,");
                            result.Append("parms.ini=params.ini,");
                            result.Append("state.ini=state.ini,");
                            result.Append("lower=lower,");
                            result.Append("upper=upper,");
                            result.Append("fixed_parms=fixed_parms,");
                            result.Append("fixed_initials=fixed_initials,");
                            result.Append("atol=" + fitOptions.ConvergenceTolerance.ToString(CultureInfo.InvariantCulture) + ",");
                            result.Append("useExtraSolver=" + fitStepOptions.UseExtraSolver.ToString(CultureInfo.InvariantCulture).ToUpperInvariant() + ",");
                            result.Append("control=list(irls.control=list(" +
                            "maxIter=" + fitOptions.IrlsMaxIterations.ToString() + "," +
                            "tol=" + fitOptions.IrlsTolerance.ToString(CultureInfo.InvariantCulture) +
                            ")," +
                            "maxiter=" + fitOptions.FitStepIterations.ToString(CultureInfo.InvariantCulture) +
                            ")");
                            result.Append(")");
                        }
                        break;
                }
                
                return result.ToString();
            }
        }
        #endregion

        #region Complete code to set up C library and run a single fit iteration
        /// <summary>
        /// Create code to set up C library (do this just once if running subsequent fits) and run a fit
        /// </summary>
        public string DoAll
        {
            get
            {
                var result = new StringBuilder();
                result.Append(CreateModelR + "\n");
                // CreateObserved already ends each line with a newline, so none is added here.
                result.Append(CreateObserved);
                result.Append(CreateInitParams + "\n");
                result.Append(CreateStateIni + "\n");
                // The limit lists carry no entries for fixed parameters, and those names go to
                // fixed_parms and fixed_initials instead.
                result.Append(CreateLowerLimits + "\n");
                result.Append(CreateUpperLimits + "\n");
                result.Append(FixedParams + "\n");
                result.Append(FixedInitials + "\n");
                result.Append(RunModel + "\n");
                result.Append(ResultsCommands);

                return result.ToString();
            }
        }
        #endregion

        #region Complete code to create a fixed result without optimisation
        /// <summary>
        /// Create code to create a fixed result from the supplied initial values
        /// </summary>
        public string DoFixed
        {
            get
            {
                var result = new StringBuilder();
                result.Append(CreateModelR + "\n");
                result.Append(CreateObserved);
                result.Append(CreateInitParams + "\n");
                result.Append(CreateStateIni + "\n");
                result.Append("CakeNullPlot(");
                result.Append("model,");
                result.Append("params.ini,");
                result.Append("state.ini,");
                result.Append("observed,");
                result.Append("atol="+ fitOptions.ConvergenceTolerance.ToString(CultureInfo.InvariantCulture));
                result.Append(")\n");

                return result.ToString();
            }
        }
        #endregion

        #region Wrapper function
        /// <summary>
        /// Wrap command as an R function - useful for testing interactively and archiving code
        /// </summary>
        /// <param name="commands">Commands to run, typically this.RunCommands or this.DoAll</param>
        /// <param name="fnName">Function name</param>
        /// <param name="startMessage">Start message</param>
        /// <param name="endMessage">End message</param>
        /// <returns>Commands that wrap the supplied commands as a function</returns>
        public static string MakeWrapper(string commands, string fnName, string startMessage, string endMessage)
        {

            // The commands run inside try(), so an R error is printed as text and does not stop
            // the session; quotes in the messages are not escaped.
            return fnName + @"<-function(){" + "\n" +            // local functions
                (string.IsNullOrEmpty(startMessage) ? string.Empty : @" cat('" + startMessage + @"\n')" + "\n") +
                @" tres<-try({" + "\n" +                 // estimation
                commands + "})\n" +
                @" if ( inherits(tres, 'try-error') ) { cat('Error in fit code:', encodeString(tres), '\n'); }" + "\n" +
                (string.IsNullOrEmpty(endMessage) ? string.Empty : @" cat('" + endMessage + @"\n')" + "\n") +
                "}\n";
        }
        #endregion

        #region get results and view graph commands
        /// <summary>
        /// Commands to print results and draw graph
        /// </summary>
        public static string ResultsCommands
        {
            get
            {
                var result = new StringBuilder();
                // results
                result.Append("print(summary(fit,cov=TRUE))\n");
                // Emits R's cat('\n'), a blank line between the summary and the plot output.
                result.Append("cat('\\n')\n");
                result.Append("CakeDoPlot(fit)\n");
                return result.ToString();
            }
        }
        #endregion

        #region Time-series data for CAKE using data.frame
        /// <summary>
        /// Produce data frame with observations as time series data for R to use in fitting
        /// </summary>
        public string CreateObserved
        {
            get
            {
                var compartmentNames = rootCompartment.Names;

                // Create parallel arrays for names, times, values
                var observationNames = new List<string>();
                var observationTimes = new List<double>();
                var observationValues = new List<double>();
                var dataList = new List<Observation>();
                dataList.AddRange(dataSet.Data);
                // Sorting depends on Observation's own comparison; NaN times are skipped below,
                // and so are missing or NaN concentrations.
                dataList.Sort();
                foreach (var observation in dataList)
                {
                    if (double.IsNaN(observation.Time)) continue;
                    foreach (var compartmentName in compartmentNames)
                    {
                        if (observation.Concentrations.ContainsKey(compartmentName) &&
                            !double.IsNaN(observation.Concentrations[compartmentName]))
                        {
                            // The three lists stay the same length, so each row in the data frame
                            // is one name, time and value triple.
                            observationNames.Add(compartmentName);
                            observationTimes.Add(observation.Time);
                            observationValues.Add(observation.Concentrations[compartmentName]);
                        }
                    }
                }

                var result = string.Empty;
                result = result + (CreateRObject("names", observationNames) + "\n");
                result = result + (CreateRObject("times", observationTimes) + "\n");
                result = result + (CreateRObject("values", observationValues) + "\n");

                result = result + "observed<-data.frame(name=names,time=times,value=values)\n";

                return result;
            }
        }

        private static string CreateRObject(string varName, List<double> data)
        {
            return AssignList(varName, DoublesToList(data));
        }

        private static string CreateRObject(string varName, List<string> data)
        {
            return AssignList(varName, StringsToList(data));
        }

        private static string DoublesToList(IEnumerable<double> data)
        {
            var result = new StringBuilder();

            foreach (var datum in data)
            {
                result.Append(datum.ToString(CultureInfo.InvariantCulture));
                result.Append(",");
            }

            return result.ToString();
        }

        private static string StringsToList(IEnumerable<string> data)
        {
            var result = new StringBuilder();

            foreach (var datum in data)
            {
                result.Append("\"");
                // Names are written without escaping, so a name containing a quote would break the
                // R code.
                result.Append(datum);
                result.Append("\",");
            }

            return result.ToString();
        }
        #endregion
    }
}
