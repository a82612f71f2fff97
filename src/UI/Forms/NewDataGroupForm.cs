using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.Properties;

namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
    /// <summary>
    /// Dialog that gathers the data sets for a new data group. The caller reads CheckedDataSets and
    /// AddWithEmptyDataSet after an OK result; the two never both hold, since checking an item
    /// clears the empty-set box and checking the box clears every item.
    /// </summary>
    public class NewDataGroupForm : Form
    {

        #region Private Variables

        /// <summary>
        /// Kept in the same order as the list box items, so a checked index maps straight to the
        /// data set at that position.
        /// </summary>
        private IEnumerable<DataSet> dataSets;

        private Model.DataModel model;

        /// <summary>
        /// Tooltip shown while the mouse moves over the list box of data sets
        /// </summary>
        private readonly ToolTip dataSetSelectorListBoxToolTip = new ToolTip { InitialDelay = 0 };

        /// <summary>
        /// The index of the data set currently being hovered by the user
        /// </summary>
        private int dataSetSelectorHoveredIndex;

        #endregion

        /// <summary>
        /// Default constructor of <see cref="NewDataGroupForm" />
        /// </summary>
        public NewDataGroupForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Indices of the data sets the user has selected
        /// </summary>
        private IEnumerable<int> CheckedDataSetIndices => dataSetSelector.CheckedIndices.Cast<int>();

        /// <summary>
        /// Data sets the user has selected
        /// </summary>
        public IEnumerable<DataSet> CheckedDataSets => CheckedDataSetIndices.Select(x => dataSets.ElementAt(x));

        /// <summary>
        /// If the user chose to create a group containing an empty data set
        /// </summary>
        public bool AddWithEmptyDataSet => emptyDataSetButton.Checked;

        /// <summary>
        /// Shows the form to allow user to create a new data group and select the data sets to which it should be initially assigned
        /// </summary>
        /// <param name="owner">The form that owns this one</param>
        /// <param name="model"><see cref="DataModel"/> to get list of available <see cref="DataSet"/>s from</param>
        /// <returns>Dialog result of the form</returns>
        public DialogResult ShowDialog(Form owner, DataModel model)
        {
            // Must be set before the list is filled and before SetCheckBoxesDisabled runs, since
            // the check handlers read model.DataGroupAssignments.
            dataSets = model.Data;
            this.model = model;

            // Cleared each time the dialog is shown, so one form instance can be shown again with
            // a changed model.
            dataSetSelector.Items.Clear();

            foreach (var dataSet in dataSets)
                dataSetSelector.Items.Add(dataSet);

            // initial state of form elements
            emptyDataSetButton.Checked = false;
            createDataGroupButton.Enabled = false;
            // With nothing checked this clears every disabled index left over from an earlier
            // showing.
            SetCheckBoxesDisabled();

            // show the dialog
            return ShowDialog(owner);
        }

        /// <summary>
        /// Clean up any resources being used
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                // The tooltip is created in a field initializer rather than added to components,
                // so it has to be disposed here.
                dataSetSelectorListBoxToolTip?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called when the user toggles the 'empty data set' check box
        /// </summary>
        /// <param name="sender">Fires event</param>
        /// <param name="e">Event arguments</param>
        private void EmptyDataSetButton_CheckedChanged(object sender, System.EventArgs e)
        {
            // The checked state is saved first because unchecking items below raises ItemCheck,
            // which sets this box to false once any item is still checked.
            var emptyDataSetButtonChecked = emptyDataSetButton.Checked;

            // Iterates CheckedIndices while unchecking; ItemCheck fires before the state changes,
            // and the handler sets it itself.
            foreach (var checkedItemIndex in dataSetSelector.CheckedIndices)
                dataSetSelector.SetItemCheckState((int)checkedItemIndex, CheckState.Unchecked);

            emptyDataSetButton.Checked = emptyDataSetButtonChecked;
            // Checking the box enables Create; unchecking it leaves no selection, so Create is
            // disabled.
            createDataGroupButton.Enabled = emptyDataSetButton.Checked;
        }

        /// <summary>
        /// Used to determine which data sets may be selected by the user
        /// <para>
        /// If a data set is already assigned to a data group, only data sets in that data group may be selected
        /// </para>
        /// </summary>
        /// <param name="sender">Item that fired the event</param>
        /// <param name="e">Event arguments</param>
        private void DataSetSelector_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            //data set disabled because it belongs to another data group
            if (dataSetSelector.DisabledIndices.Contains(e.Index))
                return;

            // ItemCheck fires before the new state is applied, so the state is set here with the
            // handler detached to avoid re-entry. SetCheckBoxesDisabled and the counts below then
            // see the new selection.
            var box = ((CheckedListBox)sender);
            box.ItemCheck -= this.DataSetSelector_ItemCheck;
            box.SetItemCheckState(e.Index, e.NewValue);
            box.ItemCheck += this.DataSetSelector_ItemCheck;

            // Recomputed after every check, so unchecking the last item clears all restrictions.
            SetCheckBoxesDisabled();

            if (dataSetSelector.CheckedItems.Count > 0)
                emptyDataSetButton.Checked = false;

            // Create needs at least one checked data set or the empty-set option.
            createDataGroupButton.Enabled = (dataSetSelector.CheckedItems.Count > 0 || emptyDataSetButton.Checked);
        }

        /// <summary>
        /// Sets the data sets that cannot be selected by the user because they're already assigned to another data group
        /// </summary>
        private void SetCheckBoxesDisabled()
        {
            // With no selection any data set may be chosen, so every restriction is lifted.
            if (dataSetSelector.CheckedItems.Count == 0)
            {
                dataSetSelector.DisabledIndices.Clear();
                dataSetSelector.Refresh();
                return;
            }

            //don't allow a data set to be selected if it's already assigned to a data group, unless it's in that group
            DataGroup groupOfCheckedDataSets = dataSetSelector.CheckedItems.Cast<DataSet>().Select(x => model.DataGroupAssignments[x]).Distinct().Single();

            // Items in the same group as the selection stay enabled; every other item is disabled.
            for (int i = 0; i < dataSetSelector.Items.Count; i++)
            {
                if (model.DataGroupAssignments[(DataSet)dataSetSelector.Items[i]] == groupOfCheckedDataSets)
                    dataSetSelector.DisabledIndices.Remove(i);
                else
                    dataSetSelector.DisabledIndices.Add(i);
            }
        }

        /// <summary>
        /// Events for moving the mouse 
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e"></param>
        private void DataSetSelector_MouseMove(object sender, MouseEventArgs e)
        {
            // IndexFromPoint returns -1 when the pointer is not over an item.
            int itemIndex = dataSetSelector.IndexFromPoint(e.Location);

            // Without this check, the tooltip 'bounces' due to the
            // CheckedChanged event being fired on itself, and it makes the tooltip
            // a bit distracting. this check removes that jitter
            if (this.dataSetSelectorHoveredIndex != itemIndex)
            {
                this.dataSetSelectorHoveredIndex = itemIndex;
                if (this.dataSetSelectorHoveredIndex > -1)
                {
                    var tooltipText = !dataSetSelector.DisabledIndices.Contains(dataSetSelectorHoveredIndex) ? null
                        : "All data sets for the new data group must come from the same existing data group.";

                    // The tooltip is only shown over disabled items, where it explains why they
                    // cannot be checked.
                    if (tooltipText != null)
                    {
                        // Toggling Active makes the new text show at once even though the
                        // control's tooltip text is unchanged.
                        dataSetSelectorListBoxToolTip.Active = false;
                        dataSetSelectorListBoxToolTip.SetToolTip(this.dataSetSelector, tooltipText);
                        dataSetSelectorListBoxToolTip.Active = true;
                    }
                    else
                        dataSetSelectorListBoxToolTip.Active = false;
                }
            }
        }

        #region Windows Form Designer generated code

        private CheckBox emptyDataSetButton;
        private Controls.CustomCheckedListBox dataSetSelector;
        private Label label1;
        private Button createDataGroupButton;
        private Button cancelDataGroupCreationButton;
        private IContainer components;

        /// <summary>
        /// Component Designer generated code; 
        /// use the Windows Forms Designer to modify this method
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NewDataGroupForm));
            this.dataSetSelector = new Com.Norritor.Cake.CakeApp.UI.Controls.CustomCheckedListBox();
            this.emptyDataSetButton = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.createDataGroupButton = new System.Windows.Forms.Button();
            this.cancelDataGroupCreationButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // dataSetSelector
            // 
            this.dataSetSelector.CheckOnClick = true;
            this.dataSetSelector.DataMissingIndices = ((System.Collections.Generic.List<int>)(resources.GetObject("dataSetSelector.DataMissingIndices")));
            this.dataSetSelector.DisabledIndices = ((System.Collections.Generic.List<int>)(resources.GetObject("dataSetSelector.DisabledIndices")));
            this.dataSetSelector.FormattingEnabled = true;
            this.dataSetSelector.Location = new System.Drawing.Point(12, 45);
            this.dataSetSelector.MaxCheckedItems = 2147483647;
            this.dataSetSelector.Name = "dataSetSelector";
            this.dataSetSelector.Size = new System.Drawing.Size(218, 109);
            this.dataSetSelector.TabIndex = 1;
            this.dataSetSelector.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.DataSetSelector_ItemCheck);
            this.dataSetSelector.MouseMove += new System.Windows.Forms.MouseEventHandler(this.DataSetSelector_MouseMove);
            // 
            // emptyDataSetButton
            // 
            this.emptyDataSetButton.AutoSize = true;
            this.emptyDataSetButton.Location = new System.Drawing.Point(13, 161);
            this.emptyDataSetButton.Name = "emptyDataSetButton";
            this.emptyDataSetButton.Size = new System.Drawing.Size(151, 17);
            this.emptyDataSetButton.TabIndex = 2;
            this.emptyDataSetButton.Text = "Create with empty data set";
            this.emptyDataSetButton.UseVisualStyleBackColor = true;
            this.emptyDataSetButton.CheckedChanged += new System.EventHandler(this.EmptyDataSetButton_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(141, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Select Data For New Group:";
            // 
            // createDataGroupButton
            // 
            this.createDataGroupButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.createDataGroupButton.Enabled = false;
            this.createDataGroupButton.Location = new System.Drawing.Point(74, 199);
            this.createDataGroupButton.Name = "createDataGroupButton";
            this.createDataGroupButton.Size = new System.Drawing.Size(75, 23);
            this.createDataGroupButton.TabIndex = 3;
            this.createDataGroupButton.Text = "C&reate";
            this.createDataGroupButton.UseVisualStyleBackColor = true;
            // 
            // cancelDataGroupCreationButton
            // 
            this.cancelDataGroupCreationButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelDataGroupCreationButton.Location = new System.Drawing.Point(155, 199);
            this.cancelDataGroupCreationButton.Name = "cancelDataGroupCreationButton";
            this.cancelDataGroupCreationButton.Size = new System.Drawing.Size(75, 23);
            this.cancelDataGroupCreationButton.TabIndex = 4;
            this.cancelDataGroupCreationButton.Text = "&Cancel";
            this.cancelDataGroupCreationButton.UseVisualStyleBackColor = true;
            // 
            // NewDataGroupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(242, 234);
            this.Controls.Add(this.cancelDataGroupCreationButton);
            this.Controls.Add(this.createDataGroupButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.emptyDataSetButton);
            this.Controls.Add(this.dataSetSelector);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewDataGroupForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "New Data Group";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }
}
