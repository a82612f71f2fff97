using System.Windows.Forms;

namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
    /// <summary>
    /// The answers of <see cref="UnableToDetermineDataGroupForCopyingParametersForm"/>, as the
    /// dialog results its buttons return.
    /// </summary>
    public static class UnableToDetermineDataGroupForCopyingParametersDialogResult
    {
        /// <summary>
        /// Copy the fitted values into every data group.
        /// </summary>
        public const DialogResult All = DialogResult.Yes;

        /// <summary>
        /// Copy the fitted values into the selected data group only.
        /// </summary>
        public const DialogResult Current = DialogResult.No;
    }
}
