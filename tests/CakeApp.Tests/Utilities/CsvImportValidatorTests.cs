/*
 * Checks the CSV import checks on short inputs: finding the delimiter, spotting an empty file,
 * finding repeated headers, and matching headers to a model's compartment names. Each check
 * returns a message whose severity is compared. Outcome drops everything but the severity and the
 * delimiter so that the result can be compared as a tuple.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Utilities
{
    using Com.Norritor.Cake.CakeApp.Model;
    using Com.Norritor.Cake.CakeApp.Utilities;
    using Xunit;

    public class CsvImportValidatorTests
    {
        [Fact]
        public void DataNeedsMoreThanOneColumnAndTabsAreNoWhitespace()
        {
            // A single column is an error, and the delimiter then comes back as 'x'.
            Assert.Equal((Severity.Error, 'x'), Outcome(CsvImportValidator.ValidateData("Time\n0\n7\n")));
            // Two columns are enough even with an NA value and a trailing blank line, and the
            // comma is found as the delimiter.
            Assert.Equal((Severity.Valid, ','), Outcome(CsvImportValidator.ValidateData("Time,Parent\n0,NA\n\n")));
            // Tabs count as content, so a file of only tabs and a line break is not treated as
            // empty.
            Assert.Equal(Severity.Valid, CsvImportValidator.IsEmptyFile("\t\t\n").Severity);
        }

        [Fact]
        public void DuplicateHeadersIncludeAliasesOfOneColumnInAnyCase()
        {
            // "P" and "parent" are two names for the same column in different case, so they are
            // duplicates even though no header repeats word for word.
            Assert.Equal(Severity.Error, CsvImportValidator.IsDuplicateHeaders("Time;P;parent\n0;1;2").Severity);
            // T, Parent and M count as distinct, so the tab-separated header passes.
            Assert.Equal(Severity.Valid, CsvImportValidator.IsDuplicateHeaders("T\tParent\tM\n0\t1\t2").Severity);
            // A first row of numbers gives a warning, not an error.
            Assert.Equal(Severity.Warning, CsvImportValidator.IsDuplicateHeaders("0,1\n7,2").Severity);
        }

        [Fact]
        public void HeadersMatchCompartmentsExactlyAndAliasesInAnyCase()
        {
            var model = new DataModel();
            model.ComponentNameMap["Parent"] = "Parent";
            model.ComponentNameMap["A1"] = "M1";

            // "time" and "p" are accepted in lower case, while A1 and M1 match the map's key and
            // value exactly.
            Assert.Equal(Severity.Valid, CsvImportValidator.ValidateHeader(model, new[] { "time", "p", "A1", "M1" }).Severity);
            // "a1" differs only in case from the A1 compartment and is still an error, because
            // compartment names must match exactly.
            Assert.Equal(Severity.Error, CsvImportValidator.ValidateHeader(model, new[] { "Time", "a1" }).Severity);
            Assert.Equal(Severity.Error, CsvImportValidator.ValidateHeader(model, new[] { "Time", "m1" }).Severity);
            // A header row of data-like values is a warning, just as in the duplicate check.
            Assert.Equal(Severity.Warning, CsvImportValidator.ValidateHeader(model, new[] { "0", "NA" }).Severity);
        }

        private static (Severity, char) Outcome((CsvImportMessage Message, char Delimiter) result)
        {
            return (result.Message.Severity, result.Delimiter);
        }
    }
}
