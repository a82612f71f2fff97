namespace Com.Norritor.Cake.CakeApp.UI.Controls
{
    partial class ReportsControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel reportConfigurationPanel;
        private System.Windows.Forms.ComboBox reportIndividualCharts;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox advancedReports;
        private System.Windows.Forms.Panel fitSequencesPanel;
        private System.Windows.Forms.Panel fitProgressPanel;
        private System.Windows.Forms.Label advancedModelStatus;
        private System.Windows.Forms.Label olsStatus;
        private System.Windows.Forms.Button fitStopFit;
        private System.Windows.Forms.ProgressBar fitProgress;
        private System.Windows.Forms.Label fitCurrentFitLabel;
        private System.Windows.Forms.Panel fitReport;
        private System.Windows.Forms.Panel reportTextPaddingHack;
        private System.Windows.Forms.RichTextBox reportText;
        private System.Windows.Forms.Button saveRtf;
        private System.Windows.Forms.Button copyRtf;
        private System.Windows.Forms.SaveFileDialog saveReportDialog;
        private System.Windows.Forms.ContextMenuStrip reportRtfContextMenu;
        private System.Windows.Forms.ToolStripMenuItem mnuCopyAll;
        private System.Windows.Forms.ToolStripMenuItem mnuCopySelection;
        private System.Windows.Forms.SaveFileDialog saveNaftaSpreadsheetDialog;
        private System.Windows.Forms.GroupBox ExtraMetaboliteCurvesGroup;
        private System.Windows.Forms.Button ExtraMetaboliteCurvesBtn;
        private System.Windows.Forms.CheckBox DtDataFfm1CheckBox;
        private System.Windows.Forms.CheckBox Dt1000FfmDataCheckBox;
        private System.Windows.Forms.CheckBox Dt1000Ffm1CheckBox;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.reportConfigurationPanel = new System.Windows.Forms.Panel();
            this.reportIndividualCharts = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.advancedReports = new System.Windows.Forms.CheckBox();
            this.fitSequencesPanel = new System.Windows.Forms.Panel();
            this.fitProgressPanel = new System.Windows.Forms.Panel();
            this.advancedModelStatus = new System.Windows.Forms.Label();
            this.olsStatus = new System.Windows.Forms.Label();
            this.fitStopFit = new System.Windows.Forms.Button();
            this.fitProgress = new System.Windows.Forms.ProgressBar();
            this.fitCurrentFitLabel = new System.Windows.Forms.Label();
            this.fitReport = new System.Windows.Forms.Panel();
            this.ExtraMetaboliteCurvesBtn = new System.Windows.Forms.Button();
            this.reportTextPaddingHack = new System.Windows.Forms.Panel();
            this.reportText = new System.Windows.Forms.RichTextBox();
            this.reportRtfContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuCopyAll = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCopySelection = new System.Windows.Forms.ToolStripMenuItem();
            this.saveRtf = new System.Windows.Forms.Button();
            this.copyRtf = new System.Windows.Forms.Button();
            this.saveReportDialog = new System.Windows.Forms.SaveFileDialog();
            this.saveNaftaSpreadsheetDialog = new System.Windows.Forms.SaveFileDialog();
            this.ExtraMetaboliteCurvesGroup = new System.Windows.Forms.GroupBox();
            this.Dt1000Ffm1CheckBox = new System.Windows.Forms.CheckBox();
            this.Dt1000FfmDataCheckBox = new System.Windows.Forms.CheckBox();
            this.DtDataFfm1CheckBox = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.reportConfigurationPanel.SuspendLayout();
            this.fitProgressPanel.SuspendLayout();
            this.fitReport.SuspendLayout();
            this.reportTextPaddingHack.SuspendLayout();
            this.reportRtfContextMenu.SuspendLayout();
            this.ExtraMetaboliteCurvesGroup.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // reportConfigurationPanel
            // 
            this.reportConfigurationPanel.Controls.Add(this.reportIndividualCharts);
            this.reportConfigurationPanel.Controls.Add(this.label4);
            this.reportConfigurationPanel.Controls.Add(this.advancedReports);
            this.reportConfigurationPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.reportConfigurationPanel.Location = new System.Drawing.Point(0, 0);
            this.reportConfigurationPanel.Name = "reportConfigurationPanel";
            this.reportConfigurationPanel.Size = new System.Drawing.Size(600, 26);
            this.reportConfigurationPanel.TabIndex = 4;
            // 
            // reportIndividualCharts
            // 
            this.reportIndividualCharts.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.reportIndividualCharts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.reportIndividualCharts.FormattingEnabled = true;
            this.reportIndividualCharts.Items.AddRange(new object[] {
            "No, never",
            "Yes, always",
            "Final step only"});
            this.reportIndividualCharts.Location = new System.Drawing.Point(476, 4);
            this.reportIndividualCharts.Name = "reportIndividualCharts";
            this.reportIndividualCharts.Size = new System.Drawing.Size(121, 21);
            this.reportIndividualCharts.TabIndex = 2;
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(326, 8);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(151, 13);
            this.label4.TabIndex = 1;
            this.label4.Text = "Graphs for &each Compartment:";
            // 
            // advancedReports
            // 
            this.advancedReports.AutoSize = true;
            this.advancedReports.Location = new System.Drawing.Point(8, 6);
            this.advancedReports.Name = "advancedReports";
            this.advancedReports.Size = new System.Drawing.Size(162, 17);
            this.advancedReports.TabIndex = 0;
            this.advancedReports.Text = "Generate &Advanced Reports";
            this.advancedReports.UseVisualStyleBackColor = true;
            // 
            // fitSequencesPanel
            // 
            this.fitSequencesPanel.AutoScroll = true;
            this.fitSequencesPanel.AutoSize = true;
            this.fitSequencesPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.fitSequencesPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.fitSequencesPanel.Location = new System.Drawing.Point(0, 26);
            this.fitSequencesPanel.MaximumSize = new System.Drawing.Size(0, 180);
            this.fitSequencesPanel.MinimumSize = new System.Drawing.Size(0, 70);
            this.fitSequencesPanel.Name = "fitSequencesPanel";
            this.fitSequencesPanel.Size = new System.Drawing.Size(600, 70);
            this.fitSequencesPanel.TabIndex = 5;
            // 
            // fitProgressPanel
            // 
            this.fitProgressPanel.Controls.Add(this.panel2);
            this.fitProgressPanel.Controls.Add(this.fitStopFit);
            this.fitProgressPanel.Controls.Add(this.fitProgress);
            this.fitProgressPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.fitProgressPanel.Location = new System.Drawing.Point(0, 96);
            this.fitProgressPanel.Name = "fitProgressPanel";
            this.fitProgressPanel.Size = new System.Drawing.Size(600, 60);
            this.fitProgressPanel.TabIndex = 6;
            // 
            // advancedModelStatus
            // 
            this.advancedModelStatus.AutoSize = true;
            this.advancedModelStatus.Dock = System.Windows.Forms.DockStyle.Left;
            this.advancedModelStatus.Location = new System.Drawing.Point(194, 0);
            this.advancedModelStatus.Name = "advancedModelStatus";
            this.advancedModelStatus.Padding = new System.Windows.Forms.Padding(10, 10, 0, 0);
            this.advancedModelStatus.Size = new System.Drawing.Size(45, 23);
            this.advancedModelStatus.TabIndex = 4;
            this.advancedModelStatus.Text = "label5";
            // 
            // olsStatus
            // 
            this.olsStatus.AutoSize = true;
            this.olsStatus.Dock = System.Windows.Forms.DockStyle.Left;
            this.olsStatus.Location = new System.Drawing.Point(149, 0);
            this.olsStatus.Name = "olsStatus";
            this.olsStatus.Padding = new System.Windows.Forms.Padding(10, 10, 0, 0);
            this.olsStatus.Size = new System.Drawing.Size(45, 23);
            this.olsStatus.TabIndex = 3;
            this.olsStatus.Text = "label4";
            // 
            // fitStopFit
            // 
            this.fitStopFit.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.fitStopFit.Location = new System.Drawing.Point(517, 30);
            this.fitStopFit.Name = "fitStopFit";
            this.fitStopFit.Size = new System.Drawing.Size(75, 23);
            this.fitStopFit.TabIndex = 2;
            this.fitStopFit.Text = "Stop";
            this.fitStopFit.UseVisualStyleBackColor = true;
            this.fitStopFit.Click += new System.EventHandler(this.FitStopFit_Click);
            // 
            // fitProgress
            // 
            this.fitProgress.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.fitProgress.Location = new System.Drawing.Point(9, 32);
            this.fitProgress.Name = "fitProgress";
            this.fitProgress.Size = new System.Drawing.Size(502, 19);
            this.fitProgress.TabIndex = 1;
            // 
            // fitCurrentFitLabel
            // 
            this.fitCurrentFitLabel.AutoSize = true;
            this.fitCurrentFitLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.fitCurrentFitLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fitCurrentFitLabel.Location = new System.Drawing.Point(0, 0);
            this.fitCurrentFitLabel.Name = "fitCurrentFitLabel";
            this.fitCurrentFitLabel.Padding = new System.Windows.Forms.Padding(6, 10, 0, 0);
            this.fitCurrentFitLabel.Size = new System.Drawing.Size(149, 23);
            this.fitCurrentFitLabel.TabIndex = 0;
            this.fitCurrentFitLabel.Text = "Fitting... (0/N complete)";
            // 
            // fitReport
            // 
            this.fitReport.Controls.Add(this.ExtraMetaboliteCurvesBtn);
            this.fitReport.Controls.Add(this.reportTextPaddingHack);
            this.fitReport.Controls.Add(this.saveRtf);
            this.fitReport.Controls.Add(this.copyRtf);
            this.fitReport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fitReport.Location = new System.Drawing.Point(0, 156);
            this.fitReport.Name = "fitReport";
            this.fitReport.Size = new System.Drawing.Size(600, 343);
            this.fitReport.TabIndex = 7;
            // 
            // ExtraMetaboliteCurvesBtn
            // 
            this.ExtraMetaboliteCurvesBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.ExtraMetaboliteCurvesBtn.AutoSize = true;
            this.ExtraMetaboliteCurvesBtn.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ExtraMetaboliteCurvesBtn.BackColor = System.Drawing.Color.Transparent;
            this.ExtraMetaboliteCurvesBtn.FlatAppearance.BorderSize = 0;
            this.ExtraMetaboliteCurvesBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ExtraMetaboliteCurvesBtn.Image = global::Com.Norritor.Cake.CakeApp.Properties.Resources.arrow_down;
            this.ExtraMetaboliteCurvesBtn.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.ExtraMetaboliteCurvesBtn.Location = new System.Drawing.Point(391, 316);
            this.ExtraMetaboliteCurvesBtn.Name = "ExtraMetaboliteCurvesBtn";
            this.ExtraMetaboliteCurvesBtn.Size = new System.Drawing.Size(200, 23);
            this.ExtraMetaboliteCurvesBtn.TabIndex = 41;
            this.ExtraMetaboliteCurvesBtn.Text = "Extra &Metabolite Curves Selected (0)";
            this.ExtraMetaboliteCurvesBtn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.ExtraMetaboliteCurvesBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.ExtraMetaboliteCurvesBtn.UseVisualStyleBackColor = false;
            this.ExtraMetaboliteCurvesBtn.Click += new System.EventHandler(this.ExtraMetaboliteCurvesBtn_Click);
            // 
            // reportTextPaddingHack
            // 
            this.reportTextPaddingHack.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.reportTextPaddingHack.BackColor = System.Drawing.SystemColors.Window;
            this.reportTextPaddingHack.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.reportTextPaddingHack.Controls.Add(this.reportText);
            this.reportTextPaddingHack.Location = new System.Drawing.Point(6, 5);
            this.reportTextPaddingHack.Name = "reportTextPaddingHack";
            this.reportTextPaddingHack.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.reportTextPaddingHack.Size = new System.Drawing.Size(586, 305);
            this.reportTextPaddingHack.TabIndex = 3;
            // 
            // reportText
            // 
            this.reportText.BackColor = System.Drawing.SystemColors.Window;
            this.reportText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.reportText.ContextMenuStrip = this.reportRtfContextMenu;
            this.reportText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.reportText.Location = new System.Drawing.Point(10, 0);
            this.reportText.Name = "reportText";
            this.reportText.ReadOnly = true;
            this.reportText.Size = new System.Drawing.Size(572, 301);
            this.reportText.TabIndex = 10;
            this.reportText.Text = "";
            this.reportText.WordWrap = false;
            this.reportText.ZoomFactor = 0.8F;
            this.reportText.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ReportText_MouseDown);
            // 
            // reportRtfContextMenu
            // 
            this.reportRtfContextMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.reportRtfContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuCopyAll,
            this.mnuCopySelection});
            this.reportRtfContextMenu.Name = "reportRtfContextMenu";
            this.reportRtfContextMenu.Size = new System.Drawing.Size(154, 48);
            this.reportRtfContextMenu.VisibleChanged += new System.EventHandler(this.ReportRtfContextMenu_VisibleChanged);
            // 
            // mnuCopyAll
            // 
            this.mnuCopyAll.Name = "mnuCopyAll";
            this.mnuCopyAll.Size = new System.Drawing.Size(153, 22);
            this.mnuCopyAll.Text = "Copy All";
            this.mnuCopyAll.Click += new System.EventHandler(this.MenuCopyAll_Click);
            // 
            // mnuCopySelection
            // 
            this.mnuCopySelection.Enabled = false;
            this.mnuCopySelection.Name = "mnuCopySelection";
            this.mnuCopySelection.Size = new System.Drawing.Size(153, 22);
            this.mnuCopySelection.Text = "Copy Selection";
            this.mnuCopySelection.Click += new System.EventHandler(this.MenuCopySelection_Click);
            // 
            // saveRtf
            // 
            this.saveRtf.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.saveRtf.Location = new System.Drawing.Point(87, 315);
            this.saveRtf.Name = "saveRtf";
            this.saveRtf.Size = new System.Drawing.Size(75, 23);
            this.saveRtf.TabIndex = 30;
            this.saveRtf.Text = "&Save";
            this.saveRtf.UseVisualStyleBackColor = true;
            this.saveRtf.Click += new System.EventHandler(this.SaveRtf_Click);
            // 
            // copyRtf
            // 
            this.copyRtf.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.copyRtf.Location = new System.Drawing.Point(6, 315);
            this.copyRtf.Name = "copyRtf";
            this.copyRtf.Size = new System.Drawing.Size(75, 23);
            this.copyRtf.TabIndex = 20;
            this.copyRtf.Text = "&Copy";
            this.copyRtf.UseVisualStyleBackColor = true;
            this.copyRtf.Click += new System.EventHandler(this.CopyRtf_Click);
            // 
            // saveReportDialog
            // 
            this.saveReportDialog.DefaultExt = "rtf";
            this.saveReportDialog.Filter = "RTF Documents|*.rtf|All files|*.*";
            this.saveReportDialog.Title = "Save Report";
            // 
            // saveNaftaSpreadsheetDialog
            // 
            this.saveNaftaSpreadsheetDialog.DefaultExt = "xlsx";
            this.saveNaftaSpreadsheetDialog.Filter = "Excel Workbook|*.xlsx|All files|*.*";
            this.saveNaftaSpreadsheetDialog.Title = "Save NAFTA Spreadsheet";
            // 
            // ExtraMetaboliteCurvesGroup
            // 
            this.ExtraMetaboliteCurvesGroup.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.ExtraMetaboliteCurvesGroup.Controls.Add(this.Dt1000Ffm1CheckBox);
            this.ExtraMetaboliteCurvesGroup.Controls.Add(this.Dt1000FfmDataCheckBox);
            this.ExtraMetaboliteCurvesGroup.Controls.Add(this.DtDataFfm1CheckBox);
            this.ExtraMetaboliteCurvesGroup.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.ExtraMetaboliteCurvesGroup.Location = new System.Drawing.Point(6, 0);
            this.ExtraMetaboliteCurvesGroup.Name = "ExtraMetaboliteCurvesGroup";
            this.ExtraMetaboliteCurvesGroup.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.ExtraMetaboliteCurvesGroup.Size = new System.Drawing.Size(585, 42);
            this.ExtraMetaboliteCurvesGroup.TabIndex = 8;
            this.ExtraMetaboliteCurvesGroup.TabStop = false;
            this.ExtraMetaboliteCurvesGroup.Text = "Extra Metabolite Curves";
            // 
            // Dt1000Ffm1CheckBox
            // 
            this.Dt1000Ffm1CheckBox.AutoSize = true;
            this.Dt1000Ffm1CheckBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.Dt1000Ffm1CheckBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Dt1000Ffm1CheckBox.Location = new System.Drawing.Point(133, 16);
            this.Dt1000Ffm1CheckBox.Name = "Dt1000Ffm1CheckBox";
            this.Dt1000Ffm1CheckBox.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.Dt1000Ffm1CheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.Dt1000Ffm1CheckBox.Size = new System.Drawing.Size(135, 23);
            this.Dt1000Ffm1CheckBox.TabIndex = 0;
            this.Dt1000Ffm1CheckBox.Text = "DT50 = 1000; ffm = 1";
            this.Dt1000Ffm1CheckBox.UseVisualStyleBackColor = true;
            this.Dt1000Ffm1CheckBox.CheckedChanged += new System.EventHandler(this.ExtraMetabolites_CheckedChanged);
            // 
            // Dt1000FfmDataCheckBox
            // 
            this.Dt1000FfmDataCheckBox.AutoSize = true;
            this.Dt1000FfmDataCheckBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.Dt1000FfmDataCheckBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Dt1000FfmDataCheckBox.Location = new System.Drawing.Point(268, 16);
            this.Dt1000FfmDataCheckBox.Name = "Dt1000FfmDataCheckBox";
            this.Dt1000FfmDataCheckBox.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.Dt1000FfmDataCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.Dt1000FfmDataCheckBox.Size = new System.Drawing.Size(166, 23);
            this.Dt1000FfmDataCheckBox.TabIndex = 1;
            this.Dt1000FfmDataCheckBox.Text = "DT50 = 1000; ffm = as fitted";
            this.Dt1000FfmDataCheckBox.UseVisualStyleBackColor = true;
            this.Dt1000FfmDataCheckBox.CheckedChanged += new System.EventHandler(this.ExtraMetabolites_CheckedChanged);
            // 
            // DtDataFfm1CheckBox
            // 
            this.DtDataFfm1CheckBox.AutoSize = true;
            this.DtDataFfm1CheckBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.DtDataFfm1CheckBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.DtDataFfm1CheckBox.Location = new System.Drawing.Point(434, 16);
            this.DtDataFfm1CheckBox.Name = "DtDataFfm1CheckBox";
            this.DtDataFfm1CheckBox.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.DtDataFfm1CheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.DtDataFfm1CheckBox.Size = new System.Drawing.Size(148, 23);
            this.DtDataFfm1CheckBox.TabIndex = 2;
            this.DtDataFfm1CheckBox.Text = "DT50 = as fitted; ffm = 1";
            this.DtDataFfm1CheckBox.UseVisualStyleBackColor = true;
            this.DtDataFfm1CheckBox.CheckedChanged += new System.EventHandler(this.ExtraMetabolites_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.Controls.Add(this.ExtraMetaboliteCurvesGroup);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 499);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(600, 45);
            this.panel1.TabIndex = 3;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.advancedModelStatus);
            this.panel2.Controls.Add(this.olsStatus);
            this.panel2.Controls.Add(this.fitCurrentFitLabel);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(600, 25);
            this.panel2.TabIndex = 5;
            // 
            // ReportsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fitReport);
            this.Controls.Add(this.fitProgressPanel);
            this.Controls.Add(this.fitSequencesPanel);
            this.Controls.Add(this.reportConfigurationPanel);
            this.Controls.Add(this.panel1);
            this.Name = "ReportsControl";
            this.Size = new System.Drawing.Size(600, 544);
            this.reportConfigurationPanel.ResumeLayout(false);
            this.reportConfigurationPanel.PerformLayout();
            this.fitProgressPanel.ResumeLayout(false);
            this.fitReport.ResumeLayout(false);
            this.fitReport.PerformLayout();
            this.reportTextPaddingHack.ResumeLayout(false);
            this.reportRtfContextMenu.ResumeLayout(false);
            this.ExtraMetaboliteCurvesGroup.ResumeLayout(false);
            this.ExtraMetaboliteCurvesGroup.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
