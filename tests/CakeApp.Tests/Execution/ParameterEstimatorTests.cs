/*
 * Checks the starting-value estimates the ParameterEstimator derives from a parent's decline: the
 * IORE exponent and the hockey-stick break point.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Execution
{
    using System;
    using System.Linq;
    using Com.Norritor.Cake.CakeApp.Execution;
    using Com.Norritor.Cake.CakeApp.Model;
    using Xunit;

    public class ParameterEstimatorTests
    {
        private static readonly double[] Times = { 0, 1, 3, 7, 14, 21, 28, 42, 60, 90 };

        [Fact]
        public void IoreExponentComesFromTheParentDecline()
        {
            // IORE with N = 2: C = 1 / (1/C0 + k t), each time measured twice.
            var points = Times.SelectMany(t => new[] { new PointD(t, 1 / (1 / 100.0 + 0.001 * t) + 1), new PointD(t, 1 / (1 / 100.0 + 0.001 * t) - 1) });

            Assert.Equal(2, new ParameterEstimator().FindEstimatedIoreExponent(points), 1);
            // Two single points are too few to estimate from, and the result is NaN.
            Assert.True(double.IsNaN(new ParameterEstimator().FindEstimatedIoreExponent(new[] { new PointD(0, 100), new PointD(1, 90) })));
        }

        [Fact]
        public void HockeyStickBreakPointIsWhereTheDeclineChangesRate()
        {
            // k1 = 0.1 up to tb = 14, then k2 = 0.02.
            var points = Times.Select(t => new PointD(t, 100 * Math.Exp(-0.1 * Math.Min(t, 14) - 0.02 * Math.Max(t - 14, 0))));

            Assert.Equal(14, new ParameterEstimator().FindEstimatedHockeyStickBreakPoint(points));
        }
    }
}
