using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
    partial class StringInputForm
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
            this.question = new Label();
            this.answer = new TextBox();
            this.ok = new Button();
            this.cancel = new Button();
            this.SuspendLayout();
            // 
            // question
            // 
            this.question.AutoSize = true;
            this.question.Location = new Point(7, 11);
            this.question.Name = "question";
            this.question.Size = new Size(35, 13);
            this.question.TabIndex = 0;
            this.question.Text = "label1";
            // 
            // answer
            // 
            this.answer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.answer.Location = new Point(10, 27);
            this.answer.Name = "answer";
            this.answer.Size = new Size(275, 20);
            this.answer.TabIndex = 1;
            // 
            // ok
            // 
            this.ok.Anchor = AnchorStyles.Bottom;
            this.ok.DialogResult = DialogResult.OK;
            this.ok.FlatStyle = FlatStyle.System;
            this.ok.Location = new Point(63, 63);
            this.ok.Name = "ok";
            this.ok.Size = new Size(75, 23);
            this.ok.TabIndex = 2;
            this.ok.Text = "OK";
            this.ok.UseVisualStyleBackColor = true;
            // 
            // cancel
            // 
            this.cancel.Anchor = AnchorStyles.Bottom;
            this.cancel.DialogResult = DialogResult.Cancel;
            this.cancel.FlatStyle = FlatStyle.System;
            this.cancel.Location = new Point(156, 63);
            this.cancel.Name = "cancel";
            this.cancel.Size = new Size(75, 23);
            this.cancel.TabIndex = 3;
            this.cancel.Text = "Cancel";
            this.cancel.UseVisualStyleBackColor = true;
            // 
            // StringInputForm
            // 
            this.AcceptButton = this.ok;
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.CancelButton = this.cancel;
            this.ClientSize = new Size(297, 98);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.ok);
            this.Controls.Add(this.answer);
            this.Controls.Add(this.question);
            this.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StringInputForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Text Input";
            this.Shown += new EventHandler(this.StringInputForm_Shown);
            this.VisibleChanged += new EventHandler(this.StringInputForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Label question;
        private TextBox answer;
        private Button ok;
        private Button cancel;
    }
}
