/*
 * Tests FitResults post-processing. One test swaps the DFOP phases so that k1 is the fast rate,
 * the other flags formation fractions that sum to one. Results builds a final, non-EPA result for
 * an empty data set, holding the given fitted means.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Model
{
    using System.Collections.Generic;
    using Com.Norritor.Cake.CakeApp.Model;
    using Xunit;

    public class FitResultsTests
    {
        private static FitResults Results(ModelType type, params (string name, double value)[] fitted)
        {
            var results = new FitResults(type, "Final", new DataSet(new DataModel()), false, new string[0]);
            foreach (var (name, value) in fitted)
            {
                results.FittedMeans[name] = value;
            }

            return results;
        }

        [Fact]
        public void DfopPhasesAreSwappedWhenK1IsTheSlowRate()
        {
            // k1 = 0.01 is slower than k2 = 0.2, so the phases must be swapped.
            var results = Results(ModelType.DFOP, ("k1_Parent", 0.01), ("k2_Parent", 0.2), ("g_Parent", 0.3));
            results.FittedLower95CI["g_Parent"] = 0.2;
            results.FittedUpper95CI["g_Parent"] = 0.4;
            results.ParamCorrelations["k1_Parent"] = new Dictionary<string, double> { { "k1_Parent", 1 }, { "g_Parent", 0.5 } };
            results.ParamCorrelations["g_Parent"] = new Dictionary<string, double> { { "k1_Parent", 0.5 }, { "g_Parent", 1 } };
            results.DataResults["Parent"] = new CompartmentResults("Parent", "Parent") { Dt50K1 = 69.3, Dt50K2 = 3.47 };

            results.EnsureK1IsDfopFastRate();

            Assert.True(results.DfopParametersHaveBeenTransformed);
            Assert.Equal(0.2, results.FittedMeans["k1_Parent"]);
            Assert.Equal(0.01, results.FittedMeans["k2_Parent"]);
            // After the swap g becomes 1 − 0.3 = 0.7. Its bounds flip and swap: lower 1 − 0.4 =
            // 0.6 and upper 1 − 0.2 = 0.8. The tolerance allows for rounding in the subtraction.
            Assert.Equal(0.7, results.FittedMeans["g_Parent"], 10);
            Assert.Equal(0.6, results.FittedLower95CI["g_Parent"], 10);
            Assert.Equal(0.8, results.FittedUpper95CI["g_Parent"], 10);
            // k1's correlation with g (0.5) moves to k2 and changes sign, because g was replaced
            // by 1 − g. g's correlation with itself stays 1.
            Assert.Equal(-0.5, results.ParamCorrelations["k2_Parent"]["g_Parent"]);
            Assert.Equal(1, results.ParamCorrelations["g_Parent"]["g_Parent"]);
            Assert.Equal(3.47, results.DataResults["Parent"].Dt50K1);
            // Rates 0.1 and 0.1005 are almost equal, so the two-phase model counts as degenerate.
            Assert.True(Results(ModelType.DFOP, ("k1_Parent", 0.1), ("k2_Parent", 0.1005)).ContainsDegenerateHigherOrderModel().results);
        }

        [Fact]
        public void FormationFractionsSummingToOneAreFlaggedOnlyWhenTheCompartmentHasASink()
        {
            // Parent's fractions sum to 0.4 + 0.6 = 1. A1's single 0.9 does not reach one, so only
            // Parent can be flagged.
            var results = Results(ModelType.SFO, ("f_Parent_to_A1", 0.4), ("f_Parent_to_A2", 0.6), ("f_A1_to_B1", 0.9));
            results.Initials["f_Parent_to_A2"] = new ModelParam(0.5);

            var flagged = Assert.Single(results.FormationFractionsOptimisedTo1WithSink);
            Assert.Equal(new[] { "f_Parent_to_A1", "f_Parent_to_A2" }, flagged.Keys);

            // Once A2's fraction is implicit, Parent has no sink, and a sum of one is expected
            // rather than flagged.
            results.Initials["f_Parent_to_A2"].IsImplicit = true;
            Assert.Empty(results.FormationFractionsOptimisedTo1WithSink);
        }
    }
}
