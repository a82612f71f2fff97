namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
    partial class FitOptionsForm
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
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                notRelevantIoreToolTip.Dispose();
                notRelevantHockeyStickToolTip.Dispose();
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
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.panel7 = new System.Windows.Forms.Panel();
			this.label3 = new System.Windows.Forms.Label();
			this.mcmcFixedSeed = new System.Windows.Forms.TextBox();
			this.panel6 = new System.Windows.Forms.Panel();
			this.label4 = new System.Windows.Forms.Label();
			this.mcmcIterations = new System.Windows.Forms.NumericUpDown();
			this.panel5 = new System.Windows.Forms.Panel();
			this.irlsToleranceLabel = new System.Windows.Forms.Label();
			this.irlsTolerance = new System.Windows.Forms.TextBox();
			this.panel4 = new System.Windows.Forms.Panel();
			this.irlsIterationsText = new System.Windows.Forms.Label();
			this.irlsIterations = new System.Windows.Forms.NumericUpDown();
			this.mcmcUseFixedSeed = new System.Windows.Forms.CheckBox();
			this.mcmc = new System.Windows.Forms.RadioButton();
			this.ols = new System.Windows.Forms.RadioButton();
			this.irls = new System.Windows.Forms.RadioButton();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.AutoHockeyStickBreakPointCheckBox = new System.Windows.Forms.CheckBox();
			this.AutoIoreParametersCheckBox = new System.Windows.Forms.CheckBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.convergenceTolerance = new System.Windows.Forms.TextBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.fitStepIterations = new System.Windows.Forms.NumericUpDown();
			this.groupBox1.SuspendLayout();
			this.panel7.SuspendLayout();
			this.panel6.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mcmcIterations)).BeginInit();
			this.panel5.SuspendLayout();
			this.panel4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.irlsIterations)).BeginInit();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.fitStepIterations)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Dock = System.Windows.Forms.DockStyle.Right;
			label1.Location = new System.Drawing.Point(   9, 0);
			label1.MinimumSize = new System.Drawing.Size(0, 16);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(121, 16);
			label1.TabIndex = 13;
			label1.Text = "Convergence &tolerance:";
			label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.Dock = System.Windows.Forms.DockStyle.Right;
			label2.Location = new System.Drawing.Point(31, 0);
			label2.MinimumSize = new System.Drawing.Size(0, 16);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(99, 16);
			label2.TabIndex = 22;
			label2.Text = "Ma&ximum iterations:";
			label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// irlsIterationsText
			// 
			irlsIterationsText.AutoSize = true;
			irlsIterationsText.Dock = System.Windows.Forms.DockStyle.Right;
			irlsIterationsText.Location = new System.Drawing.Point(38, 0);
			irlsIterationsText.MinimumSize = new System.Drawing.Size(0, 16);
			irlsIterationsText.Name = "irlsIterationsText";
			irlsIterationsText.Size = new System.Drawing.Size(116, 16);
			irlsIterationsText.TabIndex = 62;
			irlsIterationsText.Text = "Ma&ximum re&weightings:";
			irlsIterationsText.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label3
			// 
			label3.AutoSize = true;
			label3.Dock = System.Windows.Forms.DockStyle.Right;
			label3.Location = new System.Drawing.Point(40, 0);
			label3.MinimumSize = new System.Drawing.Size(0, 16);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(114, 16);
			label3.TabIndex = 122;
			label3.Text = "&Random number seed:";
			label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label4
			// 
			label4.AutoSize = true;
			label4.Dock = System.Windows.Forms.DockStyle.Right;
			label4.Location = new System.Drawing.Point(67, 0);
			label4.MinimumSize = new System.Drawing.Size(0, 16);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(87, 16);
			label4.TabIndex = 102;
			label4.Text = "M&CMC iterations:";
			label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// irlsToleranceLabel
			// 
			irlsToleranceLabel.AutoSize = true;
			irlsToleranceLabel.Dock = System.Windows.Forms.DockStyle.Right;
			irlsToleranceLabel.Location = new System.Drawing.Point(31, 0);
			irlsToleranceLabel.MinimumSize = new System.Drawing.Size(0, 16);
			irlsToleranceLabel.Name = "irlsToleranceLabel";
			irlsToleranceLabel.Size = new System.Drawing.Size(123, 16);
			irlsToleranceLabel.TabIndex = 72;
			irlsToleranceLabel.Text = "Error &variance tolerance:";
			irlsToleranceLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.panel7);
			this.groupBox1.Controls.Add(this.panel6);
			this.groupBox1.Controls.Add(this.panel5);
			this.groupBox1.Controls.Add(this.panel4);
			this.groupBox1.Controls.Add(this.mcmcUseFixedSeed);
			this.groupBox1.Controls.Add(this.mcmc);
			this.groupBox1.Controls.Add(this.ols);
			this.groupBox1.Controls.Add(this.irls);
			this.groupBox1.Location = new System.Drawing.Point(12, 105);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(280, 235);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Optimiser";
			// 
			// panel7
			// 
			this.panel7.Controls.Add(label3);
			this.panel7.Controls.Add(this.mcmcFixedSeed);
			this.panel7.Location = new System.Drawing.Point(12, 203);
			this.panel7.Name = "panel7";
			this.panel7.Size = new System.Drawing.Size(256, 20);
			this.panel7.TabIndex = 124;
			// 
			// mcmcFixedSeed
			// 
			this.mcmcFixedSeed.Dock = System.Windows.Forms.DockStyle.Right;
			this.mcmcFixedSeed.Location = new System.Drawing.Point(154, 0);
			this.mcmcFixedSeed.Name = "mcmcFixedSeed";
			this.mcmcFixedSeed.Size = new System.Drawing.Size(102, 20);
			this.mcmcFixedSeed.TabIndex = 121;
			this.mcmcFixedSeed.Validating += new System.ComponentModel.CancelEventHandler(this.IntTextBox_Validating);
			// 
			// panel6
			// 
			this.panel6.Controls.Add(label4);
			this.panel6.Controls.Add(this.mcmcIterations);
			this.panel6.Location = new System.Drawing.Point(12, 154);
			this.panel6.Name = "panel6";
			this.panel6.Size = new System.Drawing.Size(256, 20);
			this.panel6.TabIndex = 123;
			// 
			// mcmcIterations
			// 
			this.mcmcIterations.Dock = System.Windows.Forms.DockStyle.Right;
			this.mcmcIterations.Location = new System.Drawing.Point(154, 0);
			this.mcmcIterations.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
			this.mcmcIterations.Name = "mcmcIterations";
			this.mcmcIterations.Size = new System.Drawing.Size(102, 20);
			this.mcmcIterations.TabIndex = 101;
			// 
			// panel5
			// 
			this.panel5.Controls.Add(irlsToleranceLabel);
			this.panel5.Controls.Add(this.irlsTolerance);
			this.panel5.Location = new System.Drawing.Point(12, 70);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(256, 20);
			this.panel5.TabIndex = 122;
			// 
			// irlsTolerance
			// 
			this.irlsTolerance.Dock = System.Windows.Forms.DockStyle.Right;
			this.irlsTolerance.Location = new System.Drawing.Point(154, 0);
			this.irlsTolerance.Name = "irlsTolerance";
			this.irlsTolerance.Size = new System.Drawing.Size(102, 20);
			this.irlsTolerance.TabIndex = 71;
			this.irlsTolerance.Validating += new System.ComponentModel.CancelEventHandler(this.NumericTextBox_Validating);
			// 
			// panel4
			// 
			this.panel4.Controls.Add(irlsIterationsText);
			this.panel4.Controls.Add(this.irlsIterations);
			this.panel4.Location = new System.Drawing.Point(12, 44);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(256, 20);
			this.panel4.TabIndex = 121;
			// 
			// irlsIterations
			// 
			this.irlsIterations.Dock = System.Windows.Forms.DockStyle.Right;
			this.irlsIterations.Location = new System.Drawing.Point(154, 0);
			this.irlsIterations.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.irlsIterations.Name = "irlsIterations";
			this.irlsIterations.Size = new System.Drawing.Size(102, 20);
			this.irlsIterations.TabIndex = 61;
			// 
			// mcmcUseFixedSeed
			// 
			this.mcmcUseFixedSeed.AutoSize = true;
			this.mcmcUseFixedSeed.Location = new System.Drawing.Point(34, 180);
			this.mcmcUseFixedSeed.Name = "mcmcUseFixedSeed";
			this.mcmcUseFixedSeed.Size = new System.Drawing.Size(105, 17);
			this.mcmcUseFixedSeed.TabIndex = 110;
			this.mcmcUseFixedSeed.Text = "Use a &fixed seed";
			this.mcmcUseFixedSeed.UseVisualStyleBackColor = true;
			this.mcmcUseFixedSeed.CheckedChanged += new System.EventHandler(this.McmcUseFixedSeed_CheckedChanged);
			// 
			// mcmc
			// 
			this.mcmc.AutoSize = true;
			this.mcmc.Location = new System.Drawing.Point(12, 131);
			this.mcmc.Name = "mcmc";
			this.mcmc.Size = new System.Drawing.Size(192, 17);
			this.mcmc.TabIndex = 90;
			this.mcmc.TabStop = true;
			this.mcmc.Text = "&Markov Chain Monte Carlo (MCMC)";
			this.mcmc.UseVisualStyleBackColor = true;
			this.mcmc.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
			// 
			// ols
			// 
			this.ols.AutoSize = true;
			this.ols.Location = new System.Drawing.Point(12, 102);
			this.ols.Name = "ols";
			this.ols.Size = new System.Drawing.Size(165, 17);
			this.ols.TabIndex = 80;
			this.ols.TabStop = true;
			this.ols.Text = "&Ordinary Least Squares (OLS)";
			this.ols.UseVisualStyleBackColor = true;
			this.ols.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
			// 
			// irls
			// 
			this.irls.AutoSize = true;
			this.irls.Location = new System.Drawing.Point(12, 21);
			this.irls.Name = "irls";
			this.irls.Size = new System.Drawing.Size(234, 17);
			this.irls.TabIndex = 50;
			this.irls.TabStop = true;
			this.irls.Text = "&Iteratively Reweighted Least Squares (IRLS)";
			this.irls.UseVisualStyleBackColor = true;
			this.irls.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.AutoSize = true;
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(218, 345);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 310;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.AutoSize = true;
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(133, 345);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 300;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// AutoHockeyStickBreakPointCheckBox
			// 
			this.AutoHockeyStickBreakPointCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.AutoHockeyStickBreakPointCheckBox.AutoSize = true;
			this.AutoHockeyStickBreakPointCheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.AutoHockeyStickBreakPointCheckBox.Location = new System.Drawing.Point(37, 69);
			this.AutoHockeyStickBreakPointCheckBox.Name = "AutoHockeyStickBreakPointCheckBox";
			this.AutoHockeyStickBreakPointCheckBox.Size = new System.Drawing.Size(243, 17);
			this.AutoHockeyStickBreakPointCheckBox.TabIndex = 40;
			this.AutoHockeyStickBreakPointCheckBox.Text = "&Automatic Initial Break Point for Hockey Stick:";
			this.AutoHockeyStickBreakPointCheckBox.UseVisualStyleBackColor = true;
			this.AutoHockeyStickBreakPointCheckBox.CheckedChanged += new System.EventHandler(this.AutoHockeyStickBreakPointCheckBox_CheckedChanged);
			// 
			// AutoIoreParametersCheckBox
			// 
			this.AutoIoreParametersCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.AutoIoreParametersCheckBox.AutoSize = true;
			this.AutoIoreParametersCheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.AutoIoreParametersCheckBox.Location = new System.Drawing.Point(77, 86);
			this.AutoIoreParametersCheckBox.Name = "AutoIoreParametersCheckBox";
			this.AutoIoreParametersCheckBox.Size = new System.Drawing.Size(203, 17);
			this.AutoIoreParametersCheckBox.TabIndex = 45;
			this.AutoIoreParametersCheckBox.Text = "A&utomatic Initial Parameters for IORE:";
			this.AutoIoreParametersCheckBox.UseVisualStyleBackColor = true;
			this.AutoIoreParametersCheckBox.CheckedChanged += new System.EventHandler(this.AutoIoreParametersCheckBox_CheckedChanged);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(label1);
			this.panel1.Controls.Add(this.convergenceTolerance);
			this.panel1.Location = new System.Drawing.Point(12, 12);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(280, 20);
			this.panel1.TabIndex = 311;
			// 
			// convergenceTolerance
			// 
			this.convergenceTolerance.Dock = System.Windows.Forms.DockStyle.Right;
			this.convergenceTolerance.Location = new System.Drawing.Point(130, 0);
			this.convergenceTolerance.Name = "convergenceTolerance";
			this.convergenceTolerance.Size = new System.Drawing.Size(150, 20);
			this.convergenceTolerance.TabIndex = 12;
			this.convergenceTolerance.Validating += new System.ComponentModel.CancelEventHandler(this.NumericTextBox_Validating);
			// 
			// panel2
			// 
			this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.panel2.Controls.Add(label2);
			this.panel2.Controls.Add(this.fitStepIterations);
			this.panel2.Location = new System.Drawing.Point(12, 40);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(280, 20);
			this.panel2.TabIndex = 312;
			// 
			// fitStepIterations
			// 
			this.fitStepIterations.Dock = System.Windows.Forms.DockStyle.Right;
			this.fitStepIterations.Location = new System.Drawing.Point(130, 0);
			this.fitStepIterations.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.fitStepIterations.Name = "fitStepIterations";
			this.fitStepIterations.Size = new System.Drawing.Size(150, 20);
			this.fitStepIterations.TabIndex = 21;
			// 
			// FitOptionsForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(304, 379);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.AutoIoreParametersCheckBox);
			this.Controls.Add(this.AutoHockeyStickBreakPointCheckBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.groupBox1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FitOptionsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Fit Options";
			this.VisibleChanged += new System.EventHandler(this.FitOptionsForm_VisibleChanged);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FitOptionsForm_MouseMove);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.panel7.ResumeLayout(false);
			this.panel7.PerformLayout();
			this.panel6.ResumeLayout(false);
			this.panel6.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.mcmcIterations)).EndInit();
			this.panel5.ResumeLayout(false);
			this.panel5.PerformLayout();
			this.panel4.ResumeLayout(false);
			this.panel4.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.irlsIterations)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.fitStepIterations)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

        private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton mcmc;
		private System.Windows.Forms.RadioButton ols;
		private System.Windows.Forms.RadioButton irls;
		private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.CheckBox mcmcUseFixedSeed;
        private System.Windows.Forms.CheckBox AutoHockeyStickBreakPointCheckBox;
        private System.Windows.Forms.CheckBox AutoIoreParametersCheckBox;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox convergenceTolerance;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown fitStepIterations;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Label irlsIterationsText;
        private System.Windows.Forms.NumericUpDown irlsIterations;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Label irlsToleranceLabel;
        private System.Windows.Forms.TextBox irlsTolerance;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox mcmcFixedSeed;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown mcmcIterations;
        private readonly System.Windows.Forms.ToolTip notRelevantIoreToolTip = new System.Windows.Forms.ToolTip { AutoPopDelay = 30000, InitialDelay = 500, ReshowDelay = 200, ShowAlways = true };
        private readonly System.Windows.Forms.ToolTip notRelevantHockeyStickToolTip = new System.Windows.Forms.ToolTip { AutoPopDelay = 30000, InitialDelay = 500, ReshowDelay = 200, ShowAlways = true };
    }
}
