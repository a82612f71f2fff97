namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
	partial class LogForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.logRichTextBox = new System.Windows.Forms.RichTextBox();
			this.copyLogButton = new System.Windows.Forms.Button();
			this.logPanel = new System.Windows.Forms.Panel();
			this.saveLogButton = new System.Windows.Forms.Button();
			this.exportLogsDialog = new System.Windows.Forms.SaveFileDialog();
			this.logPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// logRichTextBox
			// 
			this.logRichTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.logRichTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.logRichTextBox.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.logRichTextBox.Location = new System.Drawing.Point(3, 3);
			this.logRichTextBox.MaxLength = 10000000;
			this.logRichTextBox.Name = "logRichTextBox";
			this.logRichTextBox.ReadOnly = true;
			this.logRichTextBox.Size = new System.Drawing.Size(794, 397);
			this.logRichTextBox.TabIndex = 0;
			this.logRichTextBox.Text = "";
			// 
			// copyLogButton
			// 
			this.copyLogButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.copyLogButton.Location = new System.Drawing.Point(12, 415);
			this.copyLogButton.Name = "copyLogButton";
			this.copyLogButton.Size = new System.Drawing.Size(75, 23);
			this.copyLogButton.TabIndex = 1;
			this.copyLogButton.Text = "Copy";
			this.copyLogButton.UseVisualStyleBackColor = true;
			this.copyLogButton.Click += new System.EventHandler(this.CopyLogButton_Click);
			// 
			// logPanel
			// 
			this.logPanel.Controls.Add(this.saveLogButton);
			this.logPanel.Controls.Add(this.logRichTextBox);
			this.logPanel.Controls.Add(this.copyLogButton);
			this.logPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.logPanel.Location = new System.Drawing.Point(0, 0);
			this.logPanel.Name = "logPanel";
			this.logPanel.Size = new System.Drawing.Size(800, 450);
			this.logPanel.TabIndex = 2;
			// 
			// saveLogButton
			// 
			this.saveLogButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.saveLogButton.Location = new System.Drawing.Point(93, 415);
			this.saveLogButton.Name = "saveLogButton";
			this.saveLogButton.Size = new System.Drawing.Size(75, 23);
			this.saveLogButton.TabIndex = 2;
			this.saveLogButton.Text = "Save";
			this.saveLogButton.UseVisualStyleBackColor = true;
			// 
			// exportLogsDialog
			// 
			this.exportLogsDialog.DefaultExt = "txt";
			this.exportLogsDialog.Filter = "Text Files|*.txt|All files|*.*";
			this.exportLogsDialog.Title = "Export Logs";
			// 
			// LogForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(800, 450);
			this.Controls.Add(this.logPanel);
			this.Name = "LogForm";
			this.Text = "CAKE Logs";
			this.Shown += new System.EventHandler(this.LogForm_Shown);
			this.logPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.RichTextBox logRichTextBox;
		private System.Windows.Forms.Button copyLogButton;
		private System.Windows.Forms.Panel logPanel;
		private System.Windows.Forms.Button saveLogButton;
		private System.Windows.Forms.SaveFileDialog exportLogsDialog;
	}
}
