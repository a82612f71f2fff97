/*
 * Relays events from a FitRunner to the UI thread and exposes the runner's state as bindable
 * properties. Each runner event is marshalled through ThreadSyncControl.Invoke onto the control's
 * thread. There the matching Sync method raises change notifications for the affected properties
 * and then forwards the event to this class's own subscribers. The getters read live from the
 * runner, so a new value reaches the UI only when a notification names that property. Exceptions
 * from Invoke are swallowed, so events raised after the control is gone are dropped.
 */
using Com.Norritor.Cake.CakeApp.Execution;
using System;
using System.Linq;
using System.Windows.Forms;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    public class FitRunnerBindings : BaseBindings
    {
        public event EventHandler FitStarted;
        public event EventHandler FitCompleted;
        public event FitRunnerStepEventHandler FitStepStarted;
        public event FitRunnerStepEventHandler FitStepComplete;
        /// <summary>
        /// These names are passed to NotifyMultiple as strings when a fit starts or completes. They
        /// must match the property names below, so renaming a property means updating this array as
        /// well.
        /// </summary>
        string[] runningProperties = new string[] { "Running", "NotRunning", "CurrentFitText", "FitProgressText" };
        /// <summary>
        /// Renotified on every progress event, since the runner's last reported progress values
        /// feed these status properties.
        /// </summary>
        string[] fitStatusProperties = new string[] { "OlsStatus", "AdvancedModelStatus", "StatusVisible" };

        public FitRunnerBindings(Execution.FitRunner runner, Control threadSync)
        {
            Runner = runner;
            ThreadSyncControl = threadSync;
            runner.FitComplete += Runner_FitComplete;
            runner.FitStarted += Runner_FitStarted;
            runner.FitStepStarted += Runner_FitStepStarted;
            runner.FitStepComplete += Runner_FitStepComplete;
            runner.FitProgress += Runner_FitProgress;
        }

        private void Runner_FitStarted(object sender, EventArgs e)
        {
            try
            {
                // Control.Invoke is synchronous, so the runner's thread waits until the handler
                // has finished on the control's thread.
                ThreadSyncControl.Invoke(new EventHandler(FitStartedSync), new object[] { sender, e });
            }
            catch (Exception)
            {
                // Silently fail if the sync control is disposed
            }
        }

        private void Runner_FitComplete(object sender, EventArgs e)
        {
            try
            {
                ThreadSyncControl.Invoke(new EventHandler(FitCompletedSync), new object[] { sender, e });
            }
            catch (Exception)
            {
                // Silently fail if the sync control is disposed
            }
        }

        private void Runner_FitStepComplete(FitRunner source, FitStepIdentifier step)
        {
            try
            {
                ThreadSyncControl.Invoke(new FitRunnerStepEventHandler(FitStepCompleteSync), new object[] { source, step });
            }
            catch (Exception)
            {
                // Silently fail if the sync control is disposed
            }
        }

        private void Runner_FitStepStarted(FitRunner source, FitStepIdentifier step)
        {
            try
            {
                ThreadSyncControl.Invoke(new FitRunnerStepEventHandler(FitStepStartedSync), new object[] { source, step });
            }
            catch (Exception)
            {
                // Silently fail if the sync control is disposed
            }
        }

        private void Runner_FitProgress(object sender, EventArgs e)
        {
            try
            {
                ThreadSyncControl.Invoke(new EventHandler(FitProgressSync), new object[] { sender, e });
            }
            catch (Exception)
            {
                // Silently fail if the sync control is disposed
            }
        }

        private void FitStartedSync(object sender, EventArgs e)
        {
            NotifyMultiple(runningProperties);
            FitStarted?.Invoke(sender, e);
        }

        private void FitCompletedSync(object sender, EventArgs e)
        {
            NotifyMultiple(runningProperties);
            FitCompleted?.Invoke(sender, e);
        }

        private void FitStepCompleteSync(FitRunner source, FitStepIdentifier step)
        {
            // A finished step changes the overall progress, so only PercentComplete is renotified
            // here.
            NotifyPropertyChanged(nameof(PercentComplete));
            FitStepComplete?.Invoke(source, step);
        }

        private void FitStepStartedSync(FitRunner source, FitStepIdentifier step)
        {
            // A new step changes the step name shown, so only CurrentFitText is renotified here.
            NotifyPropertyChanged(nameof(CurrentFitText));
            FitStepStarted?.Invoke(source, step);
        }

        /// <summary>
        /// Progress events are not forwarded to subscribers; they only refresh the status
        /// properties.
        /// </summary>
        private void FitProgressSync(object sender, EventArgs e)
        {
            NotifyMultiple(fitStatusProperties);
        }


        public Control ThreadSyncControl { get; }

        public Execution.FitRunner Runner { get; }

        public bool Running
        {
            get
            {
                return Runner.Running;
            }
        }

        public bool NotRunning
        {
            get
            {
                return !Runner.Running;
            }
        }

        public int PercentComplete
        {
            get
            {
                // The product is truncated, not rounded: an OverallProgress of 0.456 gives 45.6,
                // which becomes 45.
                return (int)(100f * Runner.OverallProgress);
            }
        }

        /// <summary>
        /// Told with the running state, which changes as each sequence starts and completes.
        /// </summary>
        public string FitProgressText
        {
            get
            {
                return Runner.Running ? $"Fitting... ({Runner.NumberOfSequencesCompleted}/{Runner.NumberOfSequencesBeingRun} complete)" : "No fit running";
            }
        }

        public string CurrentFitText
        {
            get
            {
                if (!Runner.Running)
                {
                    return "Not fitting";
                }
                else
                {
                    // A sequence that has not reached its first step reports a starting message
                    // instead of reading the step's name.
                    if (Runner.CurrentSequence.CurrentStep == null)
                        return "Starting new sequence";
                    return "Fitting " + Runner.CurrentSequenceId.GetName(Runner.Model, Runner.Options) + ", step " + Runner.CurrentSequence.CurrentStep.Name();
                }
            }
        }

        public string OlsStatus
        {
            get
            {
#pragma warning disable CA1305 // Specify IFormatProvider
                var result = Runner.GetLastProgressValue("OLS");
                // NaN means no OLS value has been reported yet, which gives an empty string. The
                // cost is formatted with the current culture.
                return double.IsNaN(result) ? string.Empty : "Fit Cost: " + result.ToString();
#pragma warning restore CA1305 // Specify IFormatProvider
            }
        }

        public string AdvancedModelStatus
        {
            get
            {
                // An IRLS value takes precedence over an MCMC value. If both are NaN, the text is
                // empty.
                var result = Runner.GetLastProgressValue("IRLS");
                if (!double.IsNaN(result))
                    return "IRLS Error variance change: " + result.ToString();

                result = Runner.GetLastProgressValue("MCMC");
                if (!double.IsNaN(result))
                    return "MCMC Models tested: " + result.ToString();

                return string.Empty;
            }
        }

        public bool StatusVisible
        {
            get
            {
                // True only when IRLS, OLS and MCMC all have a non-NaN last value. A single NaN
                // hides the status.
                return !new string[] { "IRLS", "OLS", "MCMC" }.Any(s => double.IsNaN(Runner.GetLastProgressValue(s)));
            }
        }
    }
}
