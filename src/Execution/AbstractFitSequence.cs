using System;
using System.Collections.Generic;
using System.Linq;
using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.Execution
{
    public delegate void FitSequenceStepEventHandler(AbstractFitSequence source, FitStep step, int stepIndex, int totalSteps);

    public delegate void FitSequenceProgressEventHandler(AbstractFitSequence source, FitStep step, double value, string identifier);

    /// <summary>
    /// Runs a list of fit steps one after another on one R controller. Each step starts when the
    /// one before it is complete, from the values fitted so far: the fitted means of every
    /// completed step are gathered in InitialValues, later steps overwriting earlier ones, and
    /// handed to the next step as its initial values.
    /// </summary>
    public abstract class AbstractFitSequence
    {
        private DataSet dataSet;
        private FitOptions options;
        private Dictionary<string, string> nameMap;
        private int currentStepIndex;
        private Dictionary<string, double> stepInitialValues;

        /// <summary>
        /// Raised after a step has been sent to R.
        /// </summary>
        public event FitSequenceStepEventHandler FitStepStarted;

        /// <summary>
        /// Raised when a step's results are complete, before the next step starts.
        /// </summary>
        public event FitSequenceStepEventHandler FitStepComplete;

        public event FitSequenceProgressEventHandler FitStepProgress;

        /// <summary>
        /// Raised once the last step is complete; not when the sequence is stopped.
        /// </summary>
        public event EventHandler FitComplete;

        public List<FitStep> FitSteps { get; } = new List<FitStep>();

        /// <summary>
        /// The values the next step starts from, keyed by the parameter names R reports.
        /// </summary>
        public Dictionary<string, double> InitialValues { get; } = new Dictionary<string, double>();

        public IRController Controller { get; private set; }

        /// <summary>
        /// The data set and the options of the running fit.
        /// </summary>
        protected DataSet DataSet => dataSet;

        protected FitOptions Options => options;

        public bool Running { get; private set; }

        /// <summary>
        /// The step being fitted, or null before the sequence starts.
        /// </summary>
        public FitStep CurrentStep { get; private set; }

        /// <summary>
        /// The share of steps completed, from 0 to 1.
        /// </summary>
        public float Progress { get; private set; }

        /// <summary>
        /// Fills <see cref="FitSteps"/>, in the order they are to run.
        /// </summary>
        protected abstract void PrepareFitSteps();

        /// <summary>
        /// Builds the steps anew; the last one gives the sequence's final results.
        /// </summary>
        protected void ConstructFitSequence()
        {
            FitSteps.Clear();
            PrepareFitSteps();
            if (FitSteps.Any())
            {
                FitSteps.Last().Final = true;
            }
        }

        /// <summary>
        /// Whether a compartment is fitted with its metabolites (FIT) or, when none of them takes
        /// part in the step, with its outflow going to the sink (FIT_TO_SINK).
        /// </summary>
        protected FitState FitStateForCompartment(Compartment compartment, IEnumerable<Compartment> compartmentsInStep)
        {
            return compartment.HasMetabolites && !compartment.Metabolites.Any(x => compartmentsInStep.Any(y => y.Name == x.Name))
                ? FitState.FIT_TO_SINK
                : FitState.FIT;
        }

        /// <summary>
        /// Starts the first step; the rest follow as each step completes.
        /// </summary>
        /// <param name="controller">The R controller to fit on</param>
        /// <param name="data">The data set to fit</param>
        /// <param name="fitOptions">The fit options</param>
        /// <param name="compartmentNameMap">The internal compartment names with the names the user gave them</param>
        public void StartFitting(IRController controller, DataSet data, FitOptions fitOptions, Dictionary<string, string> compartmentNameMap)
        {
            Controller = controller;
            dataSet = data;
            options = fitOptions;
            nameMap = compartmentNameMap;
            InitialValues.Clear();
            Progress = 0;
            Running = true;
            StartStep(0);
        }

        /// <summary>
        /// Stops following the current step: nothing more is raised and no further step starts.
        /// R itself is left alone.
        /// </summary>
        public void Stop()
        {
            Running = false;
            Detach(CurrentStep);
        }

        /// <summary>
        /// Called before a step starts, to put the values it starts from in place.
        /// </summary>
        /// <param name="stepNumber">The index of the step in FitSteps</param>
        protected virtual void ApplyInitialValues(int stepNumber)
        {
            stepInitialValues = new Dictionary<string, double>(InitialValues);
        }

        /// <summary>
        /// The per-step options: the extra solver is used always, or only in a rerun of a step
        /// whose statistics R could not complete.
        /// </summary>
        protected virtual FitStepOptions GetFitStepOptions(int stepNumber, bool rerun)
        {
            return new FitStepOptions(
                useExtraSolver: options.UseExtraSolver == ExtraSolverOptions.UseAlways || rerun,
                useFomcModelForIoreFit: false,
                didUseFomcFittedMeansForIoreInitials: null,
                didUseExtraSolverWhenFittingPrecursorModel: null,
                didNormaliseFlowFractionsAlready: rerun && FitSteps[stepNumber].Results.FlowFractionsNormalized);
        }

        private void StartStep(int stepNumber, bool rerun = false)
        {
            currentStepIndex = stepNumber;
            CurrentStep = FitSteps[stepNumber];
            if (!rerun)
            {
                ApplyInitialValues(stepNumber);
            }

            CurrentStep.FitComplete += Step_FitComplete;
            CurrentStep.ErrorOccurred += Step_ErrorOccurred;
            CurrentStep.Progress += Step_Progress;
            CurrentStep.Fit(stepInitialValues, dataSet, Controller, options, nameMap, GetFitStepOptions(stepNumber, rerun));
            if (!rerun)
            {
                FitStepStarted?.Invoke(this, CurrentStep, stepNumber, FitSteps.Count);
            }
        }

        private void Detach(FitStep step)
        {
            if (step != null)
            {
                step.FitComplete -= Step_FitComplete;
                step.ErrorOccurred -= Step_ErrorOccurred;
                step.Progress -= Step_Progress;
            }
        }

        private void Step_Progress(FitStep source, double progress, string identifier)
        {
            FitStepProgress?.Invoke(this, source, progress, identifier);
        }

        private void Step_FitComplete(object sender, EventArgs e)
        {
            var step = (FitStep)sender;
            Detach(step);
            if (!Running)
            {
                return;
            }

            var results = step.Results;
            var failed = results.ErrorMessage != null || results.FittedMeansIsInvalid;
            if (failed && options.UseExtraSolver == ExtraSolverOptions.UseIfRequired && results.UsedExtraSolver != true)
            {
                StartStep(currentStepIndex, true);
                return;
            }

            foreach (var fitted in results.FittedMeans)
            {
                InitialValues[fitted.Key] = fitted.Value;
            }

            var stepNumber = currentStepIndex;
            Progress = (float)(stepNumber + 1) / FitSteps.Count;
            FitStepComplete?.Invoke(this, step, stepNumber, FitSteps.Count);
            if (!Running)
            {
                return;
            }

            if (stepNumber + 1 < FitSteps.Count)
            {
                StartStep(stepNumber + 1);
            }
            else
            {
                Running = false;
                FitComplete?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// R stopped while the step was running: the sequence cannot go on, and no more is sent
        /// to the R that has gone.
        /// </summary>
        private void Step_ErrorOccurred(object sender, EventArgs e)
        {
            Stop();
        }
    }
}
