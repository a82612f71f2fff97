using System.Windows.Forms;

namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
    /// <summary>
    /// Asks which data groups receive fitted values when the data set a fit was run on no longer
    /// exists, so its group cannot be found. Cancel leaves every group unchanged.
    /// </summary>
    public class UnableToDetermineDataGroupForCopyingParametersForm : Form
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnableToDetermineDataGroupForCopyingParametersForm"/> class.
        /// </summary>
        public UnableToDetermineDataGroupForCopyingParametersForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the question for the data set named in the fit.
        /// </summary>
        /// <param name="owner">Owner window</param>
        /// <param name="dataSetName">Name of the data set the fit was run on</param>
        /// <returns><see cref="UnableToDetermineDataGroupForCopyingParametersDialogResult.All"/>,
        /// <see cref="UnableToDetermineDataGroupForCopyingParametersDialogResult.Current"/> or Cancel</returns>
        public DialogResult ShowDialog(IWin32Window owner, string dataSetName)
        {
            messageLabel.Text = $"The data set \"{dataSetName}\" of this fit no longer exists, so the data group to copy the fitted values to cannot be determined.{System.Environment.NewLine}{System.Environment.NewLine}Copy them to all data groups, or only to the selected data group?";
            return ShowDialog(owner);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Label messageLabel;
        private Button allGroupsButton;
        private Button currentGroupButton;
        private Button cancelButton;

        /// <summary>
        /// Initializations the component.
        /// </summary>
        private void InitializeComponent()
        {
            this.messageLabel = new System.Windows.Forms.Label();
            this.allGroupsButton = new System.Windows.Forms.Button();
            this.currentGroupButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new System.Drawing.Point(12, 12);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(400, 80);
            this.messageLabel.TabIndex = 0;
            // 
            // allGroupsButton
            // 
            this.allGroupsButton.DialogResult = UnableToDetermineDataGroupForCopyingParametersDialogResult.All;
            this.allGroupsButton.Location = new System.Drawing.Point(118, 100);
            this.allGroupsButton.Name = "allGroupsButton";
            this.allGroupsButton.Size = new System.Drawing.Size(100, 23);
            this.allGroupsButton.TabIndex = 1;
            this.allGroupsButton.Text = "&All groups";
            this.allGroupsButton.UseVisualStyleBackColor = true;
            // 
            // currentGroupButton
            // 
            this.currentGroupButton.DialogResult = UnableToDetermineDataGroupForCopyingParametersDialogResult.Current;
            this.currentGroupButton.Location = new System.Drawing.Point(224, 100);
            this.currentGroupButton.Name = "currentGroupButton";
            this.currentGroupButton.Size = new System.Drawing.Size(100, 23);
            this.currentGroupButton.TabIndex = 2;
            this.currentGroupButton.Text = "&Selected group";
            this.currentGroupButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(330, 100);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(82, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "&Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // UnableToDetermineDataGroupForCopyingParametersForm
            // 
            this.AcceptButton = this.currentGroupButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(424, 135);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.allGroupsButton);
            this.Controls.Add(this.currentGroupButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UnableToDetermineDataGroupForCopyingParametersForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy Fitted Values";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
