using Com.Norritor.Cake.CakeApp.Model;
using System.Collections.Generic;

namespace Com.Norritor.Cake.CakeApp.Execution
{
    public delegate void FitRunnerStepEventHandler(FitRunner source, FitStepIdentifier step);

   /// <summary>
   /// Says how a parameter is treated in a fit: estimated, held fixed, or fitted to the sink.
   /// </summary>
   public enum FitState { FIT, FIXED, FIT_TO_SINK };

    public interface IParameterEstimator
    {
        double FindEstimatedIoreExponent(IEnumerable<PointD> observations);
        double FindEstimatedHockeyStickBreakPoint(IEnumerable<PointD> observations);
    }
}
