using System;
using System.Windows.Forms;

namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
    public partial class StringInputForm : Form
    {
        public StringInputForm()
        {
            InitializeComponent();
        }

        private int maxLength;

        /// <summary>
        /// Shows the pompt for text input as a modal dialog. The answer can be read from the Answer property.
        /// </summary>
        /// <param name="owner">The owner of this dialog.</param>
        /// <param name="caption">The caption of this dialog.</param>
        /// <param name="question">The question to ask the user.</param>
        /// <param name="defaultAnswer">The answer to display by default.</param>
        /// <param name="maxLength">The maximum length allowed for the answer.</param>
        public DialogResult ShowPrompt(Form owner, string caption, string question, string defaultAnswer,
            int maxLength)
        {
            // owner must not be null. With StartPosition Manual, the dialog appears 50 px right of
            // and below the owner's corner.
            Left = owner.Left + 50;
            Top = owner.Top + 50;
            Text = caption ?? "Text Input";
            this.maxLength = maxLength;
            this.question.Text = question;
            // Answer starts as defaultAnswer and is replaced only on OK, so Cancel leaves the
            // default.
            this.answer.Text = this.Answer = defaultAnswer;
            // A TextBox MaxLength of 0 imposes no limit.
            answer.MaxLength = maxLength;

            var result = ShowDialog(owner);

            if (result == DialogResult.OK)
            {
                this.Answer = answer.Text;
            }

            return result;
        }

        /// <summary>
        /// Also wired to VisibleChanged, so typing replaces the default answer at once.
        /// </summary>
        private void StringInputForm_Shown(object sender, EventArgs e)
        {
            answer.Focus();
            answer.SelectAll();
        }

        /// <summary>
        /// Gets the string that was entered in this dialog.
        /// </summary>
        public string Answer { get; private set; }
    }
}
