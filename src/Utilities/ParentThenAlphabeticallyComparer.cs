/*
 * Sorts strings with "Parent" ahead of every other name and the rest in culture-invariant order,
 * and throws on null. For example, [B1, Parent, A1] sorts to [Parent, A1, B1].
 */
using System;
using System.Collections.Generic;

namespace Com.Norritor.Cake.CakeApp.Utilities
{
    public class ParentThenAlphabeticallyComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null)
                throw new ArgumentNullException(nameof(x));

            if (y == null)
                throw new ArgumentNullException(nameof(y));

            // Checking equality first makes "Parent" against "Parent" return 0 instead of -1.
            if (x.Equals(y, StringComparison.InvariantCulture))
                return 0;

            if (x.Equals("Parent", StringComparison.InvariantCulture))
                return -1;

            if (y.Equals("Parent", StringComparison.InvariantCulture))
                return 1;

            return string.Compare(
                x, y, StringComparison.InvariantCulture);
        }
    }
}
