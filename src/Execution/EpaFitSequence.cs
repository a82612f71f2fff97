using System.Linq;
using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.Execution
{
    /// <summary>
    /// The combined run of the EPA (NAFTA) process: the data set is fitted with the SFO, DFOP and
    /// IORE parent models in turn, one step each, every step starting from its own model's
    /// initial values. With automatic IORE parameters on, the IORE step starts from the exponent
    /// estimated from the parent's data, as a single IORE fit does.
    /// </summary>
    public class EpaFitSequence : AbstractFitSequence
    {
        private readonly Compartment[] roots;
        private readonly IParameterEstimator parameterEstimator;

        public EpaFitSequence(Compartment sfo, Compartment dfop, Compartment iore, IParameterEstimator parameterEstimator)
        {
            roots = new[] { sfo, dfop, iore };
            this.parameterEstimator = parameterEstimator;
            ConstructFitSequence();
        }

        protected override void PrepareFitSteps()
        {
            foreach (var root in roots)
            {
                FitSteps.Add(new FitStep(root, root.FlattenedTree.ToDictionary(x => x.Name, x => FitState.FIT), true));
            }
        }

        protected override void ApplyInitialValues(int stepNumber)
        {
            // One model's fitted values are no start for another model.
            InitialValues.Clear();
            if (FitSteps[stepNumber].RootModelType == ModelType.IORE && Options.UseAutomaticIoreParameters && parameterEstimator != null)
            {
                var parentData = DataSet.Data
                    .Select(x => new PointD(x.Time, x.Concentrations.TryGetValue("Parent", out var value) ? value : double.NaN))
                    .Where(x => !double.IsNaN(x.X) && !double.IsNaN(x.Y));
                var estimatedN = parameterEstimator.FindEstimatedIoreExponent(parentData);
                if (!double.IsNaN(estimatedN))
                {
                    InitialValues[FitResultsParameterNames.N] = estimatedN;
                }

                InitialValues[FitResultsParameterNames.ParentK] = 0.1;
            }

            base.ApplyInitialValues(stepNumber);
        }
    }
}
