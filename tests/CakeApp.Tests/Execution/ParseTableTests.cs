/*
 * Checks ParseTable, which passes rows of whitespace-separated fields to a handler together with
 * the table's header. A table begins after a line containing the start text and ends at the end
 * text or at a line with too few fields. A later start line begins a new table with its own
 * header.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Execution
{
    using System.Collections.Generic;
    using Com.Norritor.Cake.CakeApp.Execution;
    using Xunit;

    public class ParseTableTests
    {
        [Fact]
        public void RowsBetweenStartAndShortLineReachTheHandlerWithTheirHeaders()
        {
            var rows = new List<string[]>();
            List<string> headers = null;
            // There is no end text here, so a line with fewer than 2 fields, such as the empty
            // line, ends the table.
            var table = new ParseTable((fields, h) => { rows.Add(fields); headers = h; }, "<START>", null, 2);

            foreach (var line in new[] { "noise 1 2", "<START> table", "Name Value", "k 0.1", "M0 100", "", "k 0.3" })
            {
                table.Parse(line);
            }

            // The header gets "NULL" in front of its names, for the unnamed first column of R's
            // printed tables.
            Assert.Equal(new[] { "NULL", "Name", "Value" }, headers);
            // Only k and M0 are passed: "noise 1 2" comes before the start line, and "k 0.3" comes
            // after the empty line.
            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { "M0", "100" }, rows[1]);
        }

        [Fact]
        public void EndTextStopsTheTableAndANewStartTakesNewHeaders()
        {
            var seen = new List<string>();
            var table = new ParseTable((fields, h) => seen.Add(h[1] + ":" + fields[0]), "<S>", "<E>", 1);

            foreach (var line in new[] { "<S>", "A", "x", "<E>", "y", "<S>", "B", "z" })
            {
                table.Parse(line);
            }

            // "y" comes after the end text and is not passed. The second start line makes "B" the
            // new header for "z".
            Assert.Equal(new[] { "A:x", "B:z" }, seen);
        }
    }
}
