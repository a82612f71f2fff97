/*
 * A WinForms panel for editing fit parameters: two grids show parent and metabolite parameters, a
 * combo picks the parent model, and three panels choose SFO or DFOP for metabolites A1, B1 and C1.
 * The constructor builds the combo list and the per-panel state, but nothing is bound until
 * Initialise supplies the form, model and bindings. After that, grid editability, panel enablement
 * and DFOP choices follow the binding objects through data bindings and events. Cell formatting
 * locks parameters that fit options set automatically, and a double-click on such a cell opens the
 * fit options dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Com.Norritor.Cake.CakeApp.DataBinding;
using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.UI;
using Com.Norritor.Cake.CakeApp.UI.Forms;
using Com.Norritor.Cake.CakeApp.Utilities;
using NativeMethods = Com.Norritor.Cake.CakeApp.Utilities.NativeMethods;

namespace Com.Norritor.Cake.CakeApp.UI.Controls
{
	public class ParametersControl : UserControl
	{
		/// <summary>
		/// SFO buttons in A1, B1, C1 order; each panel's button is found by testing which one the
		/// panel contains.
		/// </summary>
		private readonly IEnumerable<RadioButton> sfoRadioButtons;
		/// <summary>
		/// Whether each panel's SFO button was checked before the panel was disabled, so enabling
		/// it again can restore SFO or DFOP. Every entry starts true, because the designer checks
		/// each SFO button.
		/// </summary>
		private readonly IDictionary<RadioButton, Boolean> sfoCheckStateBeforeDisabling;
		private readonly IEnumerable<RadioButton> dfopRadioButtons;
		/// <summary>
		/// One tooltip per panel, so that RemoveAll on a panel that becomes enabled leaves the
		/// other panels' tooltips in place.
		/// </summary>
		private readonly IDictionary<Panel, ToolTip> disabledPanelToolTips = new Dictionary<Panel, ToolTip>();

		private DataModel model;
		private UiBindings bindings;
		private MainForm parentForm;

		private IContainer components;
		private GroupBox MetaboliteModelsGroup;
		private Panel C1ModelPanel;
		private RadioButton C1DfopRadioButton;
		private RadioButton C1SfoRadioButton;
		private Panel A1ModelPanel;
		private RadioButton A1DfopRadioButton;
		private RadioButton A1SfoRadioButton;
		private Panel B1ModelPanel;
		private RadioButton B1DfopRadioButton;
		private RadioButton B1SfoRadioButton;
		private Label C1MetaboliteModelLabel;
		private Label B1MetaboliteModelLabel;
		private Label A1MetaboliteModelLabel;
		private GroupBox MetaboliteParameterGroup;
		private DataGridView metaboliteParameters;
		private GroupBox ParentParameterGroup;
		private ComboBox paramModelChoice;
		private Label paramModelLabel;
		private DataGridView parentParameters;
		private TableLayoutPanel tableLayoutPanel1;

		public ParametersControl()
		{
			// The controls must exist before the lists and dictionaries below capture them.
			// RefreshAvailableModelTypes swaps the designer's plain string items for typed items
			// that SelectedModelType can cast.
			InitializeComponent();
			RefreshAvailableModelTypes();

			var toolTips = new List<ToolTip>();
			for (int i = 0; i < 3; ++i)
			{
				toolTips.Add(new ToolTip
				{
					AutoPopDelay = 30000,
					InitialDelay = 500,
					ReshowDelay = 200,
					ShowAlways = true
				});
			}

			disabledPanelToolTips.Add(A1ModelPanel, toolTips[0]);
			disabledPanelToolTips.Add(B1ModelPanel, toolTips[1]);
			disabledPanelToolTips.Add(C1ModelPanel, toolTips[2]);

			sfoRadioButtons = new List<RadioButton> { A1SfoRadioButton, B1SfoRadioButton, C1SfoRadioButton };
			sfoCheckStateBeforeDisabling = sfoRadioButtons.ToDictionary(x => x, x => x.Checked);
			dfopRadioButtons = new List<RadioButton> { A1DfopRadioButton, B1DfopRadioButton, C1DfopRadioButton };

			MetaboliteModelsGroup.MouseMove += MetaboliteModelsGroup_MouseMove;
			parentParameters.CellEndEdit += DataGridView_CellEndEdit;
			metaboliteParameters.CellEndEdit += DataGridView_CellEndEdit;
			parentParameters.KeyDown += DataGridView_KeyDown;
			metaboliteParameters.KeyDown += DataGridView_KeyDown;
			parentParameters.DataError += DataGridView_DataError;
			metaboliteParameters.DataError += DataGridView_DataError;
		}

		/// <summary>
		/// Needs a selected item: with no selection the cast gives null and reading ModelType
		/// throws.
		/// </summary>
		private ModelType SelectedModelType => ((ModelTypeComboBoxItem)this.paramModelChoice.SelectedItem).ModelType;

		/// <summary>
		/// Columns are built by hand with AutoGenerateColumns off, so a grid bound to parameter
		/// objects shows only these five. The column Names "Name", "InitialValue" and "Fixed" are
		/// what Parameters_CellFormatting matches on.
		/// </summary>
		public static void SetParameterGridProperties(DataGridView grid)
		{
			grid.AutoGenerateColumns = false;
			grid.Columns.Clear();

			grid.Columns.Add(
				new DataGridViewTextBoxColumn
				{
					Name = "Name",
					HeaderText = "Name",
					DataPropertyName = "Name"
				}
			);

			grid.Columns.Add(
				MakeNumericColumn("InitialValue", "Initial\u00A0Value")
			);

			grid.Columns.Add(
				new DataGridViewCheckBoxColumn
				{
					Name = "Fixed",
					HeaderText = "Fixed",
					DataPropertyName = "Fixed"
				}
			);

			grid.Columns.Add(
				MakeNumericColumn("LowerLimit", "Lower\u00A0Limit")
			);

			grid.Columns.Add(
				MakeNumericColumn("UpperLimit", "Upper\u00A0Limit")
			);

			// Set once the columns exist: Mono's grid sizes each new column over the new-row line,
			// which has fewer cells until all columns are added, and throws.
			grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
		}

		/// <summary>
		/// A plain text column; turning text into a number is left to the binding, and a value that
		/// fails conversion raises DataError.
		/// </summary>
		private static DataGridViewColumn MakeNumericColumn(string name, string title)
		{
			return new DataGridViewTextBoxColumn
			{
				Name = name,
				HeaderText = title,
				DataPropertyName = name
			};
		}

		/// <summary>
		/// bindings is null until Initialise, but a combo selection change during construction
		/// already reaches this method, so in that case it does nothing. The source depends on the
		/// chosen model type and the topology of the form's current data group.
		/// </summary>
		public void RefreshParentParameters()
		{
			if (this.bindings != null)
			{
				var parentParameterList = this.bindings.ParameterPanelBindings.GetModelParameterSource(this.SelectedModelType, this.model.GetTopology(parentForm.SelectedDataGroup));
				this.parentParameters.DataSource = parentParameterList;
			}
		}

		/// <summary>
		/// A metabolite that is absent (null type) or uses SFO gets the SFO button, and any other
		/// type gets DFOP. Checking a DFOP button runs DfopRadioButton_CheckedChanged, which writes
		/// the choice back to the binding.
		/// </summary>
		public void RefreshMetaboliteModelSelections()
		{
			var parentCompartment = model.GetParentCompartment(parentForm.SelectedDataGroup);
			var primaryModelTypes = new
			{
				A1 = parentCompartment.Metabolites.FirstOrDefault(x => x.Name == "A1")?.Model.Type,
				B1 = parentCompartment.Metabolites.FirstOrDefault(x => x.Name == "B1")?.Model.Type,
				C1 = parentCompartment.Metabolites.FirstOrDefault(x => x.Name == "C1")?.Model.Type
			};

			RadioButton a1Model = primaryModelTypes.A1 == null || primaryModelTypes.A1 == ModelType.SFO ? A1SfoRadioButton : A1DfopRadioButton;
			RadioButton b1Model = primaryModelTypes.B1 == null || primaryModelTypes.B1 == ModelType.SFO ? B1SfoRadioButton : B1DfopRadioButton;
			RadioButton c1Model = primaryModelTypes.C1 == null || primaryModelTypes.C1 == ModelType.SFO ? C1SfoRadioButton : C1DfopRadioButton;
			a1Model.Checked = true;
			b1Model.Checked = true;
			c1Model.Checked = true;
		}

		/// <summary>
		/// EndEdit commits a pending cell edit so the bound value is current before the repaint.
		/// </summary>
		public void RefreshDataGrids()
		{
			parentParameters.EndEdit();
			parentParameters.Refresh();
			metaboliteParameters.EndEdit();
			metaboliteParameters.Refresh();
		}

		/// <summary>
		/// Delete or Backspace with no modifier keys clears the selected editable cells, but only
		/// those whose value type is Nullable&lt;T&gt;. A string or non-nullable column gives null
		/// from GetUnderlyingType and is left as it is.
		/// </summary>
		private static void DataGridView_KeyDown(object sender, KeyEventArgs e)
		{
			DataGridView grid = (DataGridView)sender;

			if (grid.ReadOnly)
			{
				return;
			}

			if (e.Modifiers == Keys.None)
			{
				if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
				{
					foreach (DataGridViewCell cell in grid.SelectedCells)
					{
						if (!cell.ReadOnly && Nullable.GetUnderlyingType(cell.ValueType) != null)
						{
							cell.Value = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// A checkbox cell otherwise commits only when it loses focus; committing on the dirty
		/// change pushes the Fixed value to the bound item at once.
		/// </summary>
		public void ParameterGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
		{
			DataGridView grid = (DataGridView)sender;

			if (grid.CurrentCell is DataGridViewCheckBoxCell)
			{
				grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
			}
		}

		private static void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			// Don't generate popup for data errors in grid
		}

		/// <summary>
		/// The repaint runs CellFormatting again, so the read-only and "automatic" state matches
		/// the value just edited.
		/// </summary>
		private static void DataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			((DataGridView)sender).Refresh();
		}

		/// <summary>
		/// Keeps the earlier selection if it is still allowed, and otherwise selects the first
		/// entry. First() throws if no model type passes the filter. On the first call nothing is
		/// selected yet, so the ?. gives null and the first entry is chosen.
		/// </summary>
		public void RefreshAvailableModelTypes()
		{
			ModelType? selectedModelType = ((ModelTypeComboBoxItem)this.paramModelChoice.SelectedItem)?.ModelType;
			this.paramModelChoice.Items.Clear();

			KineticsGuidelines supportedGuidelines = CAKEConfigurationManager.ApplicationConfiguration.ApplicationMode;
			foreach (ModelType modelType in Enum.GetValues(typeof(ModelType)).Cast<ModelType>())
			{
				// Epa mode keeps only EPA models, and Focus or Icama mode keeps only FOCUS models.
				// Any other mode keeps every enum value.
				if ((supportedGuidelines == KineticsGuidelines.Epa && !ModelTypeHelper.IsEpaModel(modelType))
					|| ((supportedGuidelines == KineticsGuidelines.Focus || supportedGuidelines == KineticsGuidelines.Icama) && !ModelTypeHelper.IsFocusModel(modelType)))
				{
					continue;
				}

				this.paramModelChoice.Items.Add(new ModelTypeComboBoxItem(modelType));
			}

			if (selectedModelType != null
				&& this.paramModelChoice.Items.OfType<ModelTypeComboBoxItem>().Any(x => x.ModelType == selectedModelType))
			{
				this.paramModelChoice.SelectedItem = this.paramModelChoice.Items.OfType<ModelTypeComboBoxItem>()
				                                                     .First(x => x.ModelType == selectedModelType);
			}
			else
			{
				this.paramModelChoice.SelectedItem = this.paramModelChoice.Items.OfType<ModelTypeComboBoxItem>().First();
			}
		}

		/// <summary>
		/// Wraps a ModelType so the combo shows its Description text through ToString and
		/// SelectedModelType can read the enum back.
		/// </summary>
		private class ModelTypeComboBoxItem
		{
			private readonly string displayName;

			public ModelTypeComboBoxItem(ModelType modelType)
			{
				ModelType = modelType;
				// Single() throws unless the enum member carries exactly one DescriptionAttribute.
				displayName = ((DescriptionAttribute)typeof(ModelType).GetField(modelType.ToString()).
				                                                       GetCustomAttributes(typeof(DescriptionAttribute),
				                                                                           false).Single()).Description;
			}

			public ModelType ModelType
			{
				get;
			}

			public override string ToString()
			{
				return displayName;
			}
		}

		/// <summary>
		/// Only SFO or DFOP, and only A1, B1 or C1, are accepted; anything else throws
		/// ArgumentException. Checking the button runs the same handlers as a user click.
		/// </summary>
		public void SetPrimaryMetaboliteModelType(string metaboliteName, ModelType modelType)
		{
			if (modelType != ModelType.SFO && modelType != ModelType.DFOP)
			{
				throw new ArgumentException("Model type can only be set to either SFO or DFOP.", nameof(modelType));
			}

			RadioButton metaboliteModelTypeRadioButton;
			Boolean isDfop = modelType == ModelType.DFOP;

			switch (metaboliteName)
			{
				case "A1":
					metaboliteModelTypeRadioButton = isDfop ? A1DfopRadioButton : A1SfoRadioButton;
					break;
				case "B1":
					metaboliteModelTypeRadioButton = isDfop ? B1DfopRadioButton : B1SfoRadioButton;
					break;
				case "C1":
					metaboliteModelTypeRadioButton = isDfop ? C1DfopRadioButton : C1SfoRadioButton;
					break;
				default:
					throw new ArgumentException("The metabolite specified is not a primary metabolite.",
					                            nameof(metaboliteName));
			}

			metaboliteModelTypeRadioButton.Checked = true;
		}

		/// <summary>
		/// Panel Enabled follows the IsPrimaryMetabolite flags, so a change there runs
		/// ModelPanel_EnabledChanged. Only the DFOP buttons are bound; the SFO state follows
		/// because the two buttons in a panel exclude each other.
		/// </summary>
		private void SetUpMetaboliteModelBindings()
		{
			this.A1ModelPanel.DataBindings.Add("Enabled", this.bindings.ParameterPanelBindings, "A1IsPrimaryMetabolite");
			this.B1ModelPanel.DataBindings.Add("Enabled", this.bindings.ParameterPanelBindings, "B1IsPrimaryMetabolite");
			this.C1ModelPanel.DataBindings.Add("Enabled", this.bindings.ParameterPanelBindings, "C1IsPrimaryMetabolite");

			this.A1DfopRadioButton.DataBindings.Add("Checked", this.bindings.ParameterPanelBindings, "A1IsChangedToDfop", true);
			this.B1DfopRadioButton.DataBindings.Add("Checked", this.bindings.ParameterPanelBindings, "B1IsChangedToDfop", true);
			this.C1DfopRadioButton.DataBindings.Add("Checked", this.bindings.ParameterPanelBindings, "C1IsChangedToDfop", true);
		}

		internal void Initialise(MainForm initialParentForm, DataModel initialModel, UiBindings initialBindings)
		{
			this.parentForm = initialParentForm;
			this.model = initialModel;
			this.bindings = initialBindings;

			// Columns are set before any DataSource is bound, so the grid never builds columns of
			// its own.
			SetParameterGridProperties(parentParameters);
			SetParameterGridProperties(metaboliteParameters);

			paramModelChoice.SelectedIndex = 0;
			metaboliteParameters.DataBindings.Add("DataSource", this.bindings.ParameterPanelBindings, "MetaboliteParameters");

			// Only the parent grid's source comes from RefreshParentParameters; the metabolite
			// grid's DataSource is bound to the binding object above.
			parentParameters.CurrentCellDirtyStateChanged +=
				ParameterGrid_CurrentCellDirtyStateChanged;
			parentParameters.CellFormatting += Parameters_CellFormatting;
			metaboliteParameters.CurrentCellDirtyStateChanged += ParameterGrid_CurrentCellDirtyStateChanged;
			metaboliteParameters.CellFormatting += Parameters_CellFormatting;

			// Both grids become read-only while a fit is running, which also makes double-clicks
			// there open no dialog.
			parentParameters.DataBindings.Add("ReadOnly", this.bindings.FitRunnerBindings, "Running");
			metaboliteParameters.DataBindings.Add("ReadOnly", this.bindings.FitRunnerBindings, "Running");

			MetaboliteModelsGroup.DataBindings.Add("Enabled", this.bindings.DataPanelBindings, "Editable");

			SetUpMetaboliteModelBindings();

			this.bindings.ParameterPanelBindings.CompartmentModelChanged += ParameterPanelBindings_CompartmentModelChanged;
			this.bindings.ParameterPanelBindings.PropertyChanged += UpdateDataGroupColor;
		}

		/// <summary>
		/// Runs on each paint of each cell, so ReadOnly and tooltips are set again every time and
		/// follow fit options changes on the next repaint. Every bound row must implement
		/// IModelParamBinding. The parent combo's model type is tested for both grids.
		/// </summary>
		private void Parameters_CellFormatting(
			object sender,
			DataGridViewCellFormattingEventArgs e)
		{
			DataGridView grid = (DataGridView)sender;
			DataGridViewCell cell = grid[e.ColumnIndex, e.RowIndex];
			IModelParamBinding modelParam = (IModelParamBinding)grid.Rows[e.RowIndex].DataBoundItem;
			Boolean isAutomaticHockeyStickBreakPointCell = model.FitOptions.UseAutomaticHockeyStickBreakPoint
				&& SelectedModelType == ModelType.HS
				&& modelParam.Name.Equals(ModelParameterNames.tb, StringComparison.InvariantCulture);
			Boolean isAutomaticIoreRateConstant = model.FitOptions.UseAutomaticIoreParameters
				&& SelectedModelType == ModelType.IORE
				&& modelParam.Name.Equals(ModelParameterNames.k, StringComparison.InvariantCulture);
			Boolean isAutomaticIoreExponent = model.FitOptions.UseAutomaticIoreParameters
				&& SelectedModelType == ModelType.IORE
				&& modelParam.Name.Equals(ModelParameterNames.N, StringComparison.InvariantCulture);

			if (isAutomaticHockeyStickBreakPointCell || isAutomaticIoreRateConstant || isAutomaticIoreExponent)
			{
				// Example: HS selected with the automatic break point on gives the tb row's
				// InitialValue and Fixed cells the Automatic text, read-only state and grey
				// background; its limits stay editable.
				if (grid.Columns[e.ColumnIndex].Name.Equals("InitialValue", StringComparison.InvariantCulture)
					|| grid.Columns[e.ColumnIndex].Name.Equals("Fixed", StringComparison.InvariantCulture))
				{
					// The text is used as the format string; a custom numeric format with no digit
					// placeholders prints its literal text in place of the number.
					e.CellStyle.Format = UIStrings.Automatic;

					cell.ReadOnly = true;
					cell.ToolTipText = UIStrings.SetAutomatically;

					e.CellStyle.BackColor = Color.SlateGray;
					return;
				}
			}

			if (grid.Columns[e.ColumnIndex].Name.Equals("Name", StringComparison.InvariantCulture))
			{
				cell.ReadOnly = true;
				return;
			}

			cell.ReadOnly = false;
			cell.ToolTipText = string.Empty;
		}

		/// <summary>
		/// Only a change of DataGroupColorScheme matters; with no scheme the headers go back to the
		/// window colour.
		/// </summary>
		private void UpdateDataGroupColor(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != "DataGroupColorScheme")
			{
				return;
			}

			var headerBgColor = bindings.ParameterPanelBindings.DataGroupColorScheme != null
				? bindings.ParameterPanelBindings.DataGroupColorScheme.TableHighlightColor
				: SystemColors.Window;
			parentParameters.ColumnHeadersDefaultCellStyle.BackColor = headerBgColor;
			// Header BackColor is ignored while visual styles draw the headers, so they are
			// switched off.
			parentParameters.EnableHeadersVisualStyles = false;
			parentParameters.Refresh();
			metaboliteParameters.ColumnHeadersDefaultCellStyle.BackColor = headerBgColor;
			metaboliteParameters.EnableHeadersVisualStyles = false;
			metaboliteParameters.Refresh();
			// Repaints the group box through DrawMetaboliteModelGroupBox with the new scheme
			// colour.
			MetaboliteModelsGroup.Refresh();
		}

		/// <summary>
		/// Draws the group title and border in the compartment fill colour, or black without a
		/// scheme. The frame begins half the title height down so the top line runs through the
		/// title's middle. Example: a title 13 pixels high moves the frame down 6. The top edge is
		/// two segments that leave a gap the title's width, starting at Padding.Left.
		/// </summary>
		private void DrawMetaboliteModelGroupBox(object sender, PaintEventArgs e)
		{
			GroupBox groupBox = (GroupBox)sender;
			if (groupBox == null)
			{
				return;
			}

			using (SolidBrush textBrush = new SolidBrush(this.bindings.ParameterPanelBindings.DataGroupColorScheme?.CompartmentFillColor ?? Color.Black))
			{
				using (SolidBrush lineBrush = new SolidBrush(this.bindings.ParameterPanelBindings.DataGroupColorScheme?.CompartmentFillColor ?? Color.Black))
				{
					using (Pen boxLines = new Pen(lineBrush))
					{
						Graphics g = e.Graphics;
						SizeF stringSize = g.MeasureString(groupBox.Text, groupBox.Font);
						Rectangle groupRectangle =
							new Rectangle(
								groupBox.ClientRectangle.X,
								groupBox.ClientRectangle.Y + (Int32)(stringSize.Height / 2),
								groupBox.ClientRectangle.Width - 1,
								groupBox.ClientRectangle.Height - (Int32)(stringSize.Height / 2) - 1);

						g.Clear(SystemColors.Window);
						g.DrawString(groupBox.Text, groupBox.Font, textBrush, groupBox.Padding.Left, 0);

						g.DrawLine(boxLines, groupRectangle.Location, new Point(groupRectangle.X, groupRectangle.Y + groupRectangle.Height));
						g.DrawLine(boxLines, new Point(groupRectangle.X + groupRectangle.Width, groupRectangle.Y), new Point(groupRectangle.X + groupRectangle.Width, groupRectangle.Y + groupRectangle.Height));
						g.DrawLine(boxLines, new Point(groupRectangle.X, groupRectangle.Y + groupRectangle.Height), new Point(groupRectangle.X + groupRectangle.Width, groupRectangle.Y + groupRectangle.Height));
						g.DrawLine(boxLines, new Point(groupRectangle.X, groupRectangle.Y), new Point(groupRectangle.X + groupBox.Padding.Left, groupRectangle.Y));
						g.DrawLine(boxLines, new Point(groupRectangle.X + groupBox.Padding.Left + (int)stringSize.Width, groupRectangle.Y), new Point(groupRectangle.X + groupRectangle.Width, groupRectangle.Y));
					}
				}
			}
		}

		private void ParamModelChoice_SelectedIndexChanged(object sender, EventArgs e)
		{
			RefreshParentParameters();
		}

		/// <summary>
		/// Two cases reach here. When the whole group is disabled, the panel records its SFO state
		/// and shows no tooltip. When one panel is disabled on its own, it records that state, gets
		/// the tooltip and is forced to SFO. On enabling, the recorded state restores either
		/// button. Example: B1 on DFOP, group disabled, then enabled again: the record is false, so
		/// DFOP is checked again.
		/// </summary>
		private void ModelPanel_EnabledChanged(object sender, EventArgs e)
		{
			var panel = (Panel)sender;

			if (!MetaboliteModelsGroup.Enabled)
			{
				var metaboliteRadioButton = sfoRadioButtons.First(x => panel.Controls.Contains(x));
				sfoCheckStateBeforeDisabling[metaboliteRadioButton] = metaboliteRadioButton.Checked;
				return;
			}

			var toolTip = disabledPanelToolTips[panel];
			if (panel.Enabled)
			{
				toolTip.RemoveAll();

				var radioButton = sfoRadioButtons.First(x => panel.Controls.Contains(x));

				if (sfoCheckStateBeforeDisabling[radioButton])
				{
					radioButton.Checked = true;
				}
				else
				{
					dfopRadioButtons.First(x => panel.Controls.Contains(x)).Checked = true;
				}
			}
			else
			{
				toolTip.SetToolTip(panel, UIStrings.OnlyAvailableForPrimaryMetabolites);

				foreach (var control in panel.Controls.OfType<Control>())
				{
					toolTip.SetToolTip(control, UIStrings.OnlyAvailableForPrimaryMetabolites);
				}

				var metaboliteRadioButton = sfoRadioButtons.First(x => panel.Controls.Contains(x));
				sfoCheckStateBeforeDisabling[metaboliteRadioButton] = metaboliteRadioButton.Checked;
				metaboliteRadioButton.Checked = true;
			}
		}

		/// <summary>
		/// Disabled controls get no mouse input of their own, so the move is forwarded as a
		/// WM_MOUSEMOVE message to the disabled panel, or to its child under the cursor, letting
		/// the tooltip set on it respond.
		/// </summary>
		private void MetaboliteModelsGroup_MouseMove(object sender, MouseEventArgs e)
		{
			Point point = MetaboliteModelsGroup.PointToClient(Cursor.Position);
			Panel modelPanel = MetaboliteModelsGroup.GetChildAtPoint(point) as Panel;

			if (modelPanel == null || modelPanel.Enabled)
			{
				return;
			}

			Point panelPoint = modelPanel.PointToClient(Cursor.Position);
			Control childControl = modelPanel.GetChildAtPoint(panelPoint);

			if (childControl != null)
			{
				NativeMethods.NativePoint nativePoint = new NativeMethods.NativePoint { x = panelPoint.X, y = panelPoint.Y };
				NativeMethods.SendMessageWithPointLParam(childControl.Handle, NativeMethods.WM_MOUSEMOVE, 0, nativePoint);
			}
			else
			{
				NativeMethods.NativePoint nativePoint = new NativeMethods.NativePoint { x = point.X, y = point.Y };
				NativeMethods.SendMessageWithPointLParam(modelPanel.Handle, NativeMethods.WM_MOUSEMOVE, 0, nativePoint);
			}
		}

		/// <summary>
		/// WriteValue pushes the new state to the binding at once, before any validation. If a
		/// value set through the binding leaves neither button in the panel checked, the other
		/// button, SFO, is checked, so each panel keeps exactly one choice.
		/// </summary>
		private void DfopRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			var radioButton = (RadioButton)sender;

			foreach (Binding binding in radioButton.DataBindings)
			{
				binding.WriteValue();
			}

			var panel = (Panel)radioButton.Parent;
			if (panel.Controls.OfType<RadioButton>().All(x => x.Checked == false))
			{
				var otherRadioButton = panel.Controls.OfType<RadioButton>().FirstOrDefault(x => x != radioButton);

				if (otherRadioButton != null)
				{
					otherRadioButton.Checked = true;
				}
			}
		}

		/// <summary>
		/// Any compartment model change marks the open file as having unsaved changes.
		/// </summary>
		private void ParameterPanelBindings_CompartmentModelChanged(object sender, CompartmentModelChangedEventArgs e)
		{
			bindings.FileBindings.IsDirty = true;
		}

		/// <summary>
		/// Negative indices are header clicks. The dialog opens only for read-only cells that show
		/// the Automatic text or are checkboxes, and only while no fit is running.
		/// </summary>
		private void DataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.ColumnIndex < 0 || e.RowIndex < 0)
			{
				return;
			}

			DataGridView grid = (DataGridView) sender;
			DataGridViewCell cell = grid[e.ColumnIndex, e.RowIndex];

			if (cell?.FormattedValue == null || !cell.ReadOnly)
			{
				return;
			}

			if ((cell.FormattedValue.Equals(UIStrings.Automatic) || cell.GetType() == typeof(DataGridViewCheckBoxCell))
				&& !bindings.FitRunnerBindings.Running)
			{
				parentForm.ShowFitOptionsDialog();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The model names added to the combo here are cleared by
		/// RefreshAvailableModelTypes in the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
			this.MetaboliteModelsGroup = new GroupBox();
			this.C1ModelPanel = new Panel();
			this.C1DfopRadioButton = new RadioButton();
			this.C1SfoRadioButton = new RadioButton();
			this.C1MetaboliteModelLabel = new Label();
			this.A1ModelPanel = new Panel();
			this.A1DfopRadioButton = new RadioButton();
			this.A1SfoRadioButton = new RadioButton();
			this.A1MetaboliteModelLabel = new Label();
			this.B1ModelPanel = new Panel();
			this.B1DfopRadioButton = new RadioButton();
			this.B1SfoRadioButton = new RadioButton();
			this.B1MetaboliteModelLabel = new Label();
			this.MetaboliteParameterGroup = new GroupBox();
			this.metaboliteParameters = new DataGridView();
			this.ParentParameterGroup = new GroupBox();
			this.paramModelChoice = new ComboBox();
			this.paramModelLabel = new Label();
			this.parentParameters = new DataGridView();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.MetaboliteModelsGroup.SuspendLayout();
			this.C1ModelPanel.SuspendLayout();
			this.A1ModelPanel.SuspendLayout();
			this.B1ModelPanel.SuspendLayout();
			this.MetaboliteParameterGroup.SuspendLayout();
			((ISupportInitialize)this.metaboliteParameters).BeginInit();
			this.ParentParameterGroup.SuspendLayout();
			((ISupportInitialize)this.parentParameters).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// MetaboliteModelsGroup
			// 
			this.MetaboliteModelsGroup.Controls.Add(this.C1ModelPanel);
			this.MetaboliteModelsGroup.Controls.Add(this.A1ModelPanel);
			this.MetaboliteModelsGroup.Controls.Add(this.B1ModelPanel);
			this.MetaboliteModelsGroup.Dock = DockStyle.Bottom;
			this.MetaboliteModelsGroup.Location = new Point(3, 503);
			this.MetaboliteModelsGroup.Name = "MetaboliteModelsGroup";
			this.MetaboliteModelsGroup.Size = new Size(543, 47);
			this.MetaboliteModelsGroup.TabIndex = 5;
			this.MetaboliteModelsGroup.TabStop = false;
			this.MetaboliteModelsGroup.Text = "Metabolite Models";
			this.MetaboliteModelsGroup.Paint += this.DrawMetaboliteModelGroupBox;
			// 
			// C1ModelPanel
			// 
			this.C1ModelPanel.Controls.Add(this.C1DfopRadioButton);
			this.C1ModelPanel.Controls.Add(this.C1SfoRadioButton);
			this.C1ModelPanel.Controls.Add(this.C1MetaboliteModelLabel);
			this.C1ModelPanel.Location = new Point(284, 17);
			this.C1ModelPanel.Name = "C1ModelPanel";
			this.C1ModelPanel.Size = new Size(137, 22);
			this.C1ModelPanel.TabIndex = 7;
			this.C1ModelPanel.EnabledChanged += this.ModelPanel_EnabledChanged;
			// 
			// C1DfopRadioButton
			// 
			this.C1DfopRadioButton.AutoSize = true;
			this.C1DfopRadioButton.Location = new Point(77, 1);
			this.C1DfopRadioButton.Name = "C1DfopRadioButton";
			this.C1DfopRadioButton.Size = new Size(54, 17);
			this.C1DfopRadioButton.TabIndex = 1;
			this.C1DfopRadioButton.Text = "DFOP";
			this.C1DfopRadioButton.UseVisualStyleBackColor = true;
			this.C1DfopRadioButton.CheckedChanged += this.DfopRadioButton_CheckedChanged;
			// 
			// C1SfoRadioButton
			// 
			this.C1SfoRadioButton.AutoSize = true;
			this.C1SfoRadioButton.Checked = true;
			this.C1SfoRadioButton.Location = new Point(31, 1);
			this.C1SfoRadioButton.Name = "C1SfoRadioButton";
			this.C1SfoRadioButton.Size = new Size(46, 17);
			this.C1SfoRadioButton.TabIndex = 0;
			this.C1SfoRadioButton.TabStop = true;
			this.C1SfoRadioButton.Text = "SFO";
			this.C1SfoRadioButton.UseVisualStyleBackColor = true;
			// 
			// C1MetaboliteModelLabel
			// 
			this.C1MetaboliteModelLabel.AutoSize = true;
			this.C1MetaboliteModelLabel.Location = new Point(3, 3);
			this.C1MetaboliteModelLabel.Name = "C1MetaboliteModelLabel";
			this.C1MetaboliteModelLabel.Size = new Size(23, 13);
			this.C1MetaboliteModelLabel.TabIndex = 6;
			this.C1MetaboliteModelLabel.Text = "C1:";
			// 
			// A1ModelPanel
			// 
			this.A1ModelPanel.Controls.Add(this.A1DfopRadioButton);
			this.A1ModelPanel.Controls.Add(this.A1SfoRadioButton);
			this.A1ModelPanel.Controls.Add(this.A1MetaboliteModelLabel);
			this.A1ModelPanel.Location = new Point(10, 17);
			this.A1ModelPanel.Name = "A1ModelPanel";
			this.A1ModelPanel.Size = new Size(135, 22);
			this.A1ModelPanel.TabIndex = 5;
			this.A1ModelPanel.EnabledChanged += this.ModelPanel_EnabledChanged;
			// 
			// A1DfopRadioButton
			// 
			this.A1DfopRadioButton.AutoSize = true;
			this.A1DfopRadioButton.Location = new Point(77, 1);
			this.A1DfopRadioButton.Name = "A1DfopRadioButton";
			this.A1DfopRadioButton.Size = new Size(54, 17);
			this.A1DfopRadioButton.TabIndex = 1;
			this.A1DfopRadioButton.Text = "DFOP";
			this.A1DfopRadioButton.UseVisualStyleBackColor = true;
			this.A1DfopRadioButton.CheckedChanged += this.DfopRadioButton_CheckedChanged;
			// 
			// A1SfoRadioButton
			// 
			this.A1SfoRadioButton.AutoSize = true;
			this.A1SfoRadioButton.Checked = true;
			this.A1SfoRadioButton.Location = new Point(31, 1);
			this.A1SfoRadioButton.Name = "A1SfoRadioButton";
			this.A1SfoRadioButton.Size = new Size(46, 17);
			this.A1SfoRadioButton.TabIndex = 0;
			this.A1SfoRadioButton.TabStop = true;
			this.A1SfoRadioButton.Text = "SFO";
			this.A1SfoRadioButton.UseVisualStyleBackColor = true;
			// 
			// A1MetaboliteModelLabel
			// 
			this.A1MetaboliteModelLabel.AutoSize = true;
			this.A1MetaboliteModelLabel.Location = new Point(3, 3);
			this.A1MetaboliteModelLabel.Name = "A1MetaboliteModelLabel";
			this.A1MetaboliteModelLabel.Size = new Size(23, 13);
			this.A1MetaboliteModelLabel.TabIndex = 0;
			this.A1MetaboliteModelLabel.Text = "A1:";
			// 
			// B1ModelPanel
			// 
			this.B1ModelPanel.Controls.Add(this.B1DfopRadioButton);
			this.B1ModelPanel.Controls.Add(this.B1SfoRadioButton);
			this.B1ModelPanel.Controls.Add(this.B1MetaboliteModelLabel);
			this.B1ModelPanel.Location = new Point(147, 17);
			this.B1ModelPanel.Name = "B1ModelPanel";
			this.B1ModelPanel.Size = new Size(134, 22);
			this.B1ModelPanel.TabIndex = 6;
			this.B1ModelPanel.EnabledChanged += this.ModelPanel_EnabledChanged;
			// 
			// B1DfopRadioButton
			// 
			this.B1DfopRadioButton.AutoSize = true;
			this.B1DfopRadioButton.Location = new Point(77, 1);
			this.B1DfopRadioButton.Name = "B1DfopRadioButton";
			this.B1DfopRadioButton.Size = new Size(54, 17);
			this.B1DfopRadioButton.TabIndex = 1;
			this.B1DfopRadioButton.Text = "DFOP";
			this.B1DfopRadioButton.UseVisualStyleBackColor = true;
			this.B1DfopRadioButton.CheckedChanged += this.DfopRadioButton_CheckedChanged;
			// 
			// B1SfoRadioButton
			// 
			this.B1SfoRadioButton.AutoSize = true;
			this.B1SfoRadioButton.Checked = true;
			this.B1SfoRadioButton.Location = new Point(31, 1);
			this.B1SfoRadioButton.Name = "B1SfoRadioButton";
			this.B1SfoRadioButton.Size = new Size(46, 17);
			this.B1SfoRadioButton.TabIndex = 0;
			this.B1SfoRadioButton.TabStop = true;
			this.B1SfoRadioButton.Text = "SFO";
			this.B1SfoRadioButton.UseVisualStyleBackColor = true;
			// 
			// B1MetaboliteModelLabel
			// 
			this.B1MetaboliteModelLabel.AutoSize = true;
			this.B1MetaboliteModelLabel.Location = new Point(4, 3);
			this.B1MetaboliteModelLabel.Name = "B1MetaboliteModelLabel";
			this.B1MetaboliteModelLabel.Size = new Size(23, 13);
			this.B1MetaboliteModelLabel.TabIndex = 5;
			this.B1MetaboliteModelLabel.Text = "B1:";
			// 
			// MetaboliteParameterGroup
			// 
			this.MetaboliteParameterGroup.Controls.Add(this.metaboliteParameters);
			this.MetaboliteParameterGroup.Dock = DockStyle.Fill;
			this.MetaboliteParameterGroup.Location = new Point(3, 153);
			this.MetaboliteParameterGroup.Name = "MetaboliteParameterGroup";
			this.MetaboliteParameterGroup.Size = new Size(543, 344);
			this.MetaboliteParameterGroup.TabIndex = 4;
			this.MetaboliteParameterGroup.TabStop = false;
			this.MetaboliteParameterGroup.Text = "Metabolite Parameters";
			// 
			// metaboliteParameters
			// 
			this.metaboliteParameters.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = SystemColors.Control;
			dataGridViewCellStyle1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
			this.metaboliteParameters.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.metaboliteParameters.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = SystemColors.Window;
			dataGridViewCellStyle2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			dataGridViewCellStyle2.ForeColor = SystemColors.ControlText;
			dataGridViewCellStyle2.SelectionBackColor = SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
			this.metaboliteParameters.DefaultCellStyle = dataGridViewCellStyle2;
			this.metaboliteParameters.Location = new Point(7, 19);
			this.metaboliteParameters.Name = "metaboliteParameters";
			this.metaboliteParameters.Size = new Size(530, 319);
			this.metaboliteParameters.TabIndex = 0;
			this.metaboliteParameters.CellDoubleClick += this.DataGridView_CellDoubleClick;
			// 
			// ParentParameterGroup
			// 
			this.ParentParameterGroup.Controls.Add(this.paramModelChoice);
			this.ParentParameterGroup.Controls.Add(this.paramModelLabel);
			this.ParentParameterGroup.Controls.Add(this.parentParameters);
			this.ParentParameterGroup.Dock = DockStyle.Fill;
			this.ParentParameterGroup.Location = new Point(3, 3);
			this.ParentParameterGroup.Name = "ParentParameterGroup";
			this.ParentParameterGroup.Size = new Size(543, 144);
			this.ParentParameterGroup.TabIndex = 3;
			this.ParentParameterGroup.TabStop = false;
			this.ParentParameterGroup.Text = "Parent Parameters";
			// 
			// paramModelChoice
			// 
			this.paramModelChoice.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.paramModelChoice.DropDownStyle = ComboBoxStyle.DropDownList;
			this.paramModelChoice.FlatStyle = FlatStyle.System;
			this.paramModelChoice.FormattingEnabled = true;
			this.paramModelChoice.Items.AddRange(new object[]
			{
				"Simple First Order (SFO)",
				"Dual First Order in Parallel (DFOP)",
				"Hockey Stick (HS)",
				"First Order Multiple Compartments (FOMC)",
				"Indeterminate Order Rate Equation (IORE)"
			});
			this.paramModelChoice.Location = new Point(157, 16);
			this.paramModelChoice.Name = "paramModelChoice";
			this.paramModelChoice.Size = new Size(380, 21);
			this.paramModelChoice.TabIndex = 2;
			this.paramModelChoice.SelectedIndexChanged += this.ParamModelChoice_SelectedIndexChanged;
			// 
			// paramModelLabel
			// 
			this.paramModelLabel.AutoSize = true;
			this.paramModelLabel.Location = new Point(7, 20);
			this.paramModelLabel.Name = "paramModelLabel";
			this.paramModelLabel.Size = new Size(142, 13);
			this.paramModelLabel.TabIndex = 1;
			this.paramModelLabel.Text = "Parameters for parent &model:";
			// 
			// parentParameters
			// 
			this.parentParameters.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle3.BackColor = SystemColors.Control;
			dataGridViewCellStyle3.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			dataGridViewCellStyle3.ForeColor = SystemColors.WindowText;
			dataGridViewCellStyle3.SelectionBackColor = SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = SystemColors.HighlightText;
			dataGridViewCellStyle3.WrapMode = DataGridViewTriState.True;
			this.parentParameters.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle3;
			this.parentParameters.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dataGridViewCellStyle4.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle4.BackColor = SystemColors.Window;
			dataGridViewCellStyle4.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			dataGridViewCellStyle4.ForeColor = SystemColors.ControlText;
			dataGridViewCellStyle4.SelectionBackColor = SystemColors.Highlight;
			dataGridViewCellStyle4.SelectionForeColor = SystemColors.HighlightText;
			dataGridViewCellStyle4.WrapMode = DataGridViewTriState.False;
			this.parentParameters.DefaultCellStyle = dataGridViewCellStyle4;
			this.parentParameters.Location = new Point(6, 43);
			this.parentParameters.Name = "parentParameters";
			this.parentParameters.Size = new Size(531, 95);
			this.parentParameters.TabIndex = 5;
			this.parentParameters.CellDoubleClick += this.DataGridView_CellDoubleClick;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.ParentParameterGroup, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.MetaboliteModelsGroup, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.MetaboliteParameterGroup, 0, 1);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 3;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 30F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 70F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.Size = new Size(548, 553);
			this.tableLayoutPanel1.TabIndex = 6;
			// 
			// ParametersControl
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "ParametersControl";
			this.Size = new Size(548, 553);
			this.MetaboliteModelsGroup.ResumeLayout(false);
			this.C1ModelPanel.ResumeLayout(false);
			this.C1ModelPanel.PerformLayout();
			this.A1ModelPanel.ResumeLayout(false);
			this.A1ModelPanel.PerformLayout();
			this.B1ModelPanel.ResumeLayout(false);
			this.B1ModelPanel.PerformLayout();
			this.MetaboliteParameterGroup.ResumeLayout(false);
			((ISupportInitialize)this.metaboliteParameters).EndInit();
			this.ParentParameterGroup.ResumeLayout(false);
			this.ParentParameterGroup.PerformLayout();
			((ISupportInitialize)this.parentParameters).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
