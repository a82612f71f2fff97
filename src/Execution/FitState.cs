/*
 * States a fit step gives each compartment; FIT_TO_SINK when none of its metabolites take part.
 */
namespace Com.Norritor.Cake.CakeApp.Execution
{
   public enum FitState { FIT, FIXED, FIT_TO_SINK };
}
