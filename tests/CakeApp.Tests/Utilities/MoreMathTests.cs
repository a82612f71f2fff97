/*
 * Checks rounding to significant figures, the step size of the last kept figure, and a modulo that
 * stays positive.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Utilities
{
    using Com.Norritor.Cake.CakeApp.Utilities;
    using Xunit;

    public class MoreMathTests
    {
        [Fact]
        public void RoundsToSignificantFiguresAndGivesTheStepOfTheLastOne()
        {
            Assert.Equal(0.0123, MoreMath.RoundToSignificantFigures(0.0123456, 3));
            Assert.Equal(98800, MoreMath.RoundToSignificantFigures(98765, 3));
            // At six figures, 1.5 has its last figure in the fifth decimal place, so the step is
            // 1e-5; zero gets the same step.
            Assert.Equal(1e-5, MoreMath.GetEpsilonAtSignificantFigures(1.5, 6), 12);
            Assert.Equal(1e-5, MoreMath.GetEpsilonAtSignificantFigures(0, 6), 12);
            // Here -1 gives 3, where C#'s % would give -1.
            Assert.Equal(3, MoreMath.Modulo(-1, 4));
        }
    }
}
