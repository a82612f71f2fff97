/*
 * Checks that the EPA sequence fits SFO, DFOP and IORE in that order, and that each fit starts
 * from the starting values of its own model rather than from what the previous fit returned. The
 * IORE exponent comes from the ParameterEstimator's reading of the data.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Execution
{
    using System.Collections.Generic;
    using System.Linq;
    using Com.Norritor.Cake.CakeApp.Execution;
    using Com.Norritor.Cake.CakeApp.Model;
    using Xunit;

    public class EpaFitSequenceTests
    {
        [Fact]
        public void EachModelStartsFromItsOwnValuesAndIoreFromTheEstimatedExponent()
        {
            var parents = new DataModel().DefaultTopology.ParentCompartments;
            var data = new DataSet(new DataModel());
            foreach (var t in new[] { 0.0, 1, 3, 7, 14, 28 })
            {
                var observation = new Observation(t, new[] { "Parent" });
                // The data follow IORE with N = 2, C = 1 / (1/C0 + k t) with C0 = 100 and k =
                // 0.001; for example, at t = 28 this gives 1 / (0.01 + 0.028) ≈ 26.3.
                observation.SetValue("Parent", 1 / (1 / 100.0 + 0.001 * t));
                data.Data.Add(observation);
            }

            var sequence = new EpaFitSequence(parents[0], parents[2], parents[4], new ParameterEstimator());
            var controller = new RecordingRController();
            sequence.StartFitting(controller, data, new FitOptions { UseAutomaticIoreParameters = true }, new Dictionary<string, string> { { "Parent", "Parent" } });
            // The SFO reply returns Parent_0 90, yet the later scripts still begin at Parent=100,
            // so fitted values are not carried from one model to the next.
            controller.Reply("<FIT IS STARTING>\nOptimised parameters:\n Estimate\nParent_0 90\nk_Parent 0.5\n\n<FIT IS COMPLETE>");
            controller.Reply("<FIT IS COMPLETE>");

            Assert.Equal(new[] { "SFO", "DFOP", "IORE" }, sequence.FitSteps.Select(x => x.Name()));
            Assert.Contains("state.ini<-c(Parent=100)", controller.Sent[1]);
            var ioreScript = controller.Sent[2];
            Assert.Contains("state.ini<-c(Parent=100)", ioreScript);
            // N=2.0 is the exponent the estimator takes from the simulated decline, which was
            // built with N = 2.
            Assert.Contains("params.ini<-c(k_Parent=0.1,N=2.0", ioreScript);
        }
    }
}
