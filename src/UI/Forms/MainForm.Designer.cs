using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Com.Norritor.Cake.CakeApp.UI.Controls;

namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new MenuStrip();
            this.fileMenu = new ToolStripMenuItem();
            this.newStudyMenuItem = new ToolStripMenuItem();
            this.openMenuItem = new ToolStripMenuItem();
            this.saveMenuItem = new ToolStripMenuItem();
            this.saveAsMenuItem = new ToolStripMenuItem();
            this.fileSeparator = new ToolStripSeparator();
            this.exitMenuItem = new ToolStripMenuItem();
            this.dataMenu = new ToolStripMenuItem();
            this.addDataSheetMenuItem = new ToolStripMenuItem();
            this.importDataSheetMenuItem = new ToolStripMenuItem();
            this.duplicateDataSheetMenuItem = new ToolStripMenuItem();
            this.renameDataSheetMenuItem = new ToolStripMenuItem();
            this.deleteDataSheetMenuItem = new ToolStripMenuItem();
            this.dataSeparator = new ToolStripSeparator();
            this.newDataGroupMenuItem = new ToolStripMenuItem();
            this.manageDataGroupsMenuItem = new ToolStripMenuItem();
            this.studyMenu = new ToolStripMenuItem();
            this.studyNameMenuItem = new ToolStripMenuItem();
            this.studyDescriptionMenuItem = new ToolStripMenuItem();
            this.studyDateMenuItem = new ToolStripMenuItem();
            this.studyCommentsMenuItem = new ToolStripMenuItem();
            this.timeUnitsMenuItem = new ToolStripMenuItem();
            this.measurementUnitsMenuItem = new ToolStripMenuItem();
            this.studySecurityClassifierMenuItem = new ToolStripMenuItem();
            this.fitMenu = new ToolStripMenuItem();
            this.runFitsMenuItem = new ToolStripMenuItem();
            this.fitOptionsMenuItem = new ToolStripMenuItem();
            this.advancedNaftaMenuItem = new ToolStripMenuItem();
            this.exportSummariesSeparator = new ToolStripSeparator();
            this.exportSimpleSummaryMenuItem = new ToolStripMenuItem();
            this.exportDetailedSummaryMenuItem = new ToolStripMenuItem();
            this.exportSummaryWithGraphsMenuItem = new ToolStripMenuItem();
            this.settingsMenu = new ToolStripMenuItem();
            this.guidelinesMenuItem = new ToolStripMenuItem();
            this.focusMenuItem = new ToolStripMenuItem();
            this.epaMenuItem = new ToolStripMenuItem();
            this.focusEpaMenuItem = new ToolStripMenuItem();
            this.icamaMenuItem = new ToolStripMenuItem();
            this.paperSizeMenuItem = new ToolStripMenuItem();
            this.a4MenuItem = new ToolStripMenuItem();
            this.usLetterMenuItem = new ToolStripMenuItem();
            this.internationalFormatMenuItem = new ToolStripMenuItem();
            this.defaultSecurityClassifierMenuItem = new ToolStripMenuItem();
            this.helpMenu = new ToolStripMenuItem();
            this.logMenuItem = new ToolStripMenuItem();
            this.aboutMenuItem = new ToolStripMenuItem();
            this.statusStrip = new StatusStrip();
            this.statusLabel = new ToolStripStatusLabel();
            this.topologyPanel = new Panel();
            this.topologyControl = new TopologyControl();
            this.propertyPanel = new Panel();
            this.propertyChart = new Chart();
            this.exportChartButton = new Button();
            this.propertyParameters = new DataGridView();
            this.viewingDataSheetsLabel = new Label();
            this.propertyFits = new CustomCheckedListBox();
            this.fitsLabel = new Label();
            this.propertyDataSets = new CustomCheckedListBox();
            this.dataSetsLabel = new Label();
            this.propertyTypeLabel = new Label();
            this.propertyTitleLabel = new Label();
            this.mainTabs = new TabControl();
            this.parametersTab = new TabPage();
            this.parametersControl = new ParametersControl();
            this.dataTab = new TabPage();
            this.dataTabControl = new CustomTabControl();
            this.dataButtonsPanel = new FlowLayoutPanel();
            this.addDataSheetButton = new Button();
            this.duplicateDataSheetButton = new Button();
            this.deleteDataSheetButton = new Button();
            this.fitsTab = new TabPage();
            this.reportsControl = new ReportsControl();
            this.summariesTab = new TabPage();
            this.fitSummariesGrid = new FitSummariesDataGridView();
            this.selectFitColumn = new DataGridViewCheckBoxColumn();
            this.mainMenu.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.topologyPanel.SuspendLayout();
            this.propertyPanel.SuspendLayout();
            ((ISupportInitialize)(this.propertyParameters)).BeginInit();
            this.mainTabs.SuspendLayout();
            this.parametersTab.SuspendLayout();
            this.dataTab.SuspendLayout();
            this.dataButtonsPanel.SuspendLayout();
            this.fitsTab.SuspendLayout();
            this.summariesTab.SuspendLayout();
            ((ISupportInitialize)(this.fitSummariesGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.Items.AddRange(new ToolStripItem[] {
            this.fileMenu,
            this.dataMenu,
            this.studyMenu,
            this.fitMenu,
            this.settingsMenu,
            this.helpMenu});
            this.mainMenu.Location = new Point(0, 0);
            this.mainMenu.Name = "mainMenu";
            this.mainMenu.Size = new Size(1384, 24);
            this.mainMenu.TabIndex = 0;
            // 
            // fileMenu
            // 
            this.fileMenu.DropDownItems.AddRange(new ToolStripItem[] {
            this.newStudyMenuItem,
            this.openMenuItem,
            this.saveMenuItem,
            this.saveAsMenuItem,
            this.fileSeparator,
            this.exitMenuItem});
            this.fileMenu.Name = "fileMenu";
            this.fileMenu.Text = "&File";
            // 
            // newStudyMenuItem
            // 
            this.newStudyMenuItem.Name = "newStudyMenuItem";
            this.newStudyMenuItem.ShortcutKeys = Keys.Control | Keys.N;
            this.newStudyMenuItem.Text = "&New Study";
            this.newStudyMenuItem.Click += new System.EventHandler(this.NewStudyMenuItem_Click);
            // 
            // openMenuItem
            // 
            this.openMenuItem.Name = "openMenuItem";
            this.openMenuItem.ShortcutKeys = Keys.Control | Keys.O;
            this.openMenuItem.Text = "&Open...";
            this.openMenuItem.Click += new System.EventHandler(this.OpenMenuItem_Click);
            // 
            // saveMenuItem
            // 
            this.saveMenuItem.Name = "saveMenuItem";
            this.saveMenuItem.ShortcutKeys = Keys.Control | Keys.S;
            this.saveMenuItem.Text = "&Save";
            this.saveMenuItem.Click += new System.EventHandler(this.SaveMenuItem_Click);
            // 
            // saveAsMenuItem
            // 
            this.saveAsMenuItem.Name = "saveAsMenuItem";
            this.saveAsMenuItem.Text = "Save &As...";
            this.saveAsMenuItem.Click += new System.EventHandler(this.SaveAsMenuItem_Click);
            // 
            // fileSeparator
            // 
            this.fileSeparator.Name = "fileSeparator";
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "exitMenuItem";
            this.exitMenuItem.Text = "E&xit";
            this.exitMenuItem.Click += new System.EventHandler(this.ExitMenuItem_Click);
            // 
            // dataMenu
            // 
            this.dataMenu.DropDownItems.AddRange(new ToolStripItem[] {
            this.addDataSheetMenuItem,
            this.importDataSheetMenuItem,
            this.duplicateDataSheetMenuItem,
            this.renameDataSheetMenuItem,
            this.deleteDataSheetMenuItem,
            this.dataSeparator,
            this.newDataGroupMenuItem,
            this.manageDataGroupsMenuItem});
            this.dataMenu.Name = "dataMenu";
            this.dataMenu.Text = "&Data";
            // 
            // addDataSheetMenuItem
            // 
            this.addDataSheetMenuItem.Name = "addDataSheetMenuItem";
            this.addDataSheetMenuItem.Text = "&Add Data Sheet";
            this.addDataSheetMenuItem.Click += new System.EventHandler(this.AddDataSheet_Click);
            // 
            // importDataSheetMenuItem
            // 
            this.importDataSheetMenuItem.Name = "importDataSheetMenuItem";
            this.importDataSheetMenuItem.Text = "&Import Data Sheet...";
            this.importDataSheetMenuItem.Click += new System.EventHandler(this.ImportDataSheetMenuItem_Click);
            // 
            // duplicateDataSheetMenuItem
            // 
            this.duplicateDataSheetMenuItem.Name = "duplicateDataSheetMenuItem";
            this.duplicateDataSheetMenuItem.Text = "D&uplicate Data Sheet";
            this.duplicateDataSheetMenuItem.Click += new System.EventHandler(this.DuplicateDataSheet_Click);
            // 
            // renameDataSheetMenuItem
            // 
            this.renameDataSheetMenuItem.Name = "renameDataSheetMenuItem";
            this.renameDataSheetMenuItem.Text = "&Rename Data Sheet";
            this.renameDataSheetMenuItem.Click += new System.EventHandler(this.RenameDataSheetMenuItem_Click);
            // 
            // deleteDataSheetMenuItem
            // 
            this.deleteDataSheetMenuItem.Name = "deleteDataSheetMenuItem";
            this.deleteDataSheetMenuItem.Text = "&Delete Data Sheet";
            this.deleteDataSheetMenuItem.Click += new System.EventHandler(this.DeleteDataSheet_Click);
            // 
            // dataSeparator
            // 
            this.dataSeparator.Name = "dataSeparator";
            // 
            // newDataGroupMenuItem
            // 
            this.newDataGroupMenuItem.Name = "newDataGroupMenuItem";
            this.newDataGroupMenuItem.Text = "&New Data Group...";
            this.newDataGroupMenuItem.Click += new System.EventHandler(this.NewDataGroupMenuItem_Click);
            // 
            // manageDataGroupsMenuItem
            // 
            this.manageDataGroupsMenuItem.Name = "manageDataGroupsMenuItem";
            this.manageDataGroupsMenuItem.Text = "&Manage Data Groups...";
            this.manageDataGroupsMenuItem.Click += new System.EventHandler(this.ManageDataGroupsMenuItem_Click);
            // 
            // studyMenu
            // 
            this.studyMenu.DropDownItems.AddRange(new ToolStripItem[] {
            this.studyNameMenuItem,
            this.studyDescriptionMenuItem,
            this.studyDateMenuItem,
            this.studyCommentsMenuItem,
            this.timeUnitsMenuItem,
            this.measurementUnitsMenuItem,
            this.studySecurityClassifierMenuItem});
            this.studyMenu.Name = "studyMenu";
            this.studyMenu.Text = "&Study";
            // 
            // studyNameMenuItem
            // 
            this.studyNameMenuItem.Name = "studyNameMenuItem";
            this.studyNameMenuItem.Text = "&Name...";
            this.studyNameMenuItem.Click += new System.EventHandler(this.StudyNameMenuItem_Click);
            // 
            // studyDescriptionMenuItem
            // 
            this.studyDescriptionMenuItem.Name = "studyDescriptionMenuItem";
            this.studyDescriptionMenuItem.Text = "&Description...";
            this.studyDescriptionMenuItem.Click += new System.EventHandler(this.StudyDescriptionMenuItem_Click);
            // 
            // studyDateMenuItem
            // 
            this.studyDateMenuItem.Name = "studyDateMenuItem";
            this.studyDateMenuItem.Text = "D&ate...";
            this.studyDateMenuItem.Click += new System.EventHandler(this.StudyDateMenuItem_Click);
            // 
            // studyCommentsMenuItem
            // 
            this.studyCommentsMenuItem.Name = "studyCommentsMenuItem";
            this.studyCommentsMenuItem.Text = "&Comments...";
            this.studyCommentsMenuItem.Click += new System.EventHandler(this.StudyCommentsMenuItem_Click);
            // 
            // timeUnitsMenuItem
            // 
            this.timeUnitsMenuItem.Name = "timeUnitsMenuItem";
            this.timeUnitsMenuItem.Text = "&Time Units";
            // 
            // measurementUnitsMenuItem
            // 
            this.measurementUnitsMenuItem.Name = "measurementUnitsMenuItem";
            this.measurementUnitsMenuItem.Text = "&Measurement Units";
            // 
            // studySecurityClassifierMenuItem
            // 
            this.studySecurityClassifierMenuItem.Name = "studySecurityClassifierMenuItem";
            this.studySecurityClassifierMenuItem.Text = "&Security Classifier...";
            this.studySecurityClassifierMenuItem.Click += new System.EventHandler(this.StudySecurityClassifierMenuItem_Click);
            // 
            // fitMenu
            // 
            this.fitMenu.DropDownItems.AddRange(new ToolStripItem[] {
            this.runFitsMenuItem,
            this.fitOptionsMenuItem,
            this.advancedNaftaMenuItem,
            this.exportSummariesSeparator,
            this.exportSimpleSummaryMenuItem,
            this.exportDetailedSummaryMenuItem,
            this.exportSummaryWithGraphsMenuItem});
            this.fitMenu.Name = "fitMenu";
            this.fitMenu.Text = "F&it";
            // 
            // runFitsMenuItem
            // 
            this.runFitsMenuItem.Name = "runFitsMenuItem";
            this.runFitsMenuItem.ShortcutKeys = Keys.F5;
            this.runFitsMenuItem.Text = "&Run Fits...";
            this.runFitsMenuItem.Click += new System.EventHandler(this.RunFitsMenuItem_Click);
            // 
            // fitOptionsMenuItem
            // 
            this.fitOptionsMenuItem.Name = "fitOptionsMenuItem";
            this.fitOptionsMenuItem.Text = "Fit &Options...";
            this.fitOptionsMenuItem.Click += new System.EventHandler(this.FitOptionsMenuItem_Click);
            // 
            // advancedNaftaMenuItem
            // 
            this.advancedNaftaMenuItem.Name = "advancedNaftaMenuItem";
            this.advancedNaftaMenuItem.Text = "&Advanced NAFTA Spreadsheet...";
            this.advancedNaftaMenuItem.Click += new System.EventHandler(this.AdvancedNaftaMenuItem_Click);
            // 
            // exportSummariesSeparator
            // 
            this.exportSummariesSeparator.Name = "exportSummariesSeparator";
            // 
            // exportSimpleSummaryMenuItem
            // 
            this.exportSimpleSummaryMenuItem.Name = "exportSimpleSummaryMenuItem";
            this.exportSimpleSummaryMenuItem.Text = "Export &Simple Statistical Summary...";
            this.exportSimpleSummaryMenuItem.Click += new System.EventHandler(this.ExportSimpleSummaryMenuItem_Click);
            // 
            // exportDetailedSummaryMenuItem
            // 
            this.exportDetailedSummaryMenuItem.Name = "exportDetailedSummaryMenuItem";
            this.exportDetailedSummaryMenuItem.Text = "Export &Detailed Statistical Summary...";
            this.exportDetailedSummaryMenuItem.Click += new System.EventHandler(this.ExportDetailedSummaryMenuItem_Click);
            // 
            // exportSummaryWithGraphsMenuItem
            // 
            this.exportSummaryWithGraphsMenuItem.Name = "exportSummaryWithGraphsMenuItem";
            this.exportSummaryWithGraphsMenuItem.Text = "Export Summary with &Graphs...";
            this.exportSummaryWithGraphsMenuItem.Click += new System.EventHandler(this.ExportSummaryWithGraphsMenuItem_Click);
            // 
            // settingsMenu
            // 
            this.settingsMenu.DropDownItems.AddRange(new ToolStripItem[] {
            this.guidelinesMenuItem,
            this.paperSizeMenuItem,
            this.internationalFormatMenuItem,
            this.defaultSecurityClassifierMenuItem});
            this.settingsMenu.Name = "settingsMenu";
            this.settingsMenu.Text = "S&ettings";
            this.settingsMenu.DropDownOpening += new System.EventHandler(this.SettingsMenu_DropDownOpening);
            // 
            // guidelinesMenuItem
            // 
            this.guidelinesMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.focusMenuItem,
            this.epaMenuItem,
            this.focusEpaMenuItem,
            this.icamaMenuItem});
            this.guidelinesMenuItem.Name = "guidelinesMenuItem";
            this.guidelinesMenuItem.Text = "&Guidelines";
            // 
            // focusMenuItem
            // 
            this.focusMenuItem.Name = "focusMenuItem";
            this.focusMenuItem.Text = "FOCUS";
            this.focusMenuItem.Click += new System.EventHandler(this.GuidelinesMenuItem_Click);
            // 
            // epaMenuItem
            // 
            this.epaMenuItem.Name = "epaMenuItem";
            this.epaMenuItem.Text = "EPA";
            this.epaMenuItem.Click += new System.EventHandler(this.GuidelinesMenuItem_Click);
            // 
            // focusEpaMenuItem
            // 
            this.focusEpaMenuItem.Name = "focusEpaMenuItem";
            this.focusEpaMenuItem.Text = "FOCUS + EPA";
            this.focusEpaMenuItem.Click += new System.EventHandler(this.GuidelinesMenuItem_Click);
            // 
            // icamaMenuItem
            // 
            this.icamaMenuItem.Name = "icamaMenuItem";
            this.icamaMenuItem.Text = "ICAMA";
            this.icamaMenuItem.Click += new System.EventHandler(this.GuidelinesMenuItem_Click);
            // 
            // paperSizeMenuItem
            // 
            this.paperSizeMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.a4MenuItem,
            this.usLetterMenuItem});
            this.paperSizeMenuItem.Name = "paperSizeMenuItem";
            this.paperSizeMenuItem.Text = "&Paper Size";
            // 
            // a4MenuItem
            // 
            this.a4MenuItem.Name = "a4MenuItem";
            this.a4MenuItem.Text = "A4";
            this.a4MenuItem.Click += new System.EventHandler(this.PaperSizeMenuItem_Click);
            // 
            // usLetterMenuItem
            // 
            this.usLetterMenuItem.Name = "usLetterMenuItem";
            this.usLetterMenuItem.Text = "US Letter";
            this.usLetterMenuItem.Click += new System.EventHandler(this.PaperSizeMenuItem_Click);
            // 
            // internationalFormatMenuItem
            // 
            this.internationalFormatMenuItem.Name = "internationalFormatMenuItem";
            this.internationalFormatMenuItem.Text = "&International Number Format";
            this.internationalFormatMenuItem.Click += new System.EventHandler(this.InternationalFormatMenuItem_Click);
            // 
            // defaultSecurityClassifierMenuItem
            // 
            this.defaultSecurityClassifierMenuItem.Name = "defaultSecurityClassifierMenuItem";
            this.defaultSecurityClassifierMenuItem.Text = "Default &Security Classifier...";
            this.defaultSecurityClassifierMenuItem.Click += new System.EventHandler(this.DefaultSecurityClassifierMenuItem_Click);
            // 
            // helpMenu
            // 
            this.helpMenu.DropDownItems.AddRange(new ToolStripItem[] {
            this.logMenuItem,
            this.aboutMenuItem});
            this.helpMenu.Name = "helpMenu";
            this.helpMenu.Text = "&Help";
            // 
            // logMenuItem
            // 
            this.logMenuItem.Name = "logMenuItem";
            this.logMenuItem.Text = "&Log...";
            this.logMenuItem.Click += new System.EventHandler(this.LogMenuItem_Click);
            // 
            // aboutMenuItem
            // 
            this.aboutMenuItem.Name = "aboutMenuItem";
            this.aboutMenuItem.Text = "&About...";
            this.aboutMenuItem.Click += new System.EventHandler(this.AboutMenuItem_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new ToolStripItem[] {
            this.statusLabel});
            this.statusStrip.Location = new Point(0, 839);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new Size(1384, 22);
            this.statusStrip.TabIndex = 4;
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Spring = true;
            this.statusLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // topologyPanel
            // 
            this.topologyPanel.AutoScroll = true;
            this.topologyPanel.Controls.Add(this.topologyControl);
            this.topologyPanel.Dock = DockStyle.Left;
            this.topologyPanel.Location = new Point(0, 24);
            this.topologyPanel.Name = "topologyPanel";
            this.topologyPanel.Size = new Size(370, 815);
            this.topologyPanel.TabIndex = 1;
            // 
            // topologyControl
            // 
            this.topologyControl.Location = new Point(3, 3);
            this.topologyControl.Name = "topologyControl";
            this.topologyControl.Size = new Size(346, 664);
            this.topologyControl.TabIndex = 0;
            // 
            // propertyPanel
            // 
            this.propertyPanel.Controls.Add(this.propertyChart);
            this.propertyPanel.Controls.Add(this.exportChartButton);
            this.propertyPanel.Controls.Add(this.propertyParameters);
            this.propertyPanel.Controls.Add(this.viewingDataSheetsLabel);
            this.propertyPanel.Controls.Add(this.propertyFits);
            this.propertyPanel.Controls.Add(this.fitsLabel);
            this.propertyPanel.Controls.Add(this.propertyDataSets);
            this.propertyPanel.Controls.Add(this.dataSetsLabel);
            this.propertyPanel.Controls.Add(this.propertyTypeLabel);
            this.propertyPanel.Controls.Add(this.propertyTitleLabel);
            this.propertyPanel.Dock = DockStyle.Right;
            this.propertyPanel.Location = new Point(1054, 24);
            this.propertyPanel.Name = "propertyPanel";
            this.propertyPanel.Padding = new Padding(3);
            this.propertyPanel.Size = new Size(330, 815);
            this.propertyPanel.TabIndex = 3;
            // 
            // propertyChart
            // 
            this.propertyChart.Dock = DockStyle.Fill;
            this.propertyChart.Location = new Point(3, 447);
            this.propertyChart.Name = "propertyChart";
            this.propertyChart.Size = new Size(324, 338);
            this.propertyChart.TabIndex = 8;
            // 
            // exportChartButton
            // 
            this.exportChartButton.Dock = DockStyle.Bottom;
            this.exportChartButton.Location = new Point(3, 785);
            this.exportChartButton.Name = "exportChartButton";
            this.exportChartButton.Size = new Size(324, 27);
            this.exportChartButton.TabIndex = 9;
            this.exportChartButton.Text = "E&xport Chart...";
            this.exportChartButton.UseVisualStyleBackColor = true;
            this.exportChartButton.Click += new System.EventHandler(this.ExportChartButton_Click);
            // 
            // propertyParameters
            // 
            this.propertyParameters.Dock = DockStyle.Top;
            this.propertyParameters.Location = new Point(3, 287);
            this.propertyParameters.Name = "propertyParameters";
            this.propertyParameters.Size = new Size(324, 160);
            this.propertyParameters.TabIndex = 7;
            // 
            // viewingDataSheetsLabel
            // 
            this.viewingDataSheetsLabel.Dock = DockStyle.Top;
            this.viewingDataSheetsLabel.Location = new Point(3, 267);
            this.viewingDataSheetsLabel.Name = "viewingDataSheetsLabel";
            this.viewingDataSheetsLabel.Size = new Size(324, 20);
            this.viewingDataSheetsLabel.TabIndex = 6;
            this.viewingDataSheetsLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // propertyFits
            // 
            this.propertyFits.CheckOnClick = true;
            this.propertyFits.Dock = DockStyle.Top;
            this.propertyFits.Location = new Point(3, 177);
            this.propertyFits.Name = "propertyFits";
            this.propertyFits.Size = new Size(324, 90);
            this.propertyFits.TabIndex = 5;
            this.propertyFits.ItemCheck += new ItemCheckEventHandler(this.PropertyFits_ItemCheck);
            // 
            // fitsLabel
            // 
            this.fitsLabel.Dock = DockStyle.Top;
            this.fitsLabel.Location = new Point(3, 157);
            this.fitsLabel.Name = "fitsLabel";
            this.fitsLabel.Size = new Size(324, 20);
            this.fitsLabel.TabIndex = 4;
            this.fitsLabel.Text = "Fits:";
            this.fitsLabel.TextAlign = ContentAlignment.BottomLeft;
            // 
            // propertyDataSets
            // 
            this.propertyDataSets.CheckOnClick = true;
            this.propertyDataSets.Dock = DockStyle.Top;
            this.propertyDataSets.Location = new Point(3, 67);
            this.propertyDataSets.MaxCheckedItems = 4;
            this.propertyDataSets.Name = "propertyDataSets";
            this.propertyDataSets.Size = new Size(324, 90);
            this.propertyDataSets.TabIndex = 3;
            this.propertyDataSets.ItemCheck += new ItemCheckEventHandler(this.PropertyDataSets_ItemCheck);
            // 
            // dataSetsLabel
            // 
            this.dataSetsLabel.Dock = DockStyle.Top;
            this.dataSetsLabel.Location = new Point(3, 47);
            this.dataSetsLabel.Name = "dataSetsLabel";
            this.dataSetsLabel.Size = new Size(324, 20);
            this.dataSetsLabel.TabIndex = 2;
            this.dataSetsLabel.Text = "Data sheets (up to 4):";
            this.dataSetsLabel.TextAlign = ContentAlignment.BottomLeft;
            // 
            // propertyTypeLabel
            // 
            this.propertyTypeLabel.Dock = DockStyle.Top;
            this.propertyTypeLabel.Location = new Point(3, 27);
            this.propertyTypeLabel.Name = "propertyTypeLabel";
            this.propertyTypeLabel.Size = new Size(324, 20);
            this.propertyTypeLabel.TabIndex = 1;
            // 
            // propertyTitleLabel
            // 
            this.propertyTitleLabel.Dock = DockStyle.Top;
            this.propertyTitleLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.propertyTitleLabel.Location = new Point(3, 3);
            this.propertyTitleLabel.Name = "propertyTitleLabel";
            this.propertyTitleLabel.Size = new Size(324, 24);
            this.propertyTitleLabel.TabIndex = 0;
            // 
            // mainTabs
            // 
            this.mainTabs.Controls.Add(this.parametersTab);
            this.mainTabs.Controls.Add(this.dataTab);
            this.mainTabs.Controls.Add(this.fitsTab);
            this.mainTabs.Controls.Add(this.summariesTab);
            this.mainTabs.Dock = DockStyle.Fill;
            this.mainTabs.Location = new Point(370, 24);
            this.mainTabs.Name = "mainTabs";
            this.mainTabs.SelectedIndex = 0;
            this.mainTabs.Size = new Size(684, 815);
            this.mainTabs.TabIndex = 2;
            // 
            // parametersTab
            // 
            this.parametersTab.Controls.Add(this.parametersControl);
            this.parametersTab.Location = new Point(4, 22);
            this.parametersTab.Name = "parametersTab";
            this.parametersTab.Padding = new Padding(3);
            this.parametersTab.Size = new Size(676, 789);
            this.parametersTab.TabIndex = 0;
            this.parametersTab.Text = "Parameters";
            this.parametersTab.UseVisualStyleBackColor = true;
            // 
            // parametersControl
            // 
            this.parametersControl.Dock = DockStyle.Fill;
            this.parametersControl.Location = new Point(3, 3);
            this.parametersControl.Name = "parametersControl";
            this.parametersControl.Size = new Size(670, 783);
            this.parametersControl.TabIndex = 0;
            // 
            // dataTab
            // 
            this.dataTab.Controls.Add(this.dataTabControl);
            this.dataTab.Controls.Add(this.dataButtonsPanel);
            this.dataTab.Location = new Point(4, 22);
            this.dataTab.Name = "dataTab";
            this.dataTab.Padding = new Padding(3);
            this.dataTab.Size = new Size(676, 789);
            this.dataTab.TabIndex = 1;
            this.dataTab.Text = "Data";
            this.dataTab.UseVisualStyleBackColor = true;
            // 
            // dataTabControl
            // 
            this.dataTabControl.Dock = DockStyle.Fill;
            this.dataTabControl.Location = new Point(3, 35);
            this.dataTabControl.Name = "dataTabControl";
            this.dataTabControl.SelectedIndex = 0;
            this.dataTabControl.Size = new Size(670, 751);
            this.dataTabControl.TabIndex = 1;
            this.dataTabControl.SelectedIndexChanged += new System.EventHandler(this.DataTabControl_SelectedIndexChanged);
            // 
            // dataButtonsPanel
            // 
            this.dataButtonsPanel.Controls.Add(this.addDataSheetButton);
            this.dataButtonsPanel.Controls.Add(this.duplicateDataSheetButton);
            this.dataButtonsPanel.Controls.Add(this.deleteDataSheetButton);
            this.dataButtonsPanel.Dock = DockStyle.Top;
            this.dataButtonsPanel.Location = new Point(3, 3);
            this.dataButtonsPanel.Name = "dataButtonsPanel";
            this.dataButtonsPanel.Size = new Size(670, 32);
            this.dataButtonsPanel.TabIndex = 0;
            // 
            // addDataSheetButton
            // 
            this.addDataSheetButton.AutoSize = true;
            this.addDataSheetButton.Name = "addDataSheetButton";
            this.addDataSheetButton.TabIndex = 0;
            this.addDataSheetButton.Text = "&Add Sheet";
            this.addDataSheetButton.UseVisualStyleBackColor = true;
            this.addDataSheetButton.Click += new System.EventHandler(this.AddDataSheet_Click);
            // 
            // duplicateDataSheetButton
            // 
            this.duplicateDataSheetButton.AutoSize = true;
            this.duplicateDataSheetButton.Name = "duplicateDataSheetButton";
            this.duplicateDataSheetButton.TabIndex = 1;
            this.duplicateDataSheetButton.Text = "D&uplicate Sheet";
            this.duplicateDataSheetButton.UseVisualStyleBackColor = true;
            this.duplicateDataSheetButton.Click += new System.EventHandler(this.DuplicateDataSheet_Click);
            // 
            // deleteDataSheetButton
            // 
            this.deleteDataSheetButton.AutoSize = true;
            this.deleteDataSheetButton.Name = "deleteDataSheetButton";
            this.deleteDataSheetButton.TabIndex = 2;
            this.deleteDataSheetButton.Text = "&Delete Sheet";
            this.deleteDataSheetButton.UseVisualStyleBackColor = true;
            this.deleteDataSheetButton.Click += new System.EventHandler(this.DeleteDataSheet_Click);
            // 
            // fitsTab
            // 
            this.fitsTab.Controls.Add(this.reportsControl);
            this.fitsTab.Location = new Point(4, 22);
            this.fitsTab.Name = "fitsTab";
            this.fitsTab.Padding = new Padding(3);
            this.fitsTab.Size = new Size(676, 789);
            this.fitsTab.TabIndex = 2;
            this.fitsTab.Text = "Fits";
            this.fitsTab.UseVisualStyleBackColor = true;
            // 
            // reportsControl
            // 
            this.reportsControl.Dock = DockStyle.Fill;
            this.reportsControl.Location = new Point(3, 3);
            this.reportsControl.Name = "reportsControl";
            this.reportsControl.Size = new Size(670, 783);
            this.reportsControl.TabIndex = 0;
            // 
            // summariesTab
            // 
            this.summariesTab.Controls.Add(this.fitSummariesGrid);
            this.summariesTab.Location = new Point(4, 22);
            this.summariesTab.Name = "summariesTab";
            this.summariesTab.Padding = new Padding(3);
            this.summariesTab.Size = new Size(676, 789);
            this.summariesTab.TabIndex = 3;
            this.summariesTab.Text = "Fit Summaries";
            this.summariesTab.UseVisualStyleBackColor = true;
            // 
            // fitSummariesGrid
            // 
            this.fitSummariesGrid.AllowUserToAddRows = false;
            this.fitSummariesGrid.AllowUserToDeleteRows = false;
            this.fitSummariesGrid.ColumnHeadersHeight = 40;
            this.fitSummariesGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.fitSummariesGrid.Columns.AddRange(new DataGridViewColumn[] {
            this.selectFitColumn});
            this.fitSummariesGrid.Dock = DockStyle.Fill;
            this.fitSummariesGrid.Location = new Point(3, 3);
            this.fitSummariesGrid.Name = "fitSummariesGrid";
            this.fitSummariesGrid.RowHeadersVisible = false;
            this.fitSummariesGrid.Size = new Size(670, 783);
            this.fitSummariesGrid.TabIndex = 0;
            this.fitSummariesGrid.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(this.FitSummariesGrid_ColumnHeaderMouseClick);
            this.fitSummariesGrid.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(this.FitSummariesGrid_DataBindingComplete);
            // 
            // selectFitColumn
            // 
            this.selectFitColumn.HeaderText = "Select";
            this.selectFitColumn.Name = "selectFitColumn";
            this.selectFitColumn.Width = 45;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1200, 760);
            this.Controls.Add(this.mainTabs);
            this.Controls.Add(this.propertyPanel);
            this.Controls.Add(this.topologyPanel);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.mainMenu);
            this.MainMenuStrip = this.mainMenu;
            this.MinimumSize = new Size(900, 600);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "CAKE";
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.Disposed += new System.EventHandler(this.MainForm_Disposed);
            this.mainMenu.ResumeLayout(false);
            this.mainMenu.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.topologyPanel.ResumeLayout(false);
            this.propertyPanel.ResumeLayout(false);
            ((ISupportInitialize)(this.propertyParameters)).EndInit();
            this.mainTabs.ResumeLayout(false);
            this.parametersTab.ResumeLayout(false);
            this.dataTab.ResumeLayout(false);
            this.dataButtonsPanel.ResumeLayout(false);
            this.dataButtonsPanel.PerformLayout();
            this.fitsTab.ResumeLayout(false);
            this.summariesTab.ResumeLayout(false);
            ((ISupportInitialize)(this.fitSummariesGrid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MenuStrip mainMenu;
        private ToolStripMenuItem fileMenu;
        private ToolStripMenuItem newStudyMenuItem;
        private ToolStripMenuItem openMenuItem;
        private ToolStripMenuItem saveMenuItem;
        private ToolStripMenuItem saveAsMenuItem;
        private ToolStripSeparator fileSeparator;
        private ToolStripMenuItem exitMenuItem;
        private ToolStripMenuItem dataMenu;
        private ToolStripMenuItem addDataSheetMenuItem;
        private ToolStripMenuItem importDataSheetMenuItem;
        private ToolStripMenuItem duplicateDataSheetMenuItem;
        private ToolStripMenuItem renameDataSheetMenuItem;
        private ToolStripMenuItem deleteDataSheetMenuItem;
        private ToolStripSeparator dataSeparator;
        private ToolStripMenuItem newDataGroupMenuItem;
        private ToolStripMenuItem manageDataGroupsMenuItem;
        private ToolStripMenuItem studyMenu;
        private ToolStripMenuItem studyNameMenuItem;
        private ToolStripMenuItem studyDescriptionMenuItem;
        private ToolStripMenuItem studyDateMenuItem;
        private ToolStripMenuItem studyCommentsMenuItem;
        private ToolStripMenuItem timeUnitsMenuItem;
        private ToolStripMenuItem measurementUnitsMenuItem;
        private ToolStripMenuItem studySecurityClassifierMenuItem;
        private ToolStripMenuItem fitMenu;
        private ToolStripMenuItem runFitsMenuItem;
        private ToolStripMenuItem fitOptionsMenuItem;
        private ToolStripMenuItem advancedNaftaMenuItem;
        private ToolStripSeparator exportSummariesSeparator;
        private ToolStripMenuItem exportSimpleSummaryMenuItem;
        private ToolStripMenuItem exportDetailedSummaryMenuItem;
        private ToolStripMenuItem exportSummaryWithGraphsMenuItem;
        private ToolStripMenuItem settingsMenu;
        private ToolStripMenuItem guidelinesMenuItem;
        private ToolStripMenuItem focusMenuItem;
        private ToolStripMenuItem epaMenuItem;
        private ToolStripMenuItem focusEpaMenuItem;
        private ToolStripMenuItem icamaMenuItem;
        private ToolStripMenuItem paperSizeMenuItem;
        private ToolStripMenuItem a4MenuItem;
        private ToolStripMenuItem usLetterMenuItem;
        private ToolStripMenuItem internationalFormatMenuItem;
        private ToolStripMenuItem defaultSecurityClassifierMenuItem;
        private ToolStripMenuItem helpMenu;
        private ToolStripMenuItem logMenuItem;
        private ToolStripMenuItem aboutMenuItem;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusLabel;
        private Panel topologyPanel;
        private TopologyControl topologyControl;
        private Panel propertyPanel;
        private Label propertyTitleLabel;
        private Label propertyTypeLabel;
        private Label dataSetsLabel;
        private CustomCheckedListBox propertyDataSets;
        private Label fitsLabel;
        private CustomCheckedListBox propertyFits;
        private Label viewingDataSheetsLabel;
        private DataGridView propertyParameters;
        private Chart propertyChart;
        private Button exportChartButton;
        private TabControl mainTabs;
        private TabPage parametersTab;
        internal ParametersControl parametersControl;
        private TabPage dataTab;
        private FlowLayoutPanel dataButtonsPanel;
        private Button addDataSheetButton;
        private Button duplicateDataSheetButton;
        private Button deleteDataSheetButton;
        private CustomTabControl dataTabControl;
        private TabPage fitsTab;
        private ReportsControl reportsControl;
        private TabPage summariesTab;
        private FitSummariesDataGridView fitSummariesGrid;
        private DataGridViewCheckBoxColumn selectFitColumn;
    }
}
