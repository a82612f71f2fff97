/*
 * Shows the dialog that asks which data group to copy parameters to, for the data set "Soil B".
 * The handler reads the question and presses the current-group button, and the test expects that
 * button's answer back from ShowDialog.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.UI.Forms
{
    using System.Windows.Forms;
    using Com.Norritor.Cake.CakeApp.UI.Forms;
    using Xunit;
    using static Com.Norritor.Cake.CakeApp.Tests.UI.Dialogs;

    public class UnableToDetermineDataGroupForCopyingParametersFormTests
    {
        [Fact]
        public void TheChosenButtonGivesItsAnswerAboutTheMissingDataSet()
        {
            using (var form = new UnableToDetermineDataGroupForCopyingParametersForm())
            {
                string question = null;
                // The question is captured before the click so that it can be checked after the
                // dialog has closed.
                Answer<UnableToDetermineDataGroupForCopyingParametersForm>(x => { question = Find<Label>(x, "messageLabel").Text; Find<Button>(x, "currentGroupButton").PerformClick(); });

                Assert.Equal(UnableToDetermineDataGroupForCopyingParametersDialogResult.Current, form.ShowDialog(null, "Soil B"));
                // The data set name appears in double quotes in the question.
                Assert.Contains("\"Soil B\"", question);
            }
        }
    }
}
