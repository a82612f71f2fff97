/*
 * Tests one FitStep against R output captured from the program's R functions. A test hands the
 * output line by line to the parser through the recording controller. The step's results then hold
 * the parameter table, correlations, chi-square levels, disappearance times, statistics, the data
 * rows and the modelled curve, and the step must report completion exactly once, even when R's
 * exit follows.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Execution
{
    using System.Collections.Generic;
    using System.Linq;
    using Com.Norritor.Cake.CakeApp.Execution;
    using Com.Norritor.Cake.CakeApp.Model;
    using Xunit;

    public class FitStepTests
    {
        /// <summary>
        /// R's output for a Parent (SFO) to A1 (SFO) fit, captured from the program's R functions;
        /// the data and plot tables are cut short.
        /// </summary>
        private const string CapturedOutput = @"<FIT IS STARTING>
Model cost at call  1 : 136.3442
IRLS iteration at 4 - Error variance change: 1.35121e-06

Optimised parameters:
                 Estimate   Std.Error t.value   Pr(>t)  Lower90CI Upper90CI  Lower95CI  Upper95CI 
Parent_0         100.2441   0.4577419     219   <2e-16   99.40501  101.0832   99.20862   101.2796 
k_Parent       0.09973132 0.001356752  73.507 4.04e-14 0.09724424 0.1022184 0.09666214  0.1028005 
f_Parent_to_A1  0.4186824 0.009658876  43.347 4.62e-12  0.4009766 0.4363882  0.3968325  0.4405323 
k_A1           0.04301862 0.001615548  26.628 3.59e-10 0.04005714 0.0459801   0.039364 0.04667324 

Parameter correlation:
               Parent_0 k_Parent f_Parent_to_A1     k_A1 
Parent_0              1  0.45109       -0.39917 -0.15196 
k_Parent        0.45109        1        -0.5354 -0.33687 
f_Parent_to_A1 -0.39917  -0.5354              1  0.78588 
k_A1           -0.15196 -0.33687        0.78588        1 

Sum of squared residuals: 13
Residual standard error: 1.20185 on 9 degrees of freedom

Chi2 error levels in percent:
         err.min n.optim df 
All data  1.7818       4  8 
Parent     0.242       2  4 
A1        2.2651       2  4 

Estimated disappearance times:
           DT50     DT90 
Parent 6.950145 23.08788 
A1     16.11273 53.52531 

Additional Stats:
            r2     eff 
all    0.99981 0.99981 
Parent 0.99978 0.99978 
A1       0.998 0.99779 

Penalties:
 value 

Data:
   variable observed     err predicted    residual 
3    Parent     74.6 0.57507  74.32254    0.277459 
0    Parent    101.2 0.57507  100.2441   0.9558954 
0        A1        0 0.35367         0           0 
3        A1     10.3 0.35367  10.14908    0.150917 


<PLOT MODEL START>
    time     Parent       A1 
1      0   100.2441        0 
2    0.6   94.31943 2.412101 
3    1.2   88.78461 4.571393 
<PLOT MODEL END>
<FIT IS COMPLETE>";

        /// <summary>
        /// Returns the default topology's first parent with an SFO metabolite, A1, added;
        /// FitSequenceTests uses it too.
        /// </summary>
        internal static Compartment ParentWithMetabolite()
        {
            var parent = new DataModel().DefaultTopology.ParentCompartments[0];
            parent.AddMetabolite(new Compartment("A1", new CompModel(ModelType.SFO, false)));
            return parent;
        }

        [Fact]
        public void CapturedROutputFillsTheResultsAndCompletesTheStepOnce()
        {
            var controller = new RecordingRController();
            var step = new FitStep(ParentWithMetabolite(), new Dictionary<string, FitState> { { "Parent", FitState.FIT }, { "A1", FitState.FIT } });
            var completions = 0;
            var progress = new List<string>();
            step.FitComplete += (s, e) => completions++;
            step.Progress += (s, value, id) => progress.Add(id + " " + value);
            var names = new Dictionary<string, string> { { "Parent", "Parent" }, { "A1", "M1" } };
            step.Fit(new Dictionary<string, double>(), new DataSet(new DataModel()), controller, new FitOptions(), names, new FitStepOptions(false, false, null, null));

            controller.Reply(CapturedOutput);
            // R's exit after a completed fit must not complete the step a second time.
            controller.Exit();

            var results = step.Results;
            Assert.Equal(1, completions);
            // Each progress entry is tagged OLS for a "Model cost at call" line and IRLS for an
            // "Error variance change" line. The value is written with .NET's number format, so
            // 1.35121e-06 reads back as 1.35121E-06.
            Assert.Equal(new[] { "OLS 136.3442", "IRLS 1.35121E-06" }, progress);
            Assert.Equal(new[] { "Parent_0", "k_Parent", "f_Parent_to_A1", "k_A1" }, results.FittedMeans.Keys);
            Assert.Equal(0.04301862, results.FittedMeans["k_A1"]);
            // Parent_0's Pr(>t) entry, "<2e-16", is not a plain number, and the step stores
            // FitStep.TTestEpsilon for it.
            Assert.Equal(FitStep.TTestEpsilon, results.FittedTTests["Parent_0"]);
            Assert.Equal(0.039364, results.FittedLower95CI["k_A1"]);
            Assert.Equal(0.04667324, results.FittedUpper95CI["k_A1"]);
            // The correlations are indexed by row, then by column, as in the printed matrix.
            Assert.Equal(0.78588, results.ParamCorrelations["k_A1"]["f_Parent_to_A1"]);
            Assert.Equal(13, results.SumOfSquaredResiduals);
            // The degrees of freedom are read from "Residual standard error: 1.20185 on 9 degrees
            // of freedom".
            Assert.Equal(9, results.DegreesOfFreedom);
            Assert.Equal(1.7818, results.Chi2.Error);
            // The overall chi-square values come from the "All data" row: err.min 1.7818 and df 8.
            Assert.Equal(8, results.Chi2.DegreesOfFreedom);
            Assert.Equal(0.99981, results.ObservedPredictedR2);
            Assert.False(results.FittedMeansIsInvalid);
            Assert.Empty(results.FormationFractionsOptimisedTo1WithSink);

            var a1 = results.DataResults["A1"];
            Assert.Equal("M1", a1.ExportName);
            Assert.True(a1.Completed);
            Assert.Equal(2.2651, a1.Chi2.Error);
            Assert.Equal(16.11273, a1.Dt50);
            Assert.Equal(0.99779, a1.ModelEfficiency);
            // The modelled values are the A1 column of the plot table, and its time column becomes
            // ModelTimes.
            Assert.Equal(new[] { 0, 2.412101, 4.571393 }, a1.Modelled);
            Assert.Equal(new[] { 0, 0.6, 1.2 }, results.ModelTimes);
            Assert.Equal(new[] { "Parent", "A1" }, results.DataResults.Keys);
            // In the output, Parent's data rows come with time 3 first and then 0, but the results
            // list them by time, and the residuals follow the same order.
            Assert.Equal(new[] { 0.0, 3 }, results.DataResults["Parent"].Times);
            Assert.Equal(new[] { 0.9558954, 0.277459 }, results.DataResults["Parent"].Residuals);
        }

        /// <summary>
        /// A step fitted twice on one controller must be hooked to R's exit only once, so one exit
        /// gives exactly one error.
        /// </summary>
        [Fact]
        public void AStepFittedAgainOnTheSameControllerReportsTheExitOfROnce()
        {
            var controller = new RecordingRController();
            var step = new FitStep(ParentWithMetabolite(), new Dictionary<string, FitState> { { "Parent", FitState.FIT }, { "A1", FitState.FIT } });
            var errors = 0;
            step.ErrorOccurred += (s, e) => errors++;
            var names = new Dictionary<string, string> { { "Parent", "Parent" }, { "A1", "M1" } };
            step.Fit(new Dictionary<string, double>(), new DataSet(new DataModel()), controller, new FitOptions(), names, new FitStepOptions(false, false, null, null));
            step.Fit(new Dictionary<string, double>(), new DataSet(new DataModel()), controller, new FitOptions(), names, new FitStepOptions(true, false, null, null));

            controller.Exit();

            Assert.Equal(1, errors);
        }
    }
}
