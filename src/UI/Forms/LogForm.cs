/*
 * Shows the program's log in a read-only rich text box that follows the shared log writer live.
 * When the form is shown, it subscribes to the writer's events and loads the current log. When it
 * closes, it unsubscribes. Calls from other threads are marshalled to the UI thread with Invoke.
 * Old text is cut from the front so the box stays within its MaxLength.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
	public partial class LogForm : Form
	{
		/// <summary>
		/// Rich edit message, sent with wParam 1 to hide the selection while old text is cut, then
		/// with 0 to show it again.
		/// </summary>
		private const uint EM_HIDESELECTION = 0x043F;

		/// <summary>
		/// Taken by both the set and append paths so that a full replace and an append never
		/// interleave on the box's text.
		/// </summary>
		private readonly object lockObject = new object();

		public LogForm()
		{
			InitializeComponent();
			Icon = Program.Icon;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			FormClosing += LogForm_FormClosing;
			// The save handler is async, so it is wired here through a lambda.
			saveLogButton.Click += async (s, e) => await SaveLogButton_Click(s, e).ConfigureAwait(continueOnCapturedContext: false);
		}

		private delegate void SafeCallSetDelegate(string text);

		/// <summary>
		/// Called from Shown, so the box starts from the writer's current logs and then grows by
		/// event.
		/// </summary>
		private void ListenToLogWriter()
		{
			Program.LogWriter.WriteEvent += AppendToLogRichTextBox;
			Program.LogWriter.WriteLineEvent += AppendToLogRichTextBox;
			SetLogRichTextBoxContent(Program.LogWriter.GetCurrentLogs());
		}

		private void StopListeningToLogWriter()
		{
			Program.LogWriter.WriteEvent -= AppendToLogRichTextBox;
			Program.LogWriter.WriteLineEvent -= AppendToLogRichTextBox;
		}

		public void SetLogRichTextBoxContent(string log)
		{
			try
			{
				if (logRichTextBox.InvokeRequired)
				{
					SafeCallSetDelegate d = SetLogRichTextBoxContent;
					logRichTextBox.Invoke(d, new object[] { log });
				}
				else
				{
					lock (lockObject)
					{
						// Keeps only the last MaxLength characters: with MaxLength 10,000,000 and
						// a 10,000,005-character log, the first 5 characters are removed.
						logRichTextBox.Text = log.Remove(0, Math.Max(0, log.Length - logRichTextBox.MaxLength));
					}
				}
			}
			catch (ObjectDisposedException) { }
		}

		private delegate void SafeCallAppendDelegate(string text, bool newLine);

		public void AppendToLogRichTextBox(string log, bool newLine)
		{
			try
			{
				if (logRichTextBox.InvokeRequired)
				{
					SafeCallAppendDelegate d = AppendToLogRichTextBox;
					logRichTextBox.Invoke(d, new object[] { log, newLine });
				}
				else
				{
					lock (lockObject)
					{
						if (newLine)
						{
							logRichTextBox.AppendText(Environment.NewLine);
						}
						// The check runs after any newline has been added. Example: 9,999,990
						// characters in the box and a 20-character log give 10,000,010, so the
						// first 10 characters are deleted and the append leaves exactly
						// 10,000,000.
						if (logRichTextBox.TextLength + log.Length >= logRichTextBox.MaxLength)
						{
							NativeMethods.SendMessage(logRichTextBox.Handle, EM_HIDESELECTION, 1, 0);
							logRichTextBox.Select(start: 0, length: logRichTextBox.TextLength + log.Length - logRichTextBox.MaxLength);
							logRichTextBox.SelectedText = string.Empty;
							NativeMethods.SendMessage(logRichTextBox.Handle, EM_HIDESELECTION, 0, 0);
						}
						logRichTextBox.AppendText(log);
					}
				}
			}
			catch (ObjectDisposedException) { }
		}

		public void AppendToLogRichTextBox(object sender, LogWriterEventArgs e)
		{
			AppendToLogRichTextBox(e.Value, e.NewLine);
		}

		/// <summary>
		/// Unsubscribing here stops the writer's events from reaching this form after it closes.
		/// </summary>
		private void LogForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			StopListeningToLogWriter();
		}

		[SuppressMessage("Design", "CAUS1011:FlagAsyncMethodsCorrectly", Justification = "Form Event Handler")]
		private async System.Threading.Tasks.Task SaveLogButton_Click(object sender, EventArgs e)
		{
			await ExportLogsAsync().ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// The log is written only when the dialog returns OK, and any export failure is shown in a
		/// warning box instead of being thrown.
		/// </summary>
		public async System.Threading.Tasks.Task ExportLogsAsync()
		{
			if (exportLogsDialog.ShowDialog(this) == DialogResult.OK)
			{
				try
				{
					await LogExporter.ExportToLogfile(exportLogsDialog.FileName).ConfigureAwait(continueOnCapturedContext: false);
				}
				catch (Exception ex)
				{
					// When the LogForm is invisible and no parent handle is supplied, message box is shown at top left of screen
					_ = MessageBox.Show("Could not save " + exportLogsDialog.FileName + ": " + ex.Message, "CAKE",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		private void CopyLogButton_Click(object sender, EventArgs e)
		{
			// Copies the writer's full log, not the possibly trimmed text in the box.
			Clipboard.SetText(Program.LogWriter.GetCurrentLogs());
		}

		private void LogForm_Shown(object sender, EventArgs e)
		{
			Refresh();
			ListenToLogWriter();
		}
	}
}
