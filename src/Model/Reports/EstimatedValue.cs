/*
 * Holds one named estimate with its sigma, t-test value and 90% and 95% confidence bounds. While
 * IsImplicit is true every one of these statistic getters returns NaN, but the stored values are
 * kept, so setting the flag back to false exposes them again.
 */
using System.Windows.Forms;
using Com.Norritor.Cake.CakeApp.Execution;
using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    internal class EstimatedValue
    {
        public string Name { get; set; }

        public double Value { get; set; }

        private double sigma;

        public double Sigma
        {
            get => IsImplicit ? double.NaN : sigma;
            set => sigma = value;
        }

        private double tTest;

        public double TTest
        {
            get => IsImplicit ? double.NaN : tTest;
            set => tTest = value;
        }

        private double lower90Ci;

        public double Lower90CI
        {
            get => IsImplicit ? double.NaN : lower90Ci;
            set => lower90Ci = value;
        }

        private double upper90Ci;

        public double Upper90CI
        {
            get => IsImplicit ? double.NaN : upper90Ci;
            set => upper90Ci = value;
        }

        private double lower95Ci;
        public double Lower95CI
        {
            get => IsImplicit ? double.NaN : lower95Ci;
            set => lower95Ci = value;
        }

        private double upper95Ci;

        public double Upper95CI
        {
            get => IsImplicit ? double.NaN : upper95Ci;
            set => upper95Ci = value;
        }

        /// <summary>
        /// Read on every statistic get, so it can be set before or after the values; Name and Value
        /// ignore it.
        /// </summary>
        public bool IsImplicit { get; set; }
    }
}
