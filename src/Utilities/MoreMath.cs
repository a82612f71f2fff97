using System;

namespace Com.Norritor.Cake.CakeApp.Utilities
{
    /// <summary>
    /// Rounding to significant figures and a modulo that is never negative.
    /// </summary>
    public static class MoreMath
    {
        /// <summary>
        /// For example 0.0123456 at 3 figures gives 0.0123 and 98765 gives 98800. Zero, NaN and
        /// infinities are returned as they are.
        /// </summary>
        public static double RoundToSignificantFigures(double value, int significantFigures)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
            {
                return value;
            }

            var decimals = significantFigures - 1 - Magnitude(value);
            if (decimals >= 0 && decimals <= 15)
            {
                return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
            }

            var scale = Math.Pow(10, -decimals);
            return Math.Round(value / scale, MidpointRounding.AwayFromZero) * scale;
        }

        /// <summary>
        /// One unit in the last of the significant figures of the value: 1e-5 for 1.5 at 6
        /// figures, 10 for 12345 at 4. Zero counts as a value of magnitude one.
        /// </summary>
        public static double GetEpsilonAtSignificantFigures(double value, int significantFigures)
        {
            return Math.Pow(10, Magnitude(value) + 1 - significantFigures);
        }

        /// <summary>
        /// The remainder in [0, divisor) for a positive divisor: Modulo(-1, 4) is 3.
        /// </summary>
        public static int Modulo(int value, int divisor)
        {
            return ((value % divisor) + divisor) % divisor;
        }

        private static int Magnitude(double value)
        {
            return value == 0 || double.IsNaN(value) || double.IsInfinity(value) ? 0 : (int)Math.Floor(Math.Log10(Math.Abs(value)));
        }
    }
}
