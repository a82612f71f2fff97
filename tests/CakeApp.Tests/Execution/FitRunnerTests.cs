/*
 * Runs one real fit through R from start to finish. StartR launches R the way the program does. A
 * parent-and-metabolite data set built from known SFO parameters is then fitted by FitRunner, and
 * its last step must give those parameters back. Completion comes through the FitComplete event,
 * so the test waits on an event with a time limit and stops R in a finally block.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Execution
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Com.Norritor.Cake.CakeApp.Execution;
    using Com.Norritor.Cake.CakeApp.Model;
    using Xunit;

    public class FitRunnerTests
    {
        /// <summary>
        /// Starts R as the program does: the R root from R.ini next to the program, found by
        /// FindR, with init commands that source every R file of the program's R folder.
        /// </summary>
        internal static RController StartR()
        {
            var folder = Path.GetDirectoryName(typeof(RController).Assembly.Location);
            var rPath = RController.FindR(new IniFile(Path.Combine(folder, "R.ini")).IniReadValue("R", "Location"));
            // The R files are sourced in ordinal name order, so the order is the same on every
            // run. Backslashes become forward slashes because R treats a backslash inside a string
            // literal as an escape.
            var init = string.Join("\n", Directory.GetFiles(Path.Combine(folder, "R"), "*.R").OrderBy(x => x, StringComparer.Ordinal)
                .Select(x => "source('" + x.Replace('\\', '/') + "')"));
            var workingFolder = Path.Combine(Path.GetTempPath(), "cake-tests");
            Directory.CreateDirectory(workingFolder);
            return new RController(rPath, init, workingFolder, null);
        }

        [Fact]
        public void ParentAndMetaboliteDataFittedInRGiveBackTheirParameters()
        {
            // Parent SFO (M0 100, k 0.1) forms M1 (internal name A1) with fraction 0.6; M1 is SFO
            // with k 0.05.
            var model = new DataModel();
            var parent = model.DefaultTopology.ParentCompartments[0];
            parent.AddMetabolite(new Compartment("A1", new CompModel(ModelType.SFO, false)));
            model.ComponentNameMap["Parent"] = "Parent";
            model.ComponentNameMap["A1"] = "M1";
            var data = new DataSet(model);
            foreach (var t in new[] { 0.0, 1, 3, 7, 14, 21, 28, 42, 60, 90 })
            {
                var observation = new Observation(t, new[] { "Parent", "A1" });
                observation.SetValue("Parent", 100 * Math.Exp(-0.1 * t));
                // This is the exact solution for a metabolite formed from an SFO parent:
                // f·M0·kP/(kM − kP)·(e^(−kP t) − e^(−kM t)). The leading factor is
                // 0.6·100·0.1/(0.05 − 0.1) = −120, and the bracket is negative for t > 0, so the
                // values are positive and start at 0.
                observation.SetValue("A1", 0.6 * 100 * 0.1 / (0.05 - 0.1) * (Math.Exp(-0.1 * t) - Math.Exp(-0.05 * t)));
                data.Data.Add(observation);
            }

            model.Data.Add(data);
            var runner = new FitRunner(model, new ParameterEstimator());
            var done = new ManualResetEventSlim();
            // The event is only awaited here, because the fit finishes while R is answering, not
            // inside StartNewFit.
            runner.FitComplete += (s, e) => done.Set();
            using (var controller = StartR())
            {
                try
                {
                    runner.Initialise(new[] { 0 }, new[] { 0 }, ExtraSolverOptions.DoNotUse, false);
                    runner.StartNewFit(controller);
                    // The wait has a time limit so that an R that hangs fails the test instead of
                    // blocking it.
                    Assert.True(done.Wait(TimeSpan.FromMinutes(3)), "the fit did not complete");
                }
                finally
                {
                    // R is stopped in the finally block, so the process ends even when the wait or
                    // an assertion fails.
                    controller.Stop();
                }
            }

            Assert.False(runner.Running);
            // The runner fits the parent alone, then the metabolite, then both, as FitSequence
            // builds its steps.
            Assert.Equal(new[] { "Parent", "A1", "Final" }, runner.CompletedFits.Select(x => x.Step.Name()));
            var results = runner.CompletedFits.Last().Step.Results;
            Assert.Null(results.ErrorMessage);
            Assert.Equal(0.1, results.FittedMeans["k_Parent"], 3);
            Assert.Equal(0.6, results.FittedMeans["f_Parent_to_A1"], 2);
            Assert.Equal(0.05, results.FittedMeans["k_A1"], 3);
            // For SFO, DT50 = ln 2 / k, which is about 6.93 days for k = 0.1.
            Assert.Equal(Math.Log(2) / 0.1, results.DataResults["Parent"].Dt50, 1);
            Assert.Equal("M1", results.DataResults["A1"].ExportName);
            // All ten observations of the metabolite are kept, including its value of 0 at t = 0.
            Assert.Equal(10, results.DataResults["A1"].Observed.Count);
        }
    }
}
