namespace Com.Norritor.Cake.CakeApp.Utilities
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Norritor.Cake.CakeApp.IO;
    using Norritor.Cake.CakeApp.Model;

    /// <summary>
    /// Validates FOCUS CSVs and similar datasets.
    /// <br/>
    /// Example of use:
    /// <pre><code>
    /// var firstRowOfFile = File.ReadLines(@"c:\FOCUS\datafile.csv", firstEncoding).FirstOrDefault();
    /// var importMessage = CsvImportValidator.ValidateHeader(dataModel, firstRowOfFile.Split(validDelimiter));
    /// if (importMessage.Severity == Severity.Error)
    /// {
    ///     throw new DatasetValidationException(importMessage.Description);
    /// }
    /// </code></pre>
    /// </summary>
    public static class CsvImportValidator
    {
        /// <summary>
        /// A new message object is created on every access, so these messages are never shared
        /// between callers.
        /// </summary>
        public static CsvImportMessage Valid => new CsvImportMessage(Severity.Valid, $@"Validation successful.");

        public static CsvImportMessage MissingHeaderWarning => new CsvImportMessage(Severity.Warning, $@"missing a header.");

        private static CsvImportMessage EmptyFileError => new CsvImportMessage(Severity.Error, $@"File is empty or consists of only whitespaces.");

        private static CsvImportMessage DuplicateHeadersError => new CsvImportMessage(Severity.Error, $@"File contains duplicate header names.");

        private static CsvImportMessage InconsistentColumnNumberError => new CsvImportMessage(Severity.Error, $@"File contains inconsistent number of columns.");

        private static CsvImportMessage WrongFileFormatError =>
            new CsvImportMessage(
                Severity.Error,
                $"Data in file is not in a valid format. Data should be separated by either comma(,), tab, or semicolon(;).");

        private static CsvImportMessage InvalidHeaderError => new CsvImportMessage(Severity.Error, $@"Given header is not valid.");

        private static CsvImportMessage HeaderWithoutDataError => new CsvImportMessage(Severity.Error, $@"File consists of field header but no data.");

        public static CsvImportMessage IsEmptyFile(string rawFileContent)
        {
            // Strip out line endings and spaces.
            rawFileContent = Regex.Replace(rawFileContent, @"[\r\n ]", string.Empty);

            // Tabs are not stripped, so a file containing only tabs is not reported as empty.
            return rawFileContent.Length == 0 ? EmptyFileError : Valid;
        }

        /// <remarks>
        /// IMPORTANT: Please ensure that this method is never used on an imported dataset that lacks a header row.
        /// <br/>
        /// This method, if used on a headerless dataset, will output a false positive since it relies on values in cell zero to determine if only a header row is present.
        /// </remarks>
        /// <param name="headers">Should be the first string array after the raw CSV file content is split by line (thus separating the first line) and then each line is split via the delimiter used to separate time and data points in a data row.</param>
        public static CsvImportMessage IsHeaderWithoutData(DataSet readDataSet, string[] headers)
        {
            return headers.Length > 0 && readDataSet.Data.Count == 0 ? HeaderWithoutDataError : Valid;
        }

        /// <summary>
        /// Tries each allowed delimiter in order and returns the first one that gives a single
        /// consistent column count greater than one with numeric data rows. On failure the
        /// delimiter returned is 'x' and must not be used.
        /// </summary>
        public static (CsvImportMessage, char validDelimiter) ValidateData(string rawFileContent)
        {
            bool malformedInputsCatched = false;

            foreach (var delimiter in DataSetCsvIo.AllowedDelimiters)
            {
                {
                    // Blank and whitespace-only lines are dropped, so trailing empty lines do not
                    // change the column counts.
                    var splitData = rawFileContent.Split(separator: new[] { "\r\n", "\n" }, options: StringSplitOptions.None)
                        .Where(x => !string.IsNullOrWhiteSpace(x))
                        .Select(x => x.Split(delimiter));

                    // If the delimiter is used as a decimal cell separator, it will split numbers.
                    var delimiterIsDecimalSeparator
                        = delimiter.ToString(CultureInfo.InvariantCulture) == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

                    var rowLengthCount = splitData.Select(x => x.Length).Distinct();

                    // True when every row after the first (which may be a header) is numeric, or when a single row is numeric.
                    var rowsAreNumeric
                        = splitData is var rows && rows.Select(x => IsRowValidNumeric(x, delimiterIsDecimalSeparator)) is var numericRows && (numericRows.Count() > 1 && numericRows.Skip(1).All(x => x) ? true : numericRows.Count() == 1 ? numericRows.First() : false);

                    // Rows that are numeric but differ in length mean the delimiter is plausible
                    // but the columns are inconsistent; this wins over the generic format error
                    // once any delimiter sees it.
                    malformedInputsCatched |= rowsAreNumeric &&
                                              rowLengthCount.Count() != 1;

                    if (rowsAreNumeric &&
                        rowLengthCount.Count() == 1 &&
                        rowLengthCount.Single() > 1)
                    {
                        return (Valid, delimiter);
                    }
                }
            }

            return (malformedInputsCatched ? InconsistentColumnNumberError : WrongFileFormatError, 'x');
        }

        public static CsvImportMessage IsDuplicateHeaders(string rawFileContent)
        {
            string[] lines = rawFileContent.Split(separator: new[] { "\r\n", "\n" }, options: StringSplitOptions.None);
            // The header line is split on every allowed delimiter at once, as the real delimiter
            // is not known yet.
            var headers = lines.First().Split(DataSetCsvIo.AllowedDelimiters.ToArray());

            // If header is of numeric values, it's default header.
            if (AreAllElementsValidNumeric(headers, invariantLocaleOnly: false))
            {
                // Missing headers are fine, since we use default values for them.
                return MissingHeaderWarning;
            }

            // Catches a file that uses two names for the same column, for example "P" and
            // "Parent", even though the strings themselves differ.
            var containsEquivalentAliases = FocusConstants.EquivalentColumnNames
                .Any(aliases => aliases.Count(alias => headers.Contains(alias, StringComparer.InvariantCultureIgnoreCase)) > 1);

            // Valid only when all headers are unique and no two headers are aliases of the same column.
            return headers.Length == headers.Distinct().Count() &&
                   !containsEquivalentAliases
                ? Valid
                : DuplicateHeadersError;
        }

        public static CsvImportMessage ValidateHeader(DataModel model, string[] firstRowOfContent)
        {
            if (AreAllElementsValidNumeric(firstRowOfContent, invariantLocaleOnly: false))
            {
                // Missing headers are fine, since we use default values for them.
                return MissingHeaderWarning;
            }

            // Component names must match case exactly; reserved aliases and "Time" match in any
            // case.
            var caseSensitiveColumns = model.ComponentNameMap.Keys;
            var caseInsensitiveColumns = FocusConstants.ReservedAliases.Append(@"Time");
            return firstRowOfContent
                .Where(col => !caseSensitiveColumns.Contains(value: col, comparer: StringComparer.InvariantCulture) &&
                              !caseInsensitiveColumns.Contains(value: col, comparer: StringComparer.InvariantCultureIgnoreCase))

                // Check if any left have their deduplicated internal value set to the offending string (ex. Provides alias checking).
                .Select(col => model.ComponentNameMap.FirstOrDefault(x => x.Value == col))

                .Any(x => x.Key == null)
                    ? InvalidHeaderError
                    : Valid;
        }

        /// <summary>
        /// NA cells count as numeric, so a row of only NA values passes.
        /// </summary>
        private static bool IsRowValidNumeric(string[] row, bool invariantLocaleOnly)
        {
            return row.All(x =>
                IoUtils.IsNA(x) ||
                !double.IsNaN(invariantLocaleOnly
                    ? IoUtils.ReadNumber(x, CultureInfo.InvariantCulture, acceptNAValue: false)
                    : IoUtils.ReadNumberLocalOrInvariant(x, acceptNAValue: false)));
        }

        /// <summary>
        /// All elements must be numeric or NA, not just one; an empty row also returns true.
        /// </summary>
        private static bool AreAllElementsValidNumeric(string[] row, bool invariantLocaleOnly)
        {
            return row.All(x =>
                IoUtils.IsNA(x) ||
                !double.IsNaN(invariantLocaleOnly
                    ? IoUtils.ReadNumber(x, CultureInfo.InvariantCulture, acceptNAValue: false)
                    : IoUtils.ReadNumberLocalOrInvariant(x, acceptNAValue: false)));
        }
    }
}
