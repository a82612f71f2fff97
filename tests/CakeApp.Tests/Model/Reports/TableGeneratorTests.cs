/*
 * Writes an automatic IORE parent's parameter state into a dictionary, turns it into an RTF
 * initial-values table and reads the table back through a RichTextBox. It checks which parameters
 * are marked as automatic.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Model.Reports
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Forms;
    using Com.Norritor.Cake.CakeApp.Model;
    using Com.Norritor.Cake.CakeApp.Model.Reports;
    using Xunit;

    public class TableGeneratorTests
    {
        [Fact]
        public void InitialValuesOfAnAutomaticIoreFitMarkTheEstimatedParameters()
        {
            var parameters = new Dictionary<string, ModelParam>();
            // The compartment writes its parameters into the empty dictionary, and the table is
            // built from that dictionary.
            new Compartment("Parent", new CompModel(ModelType.IORE, true)).SaveParameterStateTo(parameters);

            var table = TableGenerator.MakeInitialsTable(parameters, CultureInfo.InvariantCulture, true);

            using (var box = new RichTextBox())
            {
                // The table is only a fragment, so it is wrapped between the RTF header and a
                // closing brace to make a document the box can parse.
                box.Rtf = ReportGenerator.RtfHeader + table + "}";
                Assert.Matches(@"Fixed\s*Automatic", box.Text);
                // [^\n]* keeps each match on one line. Parent_0's line must end after "No", while
                // N and k end with "Yes".
                Assert.Matches(@"N_Parent[^\n]*No\s*Yes", box.Text);
                Assert.Matches(@"k_Parent[^\n]*No\s*Yes", box.Text);
                Assert.Matches(@"Parent_0[^\n]*No\s*(\n|$)", box.Text);
            }
        }
    }
}
