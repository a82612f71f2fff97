/*
 * Dialog that edits a FitOptions object: the Options setter copies its values into the controls,
 * the user edits them, and SaveChanges writes back only the settings that matter for the chosen
 * optimiser and, when automatic starting values are chosen, unfixes the matching model parameters
 * in a DataModel. Free-text number boxes keep their last good text in Tag, so bad input is put
 * back rather than blocking focus. Which controls are enabled follows the optimiser radio buttons
 * and, for the two automatic checkboxes, the configured kinetics guideline. Disabled checkboxes
 * still show their tooltips because the form forwards mouse moves to them.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
    public partial class FitOptionsForm : Form
    {
        /// <summary>
        /// Same object handed in through Options; SaveChanges changes it in place rather than
        /// making a copy.
        /// </summary>
        private FitOptions options;
        /// <summary>
        /// True only while the Options setter fills the controls, so the automatic-parameter
        /// checkboxes do not pop warnings for values being loaded.
        /// </summary>
        private bool initializingOptions;

        public FitOptionsForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Setting this must come before SaveChanges, which dereferences it.
        /// </summary>
        public FitOptions Options
        {
            get
            {
                return this.options;
            }

            set
            {
                this.initializingOptions = true;
                this.options = value;
                // Tag gets the same text so ValidateNumericTextBox has a value to fall back on if
                // the first edit is invalid.
                this.convergenceTolerance.Tag
                    = this.convergenceTolerance.Text
                    = this.options.ConvergenceTolerance.ToString(CultureInfo.CurrentCulture);
                // NumericUpDown throws ArgumentOutOfRangeException for values below its default
                // Minimum of zero or above the designer's Maximum (10000 here and for
                // reweightings, 100000 for MCMC iterations).
                this.fitStepIterations.Value = this.options.FitStepIterations;
                this.irlsIterations.Value = this.options.IrlsMaxIterations;
                this.irlsTolerance.Tag
                    = this.irlsTolerance.Text
                    = this.options.IrlsTolerance.ToString(CultureInfo.CurrentCulture);
                this.mcmcIterations.Value = this.options.McmcIterations;
                this.mcmcUseFixedSeed.Checked = this.options.McmcRandomSeed.HasValue;
                // With no stored seed a fixed default text is shown, so ticking the fixed-seed box
                // later starts from a parseable number.
                this.mcmcFixedSeed.Text = this.options.McmcRandomSeed == null
                                              ? "1011649"
                                              : this.options.McmcRandomSeed.Value.ToString(CultureInfo.CurrentCulture);
                this.mcmcFixedSeed.Tag = this.mcmcFixedSeed.Text;

                this.AutoHockeyStickBreakPointCheckBox.Checked = this.options.UseAutomaticHockeyStickBreakPoint;
                this.AutoIoreParametersCheckBox.Checked = this.options.UseAutomaticIoreParameters;

                // NB: It's necessary to check MCMC last because otherwise enabling/disabling gets confused
                this.irls.Checked = this.options.OptimiserType == OptimiserType.IRLS;
                this.ols.Checked = this.options.OptimiserType == OptimiserType.OLS;
                this.mcmc.Checked = this.options.OptimiserType == OptimiserType.MCMC;

                // Called explicitly because a radio button raises CheckedChanged only when its
                // state changes; if the same optimiser was already selected, no event would
                // refresh the enabled states.
                this.ReSyncEnabled();
                this.initializingOptions = false;
            }
        }

        /// <summary>
        /// Expects exactly one radio button checked and throws ArgumentException otherwise. IRLS
        /// writes its own settings plus convergence tolerance and fit step iterations, OLS writes
        /// just those last two, and MCMC writes only its iteration count and seed, so fields for
        /// other optimisers keep their old values. A null dataModel skips parameter unfixing.
        /// </summary>
        public void SaveChanges(DataModel dataModel)
        {
            if (this.irls.Checked)
            {
                this.Options.OptimiserType = OptimiserType.IRLS;
            }
            else if (this.ols.Checked)
            {
                this.Options.OptimiserType = OptimiserType.OLS;
            }
            else if (this.mcmc.Checked)
            {
                this.Options.OptimiserType = OptimiserType.MCMC;
            }
            else
            {
                throw new ArgumentException("No valid optimiser type selected");
            }

            if (this.irls.Checked)
            {
                this.Options.IrlsMaxIterations = (int)this.irlsIterations.Value;
                this.Options.IrlsTolerance = double.Parse(this.irlsTolerance.Text, CultureInfo.CurrentCulture);
            }

            if (this.mcmc.Checked)
            {
                this.Options.McmcIterations = (int)this.mcmcIterations.Value;
                // An unticked fixed-seed box stores null, meaning no seed; the seed text is parsed
                // only when ticked.
                this.Options.McmcRandomSeed = this.mcmcUseFixedSeed.Checked
                                                  ? int.Parse(this.mcmcFixedSeed.Text, CultureInfo.CurrentCulture)
                                                  : default(int?);
            }
            else
            {
                this.Options.ConvergenceTolerance = double.Parse(this.convergenceTolerance.Text, CultureInfo.CurrentCulture);
                this.Options.FitStepIterations = (int)this.fitStepIterations.Value;
            }

            this.Options.UseAutomaticHockeyStickBreakPoint = AutoHockeyStickBreakPointCheckBox.Checked;
            // Only unfixes the break point parameter; unticking the box leaves any earlier IsFixed
            // values unchanged.
            if (dataModel != null && this.Options.UseAutomaticHockeyStickBreakPoint)
            {
                // Single throws InvalidOperationException unless the topology holds exactly one HS
                // parent compartment; the same holds for each data-group topology below.
                var defaultHockeyStickCompartment = dataModel.DefaultTopology.ParentCompartments.Single(x => x.Model.Type == ModelType.HS);
                defaultHockeyStickCompartment.Model.Parameters[ModelParameterNames.tb].IsFixed = false;
                foreach (var topology in dataModel.DataGroupToTopologyDictionary.Values)
                {
                    var compartment = topology.ParentCompartments.Single(x => x.Model.Type == ModelType.HS);
                    compartment.Model.Parameters[ModelParameterNames.tb].IsFixed = false;
                }
            }

            this.Options.UseAutomaticIoreParameters = this.AutoIoreParametersCheckBox.Checked;
            if (dataModel != null && this.Options.UseAutomaticIoreParameters)
            {
                // Both k and N are unfixed in the default topology and in every data-group
                // topology, with the same exactly-one rule for IORE compartments.
                var defaultIoreCompartment = dataModel.DefaultTopology.ParentCompartments.Single(x => x.Model.Type == ModelType.IORE);
                defaultIoreCompartment.Model.Parameters[ModelParameterNames.k].IsFixed = false;
                defaultIoreCompartment.Model.Parameters[ModelParameterNames.N].IsFixed = false;
                foreach (var topology in dataModel.DataGroupToTopologyDictionary.Values)
                {
                    var compartment = topology.ParentCompartments.Single(x => x.Model.Type == ModelType.IORE);
                    compartment.Model.Parameters[ModelParameterNames.k].IsFixed = false;
                    compartment.Model.Parameters[ModelParameterNames.N].IsFixed = false;
                }
            }
        }

        /// <summary>
        /// Accepts any culture-formatted floating value, such as an exponent form.
        /// </summary>
        private void NumericTextBox_Validating(object sender, CancelEventArgs e)
        {
            this.ValidateNumericTextBox((TextBox)sender, false);
        }

        private void IntTextBox_Validating(object sender, CancelEventArgs e)
        {
            this.ValidateNumericTextBox((TextBox)sender, true);
        }

        /// <summary>
        /// Never sets Cancel, so focus always leaves the box; invalid text is replaced instead.
        /// Example: with an invariant-style culture "1e-3" parses to 0.001 and both Text and Tag
        /// become "0.001", while "abc" reverts to the Tag text.
        /// </summary>
        private void ValidateNumericTextBox(Control tb, bool mustBeInt)
        {
            // Note: the tags are initialised to the values that were loaded
            string s = tb.Text;
            int n = 0;
            double d = double.NaN;
            // Only one of n or d is filled, chosen by mustBeInt, and the reformat below reads the
            // same one.
            if (mustBeInt ? !int.TryParse(s, NumberStyles.Integer, CultureInfo.CurrentCulture, out n) : !double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d))
            {
                // If invalid, reinstate saved value
                tb.Text = (string)tb.Tag;
                return;
            }

            // If valid, reformat and save
            tb.Tag = tb.Text = mustBeInt ? n.ToString(CultureInfo.CurrentCulture) : d.ToString(CultureInfo.CurrentCulture);
        }

        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            this.ReSyncEnabled();
        }

        /// <summary>
        /// When the optimiser changes, re-sync the various parameter options
        /// </summary>
        private void ReSyncEnabled()
        {
            // Convergence tolerance and fit step iterations are never disabled here, as
            // SaveChanges also uses them for IRLS and OLS.
            this.irlsToleranceLabel.Enabled
               = this.irlsIterations.Enabled
               = this.irlsTolerance.Enabled
               = this.irlsIterationsText.Enabled
               = this.irls.Checked;
            this.mcmcIterations.Enabled = this.mcmc.Checked;
            this.mcmcUseFixedSeed.Enabled = this.mcmc.Checked;
            // The seed box needs both MCMC selected and the fixed-seed option ticked.
            this.mcmcFixedSeed.Enabled = this.mcmc.Checked && this.mcmcUseFixedSeed.Checked;
        }

        private void McmcUseFixedSeed_CheckedChanged(object sender, EventArgs e)
        {
            this.ReSyncEnabled();
        }

        private void AutoHockeyStickBreakPointCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (this.initializingOptions)
            {
                return;
            }

            // Warns only when the box is unticked by the user; ticking is silent.
            if (!((CheckBox)sender).Checked)
            {
                MessageBox.Show(
                        UIStrings.WarnAutomaticHockeyStickBreakPoint,
                        UIStrings.Warning,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
            }
        }

        private void AutoIoreParametersCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (this.initializingOptions)
            {
                return;
            }

            if (!((CheckBox)sender).Checked)
            {
                MessageBox.Show(
                        UIStrings.WarnAutomaticIoreParameters,
                        UIStrings.Warning,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Runs on hiding as well as showing, and reads the mode each time, so a mode changed
        /// between showings is picked up. Tooltips are cleared first so a message from an earlier
        /// mode does not stay on a checkbox that is now enabled.
        /// </summary>
        private void FitOptionsForm_VisibleChanged(object sender, EventArgs e)
        {
            var kineticsGuideline = CAKEConfigurationManager.ApplicationConfiguration.ApplicationMode;
            this.notRelevantHockeyStickToolTip.RemoveAll();
            this.notRelevantIoreToolTip.RemoveAll();
            switch (kineticsGuideline)
            {
                case KineticsGuidelines.Focus:

                    // ran against FOCUS guideline so only allow Hockey Stick checkbox
                    this.AutoIoreParametersCheckBox.Enabled = false;
                    this.AutoHockeyStickBreakPointCheckBox.Enabled = true;
                    this.notRelevantIoreToolTip.SetToolTip(AutoIoreParametersCheckBox, UIStrings.NotRelevantUnderFOCUS);

                    break;

                case KineticsGuidelines.Epa:

                    // ran against EPA guideline so only allow IORE checkbox
                    this.AutoHockeyStickBreakPointCheckBox.Enabled = false;
                    this.AutoIoreParametersCheckBox.Enabled = true;
                    this.notRelevantHockeyStickToolTip.SetToolTip(AutoHockeyStickBreakPointCheckBox, UIStrings.NotRelevantUnderEPA);

                    break;

                case KineticsGuidelines.Icama:

                    // ran against ICAMA guideline so only allow Hockey Stick checkbox
                    this.AutoIoreParametersCheckBox.Enabled = false;
                    this.AutoHockeyStickBreakPointCheckBox.Enabled = true;
                    this.notRelevantIoreToolTip.SetToolTip(AutoIoreParametersCheckBox, UIStrings.NotRelevantUnderICAMA);

                    break;

                default:

                    // ran against other guideline so allow both checkboxes
                    this.AutoIoreParametersCheckBox.Enabled = true;
                    this.AutoHockeyStickBreakPointCheckBox.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Windows does not send mouse messages to disabled controls, so the form receives them
        /// instead; forwarding WM_MOUSEMOVE to the disabled checkbox lets its ToolTip see the hover
        /// and show the not-relevant text.
        /// </summary>
        private void FitOptionsForm_MouseMove(object sender, MouseEventArgs e)
        {
            // Enable tooltips for disabled controls, for documentation purposes
            var pt = this.PointToClient(Cursor.Position);
            // GetChildAtPoint looks only at the form's direct children, which includes both
            // automatic-parameter checkboxes but not controls inside the group box.
            if (GetChildAtPoint(pt) is CheckBox cb)
            {
                if (!cb.Enabled)
                {
                    var lparam = new NativeMethods.NativePoint { x = pt.X, y = pt.Y };
                    NativeMethods.SendMessageWithPointLParam(cb.Handle, NativeMethods.WM_MOUSEMOVE, 0, lparam);
                }
            }
        }
    }
}
