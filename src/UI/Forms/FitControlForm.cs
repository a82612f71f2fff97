/*
 * A modal dialog where the user picks the parent kinetic models and the data sets to fit, along
 * with extra-solver and keep/rerun options, before fitting starts. ShowDialog takes the data model
 * from the bindings and rebuilds the two check-box groups, carrying over earlier check states. It
 * returns Abort without showing the dialog when no data set can be fitted. Each check-box change
 * recomputes the fit count and whether Start is enabled. The NAFTA box and the data-set boxes
 * enable and disable each other based on topology metabolites and the application mode. A 30 ms
 * timer polls the cursor to show hover tool tips.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Com.Norritor.Cake.CakeApp.DataBinding;
using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
    public class FitControlForm : Form
    {
        /// <summary>
        /// Milliseconds of continuous hover, added up from timer intervals, before a tip appears.
        /// Both groups use it. With the 30 ms interval the tip appears on the 17th tick, since 510
        /// &gt; 500.
        /// </summary>
        private const int ParentModelGroupToolTipHoverThreshold = 500;
        /// <summary>
        /// Milliseconds a manually shown tip stays up, passed to ToolTip.Show.
        /// </summary>
        private const int ParentModelGroupToolTipHoverDuration = 10000;

        /// <summary>
        /// Set in ShowDialog from the selected data group's topology, then recomputed from the
        /// checked data sets whenever one changes. It drives the NAFTA box state and its tool tip.
        /// </summary>
        public bool TopologyHasMetabolites { get; private set; }

        public bool KeepExisting
        {
            get
            {
                return this.keepExisting.Checked;
            }
        }

        /// <summary>
        /// True only while Keep existing is also checked, whatever the rerun box shows.
        /// </summary>
        public bool RerunDuplicates
        {
            get
            {
                return this.KeepExisting && this.rerunDuplicates.Checked;
            }
        }

        /// <summary>
        /// The Never button is not read: any state other than Always or If Required maps to
        /// DoNotUse.
        /// </summary>
        public ExtraSolverOptions ExtraSolverOption
        {
            get
            {
                if (this.ExtraSolverAlwaysRadioButton.Checked)
                {
                    return ExtraSolverOptions.UseAlways;
                }
                else if (this.ExtraSolverIfRequiredRadioButton.Checked)
                {
                    return ExtraSolverOptions.UseIfRequired;
                }
                else
                {
                    return ExtraSolverOptions.DoNotUse;
                }
            }
        }

        public bool NaftaProcessIsSelectedToRun
        {
            get
            {
                return this.naftaCheckBox.Checked;
            }
        }

        /// <summary>
        /// Set while the manual tip is showing, so DisplayToolTip does not re-show it on every
        /// timer tick.
        /// </summary>
        private bool toolTipVisible = false;
        /// <summary>
        /// The check box that was under the cursor on the previous tick, or null when no box was
        /// hovered.
        /// </summary>
        private Control hoveredControl = null;
        /// <summary>
        /// Milliseconds the cursor has stayed on hoveredControl, grown by one timer interval per
        /// tick.
        /// </summary>
        private int controlHoveredTime = 0;
        /// <summary>
        /// Replaced by a new box each time RebuildParentModelControls runs.
        /// </summary>
        private CheckBox naftaCheckBox;
        /// <summary>
        /// Attached to the warning label by SetToolTip, unlike toolTip, which is shown and hidden
        /// by hand from the timer.
        /// </summary>
        private readonly ToolTip metaboliteModelWarningTooltip = new ToolTip
        {
            AutoPopDelay = 30000,
            InitialDelay = 500,
            ReshowDelay = 200,
            ShowAlways = true,
        };
        private readonly ToolTip toolTip = new ToolTip();

        /// <summary>
        /// The hover timer starts here and keeps ticking for the life of the form, shown or not.
        /// </summary>
        public FitControlForm()
        {
            this.InitializeComponent();

            this.hoverTimer.Tick += new EventHandler(TimerEventProcessor);
            this.hoverTimer.Start();
            this.hoveredControl = null;
            this.controlHoveredTime = 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                metaboliteModelWarningTooltip?.Dispose();
                toolTip?.Dispose();
                hoverTimer?.Dispose();
                hoveredControl?.Dispose();
                naftaCheckBox?.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool baseStartEnabled;
        private DataModel model;

        /// <summary>
        /// The owner must be the MainForm, because the topology comes from its selected data group.
        /// The order matters: model and TopologyHasMetabolites are set before the rebuilds because
        /// the handlers and the NAFTA logic read them. The warning and the fit count are updated
        /// only after both groups exist.
        /// </summary>
        public DialogResult ShowDialog(Form owner, DataPanelBindings bindings)
        {
            this.model = bindings.Source;
            this.Owner = owner;

            this.model = bindings.Source;
            // Start's enabled state on entry caps RecalculateFitNumber, so a nonzero fit count
            // cannot enable a Start button that began disabled.
            this.baseStartEnabled = this.startButton.Enabled;

            this.TopologyHasMetabolites = bindings.Source.GetTopology(((MainForm)owner).SelectedDataGroup).ParentCompartments.Any(x => x.HasMetabolites);

            RebuildParentModelControls(bindings);
            RebuildDataSetControls(bindings);

            this.UpdatePrimaryMetaboliteWarning();

            // Every data set whose topology cannot fit it is skipped, so an empty group means
            // nothing can be fitted.
            if (this.dataSets.Controls.Count == 0)
            {
                MessageBox.Show("There are no data sets with suitable data to fit the selected topology. Data must be present for the parent, and for every compartment that has no metabolites.\n\nPlease enter sufficient data or choose a topology suitable for your data sets.", "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return DialogResult.Abort;
            }

            RecalculateFitNumber();

            // StartPosition is Manual, so these offsets place the dialog 50 pixels right of and
            // below the owner.
            this.Left = owner.Left + 50;
            this.Top = owner.Top + 50;

            return base.ShowDialog(owner);
        }

        /// <summary>
        /// Empties both groups, so the next rebuild has no remembered check states and falls back
        /// to its defaults.
        /// </summary>
        public void ClearCache()
        {
            this.ParentModels.Controls.Clear(true);
            this.dataSets.Controls.Clear(true);
        }

        /// <summary>
        /// Scales a 96-DPI pixel value to the current DPI. For example, 20 at 144 DPI gives 30.
        /// </summary>
        private int ScaleToCurrentDpi(int pixels)
        {
            // At 96 DPI this ratio is 1.0. At 120 DPI it is 1.25. The form scales by DPI, so its
            // current scale dimensions are the DPI (Mono has no DeviceDpi).
            double dpiScale = this.CurrentAutoScaleDimensions.Width / 96d;

            // Math.Round rounds midpoints to even: 18 at 120 DPI is 22.5, which becomes 22.
            return (int)(Math.Round(pixels * dpiScale));
        }

        /// <summary>
        /// Adds one box per parent compartment of the selected group's topology, then the NAFTA
        /// box, stacked one scaled row apart. Each model box's Tag is its index in
        /// ParentCompartments, which GetModelTypes returns. Earlier check states are keyed by box
        /// text, meaning the model type name.
        /// </summary>
        private void RebuildParentModelControls(DataPanelBindings bindings)
        {
            int currentTop = this.ScaleToCurrentDpi(18);
            int currentLeft = this.ScaleToCurrentDpi(12);
            int scaledRowHeight = this.ScaleToCurrentDpi(20);
            int scaledHeightMargin = this.ScaleToCurrentDpi(8);


            var previousCheckedFlags = new Dictionary<string, bool>();

            // This also records the old NAFTA box under its text, so its state survives the
            // rebuild.
            foreach (CheckBox c in this.ParentModels.Controls)
            {
                previousCheckedFlags[c.Text] = c.Checked;
            }
            this.ParentModels.Controls.Clear(true);

            int modelIndex = 0;
            KineticsGuidelines applicationMode = CAKEConfigurationManager.ApplicationConfiguration.ApplicationMode;
            foreach (var c in bindings.Source.GetTopology(((MainForm)Owner).SelectedDataGroup).ParentCompartments)
            {
                CheckBox cb = new CheckBox
                {
                    Left = currentLeft,
                    Top = currentTop,
                    Text = c.Model.Type.ToString(),
                    Tag = modelIndex
                };
                // The handler is attached before Checked is set below, so restoring a state
                // updates the count.
                cb.CheckedChanged += this.CheckBox_CheckedChanged;

                currentTop += scaledRowHeight;

                this.ParentModels.Controls.Add(cb);

                // Focus and Icama allow only FOCUS models and Epa allows only EPA models. Other
                // modes enable every model. An enabled box gets its earlier state back, or starts
                // checked only when it is SFO.
                if (((applicationMode == KineticsGuidelines.Focus || applicationMode == KineticsGuidelines.Icama) && !c.Model.Type.IsFocusModel())
                    || (applicationMode == KineticsGuidelines.Epa && !c.Model.Type.IsEpaModel()))
                {
                    cb.Checked = false;
                    cb.Enabled = false;
                }
                else
                {
                    // Yes, I know this is a very weird conditional expression
                    cb.Checked = previousCheckedFlags.ContainsKey(cb.Text) ? previousCheckedFlags[cb.Text] : (c.Model.Type == ModelType.SFO);
                }

                ++modelIndex;
            }

            // NAFTA processs check box
            this.naftaCheckBox = new CheckBox
            {
                Left = currentLeft,
                Top = currentTop,
                Text = "NAFTA Process",
            };
            // CheckStateChanged updates the fit count, and CheckedChanged updates the data-set
            // boxes' enabled state.
            this.naftaCheckBox.CheckStateChanged += this.CheckBox_CheckedChanged;
            this.naftaCheckBox.CheckedChanged += this.NaftaCheckBox_CheckedChanged;
            this.ParentModels.Controls.Add(this.naftaCheckBox);
            currentTop += scaledRowHeight;

            // The NAFTA box is unavailable in Focus and Icama modes. In any other mode it is
            // enabled only when the topology has no metabolites, and it defaults to unchecked.
            switch (applicationMode)
            {
                case KineticsGuidelines.Focus:
                case KineticsGuidelines.Icama:
                    {
                        naftaCheckBox.Checked = false;
                        naftaCheckBox.Enabled = false;                        
                        break;
                    }
                case KineticsGuidelines.Epa:
                case KineticsGuidelines.FocusEpa:
                default:
                    {
                        if (this.TopologyHasMetabolites)
                        {
                            naftaCheckBox.Checked = false;
                            naftaCheckBox.Enabled = false;
                        }
                        else
                        {
                            naftaCheckBox.Enabled = true;
                            naftaCheckBox.Checked = previousCheckedFlags.ContainsKey(this.naftaCheckBox.Text) &&
                                                    previousCheckedFlags[this.naftaCheckBox.Text];
                        }
                        break;
                    }
            }

            // At 96 DPI with three models plus NAFTA, currentTop ends at 18 + 4×20 = 98, so the
            // group is 106 high.
            this.ParentModels.Height = currentTop + scaledHeightMargin;  // Just for a bit of padding at the bottom
        }

        /// <summary>
        /// Adds one auto-sized box per data set that its own topology can fit. Each box's Name
        /// holds the full name, and its Text is cut to fit the group's width.
        /// </summary>
        private void RebuildDataSetControls(DataPanelBindings bindings)
        {
            int currentTop = this.ScaleToCurrentDpi(18);
            int currentLeft = this.ScaleToCurrentDpi(12);
            int rightMargin = this.ScaleToCurrentDpi(5);
            int scaledRowHeight = this.ScaleToCurrentDpi(20);
            int scaledHeightMargin = this.ScaleToCurrentDpi(8);

            var previousCheckedFlags = new Dictionary<string, bool>();

            // Keyed by the box's Name, which holds the data set's full name; the displayed Text
            // may be truncated with "...".
            foreach (CheckBox control in this.dataSets.Controls)
            {
                previousCheckedFlags[control.Name] = control.Checked;
            }

            this.dataSets.Controls.Clear(true);

            int dataSetIndex = 0;
            foreach (var dataSet in bindings.Source.Data)
            {
                // The index still advances for skipped sets, so every Tag stays the data set's
                // position in model.Data, which other handlers index by.
                if (!bindings.Source.GetTopology(dataSet).CanFit(dataSet))
                {
                    dataSetIndex++;
                    continue;
                }

                CheckBox cb = new CheckBox
                {
                    Left = currentLeft,
                    Top = currentTop,
                    Name = dataSet.Name,
                    Text = dataSet.Name,
                    Tag = dataSetIndex,
                    BackColor = Color.Transparent,
                    AutoSize = true
                };

                cb.CheckedChanged += this.CheckBox_CheckedChanged;
                // Each change updates both the fit count and the metabolite state (warning,
                // TopologyHasMetabolites, NAFTA enable).
                cb.CheckedChanged += this.DataSetCheckBox_CheckedChanged;
                cb.Refresh();

                currentTop += scaledRowHeight;

                this.dataSets.Controls.Add(cb);

                // Data sets not seen before start checked.
                cb.Checked = previousCheckedFlags.ContainsKey(cb.Name) ? previousCheckedFlags[cb.Name] : true;

                string text = dataSet.Name;

                // Drops one character per pass and appends "...", until the auto-sized box's right
                // edge is within the group width minus the margin.
                while (cb.Right > this.dataSets.Width - rightMargin)
                {
                    text = text.Substring(0, text.Length - 1);
                    cb.Text = text + "...";
                }

                ++dataSetIndex;
            }

            this.dataSets.Height = currentTop + scaledHeightMargin;  // Just for a bit of padding at the bottom
        }

        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.RecalculateFitNumber();
        }

        /// <summary>
        /// Checking NAFTA disables and unchecks every data set whose own topology has a parent
        /// compartment with metabolites. Unchecking it re-enables every data-set box, but none is
        /// re-checked. Each uncheck fires the data-set handlers too.
        /// </summary>
        private void NaftaCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            foreach (var checkbox in this.dataSets.Controls.OfType<CheckBox>())
            {
                var dataSet = this.model.Data[(int)checkbox.Tag];

                var topology = this.model.GetTopology(dataSet);

                if (this.naftaCheckBox.Checked)
                {
                    if (topology.ParentCompartments.Any(x => x.HasMetabolites))
                    {
                        checkbox.Enabled = false;
                        checkbox.Checked  = false;
                    }
                }
                else
                {
                    checkbox.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Shows the red warning when any checked data set's topology has AnyPrimaryMetabolitesDfop
        /// set. When data groups exist, its tip names the data group of each such topology.
        /// </summary>
        private void UpdatePrimaryMetaboliteWarning()
        {
            var selectedDataSetModels = this.dataSets.Controls.OfType<CheckBox>()
                                                               .Where(x => x.Checked)
                                                               .Select(x => this.model.Data[(int)x.Tag]);
            var selectedTopologies = this.model.GetTopologies(selectedDataSetModels)
                                               .Where(x => x.AnyPrimaryMetabolitesDfop);
            bool isTopologyWithPrimaryMetabolite = selectedTopologies.Any();

            if (isTopologyWithPrimaryMetabolite)
            {
                // Make the warning appear beneath both Parent and Data Sets checkbox groups
                this.MetaboliteModelWarningLabel.Top = Math.Max(this.ParentModels.Bottom, this.dataSets.Bottom);
                this.MetaboliteModelWarningLabel.Visible = true;

                var tooltipContent = "";
                if (model.DataGroups.Any())
                {
                    // Single needs exactly one data group whose topology is x: zero or several
                    // matches throw.
                    var selectedTopologiesWithDataGroup = selectedTopologies.Select(x => this.model.DataGroups
                                                                                                        .Single(g => this.model.GetTopology(g) == x));
                    var dataGroupNamesWithPrimaryMetabolites = selectedTopologiesWithDataGroup.Select(x => x.DisplayName);
                    tooltipContent = UIStrings.MetaboliteModelsSetOnParametersTab + Environment.NewLine +
                                     "Data groups with non-SFO Primary Metabolites: " + String.Join(", ", dataGroupNamesWithPrimaryMetabolites);
                }
                else
                {
                    tooltipContent = UIStrings.MetaboliteModelsSetOnParametersTab;
                }

                this.metaboliteModelWarningTooltip.SetToolTip(this.MetaboliteModelWarningLabel, tooltipContent);
            }
            else
            {
                this.MetaboliteModelWarningLabel.Visible = false;
                this.MetaboliteModelWarningLabel.Top = 1; // Give this a non-zero offset before showing on the form to try to mitigate race condition with the extra solver group box being removed early due to warning label overlap
                this.metaboliteModelWarningTooltip.SetToolTip(this.MetaboliteModelWarningLabel, string.Empty);
            }
        }

        /// <summary>
        /// With no data set checked, All returns true, so TopologyHasMetabolites becomes false and
        /// NAFTA is enabled in Epa and FocusEpa modes.
        /// </summary>
        private void DataSetCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            var selectedDataSetModels = this.dataSets.Controls.OfType<CheckBox>()
                                                               .Where(x => x.Checked)
                                                               .Select(x => this.model.Data[(int)x.Tag]);
            // True only when every checked data set's topology has no parent compartment with
            // metabolites.
            bool selectedTopologiesAreParentOnly = this.model.GetTopologies(selectedDataSetModels).All(x => x.ParentCompartments.All(y => !y.HasMetabolites));

            this.UpdatePrimaryMetaboliteWarning();

            this.TopologyHasMetabolites = !selectedTopologiesAreParentOnly;
            this.naftaCheckBox.Enabled = selectedTopologiesAreParentOnly &&
                                         ((CAKEConfigurationManager.ApplicationConfiguration.ApplicationMode == KineticsGuidelines.Epa) || (CAKEConfigurationManager.ApplicationConfiguration.ApplicationMode == KineticsGuidelines.FocusEpa));
        }

        /// <summary>
        /// Counts checked boxes in each group and multiplies them: 2 checked in ParentModels and 3
        /// data sets give "Total fits: 6". Zero in either group disables Start.
        /// </summary>
        private void RecalculateFitNumber()
        {
            int nCheckedParentModels = this.ParentModels.Controls.Cast<CheckBox>()
                                                     .Count(cb => cb.Checked);
            int nCheckedDatasetModels = this.dataSets.Controls.Cast<CheckBox>()
                                                       .Count(cb => cb.Checked);
            int fits = nCheckedParentModels * nCheckedDatasetModels;

            this.totalFits.Text = "Total fits: " + fits.ToString();

            this.startButton.Enabled = this.baseStartEnabled && fits > 0;
        }

        /// <summary>
        /// Returns Tag indexes into the selected topology's ParentCompartments. The NAFTA box is
        /// filtered out first because it has no Tag, and the (int) cast would fail on it.
        /// </summary>
        public IList<int> GetModelTypes()
        {
            return this.ParentModels.Controls.OfType<CheckBox>()
                                             .Where(x => (x != this.naftaCheckBox) && x.Checked)
                                             .Select(x => (int)x.Tag)
                                             .ToList();
        }

        /// <summary>
        /// Returns indexes into model.Data, because Tags keep their positions even when data sets
        /// are skipped.
        /// </summary>
        public IList<int> GetDataSets()
        {
            return this.dataSets.Controls.OfType<CheckBox>()
                                         .Where(x => x.Checked)
                                         .Select(x => (int)x.Tag)
                                         .ToList();
        }

        /// <summary>
        /// The rerun option only makes sense while existing fits are kept, which the
        /// RerunDuplicates getter also enforces.
        /// </summary>
        private void KeepExisting_CheckedChanged(object sender, EventArgs e)
        {
            this.rerunDuplicates.Enabled = this.keepExisting.Checked;
        }

        // Remarks:
        //      An alternative would be to create two additional mouse event handlers for MouseEnter and MouseLeave events
        //      and count the time between, but this is more complicated.
        private void TimerEventProcessor(object sender, EventArgs e)
        {
            // Each tick finds the check box under the cursor, checking Parent Models first and
            // then Data Sets. Staying on the same box adds one interval of hover time, and a new
            // box resets it to zero and hides the tip. Past the threshold the group's own tip
            // method runs; before it the tip is hidden.
            Point parentModelGroupPointCoordinate = this.ParentModels.PointToClient(Cursor.Position); // The coordinates are relative to the upper left corner of the group box
            Point dataSetGroupPointCoordinate = this.dataSets.PointToClient(Cursor.Position);

            // Only CheckBox children match, so empty group space or a border falls through to the
            // reset branch.
            if (this.ParentModels.GetChildAtPoint(parentModelGroupPointCoordinate) is CheckBox hoveringOver)
            {
                if (hoveringOver == this.hoveredControl)
                {
                    this.controlHoveredTime += this.hoverTimer.Interval;
                }
                else
                {
                    this.controlHoveredTime = 0;
                    this.hoveredControl = hoveringOver;
                    this.HideToolTip();
                }
                if (this.controlHoveredTime > FitControlForm.ParentModelGroupToolTipHoverThreshold)
                {
                    // The point is converted to form coordinates because the manual tip is shown
                    // relative to the form.
                    this.DisplayParentModelsToolTip(hoveringOver, this.PointToClient(Cursor.Position));
                }
                else
                {
                    this.HideToolTip();
                }
            }

            else if (this.dataSets.GetChildAtPoint(dataSetGroupPointCoordinate) is CheckBox dataSetHoveringOver)
            {
                if (dataSetHoveringOver == this.hoveredControl)
                {
                    this.controlHoveredTime += this.hoverTimer.Interval;
                }
                else
                {
                    this.controlHoveredTime = 0;
                    this.hoveredControl = dataSetHoveringOver;
                    this.HideToolTip();
                }
                if (this.controlHoveredTime > FitControlForm.ParentModelGroupToolTipHoverThreshold)
                {
                    this.DisplayDataSetsToolTip(dataSetHoveringOver, this.PointToClient(Cursor.Position));
                }
                else
                {
                    this.HideToolTip();
                }
            }

            else
            {
                this.controlHoveredTime = 0;
                this.hoveredControl = null;
                this.HideToolTip();
            }
        }

        /// <summary>
        /// Throws unless the control belongs to ParentModels. For the NAFTA box it explains the
        /// box, or why it is disabled. For disabled model boxes it names the mode that allows them.
        /// For enabled model boxes it hides the tip.
        /// </summary>
        private void DisplayParentModelsToolTip(Control control, Point point)
        {
            if (control.Parent != this.ParentModels)
            {
                throw new ArgumentException("The control must be a member of the ParentModels group.", "control");
            }

            // Group tool tip
            if (ReferenceEquals(control, this.naftaCheckBox))
            {
                if (control.Enabled)
                {
                    this.DisplayToolTip(UIStrings.NaftaProcessDescription, point);
                }
                else
                {
                    // Focus and Icama modes are checked first, since they disable NAFTA whatever
                    // the metabolites.
                    if (CAKEConfigurationManager.ApplicationConfiguration.ApplicationMode == KineticsGuidelines.Focus
                        || CAKEConfigurationManager.ApplicationConfiguration.ApplicationMode == KineticsGuidelines.Icama)
                    {
                        this.DisplayToolTip(UIStrings.OnlyAvailableUnderEPA, point);
                    }
                    else if (this.TopologyHasMetabolites)
                    {
                        this.DisplayToolTip(UIStrings.OnlyAvailableWithoutMetabolites, point);
                    }
                    else
                    {
                        // Any other combination of a disabled NAFTA box throws here.
                        throw new InvalidOperationException("Unknown case encountered: the NAFTA checkbox control should be disabled only if using FOCUS or ICAMA mode or the topology selected has metabolites enabled.");
                    }
                }
            }

            // Disabled checkbox (those corresponding to models that shouldn't be checked depending on the ApplicationMode) check boxes tool tip
            else if (!control.Enabled)
            {
                // Model boxes are disabled only in Focus, Icama or Epa modes, so the other branch
                // serves Epa.
                var tooltipContent = (CAKEConfigurationManager.ApplicationConfiguration.ApplicationMode == KineticsGuidelines.Focus ||
                                      CAKEConfigurationManager.ApplicationConfiguration.ApplicationMode == KineticsGuidelines.Icama) ?
                                          UIStrings.OnlyAvailableUnderEPA :
                                          UIStrings.OnlyAvailableUnderFOCUSAndICAMA;
                this.DisplayToolTip(tooltipContent, point);
            }
            else
            {
                this.HideToolTip();
            }
        }

        /// <summary>
        /// Only disabled data-set boxes, which NAFTA turned off, get a tip. Enabled ones show
        /// nothing, because the tip was already hidden while below the threshold.
        /// </summary>
        private void DisplayDataSetsToolTip(Control control, Point point)
        {
            if (!control.Enabled)
            {
                string toolTipText = "Only datasets with parent-only topologies can be fitted with the \"NAFTA Process\"";
                this.DisplayToolTip(toolTipText, point);
            }
        }

        /// <summary>
        /// Clears the flag so the next DisplayToolTip shows again. This runs on every tick while no
        /// box is held long enough.
        /// </summary>
        private void HideToolTip()
        {
            this.toolTipVisible = false;
            this.toolTip.Hide(this);
        }

        /// <summary>
        /// Shows the tip once per hover, 30 pixels right of and 40 below the cursor, for 10 s. The
        /// flag stays set after the tip fades, so it is not re-shown until the cursor leaves the
        /// box.
        /// </summary>
        private void DisplayToolTip(string text, Point location)
        {
            if (this.toolTipVisible)
            {
                return;
            }
            this.toolTipVisible = true;
            this.toolTip.Show(text, this, location.X + 30, location.Y + 40, ParentModelGroupToolTipHoverDuration);
        }

        private IContainer components;
        private Panel UpperPanel;
        private GroupBox dataSets;
        private GroupBox ParentModels;
        private Panel LowerPanel;
        private Button cancelButton;
        private Button startButton;
        private Label totalFits;
        private CheckBox rerunDuplicates;
        private CheckBox keepExisting;
        private RadioButton ExtraSolverAlwaysRadioButton;
        private RadioButton ExtraSolverIfRequiredRadioButton;
        private RadioButton ExtraSolverNeverRadioButton;
        private Label ExtraSolverLabel;
        private Label MetaboliteModelWarningLabel;
        /// <summary>
        /// A Windows Forms timer owned by components, so Tick runs on the UI thread along with the
        /// other handlers.
        /// </summary>
        private Timer hoverTimer;

        /// <summary>
        /// Builds the fixed dialog. AutoScaleMode Dpi against a 96-DPI base is what
        /// ScaleToCurrentDpi relies on.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.UpperPanel = new Panel();
            this.MetaboliteModelWarningLabel = new Label();
            this.dataSets = new GroupBox();
            this.ParentModels = new GroupBox();
            this.LowerPanel = new Panel();
            this.ExtraSolverAlwaysRadioButton = new RadioButton();
            this.ExtraSolverIfRequiredRadioButton = new RadioButton();
            this.ExtraSolverNeverRadioButton = new RadioButton();
            this.ExtraSolverLabel = new Label();
            this.rerunDuplicates = new CheckBox();
            this.keepExisting = new CheckBox();
            this.cancelButton = new Button();
            this.startButton = new Button();
            this.totalFits = new Label();
            this.hoverTimer = new Timer(this.components);
            this.UpperPanel.SuspendLayout();
            this.LowerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // UpperPanel
            // 
            this.UpperPanel.AutoSize = true;
            this.UpperPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.UpperPanel.BackColor = SystemColors.Control;
            this.UpperPanel.Controls.Add(this.MetaboliteModelWarningLabel);
            this.UpperPanel.Controls.Add(this.dataSets);
            this.UpperPanel.Controls.Add(this.ParentModels);
            this.UpperPanel.Dock = DockStyle.Fill;
            this.UpperPanel.Location = new Point(0, 0);
            this.UpperPanel.Name = "UpperPanel";
            this.UpperPanel.Size = new Size(339, 120);
            this.UpperPanel.TabIndex = 0;
            // 
            // MetaboliteModelWarningLabel
            // 
            this.MetaboliteModelWarningLabel.AutoSize = true;
            this.MetaboliteModelWarningLabel.ForeColor = Color.Red;
            this.MetaboliteModelWarningLabel.Location = new Point(13, 93);
            this.MetaboliteModelWarningLabel.Name = "MetaboliteModelWarningLabel";
            this.MetaboliteModelWarningLabel.Padding = new Padding(0, 5, 0, 9);
            this.MetaboliteModelWarningLabel.Size = new Size(216, 27);
            this.MetaboliteModelWarningLabel.TabIndex = 4;
            this.MetaboliteModelWarningLabel.Text = "Warning: Primary metabolites are not all SFO";
            // 
            // dataSets
            // 
            // Anchored left: in the auto-sized, fixed-size dialog the right anchor only lets Mono's
            // layout shrink the dialog onto the list of models.
            this.dataSets.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.dataSets.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.dataSets.Location = new Point(177, 6);
            this.dataSets.MinimumSize = new Size(150, 80);
            this.dataSets.Name = "dataSets";
            this.dataSets.Size = new Size(150, 80);
            this.dataSets.TabIndex = 3;
            this.dataSets.TabStop = false;
            this.dataSets.Text = "Data Sets";
            // 
            // ParentModels
            // 
            this.ParentModels.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ParentModels.Location = new Point(12, 6);
            this.ParentModels.MinimumSize = new Size(150, 80);
            this.ParentModels.Name = "ParentModels";
            this.ParentModels.Size = new Size(150, 80);
            this.ParentModels.TabIndex = 2;
            this.ParentModels.TabStop = false;
            this.ParentModels.Text = "Parent Models";
            // 
            // LowerPanel
            // 
            this.LowerPanel.Controls.Add(this.ExtraSolverAlwaysRadioButton);
            this.LowerPanel.Controls.Add(this.ExtraSolverIfRequiredRadioButton);
            this.LowerPanel.Controls.Add(this.ExtraSolverNeverRadioButton);
            this.LowerPanel.Controls.Add(this.ExtraSolverLabel);
            this.LowerPanel.Controls.Add(this.rerunDuplicates);
            this.LowerPanel.Controls.Add(this.keepExisting);
            this.LowerPanel.Controls.Add(this.cancelButton);
            this.LowerPanel.Controls.Add(this.startButton);
            this.LowerPanel.Controls.Add(this.totalFits);
            this.LowerPanel.Dock = DockStyle.Bottom;
            this.LowerPanel.Location = new Point(0, 120);
            this.LowerPanel.Name = "LowerPanel";
            this.LowerPanel.Size = new Size(339, 118);
            this.LowerPanel.TabIndex = 1;
            // 
            // ExtraSolverAlwaysRadioButton
            // 
            this.ExtraSolverAlwaysRadioButton.AutoSize = true;
            this.ExtraSolverAlwaysRadioButton.Location = new Point(161, 20);
            this.ExtraSolverAlwaysRadioButton.Name = "ExtraSolverAlwaysRadioButton";
            this.ExtraSolverAlwaysRadioButton.Size = new Size(137, 17);
            this.ExtraSolverAlwaysRadioButton.TabIndex = 8;
            this.ExtraSolverAlwaysRadioButton.Text = "Always (where possible)";
            this.ExtraSolverAlwaysRadioButton.UseVisualStyleBackColor = true;
            // 
            // ExtraSolverIfRequiredRadioButton
            // 
            this.ExtraSolverIfRequiredRadioButton.AutoSize = true;
            this.ExtraSolverIfRequiredRadioButton.Checked = true;
            this.ExtraSolverIfRequiredRadioButton.Location = new Point(77, 20);
            this.ExtraSolverIfRequiredRadioButton.Name = "ExtraSolverIfRequiredRadioButton";
            this.ExtraSolverIfRequiredRadioButton.Size = new Size(77, 17);
            this.ExtraSolverIfRequiredRadioButton.TabIndex = 7;
            this.ExtraSolverIfRequiredRadioButton.TabStop = true;
            this.ExtraSolverIfRequiredRadioButton.Text = "If Required";
            this.ExtraSolverIfRequiredRadioButton.UseVisualStyleBackColor = true;
            // 
            // ExtraSolverNeverRadioButton
            // 
            this.ExtraSolverNeverRadioButton.AutoSize = true;
            this.ExtraSolverNeverRadioButton.Location = new Point(16, 20);
            this.ExtraSolverNeverRadioButton.Name = "ExtraSolverNeverRadioButton";
            this.ExtraSolverNeverRadioButton.Size = new Size(54, 17);
            this.ExtraSolverNeverRadioButton.TabIndex = 6;
            this.ExtraSolverNeverRadioButton.Text = "Never";
            this.ExtraSolverNeverRadioButton.UseVisualStyleBackColor = true;
            // 
            // ExtraSolverLabel
            // 
            this.ExtraSolverLabel.AutoSize = true;
            this.ExtraSolverLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.ExtraSolverLabel.Location = new Point(12, 3);
            this.ExtraSolverLabel.Name = "ExtraSolverLabel";
            this.ExtraSolverLabel.Size = new Size(89, 13);
            this.ExtraSolverLabel.TabIndex = 5;
            this.ExtraSolverLabel.Text = "Use extra solver?";
            // 
            // rerunDuplicates
            // 
            this.rerunDuplicates.AutoSize = true;
            this.rerunDuplicates.Checked = true;
            this.rerunDuplicates.CheckState = CheckState.Checked;
            this.rerunDuplicates.Location = new Point(128, 52);
            this.rerunDuplicates.Name = "rerunDuplicates";
            this.rerunDuplicates.Size = new Size(196, 17);
            this.rerunDuplicates.TabIndex = 1;
            this.rerunDuplicates.Text = "&Rerun selected fits that exist already";
            this.rerunDuplicates.UseVisualStyleBackColor = true;
            // 
            // keepExisting
            // 
            this.keepExisting.AutoSize = true;
            this.keepExisting.Checked = true;
            this.keepExisting.CheckState = CheckState.Checked;
            this.keepExisting.Location = new Point(11, 52);
            this.keepExisting.Name = "keepExisting";
            this.keepExisting.Size = new Size(105, 17);
            this.keepExisting.TabIndex = 0;
            this.keepExisting.Text = "&Keep existing fits";
            this.keepExisting.UseVisualStyleBackColor = true;
            this.keepExisting.CheckedChanged += new EventHandler(this.KeepExisting_CheckedChanged);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(252, 84);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 100;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // startButton
            // 
            this.startButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.startButton.DialogResult = DialogResult.OK;
            this.startButton.Location = new Point(171, 84);
            this.startButton.Name = "startButton";
            this.startButton.Size = new Size(75, 23);
            this.startButton.TabIndex = 99;
            this.startButton.Text = "Start";
            this.startButton.UseVisualStyleBackColor = true;
            // 
            // totalFits
            // 
            this.totalFits.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.totalFits.AutoSize = true;
            this.totalFits.Location = new Point(8, 94);
            this.totalFits.Name = "totalFits";
            this.totalFits.Size = new Size(53, 13);
            this.totalFits.TabIndex = 2;
            this.totalFits.Text = "Total Fits:";
            // 
            // hoverTimer
            // 
            this.hoverTimer.Interval = 30;
            // 
            // FitControlForm
            // 
            this.AcceptButton = this.startButton;
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(339, 238);
            this.Controls.Add(this.UpperPanel);
            this.Controls.Add(this.LowerPanel);
            this.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FitControlForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Fit Configuration";
            this.UpperPanel.ResumeLayout(false);
            this.UpperPanel.PerformLayout();
            this.LowerPanel.ResumeLayout(false);
            this.LowerPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
