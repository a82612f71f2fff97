/*
 * Parses fit names into their data set, optimiser and model parts, and checks that a name without
 * a parenthesised model part is rejected.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Utilities
{
    using System;
    using Com.Norritor.Cake.CakeApp.Model;
    using Com.Norritor.Cake.CakeApp.UI;
    using Com.Norritor.Cake.CakeApp.Utilities;
    using Xunit;

    public class UniqueFitIdentifierTests
    {
        [Fact]
        public void FitNamesGiveDataSetOptimiserAndModels()
        {
            // The parenthesised part names the parent model first and then the A1 model; with no
            // "with" suffix, the optimiser is IRLS.
            var irls = new UniqueFitIdentifier("Data Set 1 (DFOP, A1=DFOP)");
            // The "(2)" stays in the data set name, and "with MCMC" picks the optimiser.
            var mcmc = new UniqueFitIdentifier("Data Set 1 (2) (HS) with MCMC");
            // The " - IORE" suffix marks a NAFTA fit, and the parent model becomes IORE even
            // though SFO is in the parentheses.
            var nafta = new UniqueFitIdentifier("Soil (SFO) with OLS - IORE");

            Assert.Equal(("Data Set 1", OptimiserType.IRLS, ModelType.DFOP, ModelType.DFOP), (irls.DataSet, irls.OptimiserType, irls.ParentModelType, irls.A1ModelType));
            Assert.Equal(("Data Set 1 (2)", OptimiserType.MCMC, ModelType.HS), (mcmc.DataSet, mcmc.OptimiserType, mcmc.ParentModelType));
            Assert.Equal(("Soil", OptimiserType.OLS, ModelType.IORE, true), (nafta.DataSet, nafta.OptimiserType, nafta.ParentModelType, nafta.IsNafta));
            Assert.True("Soil (SFO)".FitMatchesDataSet("Soil"));
            // Without parentheses around the model, the name cannot be parsed.
            Assert.Throws<ArgumentException>(() => new UniqueFitIdentifier("Soil SFO"));
        }
    }
}
