/*
 * Computes estimates from observed points: an IORE exponent and a hockey-stick break point.
 */
using Com.Norritor.Cake.CakeApp.Model;
using System.Collections.Generic;

namespace Com.Norritor.Cake.CakeApp.Execution
{
    public interface IParameterEstimator
    {
        double FindEstimatedIoreExponent(IEnumerable<PointD> observations);
        double FindEstimatedHockeyStickBreakPoint(IEnumerable<PointD> observations);
    }
}
