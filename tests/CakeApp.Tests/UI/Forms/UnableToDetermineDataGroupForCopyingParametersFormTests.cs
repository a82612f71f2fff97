namespace Com.Norritor.Cake.CakeApp.Tests.UI.Forms
{
    using System.Windows.Forms;
    using Com.Norritor.Cake.CakeApp.UI.Forms;
    using Xunit;
    using static Com.Norritor.Cake.CakeApp.Tests.UI.Dialogs;

    public class UnableToDetermineDataGroupForCopyingParametersFormTests
    {
        [Theory]
        [InlineData("allGroupsButton", UnableToDetermineDataGroupForCopyingParametersDialogResult.All)]
        [InlineData("currentGroupButton", UnableToDetermineDataGroupForCopyingParametersDialogResult.Current)]
        [InlineData("cancelButton", DialogResult.Cancel)]
        public void EachButtonGivesItsAnswerAboutTheMissingDataSet(string button, DialogResult answer)
        {
            using (var form = new UnableToDetermineDataGroupForCopyingParametersForm())
            {
                string question = null;
                Answer<UnableToDetermineDataGroupForCopyingParametersForm>(x => { question = Find<Label>(x, "messageLabel").Text; Find<Button>(x, button).PerformClick(); });

                Assert.Equal(answer, form.ShowDialog(null, "Soil B"));
                Assert.Contains("\"Soil B\"", question);
            }
        }
    }
}
