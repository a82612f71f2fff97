using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Norritor.Cake.CakeApp.Execution
{
    /// <summary>
    /// Runs a queue of fit sequences one after another: each completed sequence starts the next
    /// from its FitComplete handler until the queue is exhausted or Stop is called.
    /// </summary>
    public class FitRunner
    {
        readonly IParameterEstimator parameterEstimator;
        ExtraSolverOptions extraSolverOptions;
        /// <summary>
        /// Last progress value per optimiser identifier; cleared after every completed step so
        /// stale values from an earlier step are never returned.
        /// </summary>
        readonly Dictionary<string, double> progressDictionary = new Dictionary<string, double>();
        /// <summary>
        /// Called when a new fit is started
        /// </summary>
        public event EventHandler FitStarted;
        /// <summary>
        /// Called when the running fit is complete, or the FitRunner is stopped
        /// </summary>
        public event EventHandler FitComplete;
        /// <summary>
        /// Called when the optimiser has reported a progress value
        /// </summary>
        public event EventHandler FitProgress;
        /// <summary>
        /// Indicates that the next fit step in the sequence has been started 
        /// </summary>
        public event FitRunnerStepEventHandler FitStepStarted;
        /// <summary>
        /// Called when a fit step is complete
        /// </summary>
        public event FitRunnerStepEventHandler FitStepComplete;

        /// <summary>
        /// Leaves Model, the queue and CompletedFits null, so Initialise, StartNewFit and Exclude
        /// would throw on an instance built this way.
        /// </summary>
        public FitRunner()
        {
        }

        /// <summary>
        /// Initialise a new FitRunner
        /// </summary>
        /// <param name="model">The data model to operate on</param>
        /// <param name="parameterEstimator">An IParameterEstimator to calculate automatic initial parameters, can be null</param>
        public FitRunner(DataModel model, IParameterEstimator parameterEstimator)
        {
            FitSequencesToRunIds = new List<FitSequenceIdentifier>();
            CompletedFits = new List<FitStepIdentifier>();
            this.Model = model;
            this.parameterEstimator = parameterEstimator;
        }

        /// <summary>
        /// Gets the data model on which this FitRunner is operating
        /// </summary>
        public DataModel Model { get; }
        /// <summary>
        /// Gets the number of FitSequences which will be run (or are running)
        /// </summary>
        public int NumberOfSequencesBeingRun => FitSequencesToRunIds.Count;
        /// <summary>
        /// Gets the number of FitSequences which have completed
        /// </summary>
        public int NumberOfSequencesCompleted { get; private set; }
        /// <summary>
        /// Holds the fit sequences which will be run once the Run method is called
        /// </summary>
        public List<FitSequenceIdentifier> FitSequencesToRunIds { get; }
        /// <summary>
        /// The identifier of the FitSequence which is running at the moment
        /// </summary>
        public FitSequenceIdentifier CurrentSequenceId { get; private set; }
        /// <summary>
        /// The index of the next FitSequence to run
        /// </summary>
        public int NextFitSequenceIndex { get; private set; }
        /// <summary>
        /// Gets a value indicating whether this instance is currently running
        /// </summary>
        public virtual bool Running { get; private set; }

        /// <summary>
        /// The FitSequence which is running currently, or null if no Run is active
        /// </summary>
        public AbstractFitSequence CurrentSequence { get; private set; }
        /// <summary>
        /// List of fit step IDs which have been completed for the model and data selected
        /// </summary>
        public List<FitStepIdentifier> CompletedFits { get; }

        /// <summary>
        /// The FitOptions which are currently being used for the executing fit
        /// </summary>
        public FitOptions Options { get; private set; }
        /// <summary>
        /// Gets the overall progress of the current run - a value from 0.0 - 1.0 The overall progress
        /// includes the number of sequences being run (which is incremented for every sequence added to the list by <see cref="Initialise"/>)
        /// </summary>
        public float OverallProgress => !Running ? 0 : (CurrentSequenceProgress + Convert.ToSingle(NumberOfSequencesCompleted)) / NumberOfSequencesBeingRun;
        /// <summary>
        /// Gets the progress of the current fit sequence - a number between 0.0 - 1.0
        /// </summary>
        public float CurrentSequenceProgress => CurrentSequence?.Progress ?? 0;

        /// <summary>
        /// Takes the next sequence from the FitSequencesToRun queue and starts running it
        /// </summary>
        public void StartNewFit(IRController controller)
        {
            // An empty queue is ignored, but NextFitSequenceIndex is not range-checked here, so a
            // caller must not call this once the queue has been consumed.
            if (!FitSequencesToRunIds.Any())
                return;


            // Options are copied from the model per sequence so later edits to the model's options
            // do not affect a fit already started.
            Options = new FitOptions(Model.FitOptions) { UseExtraSolver = extraSolverOptions };
            CurrentSequenceId = FitSequencesToRunIds[NextFitSequenceIndex];
            NextFitSequenceIndex++;

            // Stopping any previous sequence first keeps two sequences from fitting at the same
            // time.
            CurrentSequence?.Stop();
            if (CurrentSequenceId.IsEpaFitSequence)
            {
                // The combined run needs SFO, DFOP and IORE parent compartments in the topology;
                // First throws if any of them is absent.
                var sfo = Model.GetTopology(Model.Data[CurrentSequenceId.DataIndex])
                        .ParentCompartments.First(x => x.Model.Type == ModelType.SFO);
                var dfop = Model.GetTopology(Model.Data[CurrentSequenceId.DataIndex])
                        .ParentCompartments.First(x => x.Model.Type == ModelType.DFOP);
                var iore = Model.GetTopology(Model.Data[CurrentSequenceId.DataIndex])
                        .ParentCompartments.First(x => x.Model.Type == ModelType.IORE);
                CurrentSequence = new EpaFitSequence(sfo, dfop, iore, parameterEstimator);
            }
            else
            {
                var compartmentToRun = Model.GetTopology(Model.Data[CurrentSequenceId.DataIndex])
                    .ParentCompartments[CurrentSequenceId.ModelIndex];
                // Automatic parameters must be written before the FitSequence is built and
                // started, since the sequence reads the compartment's initial values.
                TryApplyAutomaticParameters(compartmentToRun);

                CurrentSequence = new FitSequence(compartmentToRun);
            }

            // Handlers are attached to each new sequence; the old sequence's handlers are not
            // removed, so it must not raise further events after being stopped.
            CurrentSequence.FitStepStarted += CurrentSequence_FitStepStarted;
            CurrentSequence.FitStepComplete += CurrentSequence_FitStepComplete;
            CurrentSequence.FitComplete += CurrentSequence_FitComplete;
            CurrentSequence.FitStepProgress += CurrentSequence_FitStepProgress;

            // Running is set before StartFitting, so a sequence that completes synchronously still
            // sees the runner as running and advances the queue.
            Running = true;
            CurrentSequence.StartFitting(
                controller,
                Model.Data[CurrentSequenceId.DataIndex],
                Options,
                Model.ComponentNameMap);

            FitStarted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Overwrites the initial tb (hockey stick) or N (IORE) with an estimate from the parent
        /// data, only for the compartment named "Parent" and only when the matching option is on.
        /// </summary>
        void TryApplyAutomaticParameters(Compartment compartmentToRun)
        {
            // Points with a NaN time or parent concentration are dropped so the estimator only
            // sees measured values.
            var parentData = Model.Data[CurrentSequenceId.DataIndex]
                                  .Data
                                  .Select(x => new PointD(x.Time, x.Concentrations["Parent"]))
                                  .Where(x => !double.IsNaN(x.X) && !double.IsNaN(x.Y));
            switch (compartmentToRun.Model.Type)
            {
                case ModelType.HS:
                    if (Options.UseAutomaticHockeyStickBreakPoint && compartmentToRun.Name == "Parent")
                    {
                        // Throws if no estimator was supplied and the option is on, because
                        // parameterEstimator is used without a null check.
                        var estimatedBreakPoint = parameterEstimator.FindEstimatedHockeyStickBreakPoint(parentData);
                        var lowerLimit = compartmentToRun.Model.Parameters[ModelParameterNames.tb].LowerLimit;
                        var upperLimit = compartmentToRun.Model.Parameters[ModelParameterNames.tb].UpperLimit;
                        // A NaN estimate leaves the configured initial value untouched.
                        if (!double.IsNaN(estimatedBreakPoint))
                        {
                            // Comparing at six significant figures keeps an estimate that rounds
                            // onto a limit strictly inside it: a lower limit of 1 with an estimate
                            // of 0.9999999 gives 1 plus the six-figure epsilon at 1.
                            if (lowerLimit != null
                                && MoreMath.RoundToSignificantFigures(estimatedBreakPoint, ModelToR.BoundMarginSignificantFigures) <=
                                    MoreMath.RoundToSignificantFigures(lowerLimit.Value, ModelToR.BoundMarginSignificantFigures))
                            {
                                estimatedBreakPoint = lowerLimit.Value + MoreMath.GetEpsilonAtSignificantFigures(lowerLimit.Value, ModelToR.BoundMarginSignificantFigures);
                            }
                            else if (upperLimit != null
                                && MoreMath.RoundToSignificantFigures(estimatedBreakPoint, ModelToR.BoundMarginSignificantFigures) >=
                                    MoreMath.RoundToSignificantFigures(upperLimit.Value, ModelToR.BoundMarginSignificantFigures))
                            {
                                estimatedBreakPoint = upperLimit.Value - MoreMath.GetEpsilonAtSignificantFigures(upperLimit.Value, ModelToR.BoundMarginSignificantFigures);
                            }
                            compartmentToRun.Model.Parameters[ModelParameterNames.tb].InitialValue = estimatedBreakPoint;
                        }
                    }
                    break;
                case ModelType.IORE:
                    if (Options.UseAutomaticIoreParameters && compartmentToRun.Name == "Parent")
                    {
                        var estimatedN = parameterEstimator.FindEstimatedIoreExponent(parentData);
                        var lowerLimit = compartmentToRun.Model.Parameters[ModelParameterNames.N].LowerLimit;
                        var upperLimit = compartmentToRun.Model.Parameters[ModelParameterNames.N].UpperLimit;
                        if (!double.IsNaN(estimatedN))
                        {
                            if (lowerLimit != null
                                && MoreMath.RoundToSignificantFigures(estimatedN, ModelToR.BoundMarginSignificantFigures) <=
                                    MoreMath.RoundToSignificantFigures(lowerLimit.Value, ModelToR.BoundMarginSignificantFigures))
                            {
                                estimatedN = lowerLimit.Value + MoreMath.GetEpsilonAtSignificantFigures(lowerLimit.Value, ModelToR.BoundMarginSignificantFigures);
                            }
                            else if (upperLimit != null
                                && MoreMath.RoundToSignificantFigures(estimatedN, ModelToR.BoundMarginSignificantFigures) >=
                                    MoreMath.RoundToSignificantFigures(upperLimit.Value, ModelToR.BoundMarginSignificantFigures))
                            {
                                estimatedN = upperLimit.Value - MoreMath.GetEpsilonAtSignificantFigures(upperLimit.Value, ModelToR.BoundMarginSignificantFigures);
                            }
                            compartmentToRun.Model.Parameters[ModelParameterNames.N].InitialValue = estimatedN;
                        }
                        // k is reset to 0.1 whenever automatic IORE parameters are used, even if
                        // the N estimate was NaN.
                        compartmentToRun.Model.Parameters[ModelParameterNames.k].InitialValue = 0.1;
                    }
                    break;
            }
        }

        void CurrentSequence_FitStepProgress(AbstractFitSequence sourceSequence, FitStep step, double value, string identifier)
        {
            progressDictionary[identifier] = value;
            FitProgress?.Invoke(this, new EventArgs());
        }
        void CurrentSequence_FitComplete(object sender, EventArgs e)
        {
            // Running stays true only while queued sequences remain; listeners of FitComplete see
            // that state before the next sequence starts.
            NumberOfSequencesCompleted++;
            Running = NextFitSequenceIndex < FitSequencesToRunIds.Count;
            FitComplete?.Invoke(this, new EventArgs());

            if (Running)
            {
                // The controller of the finished sequence is reused so the whole queue runs on the
                // same controller.
                StartNewFit(CurrentSequence.Controller);
            }
        }

        /// <summary>
        /// Builds the queue data set by data set: every selected model for a data set, then its
        /// combined run if requested. Two data sets and three models with the combined run give
        /// eight sequences.
        /// </summary>
        public void Initialise(IEnumerable<int> modelIndices, IEnumerable<int> dataSetIndices, ExtraSolverOptions extraSolverOptions, bool includeEpaCombinedRun)
        {
            // Data set indices are materialised once, since the sequence is enumerated in a loop.
            if (!(dataSetIndices is IList<int> indices))
                indices = dataSetIndices.ToList();

            FitSequencesToRunIds.Clear();
            CompletedFits.Clear();
            foreach (var dataIndex in indices)
            {
                foreach (var modelIndex in modelIndices)
                    FitSequencesToRunIds.Add(new FitSequenceIdentifier
                    {
                        ModelIndex = modelIndex,
                        DataIndex = dataIndex
                    });

                if (includeEpaCombinedRun)
                    FitSequencesToRunIds.Add(new FitSequenceIdentifier { DataIndex = dataIndex, IsEpaFitSequence = true });
            }
            NextFitSequenceIndex = 0;
            NumberOfSequencesCompleted = 0;
            this.extraSolverOptions = extraSolverOptions;
        }

        /// <summary>
        /// Exclude the given sequences, which have previously been added to this instance by <see cref="Initialise"/>
        /// </summary>
        /// <param name="toExclude">The sequences to exclude.</param>
        public void Exclude(IEnumerable<CompletedFitSequence> toExclude)
        {
            // A null list excludes nothing. Matching is by display name, and only the last queued
            // entry with that name is removed for each item.
            foreach (var item in toExclude ?? Enumerable.Empty<CompletedFitSequence>())
            {
                for (var index = FitSequencesToRunIds.Count - 1; index >= 0; index--)
                    if (item.DisplayName == FitSequencesToRunIds[index].GetName(Model, Model.FitOptions))
                    {
                        FitSequencesToRunIds.RemoveAt(index);
                        break;
                    }
            }
        }

        /// <summary>
        /// Gets the last progress value reported on the fit currently running.
        /// </summary>
        /// <param name="identifier">The internal identifier for the progress item.</param>
        public double GetLastProgressValue(string identifier)
        {
            // Returns NaN when nothing is running or no value has been reported under that
            // identifier since the last step completed.
            if (!Running || !progressDictionary.ContainsKey(identifier))
                return double.NaN;

            return progressDictionary[identifier];
        }
        /// <summary>
        /// Stop the current fit, and clear the queue of fits
        /// </summary>
        public void Stop()
        {
            // FitComplete is raised here only if the runner was running and the sequence actually
            // stopped, so a stop while idle raises no event.
            var oldValue = Running;
            Running = false;
            if (CurrentSequence != null)
            {
                CurrentSequence.Stop();
                if (oldValue && !CurrentSequence.Running)
                    FitComplete?.Invoke(this, new EventArgs());
            }
            // Clearing the queue also makes NumberOfSequencesBeingRun zero.
            FitSequencesToRunIds.Clear();
        }
        /// <summary>
        /// Stops the current run and clears the completed fits list
        /// </summary>
        public void Clear()
        {
            Stop();

            CompletedFits.Clear();
        }

        void CurrentSequence_FitStepStarted(AbstractFitSequence source, FitStep step, int stepIndex,
            int totalSteps)
        {
            var id = new FitStepIdentifier { Step = step, Id = CurrentSequenceId };
            FitStepStarted?.Invoke(this, id);
        }
        void CurrentSequence_FitStepComplete(AbstractFitSequence source, FitStep step, int stepIndex, int totalSteps)
        {
            var id = new FitStepIdentifier { Step = step, Id = CurrentSequenceId };
            CompletedFits.Add(id);

            FitStepComplete?.Invoke(this, id);

            // Progress values belong to one step; clearing them after listeners are notified keeps
            // the next step from reporting old values.
            progressDictionary.Clear();
        }
    }
}
