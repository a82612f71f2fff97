/*
 * Builds the data behind a fit-summaries tab from a DataModel's completed fits. It produces a
 * flattened DataTable with one row per completed fit, or one row per available model step for
 * NAFTA fits, and a column group per compartment. It also produces per-compartment summary
 * dictionaries looked up by a fit's display name. Display names are parsed with
 * UniqueFitIdentifier both to find the matching CompletedFitSequence and to pick the step to
 * report: the final step for ordinary fits, or the step named after the model type for NAFTA fits.
 * CollapsedCompartments is shared by column building and row filling, and Exportable follows the
 * runner's Running state.
 */
namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    using Com.Norritor.Cake.CakeApp.Execution;
    using Com.Norritor.Cake.CakeApp.Model;
    using Com.Norritor.Cake.CakeApp.Utilities;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// Provides bindings for a set of fit summaries to a DataModel for the fit summaries association tab.
    /// </summary>
    public class FitSummariesPanelBindings : BaseBindings
    {
        /// <summary>
        /// Used both as column headers and as cell keys; per-compartment columns are named
        /// compartment + ":" + header, e.g. "A1:Chi-Squared".
        /// </summary>
        public const string FitSequenceColHeader   = "Fit Sequence";
        public const string ParentModelColHeader = "Parent Model";
        public const string ExtraSolverColHeader   = "Extra Solver";
        public const string ChiSquaredColHeader    = "Chi-Squared";
        public const string RateParametersColHeader = "Rate Parameters";

        private static IEnumerable<Guid> currentFitsInTable = new List<Guid>();

        private readonly FitRunnerBindings runnerBindings;
        
        private readonly DataModel source;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="source">DataModel to get fit summary information from.</param>
        /// <param name="runnerBindings">FitRunnerBindings that this set of summaries is dependent on.</param>
        public FitSummariesPanelBindings(DataModel source, FitRunnerBindings runnerBindings)
        {
            this.source           = source;
            this.runnerBindings   = runnerBindings;

            // Lets Exportable be re-announced whenever the runner's running state changes.
            runnerBindings.PropertyChanged += this.RunnerBinding_PropertyChanged;

            // Must run before any table build, because both column creation and row filling call
            // Contains on this list.
            this.RefreshCollapsedCompartments();
        }

        public string TimeUnits => this.source.StudyOptions.TimeUnits;

        /// <summary>
        /// Recomputed on each access from the current time units, e.g. "days" gives "DT50 (days)";
        /// table columns and row writes agree because both read it during the same build.
        /// </summary>
        public string Dt50ColHeader => $"DT50 ({TimeUnits})";

        public string Dt90ColHeader => $"DT90 ({TimeUnits})";

        public string RepresentativeDt50ColHeader => $"Representative DT50 ({TimeUnits})";

        /// <summary>
        /// Gets a formatted and sorted DataTable containing flattened fit sequence summary information.
        /// </summary>
        public DataTable FitSummariesDataTable { get; private set; } 

        /// <summary>
        /// Gives the column order within each expanded compartment group, built fresh on every
        /// access.
        /// </summary>
        private List<string> FitSummariesTableHeaders => new List<string> { ChiSquaredColHeader, RateParametersColHeader, Dt50ColHeader, Dt90ColHeader, RepresentativeDt50ColHeader};

        public IList<string> CollapsedCompartments { get; private set; }

        /// <summary>
        /// False while the runner reports it is running.
        /// </summary>
        public bool Exportable => !this.runnerBindings.Running;

        /// <summary>
        /// Updates the FitSummariesDataTable.
        /// </summary>
        public void UpdateFitSummariesTable()
        {
            // Rebuilds the whole table from the current completed fits, then raises the change so
            // bound views rebind.
            this.FitSummariesDataTable = this.GetFitSequenceStatisticsDataTable();
            this.NotifyPropertyChanged(nameof(this.FitSummariesDataTable));
        }

        public void RefreshCollapsedCompartments()
        {
            // Replaces any previous list with this fixed set; any compartment not named here, such
            // as "Parent", keeps its full column group.
            this.CollapsedCompartments = new List<string>{"A1", "A2", "A3", "B1", "B2", "C1"};
        }

        public Dictionary<string, FitSequenceCompartmentSummaryWithGraphsData> GetSummaryWithGraphsInfo(string fitName)
        {
            // Keys the result by every compartment name in the fit's initial model state. It
            // throws ArgumentException when no single step matches or a compartment name is
            // unknown to GetModelTypeForCompartment.
            var parsedFitName = new UniqueFitIdentifier(fitName);

            var (fitStep, compartments) = this.GetFitStepAndCompartments(parsedFitName);
            return compartments.ToDictionary(x => x, x => new FitSequenceCompartmentSummaryWithGraphsData(fitStep, this.GetFitSequenceByName(parsedFitName).InitialModelState, GetModelTypeForCompartment(x, parsedFitName), x, this.source, parsedFitName.DataSet));
        }
        
        public override void UpdateAll()
        {
            // TimeUnits is announced separately because the DT50 and DT90 headers derive from it.
            base.UpdateAll();
            this.NotifyPropertyChanged(nameof(this.TimeUnits));
        }

        /// <summary>
        /// Same lookup as GetSummaryWithGraphsInfo, but builds detailed statistical summaries and
        /// does not pass the DataModel.
        /// </summary>
        public Dictionary<string, FitSequenceCompartmentDetailedStatisticalSummaryData> GetDetailedStatisticalSummaryInfo(string fitName)
        {
            var parsedFitName = new UniqueFitIdentifier(fitName);

            var (fitStep, compartments) = this.GetFitStepAndCompartments(parsedFitName);
            return compartments.ToDictionary(x => x, x => new FitSequenceCompartmentDetailedStatisticalSummaryData(fitStep, this.GetFitSequenceByName(parsedFitName).InitialModelState, GetModelTypeForCompartment(x, parsedFitName), x, parsedFitName.DataSet));
        }

        /// <summary>
        /// Same lookup again, building the simple statistical summaries.
        /// </summary>
        public Dictionary<string, FitSequenceCompartmentSimpleStatisticalSummaryData> GetSimpleStatisticalSummaryInfo(string fitName)
        {
            var parsedFitName = new UniqueFitIdentifier(fitName);

            var (fitStep, compartments) = this.GetFitStepAndCompartments(parsedFitName);
            return compartments.ToDictionary(x => x, x => new FitSequenceCompartmentSimpleStatisticalSummaryData(fitStep, this.GetFitSequenceByName(parsedFitName).InitialModelState, GetModelTypeForCompartment(x, parsedFitName), x, parsedFitName.DataSet));
        }
        
        private (FitResults fitStep, IEnumerable<string> compartments) GetFitStepAndCompartments(UniqueFitIdentifier parsedFitName)
        {
            // NAFTA fits select the step named after the parsed parent model type; other fits
            // select the step marked Final.
            var extraFilter = GetFitStepFilter(parsedFitName.IsNafta, parsedFitName.ParentModelType);
            var fitSequence = this.GetFitSequenceByName(parsedFitName);
            // Deferred query; it is enumerated only when the caller runs ToDictionary.
            var compartments = fitSequence.InitialModelState.FlattenedTree.Select(x => x.Name);
            FitResults fitStep;

            try
            {
                // Single throws InvalidOperationException for zero or several matching steps, and
                // both cases surface as ArgumentException. A missing or ambiguous sequence from
                // the lookup above is outside this try and propagates unchanged.
                fitStep = fitSequence.Steps.Single(extraFilter);
            }
            catch (InvalidOperationException)
            {
                throw new ArgumentException("The given fit is not a completed fit.");
            }

            return (fitStep, compartments);
        }

        /// <summary>
        /// Generates the fit summary table with formatted headers.
        /// </summary>
        /// <returns>Fit summary table.</returns>
        private DataTable GetFitSequenceStatisticsDataTable()
        {
            var table = new DataTable();
            table.Columns.Add(new DataColumn(FitSequenceColHeader));
            table.Columns.Add(new DataColumn(ParentModelColHeader));
            table.Columns.Add(new DataColumn(ExtraSolverColHeader));

            // Takes the union of compartment names over all completed fits, drops duplicates and
            // orders them with ParentThenAlphabeticallyComparer, so every row shares one column
            // layout.
            var orderedCompartments = this.source.CompletedFits.SelectMany(x => x.InitialModelState.FlattenedTree.Select(y => y.Name)).Distinct().OrderBy(x => x, new ParentThenAlphabeticallyComparer());
            foreach (var compartment in orderedCompartments)
            {
                if (this.CollapsedCompartments.Contains(compartment))
                {
                    // A collapsed compartment gets a single placeholder column such as "A1:- - -
                    // -". Rows never write to it, so it stays DBNull.
                    table.Columns.Add(new DataColumn(compartment + ":- - - -"));
                }
                else
                {
                    foreach (var column in this.FitSummariesTableHeaders)
                    {
                        // For example, an expanded "Parent" yields "Parent:Chi-Squared" through
                        // "Parent:Representative DT50 (…)".
                        table.Columns.Add(new DataColumn(compartment + ":" + column));
                    }
                }
            }

            foreach (var fitSequence in this.source.CompletedFits)
            {
                var fitNameObject = new UniqueFitIdentifier(fitSequence.DisplayName);
                // A NAFTA sequence yields up to three rows, one per SFO, DFOP and IORE step
                // present; absent model types leave an empty row that is then dropped.
                if (fitNameObject.IsNafta)
                {
                    foreach (var modelType in new List<ModelType>
                    {
                        ModelType.SFO,
                        ModelType.DFOP,
                        ModelType.IORE
                    })
                    {
                        var newRow = table.NewRow();
                        
                        if (fitSequence.Steps.Any(fr => fr.Name == modelType.ToString()))
                        {
                            this.PopulateFitSummaryRow(newRow, fitSequence, true, modelType);
                        }

                        // Rows left entirely DBNull because no matching step was found are not
                        // added.
                        if (!newRow.ItemArray.All(x => x is DBNull))
                        {
                            table.Rows.Add(newRow);
                        }
                    }
                }
                else
                {
                    var newRow = table.NewRow();
    
                    // Ordinary fits use the parent model type parsed from the display name, and
                    // their Final step supplies the values.
                    this.PopulateFitSummaryRow(newRow, fitSequence, false, fitNameObject.ParentModelType);
                    if (!newRow.ItemArray.All(x => x is DBNull))
                    {
                        table.Rows.Add(newRow);
                    }
                }
            }

            return table;
        }

        /// <summary>
        /// Maps a compartment name to the model type used for its summary: Parent, A1, B1 and C1
        /// come from the parsed name, A2, B2 and A3 are fixed to SFO, and any other name, matched
        /// case-sensitively, throws ArgumentException.
        /// </summary>
        private static ModelType GetModelTypeForCompartment(string compartment, UniqueFitIdentifier uniqueFitIdentifier)
        {
            switch (compartment)
            {
                case "Parent":
                    return uniqueFitIdentifier.ParentModelType;
                case "A1":
                    return uniqueFitIdentifier.A1ModelType;
                case "B1":
                    return uniqueFitIdentifier.B1ModelType;
                case "C1":
                    return uniqueFitIdentifier.C1ModelType;
                case "A2":
                case "B2":
                case "A3":
                    return ModelType.SFO;
                default:
                    throw new ArgumentException($"The given compartment name {compartment} is not valid.");
            }
        }

        /// <summary>
        /// Uses the same step-selection rule as PopulateFitSummaryRow, so lookups by name and table
        /// rows report the same step.
        /// </summary>
        private static Func<FitResults, bool> GetFitStepFilter(bool isNafta, ModelType modelType)
        {
            return isNafta 
                ? (Func<FitResults, bool>) (fitResult => fitResult.Name == modelType.ToString()) 
                : fitResults => fitResults.Final;
        }

        /// <summary>
        /// Populates the provided row with fit sequence summary information.
        /// </summary>
        /// <param name="row">Row for which information should be populated.</param>
        /// <param name="fitSequence">CompletedFitSequence from which information may be drawn.</param>
        private void PopulateFitSummaryRow(DataRow row, CompletedFitSequence fitSequence, bool isNafta, ModelType parentModelType)
        {
            // When no step matches, returns before writing anything, which lets the caller drop
            // the empty row; SingleOrDefault still throws when several steps match.
            Func<FitResults, bool> extraFilter;
            string extraName;
            if (isNafta)
            {
                extraFilter = (x) => x.Name == parentModelType.ToString();
                // Appends e.g. " - SFO" so the rows for one NAFTA sequence get distinct names.
                extraName = $" - {parentModelType}";
            }
            else
            {
                extraFilter = x => x.Final;
                extraName = string.Empty;
            }

            FitResults fitStep = fitSequence.Steps.SingleOrDefault(extraFilter);
            if (fitStep == null)
            {
                return;
            }

            row[FitSequenceColHeader] = fitSequence.DisplayName + extraName;
            row[ParentModelColHeader] = parentModelType;
            row[ExtraSolverColHeader] = fitStep.UsedExtraSolver;

            // Every column written here exists because the table's columns came from the same
            // CompletedFits and CollapsedCompartments; collapsed compartments are skipped to match
            // their placeholder column.
            foreach (var compartment in fitSequence.InitialModelState.FlattenedTree.Select(x => x.Name))
            {
                if (this.CollapsedCompartments.Contains(compartment))
                {
                    continue;
                }

                var uniqueFitIdentifier = new UniqueFitIdentifier(fitSequence.DisplayName);
                // For NAFTA fits, every compartment uses the type parsed from the step name, e.g.
                // a step named "DFOP" gives DFOP; Enum.Parse throws if the name is not a ModelType
                // member. Other fits use each compartment's own model type.
                var modelType = uniqueFitIdentifier.IsNafta
                    ? (ModelType) Enum.Parse(typeof(ModelType), fitStep.Name)
                    : fitSequence.InitialModelState.FlattenedTree.Single(x => x.Name == compartment).Model.Type;
                var data      = new FitSequenceCompartmentSummaryData(fitSequence.DisplayName, fitSequence.InitialModelState, fitStep, modelType, compartment);
                row[compartment + ":" + ChiSquaredColHeader] = data.ChiSq;
                row[compartment + ":" + RateParametersColHeader] = data.RateParametersEstimateAndProbability;
                row[compartment + ":" + this.Dt50ColHeader] = data.Dt50;
                row[compartment + ":" + this.Dt90ColHeader] = data.Dt90;
                row[compartment + ":" + this.RepresentativeDt50ColHeader] = data.RepresentativeDt50;
            }
        }

        /// <summary>
        /// Matches every parsed identifier field; the parent model type is ignored for NAFTA names,
        /// since one NAFTA sequence holds a step per parent model and the step is chosen later by
        /// name. Single throws on zero or several matches.
        /// </summary>
        private CompletedFitSequence GetFitSequenceByName(UniqueFitIdentifier parsedFitName)
        {
            return this.source.CompletedFits.Single(x =>
            {
                var fitNameId = new UniqueFitIdentifier(x.DisplayName);
                return fitNameId.DataSet           == parsedFitName.DataSet          &
                       fitNameId.IsNafta           == parsedFitName.IsNafta          &
                       fitNameId.OptimiserType     == parsedFitName.OptimiserType    &
                       fitNameId.A1ModelType       == parsedFitName.A1ModelType      &
                       fitNameId.B1ModelType       == parsedFitName.B1ModelType      &
                       fitNameId.C1ModelType       == parsedFitName.C1ModelType      &
                       (fitNameId.ParentModelType  == parsedFitName.ParentModelType  | parsedFitName.IsNafta);
            });
        }

        private void RunnerBinding_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null property name signals that all properties changed, so it is treated like a
            // Running change.
            if (e.PropertyName == "Running" || e.PropertyName == null)
            {
                this.NotifyPropertyChanged(nameof(Exportable));
            }
        }
    }
}
