using System.Collections.Generic;

namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    /// <summary>
    /// Matches the results of the same step of a sequence, as <see cref="FitResults.Equals(object)"/> does.
    /// </summary>
    public class FitResultsEqualityComparer : IEqualityComparer<FitResults>
    {
        public bool Equals(FitResults x, FitResults y)
        {
            return x?.Equals(y) ?? y == null;
        }

        public int GetHashCode(FitResults obj)
        {
            return obj?.GetHashCode() ?? 0;
        }
    }
}
