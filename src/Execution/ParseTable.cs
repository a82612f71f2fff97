using System;
using System.Collections.Generic;

namespace Com.Norritor.Cake.CakeApp.Execution
{
    /// <summary>
    /// Parse a text output (to a window) which has a table in it, and invoke a row handler for each row in the table.
    /// Typically (R output) the table will look like this:
    /// ------------
    /// sum1:
    /// ID Comp1 Comp2 Comp3 Comp4 Comp5 Comp6 SinkComp1 DistComp1 Tcomp1 Dcomp1
    /// 1 102.3280 130.4177 132.7091 136.9181 139.0185 141.1020 100.5380 99.7520 3.5955 2.1321
    /// 2 93.4897 134.3060 138.5747 140.8300 142.9409 145.0144 98.1663 97.3888 4.3297 2.7404
    /// ID Comp1 Comp2 Comp3 Comp4 Comp5 Comp6
    /// 1 1298.12 1406.20 1445.41 1582.24 1433.80 1179.78
    /// ------------------------
    /// 
    /// A line starting with the start text marks the start of a table. The next line contains the header keywords.
    /// The lines after it are data rows - which are passed one by one to the Row_Handler.
    /// The table ends at a line containing the end text (if given), or at a line with fewer than minLen space- or tab-separated fields
    /// (blank lines included).
    /// The row handler is passed the line of text broken into an array of tokenised strings, together with the header keywords,
    /// whose first entry is a "NULL" placeholder so that the keywords start at index 1.
    /// Separate tables must be separated by at least one start text separate from the previous table.
    /// </summary>
    public class ParseTable
    {
        /// <summary>
        /// The headers list always begins with a "NULL" entry, so headers[i] names the column of
        /// fields[i-1]; the list is shared by every row of the same table.
        /// </summary>
        public delegate void RowHandler(string[] fields, List<string> headers);
        private readonly RowHandler rowHandler;
        private readonly string startText;
        private readonly string endText;
        private readonly int minLen;
        /// <summary>
        /// Starts as NOT_READING (the enum's default), so the first row is only tested against the
        /// start text.
        /// </summary>
        private ReadState state;
        private List<string> blockHeaders = null;

        /// <summary>
        /// Construct a parsing object for identifying start and end of tables in an input text stream (e.g. results window)
        /// </summary>
        /// <param name="rowHandler">Callback for handling data rows in each table</param>
        /// <param name="startText">Marker text for located start of tables</param>
        /// <param name="endText">Marker text for located end of tables (can be NULL to end only at the first row that is too short)</param>
        /// <param name="minLen">Minimum number of white space tokens in a row</param>
        public ParseTable(RowHandler rowHandler, string startText, string endText, int minLen)
        {
            this.rowHandler = rowHandler;
            this.startText = startText;
            this.endText = endText;
            this.minLen = minLen;
        }

        /// <summary>
        /// Process rows in the source text, and call the row-handler when a row of tokenised text
        /// is found according to rules
        /// </summary>
        /// <param name="row">The row of text to process</param>
        public void Parse(string row)
        {
            if (this.state == ReadState.READING)
            {
                // Reading the data rows of the output results

                if (endText != null && row.Contains(this.endText))
                {
                    // don't test for just any text after finding a table
                    // as it is safer to find the end token
                    this.state = ReadState.NOT_READING;
                    return;
                }

                // Repeated spaces or tabs count as one separator, so a blank or whitespace-only
                // line gives zero fields and ends the table whenever minLen is at least 1.
                string[] fields = row.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                // Process the row as we read the line
                if (fields.Length >= minLen)
                {
                    this.rowHandler(fields, blockHeaders);
                    return;
                }
                else
                {
                    // Row too short - Time to stop reading and end the grid
                    this.state = ReadState.NOT_READING;
                    return;
                }
            }
            else if (this.state == ReadState.HEADER)
            {
                // First Row after start text as headers 

                string[] headers = row.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // A new list is made for each table so that headers from the previous table never
                // leak into the rows of the next one.
                blockHeaders = new List<string>();
                blockHeaders.Add("NULL");
                foreach (var item in headers)
                {
                    blockHeaders.Add(item);
                }
                // The header line is taken as-is, even when it is blank or would also match the
                // start or end text.
                this.state = ReadState.READING;  // Found the start of the report table - move to read next line.
                return;
            }


          
            // Before Reading - Looking for a line starting with our report start token
            if (row.StartsWith(this.startText))
            {
                this.state = ReadState.HEADER;  // Found the start of the report table - move to read next line.
                return;
            }
        }

        private enum ReadState { NOT_READING, HEADER,  READING };
        
    }
}
