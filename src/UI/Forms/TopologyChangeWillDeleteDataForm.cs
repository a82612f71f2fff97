/*
 * Shows a modal warning that a topology change will delete data, listing the affected data sets
 * and optionally the compartments being removed. Each ShowDialog overload builds its message text
 * and passes it to ResizeAndPopulateTextBox, which fits the text box height to the text, and then
 * shows the form. Continue returns OK; Cancel or Esc returns Cancel. The caller reads
 * DontWarnAgain after the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
    /// <summary>
    /// Models a <see cref="Form"/> to warn the user of data we are deleting
    /// when modifying the design's topology.
    /// </summary>
    /// <seealso cref="Form" />
    public class TopologyChangeWillDeleteDataForm : Form
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TopologyChangeWillDeleteDataForm"/> class.
        /// </summary>
        public TopologyChangeWillDeleteDataForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Do not warn me again during this session
        /// </summary>
        public bool DontWarnAgain => dontWarnAgainCheckBox.Checked;

        /// <summary>
        /// Shows the topology change / data deletion warning
        /// </summary>
        /// <param name="owner">Owner window</param>
        /// <param name="affectedCompartments">Compartments being removed</param>
        /// <param name="affectedDataSets">Data sets that will be lost</param>
        public DialogResult ShowDialog(IWin32Window owner, IEnumerable<string> affectedCompartments, IEnumerable<string> affectedDataSets)
        {
            // With one compartment the name stays inline, e.g. {"A"} gives "Removing the
            // compartment A will result...", while {"A","B"} gives "Removing the compartments:"
            // followed by "A, B" as its own paragraph.
            bool multipleCompartments = affectedCompartments.Count() > 1;
            var pluralChar = multipleCompartments ? "s" : string.Empty;

            var message = $"Removing the compartment{pluralChar}" +
                          (multipleCompartments ? $":{Environment.NewLine}{Environment.NewLine}" : " ") +
                          $"{string.Join(", ", affectedCompartments)}" +
                          (multipleCompartments ? $"{Environment.NewLine}{Environment.NewLine}" : " ") +
                          $"will result in loss of data for the following data sets:{Environment.NewLine}" +
                          $"{Environment.NewLine}{string.Join(Environment.NewLine, affectedDataSets)}{Environment.NewLine}" +
                          $"{Environment.NewLine}Continue with the change?{Environment.NewLine}" +
                          $"{Environment.NewLine}";

            ResizeAndPopulateTextBox(message);

            return ShowDialog(owner);
        }

        /// <summary>
        /// Shows the topology change / data deletion warning
        /// </summary>
        /// <param name="owner">Owner window</param>
        /// <param name="affectedDataSets">Data sets that will be lost</param>
        public DialogResult ShowDialog(IWin32Window owner, IEnumerable<string> affectedDataSets)
        {
            // A single data set is named inline after a colon and ends with a period; two or more
            // are listed one per line. At least one data set is required, since Single() throws on
            // an empty sequence.
            var message = $"This action will change the topology and result in loss of data for the following data set{(affectedDataSets.Count() > 1 ? $"s:{Environment.NewLine}{Environment.NewLine}{string.Join(Environment.NewLine, affectedDataSets)}" : $": {affectedDataSets.Single()}.")}" +
                         $"{Environment.NewLine}{Environment.NewLine}Continue with the change?{Environment.NewLine}{Environment.NewLine}";

            ResizeAndPopulateTextBox(message);

            return ShowDialog(owner);
        }

        /// <summary>
        /// Resizes the warning text box to fit the message and displays it.
        /// <para>
        /// Add extra rows if needed or fewer extra rows if not, since we're using
        /// a text box for user-friendly link and text selection.
        /// </para>
        /// </summary>
        /// <param name="message">The long, text-wrapped message to show user</param>
        private void ResizeAndPopulateTextBox(string message)
        {
            // Measuring through a Graphics created from the text box handle uses that control's
            // device context, so the measured height matches what the box draws.
            using(var graphics = Graphics.FromHwnd(warningTextBox.Handle))
            {
                // Passing the box width as the layout width makes MeasureString wrap the text, so
                // the height covers every wrapped line. Only the height changes, and the
                // auto-sizing panel and form grow or shrink around it.
                var stringSize = graphics.MeasureString(message, warningTextBox.Font, warningTextBox.Size.Width, StringFormat.GenericDefault);
                warningTextBox.Size = new Size(warningTextBox.Size.Width, (int)stringSize.Height);
                warningTextBox.Text = message;
            }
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

        /// <summary>
        /// Panel used to store and display the main text of the warning dialog.
        /// </summary>
        private Panel textPanel;
        private PictureBox warningPictureBox;
        /// <summary>
        /// A read-only, borderless multiline text box is used instead of a label so the user can
        /// select and copy the warning text.
        /// </summary>
        private TextBox warningTextBox;
        private Panel buttonsPanel;
        private Button cancelButton;
        private Button continueButton;
        /// <summary>
        /// Its state is exposed to callers through DontWarnAgain.
        /// </summary>
        private CheckBox dontWarnAgainCheckBox;

        /// <summary>
        /// Initializations the component.
        /// </summary>
        private void InitializeComponent()
        {
            this.textPanel = new System.Windows.Forms.Panel();
            this.warningPictureBox = new System.Windows.Forms.PictureBox();
            this.warningTextBox = new System.Windows.Forms.TextBox();
            this.buttonsPanel = new System.Windows.Forms.Panel();
            this.dontWarnAgainCheckBox = new System.Windows.Forms.CheckBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.continueButton = new System.Windows.Forms.Button();
            this.textPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.warningPictureBox)).BeginInit();
            this.buttonsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // textPanel
            // 
            this.textPanel.AutoSize = true;
            this.textPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.textPanel.BackColor = System.Drawing.SystemColors.Window;
            this.textPanel.Controls.Add(this.warningPictureBox);
            this.textPanel.Controls.Add(this.warningTextBox);
            this.textPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textPanel.Location = new System.Drawing.Point(0, 0);
            this.textPanel.Name = "textPanel";
            this.textPanel.Size = new System.Drawing.Size(384, 102);
            this.textPanel.TabIndex = 6;
            // 
            // warningPictureBox
            // 
            this.warningPictureBox.Image = global::Com.Norritor.Cake.CakeApp.Properties.Resources.messagebox_warning;
            this.warningPictureBox.Location = new System.Drawing.Point(12, 12);
            this.warningPictureBox.Name = "warningPictureBox";
            this.warningPictureBox.Size = new System.Drawing.Size(35, 35);
            this.warningPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.warningPictureBox.TabIndex = 3;
            this.warningPictureBox.TabStop = false;
            // 
            // warningTextBox
            // 
            this.warningTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.warningTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.warningTextBox.Location = new System.Drawing.Point(65, 12);
            this.warningTextBox.Margin = new System.Windows.Forms.Padding(3, 3, 10, 10);
            this.warningTextBox.Multiline = true;
            this.warningTextBox.Name = "warningTextBox";
            this.warningTextBox.ReadOnly = true;
            this.warningTextBox.Size = new System.Drawing.Size(300, 63);
            this.warningTextBox.TabIndex = 1;
            // 
            // buttonsPanel
            // 
            this.buttonsPanel.BackColor = System.Drawing.SystemColors.Control;
            this.buttonsPanel.Controls.Add(this.dontWarnAgainCheckBox);
            this.buttonsPanel.Controls.Add(this.cancelButton);
            this.buttonsPanel.Controls.Add(this.continueButton);
            this.buttonsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonsPanel.Location = new System.Drawing.Point(0, 102);
            this.buttonsPanel.Name = "buttonsPanel";
            this.buttonsPanel.Size = new System.Drawing.Size(384, 47);
            this.buttonsPanel.TabIndex = 4;
            // 
            // dontWarnAgainCheckBox
            // 
            this.dontWarnAgainCheckBox.AutoSize = true;
            this.dontWarnAgainCheckBox.Location = new System.Drawing.Point(12, 16);
            this.dontWarnAgainCheckBox.Margin = new System.Windows.Forms.Padding(3, 3, 10, 3);
            this.dontWarnAgainCheckBox.Name = "dontWarnAgainCheckBox";
            this.dontWarnAgainCheckBox.Size = new System.Drawing.Size(198, 17);
            this.dontWarnAgainCheckBox.TabIndex = 2;
            this.dontWarnAgainCheckBox.Text = "&Do not warn me again in this session";
            this.dontWarnAgainCheckBox.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(297, 12);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "&Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // continueButton
            // 
            this.continueButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.continueButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.continueButton.Location = new System.Drawing.Point(216, 12);
            this.continueButton.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.continueButton.Name = "continueButton";
            this.continueButton.Size = new System.Drawing.Size(75, 23);
            this.continueButton.TabIndex = 3;
            this.continueButton.Text = "C&ontinue";
            this.continueButton.UseVisualStyleBackColor = true;
            // 
            // TopologyChangeWillDeleteDataForm
            // 
            this.AcceptButton = this.continueButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(384, 149);
            this.ControlBox = false;
            this.Controls.Add(this.textPanel);
            this.Controls.Add(this.buttonsPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(400, 39);
            this.Name = "TopologyChangeWillDeleteDataForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Deleting Data";
            this.textPanel.ResumeLayout(false);
            this.textPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.warningPictureBox)).EndInit();
            this.buttonsPanel.ResumeLayout(false);
            this.buttonsPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
