using System;
using System.Collections.Generic;
using System.Linq;
using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.Execution
{
    /// <summary>
    /// Estimates starting values from the parent's observations (time, concentration), so that an
    /// IORE or hockey-stick fit starts near its answer. Replicates are averaged per time first.
    /// Each estimate is NaN when the data cannot give one.
    /// </summary>
    public class ParameterEstimator : IParameterEstimator
    {
        /// <summary>
        /// IORE is dC/dt = -k C^N, so ln(-dC/dt) = ln k + N ln C: N is the slope of the log of the
        /// decline rate between successive times against the log of the mean concentration there.
        /// </summary>
        public double FindEstimatedIoreExponent(IEnumerable<PointD> observations)
        {
            var means = MeansByTime(observations);
            var logRate = new List<double>();
            var logConcentration = new List<double>();
            for (var i = 0; i + 1 < means.Count; i++)
            {
                var decline = means[i].Y - means[i + 1].Y;
                if (decline > 0 && means[i + 1].Y > 0)
                {
                    logRate.Add(Math.Log(decline / (means[i + 1].X - means[i].X)));
                    logConcentration.Add(Math.Log((means[i].Y + means[i + 1].Y) / 2));
                }
            }

            return Slope(logConcentration, logRate);
        }

        /// <summary>
        /// The hockey stick is SFO at rate k1 up to tb and at k2 after it, so ln C is two straight
        /// lines meeting at tb. Each time strictly inside the data is tried as tb, fitting
        /// ln C = a - k1 t - (k2 - k1) max(0, t - tb) by least squares; the best fit gives tb.
        /// </summary>
        public double FindEstimatedHockeyStickBreakPoint(IEnumerable<PointD> observations)
        {
            var points = MeansByTime(observations).Where(x => x.Y > 0).ToList();
            var bestBreakPoint = double.NaN;
            var bestSquaredResiduals = double.PositiveInfinity;
            for (var candidate = 1; candidate < points.Count - 1; candidate++)
            {
                var breakPoint = points[candidate].X;
                var rows = points.Select(p => new[] { 1, p.X, Math.Max(0, p.X - breakPoint) }).ToList();
                var coefficients = LeastSquares(rows, points.Select(p => Math.Log(p.Y)).ToList());
                if (coefficients == null)
                {
                    continue;
                }

                var squaredResiduals = points.Select((p, i) => Math.Log(p.Y) - rows[i].Zip(coefficients, (x, c) => x * c).Sum()).Sum(r => r * r);
                if (squaredResiduals < bestSquaredResiduals)
                {
                    bestSquaredResiduals = squaredResiduals;
                    bestBreakPoint = breakPoint;
                }
            }

            return bestBreakPoint;
        }

        private static List<PointD> MeansByTime(IEnumerable<PointD> observations)
        {
            return observations
                .Where(x => !double.IsNaN(x.X) && !double.IsNaN(x.Y))
                .GroupBy(x => x.X)
                .OrderBy(x => x.Key)
                .Select(x => new PointD(x.Key, x.Average(p => p.Y)))
                .ToList();
        }

        private static double Slope(IList<double> x, IList<double> y)
        {
            if (x.Count < 2)
            {
                return double.NaN;
            }

            var meanX = x.Average();
            var meanY = y.Average();
            var sxx = x.Sum(v => (v - meanX) * (v - meanX));
            var sxy = x.Zip(y, (a, b) => (a - meanX) * (b - meanY)).Sum();
            return sxx > 0 ? sxy / sxx : double.NaN;
        }

        /// <summary>
        /// Solves the normal equations by Gaussian elimination; null when they are singular.
        /// </summary>
        private static double[] LeastSquares(IList<double[]> rows, IList<double> values)
        {
            var size = rows[0].Length;
            var matrix = new double[size, size + 1];
            for (var i = 0; i < size; i++)
            {
                for (var j = 0; j < size; j++)
                {
                    matrix[i, j] = rows.Sum(r => r[i] * r[j]);
                }

                matrix[i, size] = rows.Select((r, n) => r[i] * values[n]).Sum();
            }

            for (var column = 0; column < size; column++)
            {
                var pivot = Enumerable.Range(column, size - column).OrderByDescending(r => Math.Abs(matrix[r, column])).First();
                if (Math.Abs(matrix[pivot, column]) < 1e-12)
                {
                    return null;
                }

                for (var j = 0; j <= size; j++)
                {
                    var swap = matrix[column, j];
                    matrix[column, j] = matrix[pivot, j];
                    matrix[pivot, j] = swap;
                }

                for (var r = 0; r < size; r++)
                {
                    if (r != column)
                    {
                        var factor = matrix[r, column] / matrix[column, column];
                        for (var j = column; j <= size; j++)
                        {
                            matrix[r, j] -= factor * matrix[column, j];
                        }
                    }
                }
            }

            return Enumerable.Range(0, size).Select(i => matrix[i, size] / matrix[i, i]).ToArray();
        }
    }
}
