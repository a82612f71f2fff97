/*
 * Holds the settings that steer fit runs: optimiser choice, tolerances, iteration limits, MCMC
 * seed, extra solver use and the automatic initial-value flags. The parameterless constructor
 * supplies the defaults, and the copy constructor clones an existing set so that either can then
 * change without affecting the other.
 */
namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// How fits are run: the optimiser and its limits, and the automatic initial values.
    /// </summary>
    public class FitOptions
    {
        /// <summary>
        /// The defaults the options form starts with.
        /// </summary>
        public FitOptions()
        {
            // The two automatic initial-value flags are not set here, so both start as false.
            OptimiserType = OptimiserType.IRLS;
            ConvergenceTolerance = 1e-6;
            FitStepIterations = 100;
            IrlsMaxIterations = 10;
            IrlsTolerance = 1e-5;
            McmcIterations = 1000;
            McmcRandomSeed = null;
            UseExtraSolver = ExtraSolverOptions.DoNotUse;
        }

        /// <summary>
        /// Copies all ten properties, all of them value types, so the copy shares no state with
        /// source. A null source throws a NullReferenceException.
        /// </summary>
        public FitOptions(FitOptions source)
        {
            OptimiserType = source.OptimiserType;
            ConvergenceTolerance = source.ConvergenceTolerance;
            FitStepIterations = source.FitStepIterations;
            IrlsMaxIterations = source.IrlsMaxIterations;
            IrlsTolerance = source.IrlsTolerance;
            McmcIterations = source.McmcIterations;
            McmcRandomSeed = source.McmcRandomSeed;
            UseExtraSolver = source.UseExtraSolver;
            UseAutomaticHockeyStickBreakPoint = source.UseAutomaticHockeyStickBreakPoint;
            UseAutomaticIoreParameters = source.UseAutomaticIoreParameters;
        }

        public OptimiserType OptimiserType { get; set; }

        public double ConvergenceTolerance { get; set; }

        public int FitStepIterations { get; set; }

        public int IrlsMaxIterations { get; set; }

        public double IrlsTolerance { get; set; }

        public int McmcIterations { get; set; }

        /// <summary>
        /// Null lets each MCMC run pick its own seed.
        /// </summary>
        public int? McmcRandomSeed { get; set; }

        public ExtraSolverOptions UseExtraSolver { get; set; }

        public bool UseAutomaticHockeyStickBreakPoint { get; set; }

        public bool UseAutomaticIoreParameters { get; set; }
    }
}
