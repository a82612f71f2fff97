namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
	public partial class ManageDataGroupsForm
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl manageDataGroupsTabControl;
		private System.Windows.Forms.TabPage groupDataTab;
		private System.Windows.Forms.Button deleteButton;
		private System.Windows.Forms.Button renameButton;
		private System.Windows.Forms.Button createButton;
		private System.Windows.Forms.TabPage dataAssignmentTab;
		private System.Windows.Forms.DataGridView dataSetAssignmentGridView;
		private System.Windows.Forms.ListBox dataGroupsListBox;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.DataGridViewTextBoxColumn DataSetColumn;

		private void InitializeComponent()
		{
			this.manageDataGroupsTabControl = new System.Windows.Forms.TabControl();
			this.groupDataTab = new System.Windows.Forms.TabPage();
			this.dataGroupsListBox = new System.Windows.Forms.ListBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.deleteButton = new System.Windows.Forms.Button();
			this.createButton = new System.Windows.Forms.Button();
			this.renameButton = new System.Windows.Forms.Button();
			this.dataAssignmentTab = new System.Windows.Forms.TabPage();
			this.dataSetAssignmentGridView = new System.Windows.Forms.DataGridView();
			this.DataSetColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.manageDataGroupsTabControl.SuspendLayout();
			this.groupDataTab.SuspendLayout();
			this.panel1.SuspendLayout();
			this.dataAssignmentTab.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.dataSetAssignmentGridView).BeginInit();
			this.SuspendLayout();
			// 
			// manageDataGroupsTabControl
			// 
			this.manageDataGroupsTabControl.Controls.Add(this.groupDataTab);
			this.manageDataGroupsTabControl.Controls.Add(this.dataAssignmentTab);
			this.manageDataGroupsTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.manageDataGroupsTabControl.Location = new System.Drawing.Point(0, 0);
			this.manageDataGroupsTabControl.Name = "manageDataGroupsTabControl";
			this.manageDataGroupsTabControl.SelectedIndex = 0;
			this.manageDataGroupsTabControl.Size = new System.Drawing.Size(374, 223);
			this.manageDataGroupsTabControl.TabIndex = 0;
			this.manageDataGroupsTabControl.SelectedIndexChanged += new System.EventHandler(this.ManageDataGroupsTabControl_SelectedIndexChanged);
			// 
			// groupDataTab
			// 
			this.groupDataTab.Controls.Add(this.dataGroupsListBox);
			this.groupDataTab.Controls.Add(this.panel1);
			this.groupDataTab.Location = new System.Drawing.Point(4, 22);
			this.groupDataTab.Name = "groupDataTab";
			this.groupDataTab.Padding = new System.Windows.Forms.Padding(3);
			this.groupDataTab.Size = new System.Drawing.Size(366, 197);
			this.groupDataTab.TabIndex = 0;
			this.groupDataTab.Text = "Groups";
			this.groupDataTab.UseVisualStyleBackColor = true;
			// 
			// dataGroupsListBox
			// 
			this.dataGroupsListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGroupsListBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.dataGroupsListBox.FormattingEnabled = true;
			this.dataGroupsListBox.ItemHeight = 26;
			this.dataGroupsListBox.Location = new System.Drawing.Point(3, 3);
			this.dataGroupsListBox.Name = "dataGroupsListBox";
			this.dataGroupsListBox.Size = new System.Drawing.Size(360, 158);
			this.dataGroupsListBox.TabIndex = 0;
			this.dataGroupsListBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.DataGroupsListBox_DrawItem);
			this.dataGroupsListBox.SelectedIndexChanged += new System.EventHandler(this.DataGroupsListBox_SelectedIndexChanged);
			this.dataGroupsListBox.DoubleClick += new System.EventHandler(this.DataGroupsListBox_DoubleClick);
			this.dataGroupsListBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DataGroupsListBox_KeyDown);
			this.dataGroupsListBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.DataGroupsListBox_KeyPress);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.deleteButton);
			this.panel1.Controls.Add(this.createButton);
			this.panel1.Controls.Add(this.renameButton);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(3, 161);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(360, 33);
			this.panel1.TabIndex = 4;
			// 
			// deleteButton
			// 
			this.deleteButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.deleteButton.Location = new System.Drawing.Point(280, 5);
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.Size = new System.Drawing.Size(75, 23);
			this.deleteButton.TabIndex = 3;
			this.deleteButton.Text = "&Delete";
			this.deleteButton.UseVisualStyleBackColor = true;
			this.deleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
			// 
			// createButton
			// 
			this.createButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.createButton.Location = new System.Drawing.Point(118, 5);
			this.createButton.Name = "createButton";
			this.createButton.Size = new System.Drawing.Size(75, 23);
			this.createButton.TabIndex = 1;
			this.createButton.Text = "&Create";
			this.createButton.UseVisualStyleBackColor = true;
			this.createButton.Click += new System.EventHandler(this.CreateButton_Click);
			// 
			// renameButton
			// 
			this.renameButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.renameButton.Location = new System.Drawing.Point(199, 5);
			this.renameButton.Name = "renameButton";
			this.renameButton.Size = new System.Drawing.Size(75, 23);
			this.renameButton.TabIndex = 2;
			this.renameButton.Text = "&Rename";
			this.renameButton.UseVisualStyleBackColor = true;
			this.renameButton.Click += new System.EventHandler(this.RenameButton_Click);
			// 
			// dataAssignmentTab
			// 
			this.dataAssignmentTab.Controls.Add(this.dataSetAssignmentGridView);
			this.dataAssignmentTab.Location = new System.Drawing.Point(4, 22);
			this.dataAssignmentTab.Name = "dataAssignmentTab";
			this.dataAssignmentTab.Padding = new System.Windows.Forms.Padding(3);
			this.dataAssignmentTab.Size = new System.Drawing.Size(366, 197);
			this.dataAssignmentTab.TabIndex = 1;
			this.dataAssignmentTab.Text = "Data";
			this.dataAssignmentTab.UseVisualStyleBackColor = true;
			// 
			// dataSetAssignmentGridView
			// 
			this.dataSetAssignmentGridView.AllowUserToAddRows = false;
			this.dataSetAssignmentGridView.AllowUserToDeleteRows = false;
			this.dataSetAssignmentGridView.AllowUserToResizeRows = false;
			this.dataSetAssignmentGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.dataSetAssignmentGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataSetAssignmentGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.DataSetColumn });
			this.dataSetAssignmentGridView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataSetAssignmentGridView.Location = new System.Drawing.Point(3, 3);
			this.dataSetAssignmentGridView.Name = "dataSetAssignmentGridView";
			this.dataSetAssignmentGridView.RowHeadersVisible = false;
			this.dataSetAssignmentGridView.Size = new System.Drawing.Size(360, 191);
			this.dataSetAssignmentGridView.TabIndex = 0;
			this.dataSetAssignmentGridView.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.DataSetAssignmentGridView_CellPainting);
			this.dataSetAssignmentGridView.CurrentCellDirtyStateChanged += new System.EventHandler(this.Grid_CurrentCellDirtyStateChanged);
			this.dataSetAssignmentGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.Grid_CellContentClick);
			// 
			// DataSetColumn
			// 
			this.DataSetColumn.HeaderText = "Data Sheet";
			this.DataSetColumn.Name = "DataSetColumn";
			this.DataSetColumn.ReadOnly = true;
			// 
			// ManageDataGroupsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(374, 223);
			this.Controls.Add(this.manageDataGroupsTabControl);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(390, 262);
			this.Name = "ManageDataGroupsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Manage Data Groups";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ManageDataGroupsForm_FormClosing);
			this.manageDataGroupsTabControl.ResumeLayout(false);
			this.groupDataTab.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.dataAssignmentTab.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)this.dataSetAssignmentGridView).EndInit();
			this.ResumeLayout(false);
		}
	}
}
