using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
    partial class SplashScreen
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SplashScreen));
            this.panel1 = new Panel();
            this.spacerLabel = new Label();
            this.closeButton = new Button();
            this.panel3 = new Panel();
            this.panel4 = new Panel();
            this.lblR = new Label();
            this.buildNumber = new Label();
            this.label3 = new Label();
            this.panel2 = new Panel();
            this.copyrightStatement = new LinkLabel();
            this.pictureBox1 = new PictureBox();
            this.versionLabel = new Label();
            this.label2 = new Label();
            this.label1 = new Label();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel2.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.BackColor = Color.White;
            this.panel1.BorderStyle = BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.spacerLabel);
            this.panel1.Controls.Add(this.closeButton);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.versionLabel);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(593, 235);
            this.panel1.TabIndex = 6;
            this.panel1.UseWaitCursor = true;
            // 
            // spacerLabel
            // 
            this.spacerLabel.Location = new Point(411, 28);
            this.spacerLabel.Margin = new Padding(0);
            this.spacerLabel.Name = "spacerLabel";
            this.spacerLabel.Size = new Size(45, 10);
            this.spacerLabel.TabIndex = 20;
            this.spacerLabel.Text = " ";
            this.spacerLabel.UseWaitCursor = true;
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = DialogResult.Cancel;
            this.closeButton.FlatAppearance.BorderSize = 0;
            this.closeButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 34, 34);
            this.closeButton.FlatStyle = FlatStyle.Flat;
            this.closeButton.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.closeButton.Location = new Point(547, 0);
            this.closeButton.Margin = new Padding(3, 0, 0, 3);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(45, 32);
            this.closeButton.TabIndex = 19;
            this.closeButton.Text = "\u202F✕";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.UseWaitCursor = true;
            this.closeButton.Visible = false;
            this.closeButton.MouseEnter += new EventHandler(this.CloseButton_MouseEnter);
            this.closeButton.MouseLeave += new EventHandler(this.CloseButton_MouseLeave);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.panel4);
            this.panel3.Controls.Add(this.label3);
            this.panel3.Dock = DockStyle.Top;
            this.panel3.Location = new Point(0, 189);
            this.panel3.Name = "panel3";
            this.panel3.Padding = new Padding(3, 0, 3, 0);
            this.panel3.Size = new Size(591, 41);
            this.panel3.TabIndex = 18;
            this.panel3.UseWaitCursor = true;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.lblR);
            this.panel4.Controls.Add(this.buildNumber);
            this.panel4.Dock = DockStyle.Right;
            this.panel4.Location = new Point(417, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new Size(171, 41);
            this.panel4.TabIndex = 17;
            this.panel4.UseWaitCursor = true;
            // 
            // lblR
            // 
            this.lblR.Dock = DockStyle.Bottom;
            this.lblR.Font = new Font("Microsoft Sans Serif", 6.5F);
            this.lblR.ForeColor = Color.FromArgb(98, 100, 105);
            this.lblR.Location = new Point(0, 4);
            this.lblR.Name = "lblR";
            this.lblR.Size = new Size(171, 13);
            this.lblR.TabIndex = 16;
            this.lblR.Text = " R used for statistical modelling";
            this.lblR.TextAlign = ContentAlignment.BottomRight;
            this.lblR.UseWaitCursor = true;
            // 
            // buildNumber
            // 
            this.buildNumber.Dock = DockStyle.Bottom;
            this.buildNumber.Font = new Font("Microsoft Sans Serif", 6.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.buildNumber.ForeColor = Color.FromArgb(98, 100, 105);
            this.buildNumber.Location = new Point(0, 17);
            this.buildNumber.Name = "buildNumber";
            this.buildNumber.Size = new Size(171, 24);
            this.buildNumber.TabIndex = 10;
            this.buildNumber.Text = "CAKE Build x.x.bbbb\r\nBuilt on xxx";
            this.buildNumber.TextAlign = ContentAlignment.BottomRight;
            this.buildNumber.UseWaitCursor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = DockStyle.Left;
            this.label3.ForeColor = Color.FromArgb(98, 100, 105);
            this.label3.Location = new Point(3, 0);
            this.label3.Name = "label3";
            this.label3.Size = new Size(397, 39);
            this.label3.TabIndex = 13;
            this.label3.Text = "Developed by Northwind Labs (formerly Mitetec), part of Fentavio Engineering\r\nSponsored by Norritor\r\nScientific Advisors: Jane Doe and John Roe (Obritra)";
            this.label3.UseWaitCursor = true;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.copyrightStatement);
            this.panel2.Controls.Add(this.pictureBox1);
            this.panel2.Dock = DockStyle.Top;
            this.panel2.Location = new Point(0, 97);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new Padding(3, 0, 3, 0);
            this.panel2.Size = new Size(591, 92);
            this.panel2.TabIndex = 17;
            this.panel2.UseWaitCursor = true;
            // 
            // copyrightStatement
            // 
            this.copyrightStatement.Dock = DockStyle.Right;
            this.copyrightStatement.ForeColor = Color.FromArgb(98, 100, 105);
            this.copyrightStatement.LinkArea = new LinkArea(205, 11);
            this.copyrightStatement.Location = new Point(312, 0);
            this.copyrightStatement.Name = "copyrightStatement";
            this.copyrightStatement.Padding = new Padding(2);
            this.copyrightStatement.Size = new Size(276, 92);
            this.copyrightStatement.TabIndex = 15;
            this.copyrightStatement.TabStop = true;
            this.copyrightStatement.Text = resources.GetString("copyrightStatement.Text");
            this.copyrightStatement.TextAlign = ContentAlignment.MiddleLeft;
            this.copyrightStatement.UseCompatibleTextRendering = true;
            this.copyrightStatement.UseWaitCursor = true;
            this.copyrightStatement.LinkClicked += new LinkLabelLinkClickedEventHandler(this.CopyrightStatement_LinkClicked);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = DockStyle.Left;
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.InitialImage = null;
            this.pictureBox1.Location = new Point(3, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Padding = new Padding(5);
            this.pictureBox1.Size = new Size(307, 92);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 8;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.UseWaitCursor = true;
            // 
            // versionLabel
            // 
            this.versionLabel.AutoSize = true;
            this.versionLabel.Dock = DockStyle.Top;
            this.versionLabel.ForeColor = Color.FromArgb(98, 100, 105);
            this.versionLabel.Location = new Point(0, 79);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Padding = new Padding(14, 5, 0, 0);
            this.versionLabel.Size = new Size(136, 18);
            this.versionLabel.TabIndex = 12;
            this.versionLabel.Text = "Version X.Y (Descrption)";
            this.versionLabel.UseWaitCursor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = DockStyle.Top;
            this.label2.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = Color.FromArgb(98, 100, 105);
            this.label2.Location = new Point(0, 55);
            this.label2.Name = "label2";
            this.label2.Padding = new Padding(10, 0, 0, 0);
            this.label2.Size = new Size(331, 24);
            this.label2.TabIndex = 6;
            this.label2.Text = "Computer Assisted Kinetic Evaluation";
            this.label2.UseWaitCursor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = DockStyle.Top;
            this.label1.Font = new Font("Microsoft Sans Serif", 36F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = Color.FromArgb(98, 100, 105);
            this.label1.Location = new Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(155, 55);
            this.label1.TabIndex = 5;
            this.label1.Text = "CAKE";
            this.label1.UseWaitCursor = true;
            // 
            // SplashScreen
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(593, 235);
            this.Controls.Add(this.panel1);
            this.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "SplashScreen";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "CAKE (Starting ...)";
            this.UseWaitCursor = true;
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Panel panel1;
        private PictureBox pictureBox1;
        private Label label2;
        private Label label1;
        private Label buildNumber;
        private Label versionLabel;
        private Label label3;
        private LinkLabel copyrightStatement;
        private Label lblR;
        private Panel panel3;
        private Panel panel2;
        private Button closeButton;
        private Label spacerLabel;
        private Panel panel4;
    }
}
