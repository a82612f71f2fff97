namespace Com.Norritor.Cake.CakeApp.Utilities
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides constants that are specific to the FOCUS standard.
    /// <br />
    /// These include reserved column names or common naming. Example: "Parent" and "P" name the parent column while "T" is a shortcut to indicate to Excel to treat the column values as time.
    /// </summary>
    public static class FocusConstants
    {
        /// <summary>
        /// Returns a list of all alternate terms in a FOCUS-standard dataset.
        /// <br />
        /// This includes reserved headers and aliases.
        /// </summary>
        public static IEnumerable<string> ReservedAliases => ColumnAliases.Keys;

        /// <summary>
        /// Returns a dictionary of values where every key is an alias of its value.
        /// <br />
        /// For instance: "T" evaluates to "Time", while "P" and "Parent" both evaluate to "Parent".
        /// <br />
        /// NOTE: "V0" is intentionally omitted due to the ability for users to name their pre-treatment column header "V0" or "Parent".
        /// </summary>
        public static Dictionary<string, string> ColumnAliases => new Dictionary<string, string>
        {
            { "T", "Time" }, // Excel treats this value specially. See: https://support.office.com/en-us/article/use-the-elapsed-time-number-format-to-display-time-that-exceeds-24-hours-in-excel-for-mac-40288023-7fea-4907-ba45-7e8d91232427
            { "P", "Parent" },
            { "Parent", "Parent" },
            { "M", "A1" },
            { "Metabolite", "A1" }
        };

        /// <summary>
        /// Returns the equivalent aliases of reserved headers.
        /// <br />
        /// For example: "P" and "Parent" both name the parent column. Thus the one group is:
        /// <returns>[P, Parent]</returns>
        /// </summary>
        public static IEnumerable<IEnumerable<string>> EquivalentColumnNames => ColumnAliases
            .GroupBy(x => x.Value)
            .Select(
                group => group
                    .Select(dictEntry => dictEntry.Key)
                    .Append(group.Key)
                    .Distinct());
    }
}
