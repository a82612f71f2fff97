namespace Com.Norritor.Cake.CakeApp.UI.Controls
{
    partial class TopologyControl
    {
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.topologyPanel = new System.Windows.Forms.Panel();
            this.dataGroupSelectorLabel = new System.Windows.Forms.Label();
            this.dataGroupSelectorCombobox = new System.Windows.Forms.ComboBox();
            this.topologyCopyButton = new System.Windows.Forms.Button();
            this.namesInfoLabel = new System.Windows.Forms.Label();
            this.topologyNameMapping = new System.Windows.Forms.DataGridView();
            this.dgvKey = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.topologyLabel = new System.Windows.Forms.Label();
            this.copyTopologyToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.b1_a2 = new Linkage();
            this.a2display = new CompartmentDisplay();
            this.b1display = new CompartmentDisplay();
            this.a2_a3 = new Linkage();
            this.a3display = new CompartmentDisplay();
            this.a2_b2 = new Linkage();
            this.b2display = new CompartmentDisplay();
            this.b1_c1 = new Linkage();
            this.c1display = new CompartmentDisplay();
            this.p_c1 = new Linkage();
            this.parentDisplay = new CompartmentDisplay();
            this.p_b1 = new Linkage();
            this.p_a1 = new Linkage();
            this.a1display = new CompartmentDisplay();
            this.a1_b1 = new Linkage();
            this.b1_b2 = new Linkage();
            this.a1_a2 = new Linkage();
            this.topologyPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.topologyNameMapping)).BeginInit();
            this.SuspendLayout();
            // 
            // topologyPanel
            // 
            this.topologyPanel.AutoSize = true;
            this.topologyPanel.BackColor = System.Drawing.SystemColors.Control;
            this.topologyPanel.Controls.Add(this.dataGroupSelectorLabel);
            this.topologyPanel.Controls.Add(this.dataGroupSelectorCombobox);
            this.topologyPanel.Controls.Add(this.b1_a2);
            this.topologyPanel.Controls.Add(this.a2_a3);
            this.topologyPanel.Controls.Add(this.a2_b2);
            this.topologyPanel.Controls.Add(this.b1_c1);
            this.topologyPanel.Controls.Add(this.p_c1);
            this.topologyPanel.Controls.Add(this.p_b1);
            this.topologyPanel.Controls.Add(this.p_a1);
            this.topologyPanel.Controls.Add(this.a1_b1);
            this.topologyPanel.Controls.Add(this.b1_b2);
            this.topologyPanel.Controls.Add(this.a1_a2);
            this.topologyPanel.Controls.Add(this.a3display);
            this.topologyPanel.Controls.Add(this.c1display);
            this.topologyPanel.Controls.Add(this.parentDisplay);
            this.topologyPanel.Controls.Add(this.a1display);
            this.topologyPanel.Controls.Add(this.b1display);
            this.topologyPanel.Controls.Add(this.b2display);
            this.topologyPanel.Controls.Add(this.a2display);
            this.topologyPanel.Controls.Add(this.topologyCopyButton);
            this.topologyPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topologyPanel.Location = new System.Drawing.Point(0, 13);
            this.topologyPanel.Name = "topologyPanel";
            this.topologyPanel.Padding = new System.Windows.Forms.Padding(2);
            this.topologyPanel.Size = new System.Drawing.Size(346, 485);
            this.topologyPanel.TabIndex = 2;
            // 
            // dataGroupSelectorLabel
            // 
            this.dataGroupSelectorLabel.AutoSize = true;
            this.dataGroupSelectorLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dataGroupSelectorLabel.Location = new System.Drawing.Point(5, 431);
            this.dataGroupSelectorLabel.Name = "dataGroupSelectorLabel";
            this.dataGroupSelectorLabel.Size = new System.Drawing.Size(116, 13);
            this.dataGroupSelectorLabel.TabIndex = 19;
            this.dataGroupSelectorLabel.Text = "Select Data Group:";
            this.dataGroupSelectorLabel.Visible = false;
            // 
            // dataGroupSelectorCombobox
            // 
            this.dataGroupSelectorCombobox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.dataGroupSelectorCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dataGroupSelectorCombobox.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dataGroupSelectorCombobox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGroupSelectorCombobox.FormattingEnabled = true;
            this.dataGroupSelectorCombobox.Location = new System.Drawing.Point(5, 447);
            this.dataGroupSelectorCombobox.Name = "dataGroupSelectorCombobox";
            this.dataGroupSelectorCombobox.Size = new System.Drawing.Size(336, 33);
            this.dataGroupSelectorCombobox.TabIndex = 8;
            this.dataGroupSelectorCombobox.Visible = false;
            this.dataGroupSelectorCombobox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.DataGroupSelectorCombobox_DrawItem);
            this.dataGroupSelectorCombobox.SelectedValueChanged += new System.EventHandler(this.DataGroupSelectorCombobox_SelectedValueChanged);
            this.dataGroupSelectorCombobox.VisibleChanged += new System.EventHandler(this.DataGroupSelectorCombobox_VisibleChanged);
            // 
            // topologyCopyButton
            // 
            this.topologyCopyButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.topologyCopyButton.Location = new System.Drawing.Point(237, 383);
            this.topologyCopyButton.Name = "topologyCopyButton";
            this.topologyCopyButton.Size = new System.Drawing.Size(104, 29);
            this.topologyCopyButton.TabIndex = 7;
            this.topologyCopyButton.Text = "Copy Topology";
            this.topologyCopyButton.UseVisualStyleBackColor = true;
            this.topologyCopyButton.Click += new System.EventHandler(this.TopologyCopyButton_Click);
            // 
            // namesInfoLabel
            // 
            this.namesInfoLabel.AutoSize = true;
            this.namesInfoLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.namesInfoLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.namesInfoLabel.Location = new System.Drawing.Point(0, 513);
            this.namesInfoLabel.Name = "namesInfoLabel";
            this.namesInfoLabel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
            this.namesInfoLabel.Size = new System.Drawing.Size(269, 18);
            this.namesInfoLabel.TabIndex = 10;
            this.namesInfoLabel.Text = "Names in reports are only updated when the fit is re-run.";
            this.namesInfoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // topologyNameMapping
            // 
            this.topologyNameMapping.AllowUserToAddRows = false;
            this.topologyNameMapping.AllowUserToDeleteRows = false;
            this.topologyNameMapping.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.topologyNameMapping.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCells;
            this.topologyNameMapping.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.topologyNameMapping.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dgvKey,
            this.dgvName});
            this.topologyNameMapping.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.topologyNameMapping.Location = new System.Drawing.Point(0, 531);
            this.topologyNameMapping.Name = "topologyNameMapping";
            this.topologyNameMapping.Size = new System.Drawing.Size(346, 133);
            this.topologyNameMapping.TabIndex = 11;
            this.topologyNameMapping.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.TopologyNameMapping_CellValidating);
            // 
            // dgvKey
            // 
            this.dgvKey.DataPropertyName = "Name";
            this.dgvKey.HeaderText = "Key";
            this.dgvKey.Name = "dgvKey";
            this.dgvKey.ReadOnly = true;
            this.dgvKey.Width = 50;
            // 
            // dgvName
            // 
            this.dgvName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dgvName.DataPropertyName = "ExportedName";
            this.dgvName.HeaderText = "Name";
            this.dgvName.Name = "dgvName";
            // 
            // topologyLabel
            // 
            this.topologyLabel.AutoSize = true;
            this.topologyLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topologyLabel.Location = new System.Drawing.Point(0, 0);
            this.topologyLabel.Name = "topologyLabel";
            this.topologyLabel.Size = new System.Drawing.Size(54, 13);
            this.topologyLabel.TabIndex = 12;
            this.topologyLabel.Text = "&Topology:";
            // 
            // b1_a2
            // 
            this.b1_a2.Destination = this.a2display;
            this.b1_a2.Location = new System.Drawing.Point(75, 169);
            this.b1_a2.Name = "b1_a2";
            this.b1_a2.Selected = false;
            this.b1_a2.Size = new System.Drawing.Size(62, 58);
            this.b1_a2.Source = this.b1display;
            this.b1_a2.TabIndex = 13;
            this.b1_a2.Click += new System.EventHandler(this.Link_Click);
            // 
            // a2display
            // 
            this.a2display.AutoSize = true;
            this.a2display.Compartment = null;
            this.a2display.Location = new System.Drawing.Point(16, 215);
            this.a2display.Name = "a2display";
            this.a2display.Selected = false;
            this.a2display.SinkOffset = 64;
            this.a2display.Size = new System.Drawing.Size(98, 98);
            this.a2display.TabIndex = 4;
            this.a2display.SinkClick += new System.EventHandler(this.CompartmentDisplay_SinkClick);
            this.a2display.ArrowClick += new System.EventHandler(this.CompartmentDisplay_SinkClick);
            this.a2display.MouseClick += new System.Windows.Forms.MouseEventHandler(this.CompartmentDisplay_MouseClick);
            // 
            // b1display
            // 
            this.b1display.AutoSize = true;
            this.b1display.Compartment = null;
            this.b1display.Location = new System.Drawing.Point(123, 116);
            this.b1display.Name = "b1display";
            this.b1display.Selected = false;
            this.b1display.SinkOffset = 64;
            this.b1display.Size = new System.Drawing.Size(98, 98);
            this.b1display.TabIndex = 2;
            this.b1display.SinkClick += new System.EventHandler(this.CompartmentDisplay_SinkClick);
            this.b1display.ArrowClick += new System.EventHandler(this.CompartmentDisplay_SinkClick);
            this.b1display.MouseClick += new System.Windows.Forms.MouseEventHandler(this.CompartmentDisplay_MouseClick);
            // 
            // a2_a3
            // 
            this.a2_a3.Destination = this.a3display;
            this.a2_a3.Location = new System.Drawing.Point(43, 283);
            this.a2_a3.Name = "a2_a3";
            this.a2_a3.Selected = false;
            this.a2_a3.Size = new System.Drawing.Size(15, 31);
            this.a2_a3.Source = this.a2display;
            this.a2_a3.TabIndex = 16;
            this.a2_a3.Click += new System.EventHandler(this.Link_Click);
            // 
            // a3display
            // 
            this.a3display.AutoSize = true;
            this.a3display.Compartment = null;
            this.a3display.Location = new System.Drawing.Point(16, 314);
            this.a3display.Name = "a3display";
            this.a3display.Selected = false;
            this.a3display.SinkOffset = 64;
            this.a3display.Size = new System.Drawing.Size(98, 98);
            this.a3display.TabIndex = 6;
            this.a3display.SinkClick += new System.EventHandler(this.CompartmentDisplay_SinkClick);
            this.a3display.ArrowClick += new System.EventHandler(this.CompartmentDisplay_SinkClick);
            this.a3display.MouseClick += new System.Windows.Forms.MouseEventHandler(this.CompartmentDisplay_MouseClick);
            // 
            // a2_b2
            // 
            this.a2_b2.Destination = this.b2display;
            this.a2_b2.IsBidirectional = true;
            this.a2_b2.Location = new System.Drawing.Point(84, 242);
            this.a2_b2.Name = "a2_b2";
            this.a2_b2.Selected = false;
            this.a2_b2.Size = new System.Drawing.Size(39, 15);
            this.a2_b2.Source = this.a2display;
            this.a2_b2.TabIndex = 15;
            this.a2_b2.Click += new System.EventHandler(this.Link_Click);
            // 
            // b2display
            // 
            this.b2display.AutoSize = true;
            this.b2display.Compartment = null;
            this.b2display.Location = new System.Drawing.Point(123, 215);
            this.b2display.Name = "b2display";
            this.b2display.Selected = false;
            this.b2display.SinkOffset = 64;
            this.b2display.Size = new System.Drawing.Size(98, 98);
            this.b2display.TabIndex = 5;
            this.b2display.SinkClick += new System.EventHandler(this.CompartmentDisplay_SinkClick);
            this.b2display.ArrowClick += new System.EventHandler(this.CompartmentDisplay_SinkClick);
            this.b2display.MouseClick += new System.Windows.Forms.MouseEventHandler(this.CompartmentDisplay_MouseClick);
            // 
            // b1_c1
            // 
            this.b1_c1.Destination = this.c1display;
            this.b1_c1.IsBidirectional = true;
            this.b1_c1.Location = new System.Drawing.Point(191, 143);
            this.b1_c1.Name = "b1_c1";
            this.b1_c1.Selected = false;
            this.b1_c1.Size = new System.Drawing.Size(38, 15);
            this.b1_c1.Source = this.b1display;
            this.b1_c1.TabIndex = 11;
            this.b1_c1.Click += new System.EventHandler(this.Link_Click);
            // 
            // c1display
            // 
            this.c1display.AutoSize = true;
            this.c1display.Compartment = null;
            this.c1display.Location = new System.Drawing.Point(229, 116);
            this.c1display.Name = "c1display";
            this.c1display.Selected = false;
            this.c1display.SinkOffset = 64;
            this.c1display.Size = new System.Drawing.Size(98, 98);
            this.c1display.TabIndex = 3;
            this.c1display.SinkClick += new System.EventHandler(this.CompartmentDisplay_SinkClick);
            this.c1display.ArrowClick += new System.EventHandler(this.CompartmentDisplay_SinkClick);
            this.c1display.MouseClick += new System.Windows.Forms.MouseEventHandler(this.CompartmentDisplay_MouseClick);
            // 
            // p_c1
            // 
            this.p_c1.Destination = this.c1display;
            this.p_c1.Location = new System.Drawing.Point(178, 70);
            this.p_c1.Name = "p_c1";
            this.p_c1.Selected = false;
            this.p_c1.Size = new System.Drawing.Size(60, 58);
            this.p_c1.Source = this.parentDisplay;
            this.p_c1.TabIndex = 9;
            this.p_c1.Click += new System.EventHandler(this.Link_Click);
            // 
            // parentDisplay
            // 
            this.parentDisplay.AutoSize = true;
            this.parentDisplay.Compartment = null;
            this.parentDisplay.IsRootNode = true;
            this.parentDisplay.Location = new System.Drawing.Point(124, 17);
            this.parentDisplay.Name = "parentDisplay";
            this.parentDisplay.Selected = false;
            this.parentDisplay.SinkLocation = SinkLocation.Right;
            this.parentDisplay.SinkOffset = 64;
            this.parentDisplay.Size = new System.Drawing.Size(116, 68);
            this.parentDisplay.TabIndex = 0;
            this.parentDisplay.SinkClick += new System.EventHandler(this.CompartmentDisplay_SinkClick);
            this.parentDisplay.ArrowClick += new System.EventHandler(this.CompartmentDisplay_SinkClick);
            this.parentDisplay.MouseClick += new System.Windows.Forms.MouseEventHandler(this.CompartmentDisplay_MouseClick);
            // 
            // p_b1
            // 
            this.p_b1.Destination = this.b1display;
            this.p_b1.Location = new System.Drawing.Point(151, 85);
            this.p_b1.Name = "p_b1";
            this.p_b1.Selected = false;
            this.p_b1.Size = new System.Drawing.Size(14, 31);
            this.p_b1.Source = this.parentDisplay;
            this.p_b1.TabIndex = 8;
            this.p_b1.Click += new System.EventHandler(this.Link_Click);
            // 
            // p_a1
            // 
            this.p_a1.Destination = this.a1display;
            this.p_a1.Location = new System.Drawing.Point(75, 69);
            this.p_a1.Name = "p_a1";
            this.p_a1.Selected = false;
            this.p_a1.Size = new System.Drawing.Size(63, 58);
            this.p_a1.Source = this.parentDisplay;
            this.p_a1.TabIndex = 7;
            this.p_a1.Click += new System.EventHandler(this.Link_Click);
            // 
            // a1display
            // 
            this.a1display.AutoSize = true;
            this.a1display.Compartment = null;
            this.a1display.Location = new System.Drawing.Point(16, 68);
            this.a1display.Name = "a1display";
            this.a1display.Selected = false;
            this.a1display.SinkLocation = SinkLocation.Top;
            this.a1display.SinkOffset = 64;
            this.a1display.Size = new System.Drawing.Size(68, 116);
            this.a1display.TabIndex = 1;
            this.a1display.SinkClick += new System.EventHandler(this.CompartmentDisplay_SinkClick);
            this.a1display.ArrowClick += new System.EventHandler(this.CompartmentDisplay_SinkClick);
            this.a1display.MouseClick += new System.Windows.Forms.MouseEventHandler(this.CompartmentDisplay_MouseClick);
            // 
            // a1_b1
            // 
            this.a1_b1.Destination = this.b1display;
            this.a1_b1.IsBidirectional = true;
            this.a1_b1.Location = new System.Drawing.Point(84, 143);
            this.a1_b1.Name = "a1_b1";
            this.a1_b1.Selected = false;
            this.a1_b1.Size = new System.Drawing.Size(39, 15);
            this.a1_b1.Source = this.a1display;
            this.a1_b1.TabIndex = 10;
            this.a1_b1.Click += new System.EventHandler(this.Link_Click);
            // 
            // b1_b2
            // 
            this.b1_b2.Destination = this.b2display;
            this.b1_b2.Location = new System.Drawing.Point(150, 184);
            this.b1_b2.Name = "b1_b2";
            this.b1_b2.Selected = false;
            this.b1_b2.Size = new System.Drawing.Size(15, 31);
            this.b1_b2.Source = this.b1display;
            this.b1_b2.TabIndex = 14;
            this.b1_b2.Click += new System.EventHandler(this.Link_Click);
            // 
            // a1_a2
            // 
            this.a1_a2.Destination = this.a2display;
            this.a1_a2.Location = new System.Drawing.Point(43, 184);
            this.a1_a2.Name = "a1_a2";
            this.a1_a2.Selected = false;
            this.a1_a2.Size = new System.Drawing.Size(15, 31);
            this.a1_a2.Source = this.a1display;
            this.a1_a2.TabIndex = 12;
            this.a1_a2.Click += new System.EventHandler(this.Link_Click);
            // 
            // TopologyControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.Controls.Add(this.namesInfoLabel);
            this.Controls.Add(this.topologyNameMapping);
            this.Controls.Add(this.topologyPanel);
            this.Controls.Add(this.topologyLabel);
            this.Name = "TopologyControl";
            this.Size = new System.Drawing.Size(346, 664);
            this.Resize += new System.EventHandler(this.TopologyControl_Resized);
            this.topologyPanel.ResumeLayout(false);
            this.topologyPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.topologyNameMapping)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Panel topologyPanel;
        private CompartmentDisplay parentDisplay;
        private Linkage p_b1;
        private CompartmentDisplay b1display;
        private Linkage p_a1;
        private CompartmentDisplay a1display;
        private Linkage a1_b1;
        private Linkage b1_b2;
        private CompartmentDisplay b2display;
        private Linkage a1_a2;
        private CompartmentDisplay a2display;
        private System.Windows.Forms.Label namesInfoLabel;
        private System.Windows.Forms.DataGridView topologyNameMapping;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvKey;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvName;
        private System.Windows.Forms.Label topologyLabel;
        private CompartmentDisplay c1display;
        private CompartmentDisplay a3display;
        private Linkage p_c1;
        private Linkage b1_c1;
        private Linkage a2_a3;
        private Linkage a2_b2;
        private Linkage b1_a2;
        private System.Windows.Forms.Button topologyCopyButton;
        internal System.Windows.Forms.Label dataGroupSelectorLabel;
        internal System.Windows.Forms.ComboBox dataGroupSelectorCombobox;
        private System.Windows.Forms.ToolTip copyTopologyToolTip;
    }
}
