/*
 * Lets the user pick up to three completed fits that share the same observed data, then has the
 * generator build a spreadsheet from them and saves it. When the form is shown, the first box is
 * filled with suitable fits. Choosing a first fit rebuilds the second box with fits whose
 * observations match it, and choosing a second fit rebuilds the third box, leaving out fits
 * already chosen. Saving asks for a file, passes the selected sequences (null for any empty slot)
 * to the generator, writes the workbook, opens it and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Com.Norritor.Cake.CakeApp.Execution;
using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.Model.Reports;

namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
	public class AdvancedNaftaSpreadsheetForm : Form
	{
		/// <summary>
		/// Each combo box shows the sequence's DisplayName while SelectedItem still gives back the
		/// sequence. The blank entry and the message entries are plain strings, so the "as
		/// CompletedFitComboBoxItem" casts treat them as no choice.
		/// </summary>
		private class CompletedFitComboBoxItem
		{
			public CompletedFitSequence CompletedFitSequence { get; private set; }
			public CompletedFitComboBoxItem(CompletedFitSequence completedFitSequence)
			{
				CompletedFitSequence = completedFitSequence;
			}

			public override string ToString()
			{
				return CompletedFitSequence.DisplayName;
			}
		}

		/// <summary>
		/// Source of CompletedFits, read again each time a box is rebuilt.
		/// </summary>
		readonly DataModel model;

		readonly INaftaSpreadsheetGenerator spreadsheetGenerator;

		private IContainer components;

		private Label HelpText;

		private Label HorizontalDivider;

		private Button SaveSpreadsheetButton;

		private Button CancelButton;

		private Label NoSuitableFitsWarning;

		private SaveFileDialog SaveSpreadsheetDialog;

		private Panel panel1;

		private Label FirstFitLabel;

		private ComboBox FirstFitComboBox;

		private Panel panel2;

		private Label SecondFitLabel;

		private ComboBox SecondFitComboBox;

		private Panel panel3;

		private Label ThirdFitLabel;

		private ComboBox ThirdFitComboBox;

		internal AdvancedNaftaSpreadsheetForm(DataModel model, INaftaSpreadsheetGenerator spreadsheetGenerator)
		{
			this.model = model;
			this.spreadsheetGenerator = spreadsheetGenerator;
			InitializeComponent();
		}

		/// <summary>
		/// Only single-step fits of one data compartment are offered. HaveSameData depends on this.
		/// </summary>
		private static bool IsSuitableFitSequence(CompletedFitSequence completedFitSequence)
		{
			// For example, a sequence with one step whose DataResults holds two compartments is
			// rejected.
			return completedFitSequence.Steps.Count == 1 && completedFitSequence.Steps[0].DataResults.Count == 1;
		}

		/// <summary>
		/// Both sequences must have exactly one step and exactly one data compartment, or Single()
		/// throws. Callers test IsSuitableFitSequence first, and &amp;&amp; short-circuits, so this
		/// only ever sees single-step sequences of one data compartment.
		/// </summary>
		private static bool HaveSameData(CompletedFitSequence x, CompletedFitSequence y)
		{
			FitResults firstFitResults = x.Steps.Single();
			FitResults secondFitResults = y.Steps.Single();

			CompartmentResults xDataResults = firstFitResults.DataResults.Single().Value;
			CompartmentResults yDataResults = secondFitResults.DataResults.Single().Value;

			// Pairs each time with the observed value at the same index, so times {0, 1} with
			// observed {5, 4} give (0,5), (1,4). Two fits match only when they have the same pairs
			// in the same order and in the same number, compared by PointD's equality.
			IEnumerable<PointD> xData = xDataResults.Times.Select((t, i) => new PointD(t, xDataResults.Observed[i]));
			IEnumerable<PointD> yData = yDataResults.Times.Select((t, i) => new PointD(t, yDataResults.Observed[i]));

			return xData.SequenceEqual(yData);
		}

		private static CompletedFitSequence GetCompletedFitSequence(ComboBox comboBox)
		{
			// Returns null for the blank entry or a message entry, which means no fit is chosen
			// for that slot.
			var selectedItem = comboBox.SelectedItem as CompletedFitComboBoxItem;
			if (selectedItem == null)
			{
				return null;
			}

			return selectedItem.CompletedFitSequence;
		}

		private void InitialiseForm()
		{
			SaveSpreadsheetButton.Enabled = false;
			FirstFitComboBox.Items.Clear();
			SecondFitComboBox.Items.Clear();
			ThirdFitComboBox.Items.Clear();
			FirstFitComboBox.Enabled = true;
			SecondFitComboBox.Enabled = false;
			ThirdFitComboBox.Enabled = false;

			IEnumerable<CompletedFitComboBoxItem> availableItems =
				model.CompletedFits.Where(IsSuitableFitSequence)
					.Select(x => new CompletedFitComboBoxItem(x));

			// With nothing to choose, the first box is disabled, so nothing can enable
			// SaveSpreadsheetButton.
			if (!availableItems.Any())
			{
				NoSuitableFitsWarning.Show();
				FirstFitComboBox.Enabled = false;
				return;
			}

			NoSuitableFitsWarning.Hide();

			// The leading blank entry lets the user go back to having no selection.
			FirstFitComboBox.Items.Add(string.Empty);
			FirstFitComboBox.Items.AddRange(availableItems.ToArray());
		}

		private void UpdateSecondFitOptions()
		{
			// Captured before Clear, because clearing the items drops the selection.
			var currentSelectedSecondFit = SecondFitComboBox.SelectedItem as CompletedFitComboBoxItem;

			SecondFitComboBox.Items.Clear();

			var firstSelectedFit = FirstFitComboBox.SelectedItem as CompletedFitComboBoxItem;

			if (firstSelectedFit == null)
			{
				SecondFitComboBox.Enabled = false;
				return;
			}

			IEnumerable<CompletedFitComboBoxItem> availableItems =
				model.CompletedFits.Where(x => IsSuitableFitSequence(x)
											   && x != firstSelectedFit.CompletedFitSequence
											   && HaveSameData(x, firstSelectedFit.CompletedFitSequence))
					.Select(x => new CompletedFitComboBoxItem(x));

			if (!availableItems.Any())
			{
				// The message is a plain string, so it counts as no selection, and
				// UpdateThirdFitOptions then disables the third box.
				SecondFitComboBox.Items.Add("No completed fits with same observations");
				SecondFitComboBox.SelectedIndex = 0;
				SecondFitComboBox.Enabled = false;
				return;
			}

			SecondFitComboBox.Enabled = true;
			SecondFitComboBox.Items.Add(string.Empty);
			SecondFitComboBox.Items.AddRange(availableItems.ToArray());

			// The wrappers are new on each rebuild, so the old choice is found again by comparing
			// the wrapped sequence. If that fit is no longer offered, the box is left with no
			// selection.
			if (currentSelectedSecondFit != null)
			{
				CompletedFitComboBoxItem itemToSelect =
					SecondFitComboBox.Items.OfType<CompletedFitComboBoxItem>().FirstOrDefault(
						x => x.CompletedFitSequence == currentSelectedSecondFit.CompletedFitSequence);
				if (itemToSelect != null)
				{
					SecondFitComboBox.SelectedItem = itemToSelect;
				}
			}
		}

		private void UpdateThirdFitOptions()
		{
			var currentSelectedThirdFit = ThirdFitComboBox.SelectedItem as CompletedFitComboBoxItem;

			ThirdFitComboBox.Items.Clear();

			var firstSelectedFit = FirstFitComboBox.SelectedItem as CompletedFitComboBoxItem;
			var secondSelectedFit = SecondFitComboBox.SelectedItem as CompletedFitComboBoxItem;

			if (firstSelectedFit == null || secondSelectedFit == null)
			{
				ThirdFitComboBox.Enabled = false;
				return;
			}

			// Candidates are matched against the first fit only. Because the second fit already
			// matches the first, every offered fit shares the first fit's observations.
			IEnumerable<CompletedFitComboBoxItem> availableItems =
				model.CompletedFits.Where(x => IsSuitableFitSequence(x)
											   && x != firstSelectedFit.CompletedFitSequence
											   && x != secondSelectedFit.CompletedFitSequence
											   && HaveSameData(x, firstSelectedFit.CompletedFitSequence))
					.Select(x => new CompletedFitComboBoxItem(x));

			if (!availableItems.Any())
			{
				ThirdFitComboBox.Items.Add("No further completed fits with same observations");
				ThirdFitComboBox.SelectedIndex = 0;
				ThirdFitComboBox.Enabled = false;
				return;
			}

			ThirdFitComboBox.Enabled = true;
			ThirdFitComboBox.Items.Add(string.Empty);
			ThirdFitComboBox.Items.AddRange(availableItems.ToArray());

			if (currentSelectedThirdFit != null)
			{
				CompletedFitComboBoxItem itemToSelect =
					ThirdFitComboBox.Items.OfType<CompletedFitComboBoxItem>().FirstOrDefault(
						x => x.CompletedFitSequence == currentSelectedThirdFit.CompletedFitSequence);
				if (itemToSelect != null)
				{
					ThirdFitComboBox.SelectedItem = itemToSelect;
				}
			}
		}

		private void AdvancedNaftaSpreadsheetForm_Shown(object sender, EventArgs e)
		{
			InitialiseForm();
		}

		private void FirstFitComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Only the first fit is needed to save. The second and third fits are optional.
			SaveSpreadsheetButton.Enabled = FirstFitComboBox.SelectedItem is CompletedFitComboBoxItem;
			// The second box is rebuilt before the third, because the third reads the second box's
			// new selection.
			UpdateSecondFitOptions();
			UpdateThirdFitOptions();
		}

		private void SecondFitComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateThirdFitOptions();
		}

		private void SaveSpreadsheetButton_Click(object sender, EventArgs e)
		{
			// Cancelling the file dialog leaves the form open with its selections unchanged.
			if (SaveSpreadsheetDialog.ShowDialog(this) != DialogResult.OK) return;

			// Generate the spreadsheet
			OfficeOpenXml.ExcelPackage spreadsheet = null;
			CompletedFitSequence firstFit = GetCompletedFitSequence(FirstFitComboBox);
			CompletedFitSequence secondFit = GetCompletedFitSequence(SecondFitComboBox);
			CompletedFitSequence thirdFit = GetCompletedFitSequence(ThirdFitComboBox);
			try
			{
				// The save button is enabled only when a first fit is selected, so firstFit is
				// non-null here. secondFit and thirdFit may be null.
				spreadsheet = spreadsheetGenerator.GenerateCustomNaftaSpreadsheet(firstFit, secondFit, thirdFit);
				// Try to dispose of the spreadsheet if something goes wrong.
			}
			catch (Exception ex)
			{
				try
				{
					// If GenerateCustomNaftaSpreadsheet threw, spreadsheet is still null, so the
					// null-conditional skips Dispose.
					spreadsheet?.Dispose();
				}
				catch { }

				MessageBox.Show(string.Format(UIStrings.NaftaSpreadsheetGenerationError, ex.Message), "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Save the spreadsheet to the file that was selected by the user
			try
			{
				// A failed save shows a message and returns, but the finally block still disposes
				// the package.
				spreadsheet.SaveAs(new FileInfo(SaveSpreadsheetDialog.FileName));
			}
			catch (Exception ex)
			{
				MessageBox.Show("The spreadsheet could not be saved: " + ex.Message, "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			finally
			{
				spreadsheet.Dispose();
			}

			SaveSpreadsheetButton.Enabled = false;
			// Opens the saved file with its associated program, then closes the dialog with an OK
			// result for the caller.
			Process.Start(SaveSpreadsheetDialog.FileName);
			DialogResult = DialogResult.OK;
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			// components holds designer-created components, so it is disposed only when disposing
			// is true and the field is not null.
			if (disposing && components != null) { components.Dispose(); }
			base.Dispose(disposing);
		}

		/// <summary>
		/// SaveSpreadsheetButton is the AcceptButton, so Enter triggers a save, and CancelButton
		/// closes the form with a Cancel result. Only the first and second boxes handle
		/// SelectedIndexChanged, so a change in the third box affects nothing until a save.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AdvancedNaftaSpreadsheetForm));
			HelpText = new System.Windows.Forms.Label();
			HorizontalDivider = new System.Windows.Forms.Label();
			SaveSpreadsheetButton = new System.Windows.Forms.Button();
			CancelButton = new System.Windows.Forms.Button();
			NoSuitableFitsWarning = new System.Windows.Forms.Label();
			SaveSpreadsheetDialog = new System.Windows.Forms.SaveFileDialog();
			panel1 = new System.Windows.Forms.Panel();
			FirstFitComboBox = new System.Windows.Forms.ComboBox();
			FirstFitLabel = new System.Windows.Forms.Label();
			panel2 = new System.Windows.Forms.Panel();
			SecondFitComboBox = new System.Windows.Forms.ComboBox();
			SecondFitLabel = new System.Windows.Forms.Label();
			panel3 = new System.Windows.Forms.Panel();
			ThirdFitComboBox = new System.Windows.Forms.ComboBox();
			ThirdFitLabel = new System.Windows.Forms.Label();
			panel1.SuspendLayout();
			panel2.SuspendLayout();
			panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// HelpText
			// 
			HelpText.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
			HelpText.Location = new System.Drawing.Point(13, 13);
			HelpText.Name = "HelpText";
			HelpText.Size = new System.Drawing.Size(400, 62);
			HelpText.TabIndex = 0;
			HelpText.Text = resources.GetString("HelpText.Text");
			HelpText.UseCompatibleTextRendering = true;
			// 
			// HorizontalDivider
			// 
			HorizontalDivider.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
			HorizontalDivider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			HorizontalDivider.Location = new System.Drawing.Point(12, 87);
			HorizontalDivider.Name = "HorizontalDivider";
			HorizontalDivider.Size = new System.Drawing.Size(401, 2);
			HorizontalDivider.TabIndex = 4;
			// 
			// SaveSpreadsheetButton
			// 
			SaveSpreadsheetButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			SaveSpreadsheetButton.Enabled = false;
			SaveSpreadsheetButton.Location = new System.Drawing.Point(229, 193);
			SaveSpreadsheetButton.Name = "SaveSpreadsheetButton";
			SaveSpreadsheetButton.Size = new System.Drawing.Size(103, 23);
			SaveSpreadsheetButton.TabIndex = 40;
			SaveSpreadsheetButton.Text = "&Save Spreadsheet";
			SaveSpreadsheetButton.UseVisualStyleBackColor = true;
			SaveSpreadsheetButton.Click += new System.EventHandler(SaveSpreadsheetButton_Click);
			// 
			// CancelButton
			// 
			CancelButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			CancelButton.Location = new System.Drawing.Point(338, 193);
			CancelButton.Name = "CancelButton";
			CancelButton.Size = new System.Drawing.Size(75, 23);
			CancelButton.TabIndex = 50;
			CancelButton.Text = "&Cancel";
			CancelButton.UseVisualStyleBackColor = true;
			// 
			// NoSuitableFitsWarning
			// 
			NoSuitableFitsWarning.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			NoSuitableFitsWarning.AutoSize = true;
			NoSuitableFitsWarning.ForeColor = System.Drawing.Color.Red;
			NoSuitableFitsWarning.Location = new System.Drawing.Point(9, 204);
			NoSuitableFitsWarning.Name = "NoSuitableFitsWarning";
			NoSuitableFitsWarning.Size = new System.Drawing.Size(128, 13);
			NoSuitableFitsWarning.TabIndex = 51;
			NoSuitableFitsWarning.Text = "No suitable completed fits";
			NoSuitableFitsWarning.Visible = false;
			// 
			// SaveSpreadsheetDialog
			// 
			SaveSpreadsheetDialog.DefaultExt = "xlsx";
			SaveSpreadsheetDialog.Filter = "Excel Workbook|*.xlsx|All files|*.*";
			SaveSpreadsheetDialog.Title = "Save NAFTA Spreadsheet";
			// 
			// panel1
			// 
			panel1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
			panel1.Controls.Add(FirstFitLabel);
			panel1.Controls.Add(FirstFitComboBox);
			panel1.Location = new System.Drawing.Point(12, 102);
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(400, 21);
			panel1.TabIndex = 52;
			// 
			// FirstFitComboBox
			// 
			FirstFitComboBox.Dock = System.Windows.Forms.DockStyle.Right;
			FirstFitComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			FirstFitComboBox.FormattingEnabled = true;
			FirstFitComboBox.Location = new System.Drawing.Point(118, 0);
			FirstFitComboBox.Name = "FirstFitComboBox";
			FirstFitComboBox.Size = new System.Drawing.Size(282, 21);
			FirstFitComboBox.TabIndex = 11;
			FirstFitComboBox.SelectedIndexChanged += new System.EventHandler(FirstFitComboBox_SelectedIndexChanged);
			// 
			// FirstFitLabel
			// 
			FirstFitLabel.AutoSize = true;
			FirstFitLabel.Dock = System.Windows.Forms.DockStyle.Right;
			FirstFitLabel.Location = new System.Drawing.Point(26, 0);
			FirstFitLabel.MinimumSize = new System.Drawing.Size(0, 16);
			FirstFitLabel.Name = "FirstFitLabel";
			FirstFitLabel.Size = new System.Drawing.Size(92, 16);
			FirstFitLabel.TabIndex = 12;
			FirstFitLabel.Text = "&First completed fit:";
			FirstFitLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// panel2
			// 
			panel2.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
			panel2.Controls.Add(SecondFitLabel);
			panel2.Controls.Add(SecondFitComboBox);
			panel2.Location = new System.Drawing.Point(12, 130);
			panel2.Name = "panel2";
			panel2.Size = new System.Drawing.Size(400, 21);
			panel2.TabIndex = 53;
			// 
			// SecondFitComboBox
			// 
			SecondFitComboBox.Dock = System.Windows.Forms.DockStyle.Right;
			SecondFitComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			SecondFitComboBox.FormattingEnabled = true;
			SecondFitComboBox.Location = new System.Drawing.Point(118, 0);
			SecondFitComboBox.Name = "SecondFitComboBox";
			SecondFitComboBox.Size = new System.Drawing.Size(282, 21);
			SecondFitComboBox.TabIndex = 21;
			SecondFitComboBox.SelectedIndexChanged += new System.EventHandler(SecondFitComboBox_SelectedIndexChanged);
			// 
			// SecondFitLabel
			// 
			SecondFitLabel.AutoSize = true;
			SecondFitLabel.Dock = System.Windows.Forms.DockStyle.Right;
			SecondFitLabel.Location = new System.Drawing.Point(8, 0);
			SecondFitLabel.MinimumSize = new System.Drawing.Size(0, 16);
			SecondFitLabel.Name = "SecondFitLabel";
			SecondFitLabel.Size = new System.Drawing.Size(110, 16);
			SecondFitLabel.TabIndex = 22;
			SecondFitLabel.Text = "S&econd completed fit:";
			SecondFitLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// panel3
			// 
			panel3.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
			panel3.Controls.Add(ThirdFitLabel);
			panel3.Controls.Add(ThirdFitComboBox);
			panel3.Location = new System.Drawing.Point(12, 158);
			panel3.Name = "panel3";
			panel3.Size = new System.Drawing.Size(400, 21);
			panel3.TabIndex = 54;
			// 
			// ThirdFitComboBox
			// 
			ThirdFitComboBox.Dock = System.Windows.Forms.DockStyle.Right;
			ThirdFitComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			ThirdFitComboBox.FormattingEnabled = true;
			ThirdFitComboBox.Location = new System.Drawing.Point(118, 0);
			ThirdFitComboBox.Name = "ThirdFitComboBox";
			ThirdFitComboBox.Size = new System.Drawing.Size(282, 21);
			ThirdFitComboBox.TabIndex = 31;
			// 
			// ThirdFitLabel
			// 
			ThirdFitLabel.AutoSize = true;
			ThirdFitLabel.Dock = System.Windows.Forms.DockStyle.Right;
			ThirdFitLabel.Location = new System.Drawing.Point(21, 0);
			ThirdFitLabel.MinimumSize = new System.Drawing.Size(0, 16);
			ThirdFitLabel.Name = "ThirdFitLabel";
			ThirdFitLabel.Size = new System.Drawing.Size(97, 16);
			ThirdFitLabel.TabIndex = 32;
			ThirdFitLabel.Text = "&Third completed fit:";
			ThirdFitLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// AdvancedNaftaSpreadsheetForm
			// 
			AcceptButton = SaveSpreadsheetButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			ClientSize = new System.Drawing.Size(424, 226);
			this.Controls.Add(panel3);
			this.Controls.Add(panel2);
			this.Controls.Add(panel1);
			this.Controls.Add(NoSuitableFitsWarning);
			this.Controls.Add(CancelButton);
			this.Controls.Add(SaveSpreadsheetButton);
			this.Controls.Add(HorizontalDivider);
			this.Controls.Add(HelpText);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			this.Name = "AdvancedNaftaSpreadsheetForm";
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Generate Advanced NAFTA Spreadsheet";
			Shown += new System.EventHandler(AdvancedNaftaSpreadsheetForm_Shown);
			panel1.ResumeLayout(false);
			panel1.PerformLayout();
			panel2.ResumeLayout(false);
			panel2.PerformLayout();
			panel3.ResumeLayout(false);
			panel3.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
