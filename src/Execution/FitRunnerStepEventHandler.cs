/*
 * Delegate for handlers that receive a FitRunner and one identified step.
 */
namespace Com.Norritor.Cake.CakeApp.Execution
{
    public delegate void FitRunnerStepEventHandler(FitRunner source, FitStepIdentifier step);
}
