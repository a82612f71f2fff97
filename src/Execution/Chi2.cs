using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.Execution
{
    /// <summary>
    /// The chi-square error level that R reports for one compartment or for all data: the smallest
    /// error in percent at which the fit passes the test, with the number of fitted parameters and
    /// the degrees of freedom. Values stay NaN until the Chi2 table is parsed.
    /// </summary>
    public class Chi2
    {
        public double Error { get; set; } = double.NaN;

        public double Parameters { get; set; } = double.NaN;

        public double DegreesOfFreedom { get; set; } = double.NaN;

        /// <summary>
        /// Why a missing error is missing: with no degrees of freedom left the error cannot be
        /// calculated at all, otherwise it was not determined.
        /// </summary>
        public MissingValueType MissingValueType => DegreesOfFreedom <= 0 ? MissingValueType.NotApplicable : MissingValueType.NotDetermined;
    }
}
