namespace Com.Norritor.Cake.CakeApp.Execution
{
    /// <summary>
    /// Per-step choices a fit sequence makes for FitStep and ModelToR: the extra solver, sending an
    /// IORE compartment to R as FOMC, and what an earlier step did, so the report can say so.
    /// </summary>
    public class FitStepOptions
    {
        public FitStepOptions(bool useExtraSolver, bool useFomcModelForIoreFit, bool? didUseFomcFittedMeansForIoreInitials, bool? didUseExtraSolverWhenFittingPrecursorModel, bool didNormaliseFlowFractionsAlready = false)
        {
            UseExtraSolver = useExtraSolver;
            UseFomcModelForIoreFit = useFomcModelForIoreFit;
            DidUseFomcFittedMeansForIoreInitials = didUseFomcFittedMeansForIoreInitials;
            DidUseExtraSolverWhenFittingPrecursorModel = didUseExtraSolverWhenFittingPrecursorModel;
            DidNormaliseFlowFractionsAlready = didNormaliseFlowFractionsAlready;
        }

        public bool UseExtraSolver { get; }

        public bool UseFomcModelForIoreFit { get; }

        public bool? DidUseFomcFittedMeansForIoreInitials { get; }

        public bool? DidUseExtraSolverWhenFittingPrecursorModel { get; }

        /// <summary>
        /// Set when the initial flow fractions were already normalised before the step, so the
        /// step's results say so even if its own normalisation changes nothing.
        /// </summary>
        public bool DidNormaliseFlowFractionsAlready { get; }
    }
}
