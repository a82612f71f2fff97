using System;
using System.Collections.Generic;
using System.Linq;
using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.IO
{
    /// <summary>
    /// Column conventions of data set files and pasted tables.
    /// </summary>
    public static class DataSetCsvIo
    {
        public static IEnumerable<char> AllowedDelimiters => new[] { ',', ';', '\t' };

        /// <summary>
        /// Turns a column header into the name the data grid shows: a reserved alias ("T", "P",
        /// "M", ...) becomes what it stands for, and a compartment key (such as "A1") becomes the
        /// compartment's exported name. Other headers are returned trimmed.
        /// </summary>
        public static string DeAlias(string header, IDictionary<string, string> compartmentNamesAgainstExportedNames)
        {
            var name = header.Trim();
            var alias = FocusConstants.ColumnAliases.FirstOrDefault(x => x.Key.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            if (alias.Key != null)
            {
                name = alias.Value;
            }

            var key = compartmentNamesAgainstExportedNames.Keys.FirstOrDefault(x => x.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            return key != null ? compartmentNamesAgainstExportedNames[key] : name;
        }
    }
}
