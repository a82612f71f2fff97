/*
 * Lets the user manage up to five data groups in a modal dialog. The Groups tab lists the groups,
 * drawn in their own colours, with create, rename and delete actions. The Data tab is a grid that
 * puts each data set in exactly one group through radio-style cells. ShowDialog must be called
 * first, because it stores the DataPanelBindings and the owning MainForm that the handlers read;
 * grid edits write straight into the bindings' data set to group dictionary. Before a delete and
 * on close, the code checks whether data sets would hold concentrations for compartments their
 * topology lacks, and asks the user to confirm.
 */
namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
	using Com.Norritor.Cake.CakeApp.DataBinding;
	using Com.Norritor.Cake.CakeApp.Model;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;

	public partial class ManageDataGroupsForm : Form
	{
		/// <summary>
		/// Set by each ShowDialog call; every handler reads groups and assignments from it, so the
		/// form cannot be shown through the base ShowDialog alone.
		/// </summary>
		private DataPanelBindings dataPanelBindings;
		private TextBox renameTextBox;
		/// <summary>
		/// Re-entry guard for TryRenameDataGroup: its warning box and its Hide call both take focus
		/// from the rename box, which raises LostFocus and would start a second rename while the
		/// first is still running.
		/// </summary>
		private bool renameBeingHandled;
		private MainForm owner;
		/// <summary>
		/// Kept for the life of this form, so a DontWarnAgain choice made in it still applies to
		/// later deletes and closes.
		/// </summary>
		private TopologyChangeWillDeleteDataForm topologyChangeWillDeleteDataForm;
		private ToolTip toolTip = new ToolTip();

		public ManageDataGroupsForm()
		{
			this.InitializeComponent();

			this.Icon = Program.Icon;

			// One editor, reused for every rename and moved over whichever item is selected; it
			// stays hidden until a rename starts.
			this.renameTextBox = new TextBox();
			this.renameTextBox.MaxLength = 25;
			this.renameTextBox.Hide();
			this.renameTextBox.KeyPress += this.EditOver;
			this.renameTextBox.LostFocus += this.FocusOver;
			this.renameTextBox.TextChanged += this.RenameTextChanged;

			// Created here and not by the designer, so Dispose must release it by hand, along with
			// the tooltip and the rename box.
			this.topologyChangeWillDeleteDataForm = new TopologyChangeWillDeleteDataForm();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.components?.Dispose();
				this.topologyChangeWillDeleteDataForm?.Dispose();
				this.toolTip?.Dispose();
				this.renameTextBox?.Dispose();
			}
			base.Dispose(disposing);
		}

		public DialogResult ShowDialog(Form owner, DataPanelBindings dataPanelBindings)
		{
			this.dataPanelBindings = dataPanelBindings;
			this.owner = (MainForm)owner;

			this.RefreshDataGroupsList();
			this.RefreshDataSetAssignmentGridView();

			// The create limit is checked again after every create and delete, since the group
			// count changes while the dialog is open.
			this.createButton.Enabled = this.dataPanelBindings.DataGroups.Count < 5;

			this.manageDataGroupsTabControl.SelectedIndex = 0;

			// Cleared in case an earlier showing closed while a rename was being handled.
			this.renameBeingHandled = false;

			return base.ShowDialog(owner);
		}

		/// <summary>
		/// Rebuilds the whole grid from the bindings, so it runs on every tab change to pick up
		/// groups created or renamed on the Groups tab.
		/// </summary>
		private void RefreshDataSetAssignmentGridView()
		{
			// Remove all old rows (which hold the check box state).
			this.dataSetAssignmentGridView.Rows.Clear();

			// Remove all columns - other than the column with the DataSet names.
			// Columns 1 and beyond are added for each user-defined group to allow assignment of datasets.
			var oldColumns = new DataGridViewColumn[6];
			// The columns are copied to an array so they can be removed without changing the
			// collection while it is enumerated; six slots hold the name column and up to five
			// group columns.
			this.dataSetAssignmentGridView.Columns.CopyTo(oldColumns, 0);
			foreach (var oldColumn in oldColumns)
			{
				if (oldColumn != null && (oldColumn.Name != "DataSetColumn"))
				{
					this.dataSetAssignmentGridView.Columns.Remove(oldColumn);
				}
			}

			// Set up the required number of Group columns (based on maximum 5 groups allowed).
			foreach (var group in this.dataPanelBindings.DataGroups)
			{
				// Group columns are named by DisplayName, and UpdateDataGroupAssignments finds the
				// group again by this name, so display names must stay unique.
				var dataGridViewCheckBoxColumn = new DataGridViewCheckBoxColumn
				{
					HeaderText = group.DisplayName,
					Name = group.DisplayName,
				};
				dataGridViewCheckBoxColumn.DefaultCellStyle.BackColor = group.ColorScheme.TableHighlightColor;
				this.dataSetAssignmentGridView.Columns.Add(dataGridViewCheckBoxColumn);
			}

			// Generate the rows for the DataGridView.
			foreach (var kvp in this.dataPanelBindings.DataGroupDictionary)
			{
				var index = this.dataSetAssignmentGridView.Rows.Add();
				this.dataSetAssignmentGridView.Rows[index].Cells["DataSetColumn"].Value = kvp.Key;
				// Only the column of the assigned group gets true; the other cells stay null, and
				// CellPainting draws null as unchecked.
				this.dataSetAssignmentGridView.Rows[index].Cells[kvp.Value.DisplayName].Value = true;
			}
		}

		/// <summary>
		/// Setting DataSource again rebinds the list. The earlier selection is kept if that group
		/// still exists; otherwise, for example after a delete, the first group is selected.
		/// </summary>
		private void RefreshDataGroupsList()
		{
			var oldSelection = (DataGroup)this.dataGroupsListBox.SelectedItem;

			this.dataGroupsListBox.DataSource = this.dataPanelBindings.DataGroups;

			if ((oldSelection != null) && this.dataGroupsListBox.Items.Contains(oldSelection))
			{
				this.dataGroupsListBox.SelectedItem = oldSelection;
			}
			else
			{
				this.dataGroupsListBox.SelectedIndex = 0;
			}

			// The list is owner-drawn, so it is repainted to show changed names and the bold
			// selection.
			this.dataGroupsListBox.Refresh();
		}

		private void DisplayRenameDataGroupTextBox()
		{
			int selectedDataGroupIndex = this.dataGroupsListBox.SelectedIndex;
			Rectangle selectedGroupRectangle = this.dataGroupsListBox.GetItemRectangle(selectedDataGroupIndex);
			string selectedGroupName = this.dataGroupsListBox.Items[selectedDataGroupIndex].ToString();

			// The box is added to the list box's Controls, so these coordinates are relative to
			// the list box; the 10-pixel offset insets it inside the item.
			this.renameTextBox.Location = new Point(selectedGroupRectangle.X + 10, selectedGroupRectangle.Y + 10);
			this.renameTextBox.Size = new Size(selectedGroupRectangle.Width - 10, selectedGroupRectangle.Height - 10);
			this.renameTextBox.Show();

			this.dataGroupsListBox.Controls.AddRange(new Control[] { this.renameTextBox });

			this.renameTextBox.Text = selectedGroupName;
			this.renameTextBox.Focus();
			this.renameTextBox.SelectAll();
		}

		private void FocusOver(object sender, EventArgs e)
		{
			if (this.renameBeingHandled)
			{
				return;
			}

			// Leaving the box commits the rename just as Enter does.
			this.TryRenameDataGroup();
		}

		private void EditOver(object sender, KeyPressEventArgs e)
		{
			if (this.renameBeingHandled)
			{
				return;
			}

			if (e.KeyChar == (char)Keys.Return)
			{
				this.TryRenameDataGroup();
			}
		}

		/// <summary>
		/// Clears any tooltips as soon as the text is edited.
		/// </summary>
		private void RenameTextChanged(object sender, EventArgs e)
		{
			this.toolTip.RemoveAll();
		}

		private void TryRenameDataGroup()
		{
			this.renameBeingHandled = true;
			var dataGroup = (DataGroup)this.dataGroupsListBox.SelectedItem;
			var isGroupNameValid = this.IsNewGroupNameValid(this.renameTextBox.Text);
			if (isGroupNameValid.IsValid)
			{
				// The name is stored trimmed, matching the trimmed comparison made in
				// IsNewGroupNameValid.
				dataGroup.DisplayName = this.renameTextBox.Text.Trim();
				this.renameTextBox.Hide();
				this.RefreshDataGroupsList();
			}
			else
			{
				// The box stays visible with the current name restored and selected, so the user
				// can type again.
				MessageBox.Show(this, isGroupNameValid.InvalidMessage, "CAKE Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				this.renameTextBox.Text = dataGroup.DisplayName;
				this.renameTextBox.SelectAll();
			}
			// Runs after both outcomes, so the owner form always shows the current group names.
			this.owner.UpdateDataGroupUiControls();
			this.renameBeingHandled = false;
		}

		private (bool IsValid, string InvalidMessage) IsNewGroupNameValid(string name)
		{
			var selectedDataGroup = (DataGroup)this.dataGroupsListBox.SelectedItem;
			// Compares the trimmed text box content against every other group, so keeping the
			// selected group's own name passes. For example, with groups "A" and "B" and "B"
			// selected, typing " A " is rejected.
			var isNameUsed = this.dataGroupsListBox.Items.Cast<DataGroup>().Where(x => x != selectedDataGroup).Any(x => x.DisplayName.Trim() == this.renameTextBox.Text.Trim());
			var isNameBlank = string.IsNullOrWhiteSpace(name);
			var isValid = !isNameUsed && !isNameBlank;
			// When a name is both used and blank, the used-name message wins; an empty message
			// means the name is valid.
			var invalidMessage = isNameUsed
				? $"There is already a data group with the name \"{name}\"."
				: isNameBlank
					? "Data Group names must not be blank."
					: string.Empty;
			return (isValid, invalidMessage);
		}

		private void DataGroupsListBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == (char)Keys.Return)
			{
				this.DisplayRenameDataGroupTextBox();
			}
		}

		private void DataGroupsListBox_DoubleClick(object sender, EventArgs e)
		{
			this.DisplayRenameDataGroupTextBox();
		}

		private void DataGroupsListBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyData == Keys.F2)
			{
				this.DisplayRenameDataGroupTextBox();
			}
		}

		private void RenameButton_Click(object sender, EventArgs e)
		{
			this.DisplayRenameDataGroupTextBox();
		}

		private void CreateButton_Click(object sender, EventArgs e)
		{
			this.owner.ActivateNewDataGroupDialog();

			this.owner.UpdateDataGroupUiControls();
			this.RefreshDataGroupsList();
			this.createButton.Enabled = this.dataPanelBindings.DataGroups.Count < 5;
		}

		private void DeleteButton_Click(object sender, EventArgs e)
		{
			var selectedGroup = (DataGroup)this.dataGroupsListBox.SelectedItem;

			if (!this.CheckWhetherDataLossDueToDeletedGroupIsAcceptable(selectedGroup))
			{
				return;
			}

			// Recorded before the delete, since afterwards the group can no longer be compared
			// with the binding's selection.
			var groupWasSelected = ReferenceEquals(selectedGroup, this.dataPanelBindings.SelectedDataGroup);

			this.dataPanelBindings.DeleteDataGroup(selectedGroup);
			this.createButton.Enabled = this.dataPanelBindings.DataGroups.Count < 5;
			if (this.dataPanelBindings.DataGroups.Any())
			{
				this.RefreshDataGroupsList();
				// After the refresh the first group is selected, and the topology control is moved
				// to it only if the deleted group was the active one.
				if (groupWasSelected)
				{
					this.owner.TopologyControl.UpdateUIAfterGroupSelected((DataGroup)this.dataGroupsListBox.SelectedItem);
				}
			}
			else
			{
				// With no groups left the dialog closes, which still runs the FormClosing checks.
				this.Close();
			}

			this.owner.UpdateDataGroupUiControls();
		}

		private void DataGroupsListBox_DrawItem(object sender, DrawItemEventArgs e)
		{
			// Guards against drawing while the list holds no items to index.
			if (!this.dataPanelBindings.DataGroups.Any())
			{
				return;
			}

			var dataGroup = (DataGroup)this.dataGroupsListBox.Items[e.Index];
			var isGroupSelected = (DataGroup)this.dataGroupsListBox.SelectedItem == dataGroup;
			e.DrawBackground();
			var g = e.Graphics;
			using (var brush = new SolidBrush(dataGroup.ColorScheme.CompartmentFillColor))
			using (var font = new Font("Microsoft Sans Serif", 10, isGroupSelected ? FontStyle.Bold : FontStyle.Regular))
			using (var p = new Pen(Brushes.Black))
			{
				g.FillRectangle(brush, e.Bounds);

				// Measure string.
				var size = g.MeasureString(dataGroup.DisplayName, font);
				// Centres the text vertically: with bounds at Y 52, height 26 and text height
				// 16.5, the text starts at 52 + 4.75, which Convert.ToInt32 rounds to 57.
				var newLocationY = Convert.ToInt32(e.Bounds.Location.Y + ((e.Bounds.Height - size.Height) / 2));
				var updatedPoint = new Point(e.Bounds.Location.X, newLocationY);
				e.Graphics.DrawString(dataGroup.DisplayName, font, Brushes.Black, updatedPoint);

				if (isGroupSelected)
				{
					g.DrawRectangle(p, e.Bounds);
				}
			}

			e.DrawFocusRectangle();
		}

		private void ManageDataGroupsTabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.RefreshDataSetAssignmentGridView();
		}

		private void DataSetAssignmentGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
			// Only group cells are drawn as radio buttons: column 0 is the data set name and row
			// -1 is the header.
			if ((e.ColumnIndex > 0) && (e.RowIndex >= 0))
			{
				var radioButtonDimensions = RadioButtonRenderer.GetGlyphSize(e.Graphics, System.Windows.Forms.VisualStyles.RadioButtonState.CheckedNormal);
				var radioButtonLocation = new Point(e.CellBounds.X + ((e.CellBounds.Width - radioButtonDimensions.Width) / 2), e.CellBounds.Y + ((e.CellBounds.Height - radioButtonDimensions.Height) / 2));
				var radioButtonIsChecked = e.Value != null && (bool)e.Value ? System.Windows.Forms.VisualStyles.RadioButtonState.CheckedNormal : System.Windows.Forms.VisualStyles.RadioButtonState.UncheckedNormal;
				// The background includes the selection highlight; focus is drawn last, and
				// Handled stops the default check box from being drawn over the radio glyph.
				e.PaintBackground(e.ClipBounds, true);
				RadioButtonRenderer.DrawRadioButton(e.Graphics, radioButtonLocation, radioButtonIsChecked);
				e.Paint(e.ClipBounds, DataGridViewPaintParts.Focus);
				e.Handled = true;
			}
		}

		private void Grid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
		{
			this.UpdateDataGroupAssignments();
		}

		private void Grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			// Mono raises no CurrentCellDirtyStateChanged for these cells, but both platforms raise
			// this event once a click has toggled a cell. The edit is ended first, so that the
			// toggled value cannot overwrite the assignment later.
			this.dataSetAssignmentGridView.EndEdit();
			this.UpdateDataGroupAssignments();
		}

		private void UpdateDataGroupAssignments()
		{
			var selectedRow = this.dataSetAssignmentGridView.CurrentCell.RowIndex;
			var selectedCol = this.dataSetAssignmentGridView.CurrentCell.ColumnIndex;

			// Clicks in the name column change nothing.
			if (selectedCol <= 0)
			{
				return;
			}

			// Update the group membership in the grid.
			foreach (DataGridViewCell radioButton in this.dataSetAssignmentGridView.Rows[selectedRow].Cells)
			{
				// Clearing every other group cell in the row keeps exactly one group per data set,
				// as a radio button does.
				if ((!ReferenceEquals(radioButton, this.dataSetAssignmentGridView.CurrentCell)) && (radioButton.ColumnIndex > 0))
				{
					radioButton.Value = false;
				}
			}

			// Set to true even when the click unchecked this cell, so a data set can never be left
			// with no group.
			this.dataSetAssignmentGridView.CurrentCell.Value = true;

			// Update the group membership in the binding.
			var selectedDataSet = this.dataPanelBindings.DataGroupDictionary.Keys.Single(x => x.Name == ((DataSet)this.dataSetAssignmentGridView["DataSetColumn", selectedRow].Value).Name);
			var selectedDataGroup = this.dataPanelBindings.DataGroups.Single(x => x.DisplayName == this.dataSetAssignmentGridView.Columns[selectedCol].Name);

			this.dataPanelBindings.DataGroupDictionary[selectedDataSet] = selectedDataGroup;
		}

		private void DataGroupsListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Repaints so the bold text and black border move to the new selection.
			this.dataGroupsListBox.Refresh();
		}

		private void ManageDataGroupsForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Lazy query: it is only evaluated at the Any call below, after the reassignment
			// check.
			var emptyDataGroups = this.dataPanelBindings.DataGroups.Where(x => !this.dataPanelBindings.DataGroupDictionary.ContainsValue(x));

			// Either cancellation keeps the dialog open, so the user can undo assignments before
			// anything is removed.
			if (!this.CheckWhetherDataLossDueToGroupReassignmentsIsAcceptable())
			{
				e.Cancel = true;
				return;
			}

			if (emptyDataGroups.Any())
			{
				var message = "Some data group(s) have been left empty by these changes and will be deleted. Proceed?";

				if (MessageBox.Show(this, message, "CAKE Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
				{
					e.Cancel = true;
					return;
				}
			}

			// Runs only once the user has accepted every warning.
			this.dataPanelBindings.RemoveHiddenDataFromObservations();
		}

		private bool CheckWhetherDataLossDueToGroupReassignmentsIsAcceptable()
		{
			var affectedDataSets = new List<DataSet>();
			foreach (var dataSet in this.dataPanelBindings.Source.Data)
			{
				var sourceTopology = this.dataPanelBindings.Source.GetTopology(dataSet);
				var newCompartments = sourceTopology.ParentCompartments[0].FlattenedTree;
				var newCompartmentNames = newCompartments.Select(y => y.Name);
				// A data set is affected when an observation has a non-NaN concentration for a
				// compartment outside its topology. For example, with compartments Blood and
				// Liver, Kidney set to NaN passes, but Kidney set to 0.5 marks the data set.
				if (dataSet.Data.Any(x => x.Concentrations.Keys.Any(y => !newCompartmentNames.Contains(y) && !double.IsNaN(x.Concentrations[y]))))
				{
					affectedDataSets.Add(dataSet);
				}
			}

			return this.CheckWhetherDataLossIsAcceptable(affectedDataSets);
		}

		private bool CheckWhetherDataLossDueToDeletedGroupIsAcceptable(DataGroup dataGroup)
		{
			// Checks the deleted group's data sets against the topology of the first remaining
			// group; with no other group there is nothing to compare against.
			var otherGroup = this.dataPanelBindings.DataGroups.FirstOrDefault(x => x != dataGroup);
			if (otherGroup == null)
			{
				return true;
			}

			var dataSetsOfGroup = this.dataPanelBindings.Source.Data.Where(x => this.dataPanelBindings.DataGroupDictionary[x] == dataGroup);
			var sourceTopology = this.dataPanelBindings.Source.GetTopology(otherGroup);
			var newCompartments = sourceTopology.ParentCompartments[0].FlattenedTree;
			var newCompartmentNames = newCompartments.Select(y => y.Name);
			var affectedDataSets = new List<DataSet>();
			foreach (var dataSet in dataSetsOfGroup)
			{
				if (dataSet.Data.Any(x => x.Concentrations.Keys.Any(y => !newCompartmentNames.Contains(y) && !double.IsNaN(x.Concentrations[y]))))
				{
					affectedDataSets.Add(dataSet);
				}
			}

			return this.CheckWhetherDataLossIsAcceptable(affectedDataSets);
		}

		private bool CheckWhetherDataLossIsAcceptable(IEnumerable<DataSet> dataSets)
		{
			if (!dataSets.Any())
			{
				return true;
			}

			// Once the user has picked DontWarnAgain, data loss is accepted without asking; only
			// Cancel in the dialog rejects it.
			if (!this.topologyChangeWillDeleteDataForm.DontWarnAgain)
			{
				if (this.topologyChangeWillDeleteDataForm.ShowDialog(this, dataSets.Select(x => x.Name)) == DialogResult.Cancel)
				{
					return false;
				}
			}

			return true;
		}
	}
}
