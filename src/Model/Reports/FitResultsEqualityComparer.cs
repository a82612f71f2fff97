using System;
using System.Collections.Generic;

namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    /// <summary>
    /// Within one sequence a step is known by its name, so a rerun of a step matches the results
    /// of its earlier run.
    /// </summary>
    public class FitResultsEqualityComparer : IEqualityComparer<FitResults>
    {
        public bool Equals(FitResults x, FitResults y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }

            return string.Equals(x.Name, y.Name, StringComparison.InvariantCulture);
        }

        public int GetHashCode(FitResults obj)
        {
            return obj?.Name?.GetHashCode() ?? 0;
        }
    }
}
