using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    /// <summary>
    /// Builds the RTF tables of the kinetic evaluation report: a bold heading row and one row per
    /// item, each cell bordered. Column positions are right cell edges in twips from the left
    /// margin.
    /// </summary>
    public static class TableGenerator
    {
        /// <summary>
        /// The width the columns share when no positions are given: the A4 text width of the
        /// report (ReportGenerator.GetPageSizeRtf).
        /// </summary>
        public const int TableWidth = 9000;

        private const string CellBorders = @"\clbrdrt\brdrs\brdrw10\clbrdrl\brdrs\brdrw10\clbrdrb\brdrs\brdrw10\clbrdrr\brdrs\brdrw10";

        /// <summary>
        /// Builds a table. <paramref name="formatRow"/> gives the RTF of one row's cells, each ended
        /// by \cell, in the order of <paramref name="headings"/> (RTF, not escaped here). Only as
        /// many <paramref name="columns"/> are used as there are headings; without them the columns
        /// share <see cref="TableWidth"/> equally. With <paramref name="keepTogether"/> every row is
        /// kept on a page with the next, so a short table is not split; long tables pass false.
        /// </summary>
        public static string MakeTable<T>(IEnumerable<T> rows, string[] headings, Func<T, string> formatRow, int[] columns = null, bool keepTogether = true)
        {
            int[] edges = columns != null
                ? columns.Take(headings.Length).ToArray()
                : Enumerable.Range(1, headings.Length).Select(i => i * TableWidth / headings.Length).ToArray();
            string keep = keepTogether ? @"\keepn" : string.Empty;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(RowDefinition(edges, true) + @"\pard\intbl" + keep + @"\ql\b " + string.Join(@"\cell ", headings) + @"\cell\b0\row");
            List<T> items = rows.ToList();
            for (int i = 0; i < items.Count; i++)
            {
                // The last row is not kept with the paragraph that follows the table.
                sb.AppendLine(RowDefinition(edges, false) + @"\pard\intbl" + (i < items.Count - 1 ? keep : string.Empty) + " " + formatRow(items[i]) + @"\row");
            }

            // Ends the table, so the paragraphs after it are not read as table cells.
            sb.AppendLine(@"\pard\par");
            return sb.ToString();
        }

        /// <summary>
        /// Builds the table of initial values: the value, its limits and whether it is fixed, one
        /// row per parameter. Implicit parameters (derived from the others) are grey. With
        /// <paramref name="showAutomatic"/> a column marks the parameters whose initial values the
        /// automatic IORE or hockey-stick options set from the data before fitting.
        /// </summary>
        public static string MakeInitialsTable(IDictionary<string, ModelParam> initials, CultureInfo locale, bool showAutomatic = false)
        {
            bool isIore = initials.ContainsKey("N_Parent");
            List<string> headings = new List<string> { "Parameter", "Initial Value", "Lower Bound", "Upper Bound", "Fixed" };
            if (showAutomatic)
            {
                headings.Add("Automatic");
            }

            int[] columns = Enumerable.Range(1, headings.Count).Select(x => x * 1500 + 500).ToArray();
            return MakeTable(
                initials,
                headings.ToArray(),
                kvp =>
                {
                    ModelParam param = kvp.Value;
                    StringBuilder sb = new StringBuilder(@"\ql ");
                    if (param.IsImplicit)
                    {
                        sb.Append(@"{\cf1 ");
                    }

                    sb.Append(StringFormatter.EscapeRtf(kvp.Key) + @"\cell\qr ");
                    sb.Append(StringFormatter.NumRtf(param.InitialValue, locale, 4, MissingValueType.NotDetermined) + @"\cell\qr ");
                    sb.Append(Limit(param.LowerLimit, locale) + @"\cell\qr ");
                    sb.Append(Limit(param.UpperLimit, locale) + @"\cell\qc ");
                    sb.Append((param.IsFixed ? "Yes" : "No") + @"\cell");
                    if (showAutomatic)
                    {
                        bool automatic = isIore ? kvp.Key == "N_Parent" || kvp.Key == "k_Parent" : kvp.Key == "tb_Parent";
                        sb.Append(@"\qc " + (automatic ? "Yes" : string.Empty) + @"\cell");
                    }

                    if (param.IsImplicit)
                    {
                        sb.Append("}");
                    }

                    return sb.ToString();
                },
                columns);
        }

        /// <summary>
        /// Starts a row: cell gaps, the heading row repeated on each page, and each bordered cell
        /// ending at its right edge.
        /// </summary>
        private static string RowDefinition(IEnumerable<int> edges, bool heading)
        {
            return @"\trowd\trgaph108" + (heading ? @"\trhdr" : string.Empty) + string.Concat(edges.Select(x => CellBorders + @"\cellx" + x.ToString(CultureInfo.InvariantCulture)));
        }

        private static string Limit(double? limit, CultureInfo locale)
        {
            return limit.HasValue
                ? StringFormatter.NumRtf(limit.Value, locale, 4, MissingValueType.NotDetermined)
                : StringFormatter.ToReportString(MissingValueType.NotApplicable);
        }
    }
}
