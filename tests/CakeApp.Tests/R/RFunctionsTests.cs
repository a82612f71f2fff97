/*
 * Fits data built from known curves through FitStep, with R started by FitRunnerTests. The tests
 * check that the fitted parameters, DT50s, weighting, seeds and flow fractions come out as
 * expected. Data gives every time two replicates, and Fit marks every compartment in the tree for
 * fitting. Run subscribes to the step's events, starts R, calls Fit, waits for the completion
 * event and stops R in a finally block.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.R
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Com.Norritor.Cake.CakeApp.Execution;
    using Com.Norritor.Cake.CakeApp.Model;
    using Com.Norritor.Cake.CakeApp.Tests.Execution;
    using Xunit;

    /// <summary>
    /// The program's R functions (src/R) fitting data made from known parameters, run through
    /// FitStep and a real R started as the program starts it. Each time has two replicates 1% above
    /// and below the model, so the means lie on the curve and the fits should find it again.
    /// </summary>
    public class RFunctionsTests
    {
        /// <summary>
        /// Eleven times with two replicates each give 22 observations per compartment, which is the
        /// count checked against Fitted.
        /// </summary>
        private static readonly double[] Times = { 0, 1, 3, 7, 14, 21, 28, 42, 56, 84, 120 };

        /// <summary>
        /// Maps each compartment to the exported name that every fit is given.
        /// </summary>
        private static readonly Dictionary<string, string> Names =
            new Dictionary<string, string> { { "Parent", "Parent" }, { "A1", "M1" }, { "B1", "M2" } };

        [Theory]
        [InlineData(ModelType.SFO)]
        [InlineData(ModelType.FOMC)]
        [InlineData(ModelType.DFOP)]
        [InlineData(ModelType.HS)]
        [InlineData(ModelType.IORE)]
        public void EachParentModelFindsItsParametersAndDt50Again(ModelType type)
        {
            var model = new DataModel();
            // Picks the default parent whose model type matches the theory case. First throws if
            // the default topology has no parent of that type.
            var parent = model.DefaultTopology.ParentCompartments.First(x => x.Model.Type == type);
            Func<double, double> curve;
            Dictionary<string, double> expected;
            double dt50;
            switch (type)
            {
                case ModelType.SFO:
                    // SFO with k 0.05: DT50 = ln 2 / 0.05 ≈ 13.86.
                    curve = t => 100 * Math.Exp(-0.05 * t);
                    expected = new Dictionary<string, double> { { "k_Parent", 0.05 } };
                    dt50 = Math.Log(2) / 0.05;
                    break;
                case ModelType.FOMC:
                    // FOMC with alpha 1.5 and beta 5: DT50 = 5 (2^(1/1.5) - 1) ≈ 5 × 0.587 ≈ 2.94.
                    curve = t => 100 / Math.Pow(t / 5 + 1, 1.5);
                    expected = new Dictionary<string, double> { { "alpha", 1.5 }, { "beta", 5 } };
                    dt50 = 5 * (Math.Pow(2, 1 / 1.5) - 1);
                    break;
                case ModelType.DFOP:
                    curve = t => 100 * (0.4 * Math.Exp(-0.5 * t) + 0.6 * Math.Exp(-0.02 * t));
                    expected = new Dictionary<string, double> { { "k1_Parent", 0.5 }, { "k2_Parent", 0.02 }, { "g_Parent", 0.4 } };
                    // Root of 0.4 exp(-0.5 t) + 0.6 exp(-0.02 t) = 0.5.
                    dt50 = 9.468824;
                    break;
                case ModelType.HS:
                    // Hockey stick with its break at 12. ln 2 / 0.15 ≈ 4.62 comes before the
                    // break, so DT50 uses k1 alone.
                    curve = t => 100 * Math.Exp(-0.15 * Math.Min(t, 12) - 0.02 * Math.Max(t - 12, 0));
                    expected = new Dictionary<string, double> { { "k1", 0.15 }, { "k2", 0.02 }, { "tb", 12 } };
                    dt50 = Math.Log(2) / 0.15;
                    break;
                default:
                    // IORE with N 1.6, C0 100 and k 0.005: DT50 = (2^0.6 - 1) / (0.6 × 0.005 ×
                    // 100^0.6) ≈ 0.5157 / 0.04755 ≈ 10.85.
                    curve = t => Math.Pow(Math.Pow(100, -0.6) + 0.6 * 0.005 * t, -1 / 0.6);
                    expected = new Dictionary<string, double> { { "k_Parent", 0.005 }, { "N", 1.6 } };
                    dt50 = (Math.Pow(2, 0.6) - 1) / (0.6 * 0.005 * Math.Pow(100, 0.6));
                    break;
            }

            var results = Fit(parent, Data(("Parent", curve)), new FitOptions { OptimiserType = OptimiserType.OLS });

            Assert.Null(results.ErrorMessage);
            // A precision of 0 compares both values rounded to whole numbers.
            Assert.Equal(100, results.FittedMeans["Parent_0"], 0);
            foreach (var parameter in expected)
            {
                // Each parameter must be within 2% of its true value. The message names the
                // parameter and its fitted value.
                Assert.True(Math.Abs(results.FittedMeans[parameter.Key] / parameter.Value - 1) < 0.02,
                    parameter.Key + " " + results.FittedMeans[parameter.Key]);
            }

            var parentResults = results.DataResults["Parent"];
            Assert.Equal(dt50, parentResults.Dt50, 1);
            Assert.Equal(Times.Length * 2, parentResults.Fitted.Count);
            Assert.Equal(results.ModelTimes.Count, parentResults.Modelled.Count);
            // Dt50K1 is a number only for DFOP and HS. Each representative half-life is a number
            // only for its own model type.
            Assert.Equal(type == ModelType.DFOP || type == ModelType.HS, !double.IsNaN(parentResults.Dt50K1));
            Assert.Equal(type == ModelType.FOMC, !double.IsNaN(results.FomcRepresentativeHalfLife));
            Assert.Equal(type == ModelType.IORE, !double.IsNaN(results.IoreRepresentativeHalfLife));
        }

        [Fact]
        public void IrlsReweightsParentAndMetaboliteByTheirErrorVariances()
        {
            var parent = ParentForming(("A1", ModelType.SFO));
            var progress = new List<string>();
            // A1 follows the SFO-to-SFO formation curve with fraction 0.6, parent k 0.1 and A1 k
            // 0.03. The curve is zero at t = 0.
            var results = Fit(parent, Data(("Parent", t => 100 * Math.Exp(-0.1 * t)),
                ("A1", t => 0.6 * 100 * 0.1 / (0.03 - 0.1) * (Math.Exp(-0.1 * t) - Math.Exp(-0.03 * t)))),
                new FitOptions(), progress);

            Assert.Null(results.ErrorMessage);
            // Default options must report an IRLS stage through the Progress event.
            Assert.Contains("IRLS", progress);
            Assert.Equal(0.1, results.FittedMeans["k_Parent"], 3);
            Assert.Equal(0.6, results.FittedMeans["f_Parent_to_A1"], 2);
            Assert.Equal(0.03, results.FittedMeans["k_A1"], 3);
            // A1's M0 is fixed by default, so it is not estimated.
            Assert.False(results.FittedMeans.ContainsKey("A1_0"));
            Assert.Equal(Math.Log(2) / 0.03, results.DataResults["A1"].Dt50, 1);
            // Each compartment's residuals are divided by their own root mean square, so the
            // reweighted sum of squares is the number of observations.
            Assert.Equal(results.DataResults.Values.Sum(x => x.Observed.Count), results.SumOfSquaredResiduals, 3);
            // The four estimated parameters are k_Parent, f_Parent_to_A1, k_A1 and Parent_0, which
            // is estimated as in the parent-only test.
            Assert.Equal(4, results.Chi2.Parameters);
        }

        [Fact]
        public void McmcRerunWithTheSeedItChoseRepeatsItsChain()
        {
            var parent = new DataModel().DefaultTopology.ParentCompartments[0];
            // The step is built directly so that the same object can be run twice.
            var step = new FitStep(parent, new Dictionary<string, FitState> { { "Parent", FitState.FIT } });
            var data = Data(("Parent", t => 100 * Math.Exp(-0.1 * t)));
            var options = new FitOptions { OptimiserType = OptimiserType.MCMC, McmcIterations = 300 };
            var progress = new List<string>();

            var first = Run(step, data, options, progress);
            var seed = first.MCMCSeed;
            // ToList takes a snapshot of the first run's pairs, so the final comparison is against
            // those values and their order.
            var means = first.FittedMeans.ToList();
            // The options still hold no seed, so the step sends the one R reported for its last run.
            var second = Run(step, data, options, progress);

            Assert.Null(second.ErrorMessage);
            // A seed of zero would mean R reported none for the first run.
            Assert.NotEqual(0, seed);
            Assert.Equal(seed, second.MCMCSeed);
            Assert.Contains("MCMC", progress);
            Assert.Equal(means, second.FittedMeans.ToList());
            Assert.Equal(0.1, second.FittedMeans["k_Parent"], 2);
            // The true rate must lie inside the 95% interval.
            Assert.True(second.FittedLower95CI["k_Parent"] < 0.1 && 0.1 < second.FittedUpper95CI["k_Parent"]);
        }

        [Fact]
        public void AllParametersFixedGiveTheModelWithoutFitting()
        {
            var parent = ParentForming(("A1", ModelType.SFO));
            var a1 = parent.Metabolites[0];
            // Every parameter is fixed at its true value, so nothing is left for the optimiser to
            // estimate.
            parent.Model.M0.IsFixed = true;
            parent.Model.Parameters["k"].IsFixed = true;
            parent.FlowFractions[a1].InitialValue = 0.6;
            parent.FlowFractions[a1].IsFixed = true;
            a1.Model.Parameters["k"].InitialValue = 0.03;
            a1.Model.Parameters["k"].IsFixed = true;
            Func<double, double> a1Curve = t => 0.6 * 100 * 0.1 / (0.03 - 0.1) * (Math.Exp(-0.1 * t) - Math.Exp(-0.03 * t));

            var results = Fit(parent, Data(("Parent", t => 100 * Math.Exp(-0.1 * t)), ("A1", a1Curve)), new FitOptions());

            Assert.Null(results.ErrorMessage);
            // With nothing estimated, FittedMeans is empty and Chi2 counts zero parameters.
            Assert.Empty(results.FittedMeans);
            Assert.Equal(Math.Log(2) / 0.1, results.DataResults["Parent"].Dt50, 4);
            var a1Results = results.DataResults["A1"];
            // SFO DT90 = ln 10 / k = 2.3026 / 0.03 ≈ 76.75.
            Assert.Equal(Math.Log(10) / 0.03, a1Results.Dt90, 4);
            for (int i = 0; i < a1Results.Times.Count; i++)
            {
                // The fitted value at each time must match the true curve to three decimals.
                Assert.Equal(a1Curve(a1Results.Times[i]), a1Results.Fitted[i], 3);
            }

            Assert.Equal(0, results.Chi2.Parameters);
            // The ±1% replicates keep the residuals from being zero even on the exact curve.
            Assert.True(results.SumOfSquaredResiduals > 0);
        }

        [Fact]
        public void WithoutSinkTheLastFractionIsWhatTheOthersLeave()
        {
            // Parent (k 0.1) forms A1 (SFO, k 0.05) with fraction 0.3 and, having no sink, B1 (DFOP:
            // k1 0.3, k2 0.02, g 0.5) with the remaining 0.7.
            var parent = ParentForming(("A1", ModelType.SFO), ("B1", ModelType.DFOP));
            parent.HasSink = false;
            // formed(f, k, t) is the amount formed from the parent (k 0.1, start 100) into an SFO
            // pool with fraction f and rate k.
            Func<double, double, double, double> formed = (f, k, t) => f * 100 * 0.1 / (k - 0.1) * (Math.Exp(-0.1 * t) - Math.Exp(-k * t));

            // The DFOP metabolite is written as two SFO pools of 0.35 each: 0.7 × g and 0.7 × (1 -
            // g) with g 0.5, decaying at k1 0.3 and k2 0.02.
            var results = Fit(parent, Data(("Parent", t => 100 * Math.Exp(-0.1 * t)), ("A1", t => formed(0.3, 0.05, t)),
                ("B1", t => formed(0.35, 0.3, t) + formed(0.35, 0.02, t))), new FitOptions { OptimiserType = OptimiserType.OLS });

            Assert.Null(results.ErrorMessage);
            Assert.Equal(0.3, results.FittedMeans["f_Parent_to_A1"], 2);
            // Without a sink, B1's fraction is not estimated; it is what A1 leaves, 1 - 0.3 = 0.7.
            Assert.False(results.FittedMeans.ContainsKey("f_Parent_to_B1"));
            Assert.Equal(0.05, results.FittedMeans["k_A1"], 3);
            Assert.Equal(0.3, results.FittedMeans["k1_B1"], 1);
            Assert.Equal(0.02, results.FittedMeans["k2_B1"], 3);
            Assert.Equal(0.5, results.FittedMeans["g_B1"], 1);
            Assert.Empty(results.Penalties);
        }

        /// <summary>
        /// The parent of a new study's topology with the given metabolites.
        /// </summary>
        private static Compartment ParentForming(params (string Name, ModelType Type)[] metabolites)
        {
            // A new DataModel on each call gives every test a fresh topology.
            var parent = new DataModel().DefaultTopology.ParentCompartments[0];
            foreach (var metabolite in metabolites)
            {
                // The metabolites are added side by side under the parent, in the order given.
                parent.AddMetabolite(new Compartment(metabolite.Name, new CompModel(metabolite.Type, false)));
            }

            return parent;
        }

        private static DataSet Data(params (string Name, Func<double, double> Curve)[] curves)
        {
            var data = new DataSet(new DataModel());
            foreach (var time in Times)
            {
                // The replicates 1.01 and 0.99 average to the curve exactly. For example, the
                // parent at t = 0 gives 101 and 99.
                foreach (var factor in new[] { 1.01, 0.99 })
                {
                    // Each observation carries only the compartments that have curves.
                    var observation = new Observation(time, curves.Select(x => x.Name));
                    foreach (var curve in curves)
                    {
                        observation.SetValue(curve.Name, factor * curve.Curve(time));
                    }

                    data.Data.Add(observation);
                }
            }

            return data;
        }

        /// <summary>
        /// Fits every compartment of the tree in one step.
        /// </summary>
        private static FitResults Fit(Compartment root, DataSet data, FitOptions options, List<string> progress = null)
        {
            // Every compartment name in the tree is set to FIT, so the whole tree is fitted in
            // this one step.
            var step = new FitStep(root, root.Names.ToDictionary(x => x, x => FitState.FIT));
            return Run(step, data, options, progress ?? new List<string>());
        }

        private static FitResults Run(FitStep step, DataSet data, FitOptions options, List<string> progress)
        {
            // Completion is taken from the FitComplete event, not from Fit returning. The handlers
            // are attached before Fit is called.
            var done = new ManualResetEventSlim();
            step.FitComplete += (s, e) => done.Set();
            // Progress identifiers are collected in order, and the tests look for "IRLS" and
            // "MCMC" among them.
            step.Progress += (s, value, identifier) => progress.Add(identifier);
            using (var controller = FitRunnerTests.StartR())
            {
                try
                {
                    step.Fit(new Dictionary<string, double>(), data, controller, options, Names, new FitStepOptions(false, false, null, null));
                    // The wait is capped at two minutes, so a hung R fails the test instead of
                    // blocking it.
                    Assert.True(done.Wait(TimeSpan.FromMinutes(2)), "the fit did not complete");
                }
                finally
                {
                    // The finally block stops R even when the wait assertion throws.
                    controller.Stop();
                }
            }

            return step.Results;
        }
    }
}
