/*
 * Holds fit statistics: a Chi2 value, observed-versus-predicted R² and model efficiency.
 */
namespace Com.Norritor.Cake.CakeApp.Execution
{
    public interface IResultsWithStatistics
    {
        Chi2 Chi2 { get; set; }
        double ObservedPredictedR2 { get; set;  }
        double ModelEfficiency { get; set; }
    }
}
