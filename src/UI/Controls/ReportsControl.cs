/*
 * Lists completed fit sequences as clickable links, builds an RTF report for whichever link is
 * chosen, and offers copy, save, spreadsheet export and transfer of fitted values back into the
 * model's inputs. Initialise must run once after construction, because it supplies the model,
 * parent form and bindings that nearly every handler dereferences, and it subscribes to the fit
 * runner's step events. A started step creates a sequence and rebuilds the link panel; a completed
 * step goes through FindFitLink and AddFitStepLink, and only a final step opens its report.
 * ActivateReport turns a link's Tag (one sequence, a list, or a filter tuple) into wrapped RTF,
 * kept in reportText.Tag for copy and save. _selectedFitLink is the shared state: option toggles
 * and binding updates regenerate the report for it. The copy and warning buttons run a confirm,
 * choose-groups, data-loss check and transfer chain that rewrites topologies and parameter initial
 * values.
 */
using Com.Norritor.Cake.CakeApp.DataBinding;
using Com.Norritor.Cake.CakeApp.Execution;
using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.Model.Reports;
using Com.Norritor.Cake.CakeApp.UI.Forms;
using Com.Norritor.Cake.CakeApp.Utilities;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static System.Reflection.Assembly;
using static Com.Norritor.Cake.CakeApp.Model.ModelParameterNames;

namespace Com.Norritor.Cake.CakeApp.UI.Controls
{
    public partial class ReportsControl : UserControl
    {
        /// <summary>
        /// Embedded images read from the executing assembly once for the whole type and shared by
        /// every instance; ReportActionButton builds each action button's bitmap from one of these
        /// two.
        /// </summary>
        private static readonly Stream WarningTriangleImageStream = GetExecutingAssembly().GetManifestResourceStream("Com.Norritor.Cake.CakeApp.Images.sign_warning.png");
        private static readonly Stream CounterClockwiseArrowImageStream = GetExecutingAssembly().GetManifestResourceStream("Com.Norritor.Cake.CakeApp.Images.counter_clockwise_arrow.png");

        /// <summary>
        /// Arrow images for the extra-curves button: SetExtraMetaboliteOptionsVisible shows the
        /// down arrow while the checkbox group is visible and the up arrow while it is hidden.
        /// </summary>
        private static readonly Stream UpArrowImageStream = GetExecutingAssembly().GetManifestResourceStream("Com.Norritor.Cake.CakeApp.Images.arrow_up.png");
        private static readonly Stream DownArrowImageStream = GetExecutingAssembly().GetManifestResourceStream("Com.Norritor.Cake.CakeApp.Images.arrow_down.png");

        /// <summary>
        /// Tooltip for the extra-curves button, shown for up to 30 seconds after a half-second
        /// delay; the ExtraMetabolitesEnabled setter swaps its body between the normal text and the
        /// text explaining why the curves are disabled.
        /// </summary>
        private readonly ToolTip _extraMetaboliteCurvesTooltip = new ToolTip { AutoPopDelay = 30000, InitialDelay = 500, ReshowDelay = 200, ShowAlways = true, ToolTipTitle = UIStrings.ExtraMetaboliteCurvesToolTipTitle };

        /// <summary>
        /// One tooltip instance serves every formation-fraction warning button, since
        /// AddFormationFractionWarningButton registers each new button with it.
        /// </summary>
        private readonly ToolTip _formationFractionWarningToolTip = new ToolTip { AutoPopDelay = 32000, InitialDelay = 0, UseAnimation = false, UseFading = true, ToolTipTitle = UIStrings.FormationFractionWarningToolTipTitle };

        /// <summary>
        /// One tooltip instance shared by every copy-fitted-values button, registered per button by
        /// AddCopyFittedValuesButton.
        /// </summary>
        private readonly ToolTip _copyFittedValuesToolTip = new ToolTip { AutoPopDelay = 32000, InitialDelay = 0, UseAnimation = false, UseFading = true, ToolTipTitle = UIStrings.CopyFittedValuesToolTipTitle };

        /// <summary>
        /// Starts true so that the first assignment of false, as in ClearFits, gets past the
        /// setter's equality check and really hides and unchecks the extra-curve options.
        /// </summary>
        private bool _extraMetabolitesEnabled = true;
        /// <summary>
        /// Decides in FindFitLink whether a step's results are already part of a sequence, so a
        /// completed step is added once instead of twice.
        /// </summary>
        private readonly IEqualityComparer<FitResults> _comparer;
        /// <summary>
        /// Text of each per-sequence whole-sequence link; GetFitLinkForSelectedFit compares link
        /// text against it to skip those links, because they carry a CompletedFitSequence Tag just
        /// as single-step links do.
        /// </summary>
        private const string WholeSequenceText = "Whole Sequence";
        /// <summary>
        /// Built once from the template file location and reused by NaftaButton_Click for every
        /// export.
        /// </summary>
        private readonly INaftaSpreadsheetGenerator _spreadsheetGenerator;

        /// <summary>
        /// Null until Initialise runs; handlers that read the model, bindings or parent form rely
        /// on Initialise having been called first.
        /// </summary>
        private DataModel model;
        private UiBindings bindings;
        private MainForm parentForm;
        /// <summary>
        /// Link whose report is showing; null means the report is blank, and the option handlers
        /// then skip regeneration.
        /// </summary>
        private Control _selectedFitLink;
        /// <summary>
        /// Background colour the selected link had before highlighting, restored when another link
        /// is chosen.
        /// </summary>
        private Color _savedFitLinkColour;

        public ReportsControl()
        {
            // The spreadsheet generator is created before the designer controls so the readonly
            // field is set in the constructor.
            _spreadsheetGenerator = new NaftaSpreadsheetGenerator(new FileInfo(Program.NaftaTemplateFileLocation));
            InitializeComponent();

            // Must follow InitializeComponent, since the button it targets is created there.
            _extraMetaboliteCurvesTooltip.SetToolTip(ExtraMetaboliteCurvesBtn, UIStrings.ExtraMetaboliteCurvesToolTipBody);

            // Swallows wheel events on the charts dropdown so scrolling over it never changes the
            // option and triggers a report rebuild.
            reportIndividualCharts.MouseWheel += ComboBox_MouseWheel;
            _comparer = new FitResultsEqualityComparer();
            // Both dialogs are created once and reused for every transfer; Dispose releases them
            // because they are not in the designer container.
            _unableToDetermineDataGroupForCopyingParametersForm = new UnableToDetermineDataGroupForCopyingParametersForm();
            _topologyChangeWillDeleteDataForm = new TopologyChangeWillDeleteDataForm();
        }

        /// <summary>
        /// Culture used to format report numbers; read on every access, so a configuration change
        /// takes effect on the next report generated.
        /// </summary>
        private CultureInfo ReportLocale => CAKEConfigurationManager.ApplicationConfiguration.UseInternationalFormat
            ? CultureInfo.InvariantCulture
            : CultureInfo.CurrentCulture;

        /// <summary>
        /// Besides the designer container, frees the three tooltips and the two reused dialog
        /// forms, which are held only in fields.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                _extraMetaboliteCurvesTooltip?.Dispose();
                _formationFractionWarningToolTip?.Dispose();
                _copyFittedValuesToolTip?.Dispose();
                _unableToDetermineDataGroupForCopyingParametersForm?.Dispose();
                _topologyChangeWillDeleteDataForm?.Dispose();
            }

            base.Dispose(disposing);
        }

        #region External events

        /// <summary>
        /// Goes through the property setter, so the options are hidden, unchecked and the button
        /// greyed, not just flagged.
        /// </summary>
        public void DisableMetaboliteGraphOptions() => ExtraMetabolitesEnabled = false;

        /// <summary>
        /// Rebuilds the current report, for example after a setting changes; does nothing when no
        /// link is selected.
        /// </summary>
        public void ReactivateSelectedReport()
        {
            if (_selectedFitLink != null)
                ActivateReport(_selectedFitLink);
        }

        /// <summary>
        /// Clearing _selectedFitLink first matters: disabling the extra curves below unchecks the
        /// boxes, and their CheckedChanged handler regenerates the report only when a link is still
        /// selected, so no report is rebuilt for a removed link.
        /// </summary>
        public void ClearFits()
        {
            _selectedFitLink = null;
            UpdateReportRtf(string.Empty);

            // Removes every link and sequence box; RecreateFitSequencesPanel must run before links
            // can be found again.
            fitSequencesPanel.Controls.Clear(true);

            // Empties the fit runner's own record of fits, so both the UI and the runner start
            // from nothing.
            bindings.FitRunnerBindings.Runner.Clear();

            ExtraMetabolitesEnabled = false;
        }

        /// <summary>
        /// Deselects before disabling the extra curves for the same reason as ClearFits, so
        /// unchecking them does not rebuild a report; a null sequence just blanks the report.
        /// </summary>
        public void BlankReportAndScrollToFitSequence(CompletedFitSequence fitSequence)
        {
            _selectedFitLink = null;
            UpdateReportRtf(string.Empty);

            ExtraMetabolitesEnabled = false;
            if (fitSequence == null)
                return;

            // Requires RecreateFitSequencesPanel to have built the sequences container, the first
            // FlowLayoutPanel child, otherwise First throws; boxes are matched by reference on
            // their Tag, which CreateFitSequencePanel sets to the sequence.
            var flowPanel = fitSequencesPanel.Controls.OfType<FlowLayoutPanel>().First().Controls
                .OfType<FlowLayoutPanel>().FirstOrDefault(x => x.Tag == fitSequence);
            // A sequence with no box leaves the scroll position unchanged.
            if (flowPanel != null)
                fitSequencesPanel.AutoScrollPosition = new Point(0, flowPanel.Top);
        }

        /// <summary>
        /// Rebuilds the link area from scratch: two summary links on one row at the top, then a
        /// top-down column with one bordered box per completed sequence.
        /// </summary>
        public void RecreateFitSequencesPanel()
        {
            // Filter for the final-report link: keeps steps flagged Final and steps that are EPA
            // fits, dropping intermediate steps.
            bool Filter(FitResults step) => step.Final || step.IsEpaFit;

            fitSequencesPanel.Controls.Clear(true);

            // Clear runs before suspending layout; every new control is added while layout is
            // suspended and arranged once at ResumeLayout.
            fitSequencesPanel.SuspendLayout();

            var wholeSequenceLink = new LinkLabel
            {
                Text = @"Complete Report (All Fits)",
                Top = 10
            };
            fitSequencesPanel.Controls.Add(wholeSequenceLink);
            // The Tag is the model's live CompletedFits list, so activating this link reports
            // whatever sequences the list holds at click time, not a snapshot.
            wholeSequenceLink.Tag = model.CompletedFits;
            wholeSequenceLink.Click += FitStepButton_Click;
            wholeSequenceLink.PreviewKeyDown += FitStepButton_PreviewKeyDown;
            wholeSequenceLink.KeyDown += FitStepButton_KeyDown;
            // Width is taken from PreferredWidth after the text is set, so the link is exactly as
            // wide as its text.
            wholeSequenceLink.Width = wholeSequenceLink.PreferredWidth;

            var finalSequenceLink = new LinkLabel
            {
                Text = @"Final Report (All Final Fits)",
                Top = 10
            };
            fitSequencesPanel.Controls.Add(finalSequenceLink);
            // ActivateReport matches this exact Tuple type; a different generic type here would
            // fall to its default branch and throw.
            finalSequenceLink.Tag = new Tuple<Func<FitResults, bool>, List<CompletedFitSequence>>(Filter, model.CompletedFits);
            // Placed 15 pixels to the right of the first link on the same row.
            finalSequenceLink.Left = wholeSequenceLink.Right + 15;
            finalSequenceLink.Click += FitStepButton_Click;
            finalSequenceLink.PreviewKeyDown += FitStepButton_PreviewKeyDown;
            finalSequenceLink.KeyDown += FitStepButton_KeyDown;
            finalSequenceLink.Width = finalSequenceLink.PreferredWidth;

            // Sits below the links at y 35, 20 pixels narrower than its parent to leave 10-pixel
            // margins, and grows with its boxes through AutoSize.
            var sequencesPanel = new FlowLayoutPanel
            {
                Left = 10,
                Top = 35,
                Width = fitSequencesPanel.Width - 20,
                Height = 50,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                BorderStyle = BorderStyle.None,
                FlowDirection = FlowDirection.TopDown,
                AutoSize = true
            };
            fitSequencesPanel.Controls.Add(sequencesPanel);

            // Boxes appear in the model's order of completed fits.
            foreach (var seq in model.CompletedFits)
                CreateFitSequencePanel(seq, sequencesPanel);

            fitSequencesPanel.ResumeLayout();
        }

        /// <summary>
        /// Searches this control's whole tree for the link matching the identifier; when none
        /// matches, ActivateReport receives null and does nothing.
        /// </summary>
        public void ActivateReport(UniqueFitIdentifier fitIdentifier)
        {
            ActivateReport(GetFitLinkForSelectedFit(fitIdentifier, this.Controls));
        }

        #endregion

        /// <summary>
        /// Must be called once before any fit event or user action reaches this control. The stop
        /// button is enabled only while the runner reports Running, and the progress bar takes
        /// PercentComplete as its Value, which with the bar's default range must stay between 0 and
        /// 100.
        /// </summary>
        internal void Initialise(MainForm initialParentForm, DataModel initialModel, UiBindings initialBindings)
        {
            model = initialModel;
            parentForm = initialParentForm;
            bindings = initialBindings;
            fitStopFit.DataBindings.Add("Enabled", bindings.FitRunnerBindings, "Running");

            fitProgress.DataBindings.Add("Value", bindings.FitRunnerBindings, "PercentComplete");

            fitCurrentFitLabel.DataBindings.Add("Text", bindings.FitRunnerBindings, "FitProgressText");
            advancedModelStatus.DataBindings.Add("Text", bindings.FitRunnerBindings, "AdvancedModelStatus");
            olsStatus.DataBindings.Add("Text", bindings.FitRunnerBindings, "OlsStatus");

            // Drives the progress panel's visibility from the runner's Running state.
            bindings.FitRunnerBindings.PropertyChanged += FitRunnerBindings_PropertyChanged;

            // Gives each checkbox an underline in the colour of the curve it adds to the charts.
            AddUnderlineToExtraMetabolite(Dt1000Ffm1CheckBox, FitMetCurveExtensions.PlotColour(FitMetCurve.DT1000_FFM1));
            AddUnderlineToExtraMetabolite(Dt1000FfmDataCheckBox, FitMetCurveExtensions.PlotColour(FitMetCurve.DT1000_FFM_DATA));
            AddUnderlineToExtraMetabolite(DtDataFfm1CheckBox, FitMetCurveExtensions.PlotColour(FitMetCurve.DT_DATA_FFM1));
            // The group starts hidden, with the up arrow on its button.
            SetExtraMetaboliteOptionsVisible(false);

            // OnPropertyChanged pushes the new value as soon as the box is clicked, not when focus
            // leaves, and that push raises BindingComplete with a DataSourceUpdate context, which
            // is what triggers report regeneration.
            advancedReports.DataBindings.Add("Checked", bindings.StudyOptionsBindings, nameof(bindings.StudyOptionsBindings.AdvancedReports)).DataSourceUpdateMode = DataSourceUpdateMode.OnPropertyChanged;

            var advancedReportsBinding = advancedReports.DataBindings["Checked"];
            //The DataBindingComplete event fires before the binding is complete, so we must set the property (formattingEnabled to true) manually.
            if (advancedReportsBinding != null)
            {
                advancedReportsBinding.FormattingEnabled = true;
                // Rebuilds the selected report when the advanced-reports option changes.
                advancedReportsBinding.BindingComplete += AdvancedReports_BindingChanges;
            }

            // SelectedIndex is bound to an integer, so the order of the dropdown's three items
            // must match the integer values IndividualChartsAsInt uses.
            reportIndividualCharts.DataBindings.Add("SelectedIndex", bindings.StudyOptionsBindings, nameof(bindings.StudyOptionsBindings.IndividualChartsAsInt)).DataSourceUpdateMode = DataSourceUpdateMode.OnPropertyChanged;

            var reportIndividualChartsBinding = reportIndividualCharts.DataBindings["SelectedIndex"];
            //The DataBindingComplete event fires before the binding is complete, so we must set the property (formattingEnabled to true) manually.
            if (reportIndividualChartsBinding != null)
            {
                reportIndividualChartsBinding.FormattingEnabled = true;
                // Rebuilds the selected report when the per-compartment chart option changes.
                reportIndividualChartsBinding.BindingComplete += GraphsForEachCompartment_BindingChanges;
            }

            // Step events are subscribed last, after every binding they depend on exists.
            bindings.FitRunnerBindings.FitStepComplete += FitRunnerBindings_FitStepComplete;
            bindings.FitRunnerBindings.FitStepStarted += FitRunnerBindings_FitStepStarted;
        }

        /// <summary>
        /// Draws a coloured bar under a checkbox's text. With the designer width of 135,
        /// checkBoxWidth is 135 - 36 = 99, the bitmap is 103 by 3, and a 3-pixel pen along y 1.5
        /// fills its height from x 4 to x 103.
        /// </summary>
        private static void AddUnderlineToExtraMetabolite(ButtonBase control, Color underlineColour)
        {
            const int imageWidth = 36;
            var checkBoxWidth = control.Width - imageWidth;
            var underlineImage = new Bitmap(checkBoxWidth + 4, 3);
            using (var g = Graphics.FromImage(underlineImage))
            using (var pen = new Pen(underlineColour, 3.0f)) //Create a pen with width 3
            {
                g.DrawLine(pen, 4.0f, 1.5f, checkBoxWidth + 4, 1.5f);
            }

            // TextAboveImage puts the bar below the label, left-aligned with it.
            control.TextImageRelation = TextImageRelation.TextAboveImage;
            control.ImageAlign = ContentAlignment.MiddleLeft;
            control.Image = underlineImage;
        }

        /// <summary>
        /// Builds a borderless 34 by 32 image button with a hand cursor; each call creates a new
        /// Bitmap from the given shared stream.
        /// </summary>
        private static Button ReportActionButton(Stream imageStream) =>
            new Button
            {
                Image = new Bitmap(imageStream),
                Width = 34,
                Height = 32,
                Margin = new Padding(0),
                Padding = new Padding(0, 0, 2, 0),
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = {BorderSize = 0},
                Cursor = Cursors.Hand
            };

        /// <summary>
        /// Clicking the warning button opens the confirmation in formation-fraction mode for this
        /// sequence and step, which the local handler captures.
        /// </summary>
        private void AddFormationFractionWarningButton(Control fitSequencePanel, CompletedFitSequence sequence, FitResults results)
        {
            var ffWarningButton = ReportActionButton(WarningTriangleImageStream);
            void FfWarningHandler(object sender, EventArgs e) => ConfirmCopyingFittedValuesToInputs(sequence, results, true);
            ffWarningButton.Click += FfWarningHandler;

            _formationFractionWarningToolTip.SetToolTip(ffWarningButton, UIStrings.FormationFractionWarningToolTipBody);
            fitSequencePanel.Controls.Add(ffWarningButton);
        }

        /// <summary>
        /// No button is added when the step has no fitted means, since there would be nothing to
        /// copy.
        /// </summary>
        private void AddCopyFittedValuesButton(Control fitSequencePanel, CompletedFitSequence sequence, FitResults results)
        {
            if (!results.FittedMeans.Any())
                return;

            var ffCopyButton = ReportActionButton(CounterClockwiseArrowImageStream);
            void FfCopyHandler(object sender, EventArgs e) => ConfirmCopyingFittedValuesToInputs(sequence, results, false);
            ffCopyButton.Click += FfCopyHandler;

            _copyFittedValuesToolTip.SetToolTip(ffCopyButton, UIStrings.CopyFittedValuesToolTipBody);
            fitSequencePanel.Controls.Add(ffCopyButton);
        }

        /// <summary>
        /// Builds one confirmation message describing the topology, sink and value changes, asks
        /// which data groups to change, checks for data loss, and only then applies the transfer.
        /// Nothing is changed if a fit is running, the group dialog is cancelled, the user answers
        /// No, or the data-loss dialog is cancelled.
        /// </summary>
        private void ConfirmCopyingFittedValuesToInputs(CompletedFitSequence sequence, FitResults results, bool formationFractionWarning)
        {
            if (bindings.FitRunnerBindings.Running)
            {
                MessageBox.Show("There is a fit currently running. When the fit is complete, click the " +
                                (formationFractionWarning ? "warning" : "copy") + " button again to be able to update the model parameter initial values.",
                    @"CAKE", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Fitted links such as "Parent-M1", used for the message and to decide whether the
            // topology itself must be updated.
            var listOfLinksInTopology = GetLinksInTopology(sequence.InitialModelState)
                .ToList();

            var ffOptimizedCompartments = new List<string>();
            var ffInitialValues = new Dictionary<string, double>();
            // Each entry is one group of formation fractions that summed to 1; its compartment is
            // taken from the first key, so all keys in a group are expected to share one source
            // compartment.
            foreach (var ffOptimized in results.FormationFractionsOptimisedTo1WithSink)
            {
                // The lazy group and the final [^_]+ split the key at its last "_to_":
                // "f_Parent_to_M1" gives "Parent".
                var compartmentName = Regex.Match(ffOptimized.Keys.FirstOrDefault(), @"^f_(.*?)_to_[^_]+$").Groups[1].Value;
                ffOptimizedCompartments.Add(compartmentName);
                var sortedKeys = ffOptimized.Keys.ToList();
                sortedKeys.Sort(Compartment.NameSortComparer);
                // The group's last fraction by name is dropped. Only the remaining ones are listed
                // and transferred as initial values, because the group summed to 1.
                ffOptimized.Remove(sortedKeys.Last());
                foreach (var ffPair in ffOptimized)
                    ffInitialValues.Add(ffPair.Key, ffPair.Value);
            }

            // Keys shaped f_<source>_to_<target>, such as "f_Parent_to_M1", are formation
            // fractions.
            var fittedFormationFractions = results.FittedMeans.Where(x => Regex.Match(x.Key, @"^f_.+_to_[^_]+$").Success).ToDictionary(y => y.Key, y => y.Value);
            // The negative lookahead keeps every key not starting with such a fraction pattern,
            // such as "Parent_0" or a rate keyed by compartment, as values to copy into initials.
            var fittedInitials = results.FittedMeans.Where(x => Regex.Match(x.Key, @"^(?!f_[^_]+_to_[^_]+).*$").Success).ToDictionary(y => y.Key, y => y.Value);

            var hsTbHasBeenRemovedFromFits = false;
            var iOreKAndNHaveBeenRemovedFromFits = false;
            var individuallyFittedParamsRemovedFromFitsMessage = "";
            // Pluralises "compartment" and "sink": two compartments give "compartments" and
            // "sinks", one gives no suffix.
            var compartmentsPluralSuffix = ffOptimizedCompartments.Count > 1 ? "s" : string.Empty;
            // When the hockey-stick break point is set automatically, tb is left out of the
            // transfer; Remove returns true only if tb was there, so the note is shown only when a
            // value was actually dropped.
            if (model.FitOptions.UseAutomaticHockeyStickBreakPoint && sequence.InitialModelState.Model.Type == ModelType.HS)
            {
                //Notify user that tb wasn't fitted
                hsTbHasBeenRemovedFromFits = fittedInitials.Remove(tb);

                individuallyFittedParamsRemovedFromFitsMessage = $"\n\nParameter {tb} will be set automatically due to Fit Options.";
            }

            // Likewise for IORE with automatic parameters: k_Parent and N are left out, and the
            // note appears if either was present.
            if (model.FitOptions.UseAutomaticIoreParameters && sequence.InitialModelState.Model.Type == ModelType.IORE)
            {
                //Notify user that k_parent and N weren't fitted
                var allKWasRemovedFromFits = fittedInitials.Remove(k + "_Parent");
                var allNWasRemovedFromFits = fittedInitials.Remove(N);

                iOreKAndNHaveBeenRemovedFromFits = allKWasRemovedFromFits || allNWasRemovedFromFits;

                individuallyFittedParamsRemovedFromFitsMessage = $"\n\nParameters {k}_Parent and {N} will be set automatically due to Fit Options.";
            }

            // With no metabolites the topology reads "Parent only"; otherwise the links joined by
            // commas, for example "Parent-M1, M1-M2".
            var topologyString = listOfLinksInTopology.Any() ? string.Join(", ", listOfLinksInTopology) : "Parent only";
            var message = new StringBuilder();
            // The plural suffix uses the combined count: one fraction plus one fitted initial
            // makes 2, so the text reads "Copying fitted values to initials".
            message.Append(formationFractionWarning
                ? "Formation fractions for " + $"{ffOptimizedCompartments.NaturalLanguageJoin()} compartment{compartmentsPluralSuffix} summed to 1.\n\n"
                : "Copying fitted value" + (ffInitialValues.Count + fittedInitials.Count > 1 ? "s" : string.Empty) +
                  " to initial" + (ffInitialValues.Count + fittedInitials.Count > 1 ? "s" : string.Empty) + ".\n\n");

            message.Append("Topology: " + topologyString + "\n\n");

            // This sentence is left open and finished by the next append with either a colon
            // introducing values or a full stop.
            if (formationFractionWarning)
                message.Append("It might be a good idea to re-run the fit with " +
                               $"{ffOptimizedCompartments.NaturalLanguageJoin()} sink{compartmentsPluralSuffix} disabled");

            // In copy mode only the fitted initials decide whether values are listed; formation
            // fractions are still listed below but do not make "transfer the initial values" a
            // step.
            var allInitialValuesToShow = formationFractionWarning
                ? ffInitialValues.Any() || fittedInitials.Any()
                : fittedInitials.Any();
            if (allInitialValuesToShow)
            {
                message.Append(formationFractionWarning ? " and initial value" + (ffInitialValues.Count + fittedInitials.Count > 1 ? "s" : string.Empty) + ":" : "Fitted value" + (ffInitialValues.Count + fittedInitials.Count > 1 ? "s" : string.Empty) + " that will be copied:");
            }
            else
                message.Append(".");

            if (formationFractionWarning && ffInitialValues.Any())
            {
                message.Append("\n\n");
                message.Append(string.Join("\n", ffInitialValues.Select(x => x.Key + "=" + x.Value).ToList()));
            }

            if (fittedInitials.Any())
            {
                message.Append("\n\n");
                message.Append(string.Join("\n", fittedInitials.Select(x => x.Key + "=" + x.Value).ToList()));
            }

            // In copy mode the fitted fractions are listed directly beneath the initials after a
            // single line break.
            if (!formationFractionWarning && fittedFormationFractions.Any())
            {
                message.Append("\n");
                message.Append(string.Join("\n", fittedFormationFractions.Select(x => x.Key + "=" + x.Value).ToList()));
            }

            if (hsTbHasBeenRemovedFromFits || iOreKAndNHaveBeenRemovedFromFits)
                message.Append(individuallyFittedParamsRemovedFromFitsMessage);

            // With more than one group this may show a dialog; an empty result while groups exist
            // is treated as cancel.
            var targetDataGroups = DetermineDataGroupsToCopyTo(sequence);
            if (model.DataGroups.Any() && !targetDataGroups.Any())
            {
                //User selected cancel option from window asking which data groups to copy fitted formation fractions and initials to
                //Exit to notify user that transfer did not happen
                return;
            }
            // The plural suffix for initial values is computed the same way as in the message
            // above, so both texts agree.
            var listOfUpdates = GetListOfUpdateSteps(targetDataGroups, sequence, listOfLinksInTopology, formationFractionWarning, allInitialValuesToShow, compartmentsPluralSuffix, ffInitialValues.Count + fittedInitials.Count > 1 ? "s" : string.Empty);

            message.Append("\n\n");
            message.Append("Would you like to ");
            message.Append(listOfUpdates.NaturalLanguageJoin());
            message.Append(" now?");

            // Answering No leaves everything as it was; Yes still passes through the data-loss
            // check before anything changes.
            if (MessageBox.Show(message.ToString(), @"CAKE", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                if (!CheckWhetherDataLossesAreAcceptable(targetDataGroups, sequence))
                {
                    return;
                }
                ApplyParameterTransfer(targetDataGroups, sequence, listOfLinksInTopology, formationFractionWarning, ffOptimizedCompartments, ffInitialValues, fittedFormationFractions, fittedInitials);
            }
        }

        /// <summary>
        /// Finds compartments in the target topologies that the fitted model lacks, since the
        /// transfer removes them, and asks before discarding observations. Example: a topology
        /// Parent, M1, M2 and a fit of Parent, M1 marks M2; a data set with any non-NaN M2 value
        /// raises the dialog, while one with only NaN values for M2 does not.
        /// </summary>
        private bool CheckWhetherDataLossesAreAcceptable(IEnumerable<DataGroup> targetDataGroups, CompletedFitSequence sequence)
        {
            // With target groups only data sets assigned to them count; without groups every data
            // set does.
            IEnumerable<DataSet> dataSetsInScope = targetDataGroups.Any()
                ? model.Data.Where(x => targetDataGroups.Contains(model.DataGroupAssignments[x]))
                : model.Data;

            var compartmentsToBeDeleted = new List<Compartment>();
            if (targetDataGroups.Any())
            {
                foreach (var dataGroup in targetDataGroups)
                {
                    // Only the first parent compartment of each topology is compared, by name,
                    // against the fit's initial tree.
                    var topology = model.DataGroupToTopologyDictionary[dataGroup];
                    compartmentsToBeDeleted.AddRange(topology.ParentCompartments[0].FlattenedTree.Where(x => !sequence.InitialModelState.FlattenedTree.Any(y => y.Name == x.Name)));
                }
            }
            else
            {
                // No groups means the default topology is the one to be changed.
                var topology = model.DefaultTopology;
                compartmentsToBeDeleted.AddRange(topology.ParentCompartments[0].FlattenedTree.Where(x => !sequence.InitialModelState.FlattenedTree.Any(y => y.Name == x.Name)));
            }
            

            var dataSetsWithData = new List<DataSet>();
            foreach (var dataSet in dataSetsInScope)
            {
                if (dataSet.Data.Any(x => compartmentsToBeDeleted.Any(y => x.Concentrations.ContainsKey(y.Name) && !double.IsNaN(x.Concentrations[y.Name]))))
                {
                    dataSetsWithData.Add(dataSet);
                }
            }

            if (!dataSetsWithData.Any())
            {
                return true;
            }

            // Once the user ticks the form's option not to warn again, the transfer proceeds
            // without asking.
            if (!_topologyChangeWillDeleteDataForm.DontWarnAgain)
            { 
                var dialogResult = _topologyChangeWillDeleteDataForm.ShowDialog(this, compartmentsToBeDeleted.Select(x => x.Name).Distinct(), dataSetsWithData.Select(x => x.Name));
                if (dialogResult == DialogResult.Cancel)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Lists the phrases that finish "Would you like to ...". "update the topology" appears
        /// unless some target topology's parent of the fitted model type already has exactly the
        /// fitted links; for fitted {Parent-M1} against {Parent-M1, M1-M2}, the counts differ, so
        /// the phrase is added.
        /// </summary>
        private List<string> GetListOfUpdateSteps(List<DataGroup> targetDataGroups, CompletedFitSequence sequence, List<string> fitLinks, bool formationFractionWarning, bool isInitialValuesRelevant, string pluralSuffixForCompartments, string pluralSuffixForInitialValues)
        {
            var listOfUpdates = new List<string>();
            // With no target groups the topology of the form's selected data group is checked.
            var listOfTopologiesToUpdate = !targetDataGroups.Any() ?
                new List<Topology> { model.GetTopology(parentForm.SelectedDataGroup) }
                : targetDataGroups.Select(model.GetTopology);

            // Single requires exactly one parent compartment of the fitted model type in each
            // topology checked.
            if (!listOfTopologiesToUpdate.Select(x => x.ParentCompartments.Single(y => y.Model.Type == sequence.InitialModelState.Model.Type)).Select(GetLinksInTopology)
            .Any(x => x.All(fitLinks.Contains) && x.Count == fitLinks.Count))
            {
                listOfUpdates.Add("update the topology");
            }

            if (formationFractionWarning)
            {
                listOfUpdates.Add($"disable the sink{pluralSuffixForCompartments}");
            }

            if (isInitialValuesRelevant)
                listOfUpdates.Add($"transfer the initial value{pluralSuffixForInitialValues}");

            return listOfUpdates;
        }

        /// <summary>
        /// Chooses which data groups receive the values. With several groups, the data set named in
        /// the sequence's display name picks its group; if that name matches no data set, a dialog
        /// offers all groups or the current one, and any other answer returns an empty list. One
        /// group is used directly; no groups gives an empty list, meaning the selected topology is
        /// used.
        /// </summary>
        private List<DataGroup> DetermineDataGroupsToCopyTo(CompletedFitSequence sequence)
        {
            var targetDataGroups = new List<DataGroup>();
            if (model.DataGroups.Count > 1)
            {
                var fitIdentifier = new UniqueFitIdentifier(sequence.DisplayName);
                // SingleOrDefault expects data set names to be unique.
                var selectedDataSet = model.Data.SingleOrDefault(x => x.Name == fitIdentifier.DataSet);
                if (selectedDataSet != null)
                {
                    targetDataGroups.Add(model.DataGroupAssignments[selectedDataSet]);
                }
                else
                {
                    _unableToDetermineDataGroupForCopyingParametersForm.ShowDialog(this, fitIdentifier.DataSet);

                    switch (_unableToDetermineDataGroupForCopyingParametersForm.DialogResult)
                    {
                        case UnableToDetermineDataGroupForCopyingParametersDialogResult.All:
                            targetDataGroups.AddRange(model.DataGroups);
                            break;
                        case UnableToDetermineDataGroupForCopyingParametersDialogResult.Current:
                            targetDataGroups.Add(parentForm.SelectedDataGroup);
                            break;
                    }
                }
            }
            else if (model.DataGroups.Count == 1)
            {
                targetDataGroups.Add(model.DataGroups.Single());
            }

            return targetDataGroups;
        }

        /// <summary>
        /// Applies the transfer to each target group's topology, or to the selected one when the
        /// model has no groups, then refreshes the data, topology and parameter views in that
        /// order.
        /// </summary>
        private void ApplyParameterTransfer(List<DataGroup> targetDataGroups, CompletedFitSequence sequence, List<string> fitLinks, bool formationFractionWarning, ICollection<string> ffOptimizedCompartments,
            IReadOnlyDictionary<string, double> ffInitialValues, IReadOnlyDictionary<string, double> fittedFormationFractions, IReadOnlyDictionary<string, double> fittedInitials)
        {
            if (model.DataGroups.Any())
            {
                var originalDataGroup = parentForm.SelectedDataGroup;
                foreach (var dataGroup in targetDataGroups)
                {
                    var topology = model.GetTopology(dataGroup);
                    // Requires exactly one parent compartment with the fitted model type in each
                    // topology.
                    var parentCompartment = topology.ParentCompartments
                        .Single(x => x.Model.Type == sequence.InitialModelState.Model.Type);
                    TransferParameters(parentCompartment, topology, sequence, formationFractionWarning, ffOptimizedCompartments, ffInitialValues, fittedFormationFractions, fittedInitials);
                }

                // Reselects the group that was selected before the loop, so the form ends on the
                // same group it started on.
                parentForm.SelectDataGroup(originalDataGroup);
            }
            else
            {
                var currentTopology = model.GetTopology(parentForm.SelectedDataGroup);
                var parentCompartment = currentTopology.ParentCompartments
                .Single(x => x.Model.Type == sequence.InitialModelState.Model.Type);
                TransferParameters(parentCompartment, currentTopology, sequence, formationFractionWarning, ffOptimizedCompartments, ffInitialValues, fittedFormationFractions, fittedInitials);
            }

            // Drops hidden observations before the views refresh.
            bindings.DataPanelBindings.RemoveHiddenDataFromObservations();

            parentForm.TopologyControl.RefreshCompartmentDisplay(true);
            parentForm.TopologyControl.UpdateTopology();
            parentForm.TopologyControl.SelectParentCompartmentDisplay();

            bindings.ParameterPanelBindings.UpdateAll();
            bindings.DataPanelBindings.UpdateAll();
        }

        /// <summary>
        /// Replaces the parent's metabolite tree, sink setting and flow fractions with those of the
        /// fit's initial state, then writes the fitted or optimised values into the rebuilt tree.
        /// The structure must be rebuilt first, because fraction and initial names are matched
        /// against the compartments and flow-fraction keys now present.
        /// </summary>
        private void TransferParameters(Compartment parentCompartment, Topology topology, CompletedFitSequence sequence, bool formationFractionWarning, ICollection<string> ffOptimizedCompartments,
            IReadOnlyDictionary<string, double> ffInitialValues, IReadOnlyDictionary<string, double> fittedFormationFractions, IReadOnlyDictionary<string, double> fittedInitials)
        {
            parentCompartment.Metabolites.Clear();
            // A compartment built from the fit's initial state supplies the metabolites and flow
            // fractions moved onto the existing parent, so the parent object itself is kept.
            var rebuiltTopology = new Compartment(sequence.InitialModelState);
            foreach (var metabolite in rebuiltTopology.Metabolites)
            {
                parentCompartment.Metabolites.Add(metabolite);
            }

            // The sink follows the fit's initial state; formation-fraction mode may turn it off
            // again below.
            topology.SetSinkValue(parentCompartment.Name, sequence.InitialModelState.HasSink);
            parentCompartment.FlowFractions.Clear();
            foreach (var flowFraction in rebuiltTopology.FlowFractions)
            {
                parentCompartment.FlowFractions.Add(flowFraction.Key, flowFraction.Value);
            }

            // Warning mode disables sinks and applies the reduced fraction set; copy mode applies
            // every fitted fraction.
            if (formationFractionWarning)
                OptimizeFormationFractions(ffOptimizedCompartments, ffInitialValues, parentCompartment, topology);
            else
                TransferFittedFormationFractions(fittedFormationFractions, parentCompartment);

            TransferFittedInitials(fittedInitials, parentCompartment);

            parentForm.TopologyControl.UpdateTopology();
            parentForm.TopologyControl.UpdateCompartments();
            parentForm.parametersControl.RefreshParentParameters();
        }

        /// <summary>
        /// Builds "source-target" strings over the flattened tree, sorting each compartment's
        /// metabolites by name; Parent with metabolites M2 and M1 gives "Parent-M1", "Parent-M2". A
        /// null Metabolites list adds nothing.
        /// </summary>
        private static List<string> GetLinksInTopology(Compartment parentCompartment) =>
            parentCompartment.FlattenedTree.SelectMany(compartment =>
            compartment.Metabolites?.OrderBy(x => x.Name).Select(
            metabolite => compartment.Name + "-" + metabolite.Name) ?? Enumerable.Empty<string>()).ToList();

        /// <summary>
        /// Sets the initial value and widens any existing limit to include it: lower 0.5, upper 10
        /// and value 0.2 give lower 0.2, upper 10. A limit with no value stays unset.
        /// </summary>
        private static void SetModelParameterInitialValue(ModelParam modelParam, double initialValue)
        {
            modelParam.InitialValue = initialValue;
            if (modelParam.LowerLimit.HasValue)
                modelParam.LowerLimit = Math.Min(modelParam.LowerLimit.Value, initialValue);
            if (modelParam.UpperLimit.HasValue)
                modelParam.UpperLimit = Math.Max(modelParam.UpperLimit.Value, initialValue);
        }

        /// <summary>
        /// Looks up each flow fraction by the name f_&lt;compartment&gt;_to_&lt;flow key&gt;, such
        /// as "f_Parent_to_M1"; fractions with no value under that name keep their old settings.
        /// </summary>
        private static void ApplyFormationFractions(IReadOnlyDictionary<string, double> formationFractions, Compartment compartment)
        {
            foreach (var flowFraction in compartment.FlowFractions)
            {
                var ffName = $"f_{compartment.Name}_to_{flowFraction.Key}";
                if (formationFractions.TryGetValue(ffName, out var ffValue))
                    SetModelParameterInitialValue(flowFraction.Value, ffValue);
            }
        }

        /// <summary>
        /// Walks the whole tree; for each compartment whose fractions summed to 1 it switches the
        /// sink off and, only when it has more than one metabolite, applies the kept fraction
        /// values.
        /// </summary>
        private void OptimizeFormationFractions(ICollection<string> ffOptimizedCompartments, IReadOnlyDictionary<string, double> ffInitialValues, Compartment compartment, Topology topology)
        {
            if (ffOptimizedCompartments.Contains(compartment.Name))
            {
                topology.SetSinkValue(compartment.Name, false);
                if (compartment.Metabolites.Count > 1)
                    ApplyFormationFractions(ffInitialValues, compartment);
            }

            if (compartment.HasMetabolites)
            {
                foreach (var metabolite in compartment.Metabolites)
                {
                    OptimizeFormationFractions(ffOptimizedCompartments, ffInitialValues, metabolite, topology);
                }
            }
        }

        /// <summary>
        /// Applies the fitted fractions at every level, starting from the given compartment and
        /// recursing through its metabolites.
        /// </summary>
        private static void TransferFittedFormationFractions(IReadOnlyDictionary<string, double> formationFractions, Compartment compartment)
        {
            ApplyFormationFractions(formationFractions, compartment);

            if (compartment.HasMetabolites)
            {
                foreach (var metabolite in compartment.Metabolites)
                {
                    TransferFittedFormationFractions(formationFractions, metabolite);
                }
            }
        }

        /// <summary>
        /// Copies fitted values into parameter initial values across the whole tree. A parameter
        /// keyed P on compartment M1 tries "P_M1" first, then the bare "P", so a bare fitted value
        /// reaches every compartment that lacks its own; the parameter keyed by M0 uses
        /// "&lt;compartment&gt;_0" instead, such as "Parent_0".
        /// </summary>
        private static void TransferFittedInitials(IReadOnlyDictionary<string, double> fittedValues, Compartment compartment)
        {
            foreach (var modelParameter in compartment.Model.Parameters)
            {
                var listOfKeysToTry = modelParameter.Key != M0
                    ? new List<string> { modelParameter.Key + "_" + compartment.Name, modelParameter.Key }
                    : new List<string> { compartment.Name + "_0" };

                var valueKey = listOfKeysToTry.FirstOrDefault(fittedValues.ContainsKey);
                if (valueKey != null)
                    SetModelParameterInitialValue(modelParameter.Value, fittedValues[valueKey]);
            }

            if (compartment.HasMetabolites)
            {
                foreach (var metabolite in compartment.Metabolites)
                {
                    TransferFittedInitials(fittedValues, metabolite);
                }
            }
        }

        /// <summary>
        /// Builds one bordered, top-down box per sequence: a grey bold title and a left-to-right
        /// row named "seq_" plus the display name, which FindFitLink looks up by that name. Both
        /// panels are tagged with the sequence, which BlankReportAndScrollToFitSequence matches on
        /// the outer box.
        /// </summary>
        private void CreateFitSequencePanel(CompletedFitSequence sequence, Control containingPanel)
        {
            var panel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                Name = $"seqOuter_{sequence.DisplayName}"
            };

            // Grey until the first step link is added; AddFitStepLink then switches this label,
            // found by its "GroupLabel" name, to normal text colour.
            var sequenceLabel = new Label
            {
                Text = sequence.DisplayName,
                ForeColor = SystemColors.GrayText,
                Font = new Font(this.Font, FontStyle.Bold),
                AutoSize = true,
                Name = "GroupLabel"
            };

            panel.Left = 10;
            // 30 pixels narrower than the scrolling panel, which leaves room for the margins and
            // the border.
            panel.Width = fitSequencesPanel.Width - 30;
            panel.Height = 50;
            panel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel.Tag = sequence;
            panel.BorderStyle = BorderStyle.FixedSingle;
            panel.Padding = new Padding(5);
            panel.AutoSize = true;
            panel.WrapContents = false;

            panel.Controls.Add(sequenceLabel);

            var sequencePanel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.LeftToRight,
                Name = $@"seq_{sequence.DisplayName}",
                Width = fitSequencesPanel.Width - 30,
                Height = 1,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                Tag = sequence,
                BorderStyle = BorderStyle.None,
                AutoSize = true,
                // Neither box wraps: under Mono a wrapped row can end beside the title, or below the
                // bottom of a box that Mono sizes to the row unwrapped.
                WrapContents = false
            };

            panel.Controls.Add(sequencePanel);

            foreach (var step in sequence.Steps)
            {
                // Only the last step is passed as final, and every link is created enabled.
                AddFitStepLink(sequencePanel, sequence, step, sequence.Steps.Last() == step, true);
            }

            containingPanel.Controls.Add(panel);
        }

        /// <summary>
        /// An empty string blanks the report and disables Copy and Save; any content enables both.
        /// </summary>
        private void UpdateReportRtf(string rtf)
        {
            reportText.Rtf = rtf;
            copyRtf.Enabled = saveRtf.Enabled = !string.IsNullOrEmpty(rtf);
        }

        /// <summary>
        /// Creates a sequence box the first time a step of a new sequence starts. For a sequence
        /// that already has a box, the FindFitLink call instead adds a disabled link for the step,
        /// which stays disabled until the step completes.
        /// </summary>
        private void FitRunnerBindings_FitStepStarted(FitRunner source, FitStepIdentifier step)
        {
            var link = FindFitLink(source, step, false, false);
            if (link == null)
            {
                var fitOptions = new FitOptions(model.FitOptions);
                // The parent compartment is taken by the step's model index from the topology of
                // its data set.
                var sequence = new CompletedFitSequence(
                    step.Id.GetName(model, fitOptions),
                    model,
                    step.Id.DataIndex,
                    model.GetTopology(model.Data[step.Id.DataIndex]).ParentCompartments[step.Id.ModelIndex],
                    fitOptions,
                    VersionInfo.RVersion,
                    VersionInfo.CakeVersion);

                // The sequence is added to the model before the panel is rebuilt, because
                // RecreateFitSequencesPanel draws its boxes from CompletedFits.
                model.CompletedFits.Add(sequence);
                parentForm.SelectFitTab();
                RecreateFitSequencesPanel();

                // Marks the file as changed and blanks the report, since the panel rebuild leaves
                // no link highlighted.
                bindings.FileBindings.IsDirty = true;
                UpdateReportRtf(string.Empty);
            }
        }

        private void FitRunnerBindings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null property name means all properties changed, so visibility is refreshed in
            // that case too.
            if (e.PropertyName == nameof(bindings.FitRunnerBindings.Running) || e.PropertyName == null)
            {
                fitProgressPanel.Visible = bindings.FitRunnerBindings.Running;
            }
        }

        /// <summary>
        /// Finds the sequence row by its "seq_" name anywhere under the panel and returns the link
        /// for the step, or null when there is no row; SingleOrDefault expects at most one row with
        /// that name. With addToSequence, unseen results are appended and the options updated;
        /// results already present are updated in place through the sequence.
        /// </summary>
        private Control FindFitLink(FitRunner source, FitStepIdentifier step, bool addToSequence, bool activate)
        {
            //Find existing link to sequence
            var sequencePanel = fitSequencesPanel.Controls.Find($@"seq_{step.Id.GetName(source.Model, source.Options)}", true).SingleOrDefault();
            if (sequencePanel == null)
                return null;

            var sequence = (CompletedFitSequence) sequencePanel.Tag;

            if (addToSequence && !sequence.Steps.Contains(step.Step.Results, _comparer))
            {
                sequence.Steps.Add(step.Step.Results);
                sequence.Options = source.Options;
            }
            else if (sequence.Steps.Contains(step.Step.Results, _comparer))
            {
                sequence.Update(source.Options, step.Step.Results);

                sequencePanel.Tag = sequence;
            }

            // Tells the property panel that fit data changed.
            bindings.PropertyPanelBindings.NotifyPropertyChanged(nameof(bindings.PropertyPanelBindings.FitUpdated));

            return AddFitStepLink(sequencePanel, sequence, step.Step.Results, step.Step.Final, activate);
        }

        /// <summary>
        /// Returns the link for one step, creating it if the row has none of that name. Each new
        /// link is tagged with a copy of the sequence holding just this step, so clicking it
        /// reports that step alone; an existing link has its single step replaced, and the method
        /// throws if that step is not found.
        /// </summary>
        private Control AddFitStepLink(Control fitSequencePanel, CompletedFitSequence sequence, FitResults results, bool final, bool activate)
        {
            //Find existing link for this step
            if (fitSequencePanel.Controls[results.Name] is LinkLabel linkPanel)
            {
                if (linkPanel.Tag is CompletedFitSequence CompletedSeq)
                {
                    var index = CompletedSeq.Steps.FindIndex(s => s.Equals(results));

                    if (index >= 0) CompletedSeq.Steps[index] = results;
                    else throw new ArgumentOutOfRangeException("results", "Specified argument 'results' does not exist in any Step in the CompletedFitSequence.");

                    CompletedSeq.Options = sequence.Options;
                }
            }
            else
            {
                linkPanel = new LinkLabel
                {
                    Margin = new Padding(2)
                };

                var groupLabel = fitSequencePanel.Parent.Controls.OfType<Control>().FirstOrDefault(x => x.Name == "GroupLabel");
                if (groupLabel != null)
                {
                    groupLabel.ForeColor = SystemColors.ControlText;
                }

                linkPanel.Name = results.Name;
                // The link text comes from the parent form's lookup of the step name against the
                // model mapping.
                linkPanel.Text = parentForm.LookupInCompartment(results.Name, results.ModelMapping);

                // The step named exactly "Final" is shown in bold.
                var isFinalStep = results.Name.Equals("Final", StringComparison.InvariantCulture);
                linkPanel.Font = new Font(linkPanel.Font.FontFamily, 8.25f, isFinalStep ? FontStyle.Bold : FontStyle.Regular);
                var seqClone = new CompletedFitSequence(sequence.DisplayName, sequence.Model, sequence.DataIndex, sequence.InitialModelState, sequence.Options, sequence.RVersion, sequence.GeneratorCakeVersion);
                seqClone.Steps.Add(results);
                linkPanel.Tag = seqClone;
                linkPanel.Click += FitStepButton_Click;
                linkPanel.PreviewKeyDown += FitStepButton_PreviewKeyDown; //For enter and space
                linkPanel.KeyDown += FitStepButton_KeyDown; //For enter and space
                linkPanel.BackColor = SystemColors.Window;
                linkPanel.BorderStyle = BorderStyle.FixedSingle;
                // No Padding or TextAlign, and 8.25 rather than 8 points: Mono clips link text to an
                // area that it shifts by Padding and TextAlign a second time, and that at 8 points
                // is narrower than the text. Mono's preferred size leaves the border out.
                linkPanel.ClientSize = linkPanel.PreferredSize;

                fitSequencePanel.Controls.Add(linkPanel);
            }

            // Links for steps that have started but not completed arrive with activate false and
            // stay disabled.
            linkPanel.Enabled = activate;

            // Any EPA step in the sequence switches the row to the spreadsheet export instead of
            // the copy and warning buttons.
            var useEpaOptions = sequence.Steps.Any(x => x.IsEpaFit);
            //Add the final step
            if (final && sequence.Steps.Count > 1)
            {
                // Sequences with more than one step get one whole-sequence link, tagged with the
                // full sequence and created once per row; later calls only update its enabled
                // state.
                if (!(fitSequencePanel.Controls["WholeSequence"] is LinkLabel finalSequenceButton))
                {
                    finalSequenceButton = new LinkLabel
                    {
                        Name = "WholeSequence",
                        Left = linkPanel.Left + linkPanel.Width + 5,
                        Top = linkPanel.Top,
                        Text = WholeSequenceText,
                        Font = new Font(linkPanel.Font.FontFamily, linkPanel.Font.Size, FontStyle.Bold),
                        Tag = sequence,
                        Margin = new Padding(2)
                    };

                    finalSequenceButton.Click += FitStepButton_Click;
                    finalSequenceButton.PreviewKeyDown += FitStepButton_PreviewKeyDown; //For enter and space
                    finalSequenceButton.KeyDown += FitStepButton_KeyDown; //For enter and space

                    finalSequenceButton.Width = finalSequenceButton.PreferredWidth;
                    finalSequenceButton.Height = 30;

                    fitSequencePanel.Controls.Add(finalSequenceButton);
                }

                finalSequenceButton.Enabled = activate;
                if (useEpaOptions)
                {
                    // Created once per row and enabled together with the step link.
                    if (!(fitSequencePanel.Controls["NaftaButton"] is Button naftaSpreadsheetButton))
                    {
                        naftaSpreadsheetButton = new Button
                        {
                            Name = @"NaftaButton",
                            Left = finalSequenceButton.Left + finalSequenceButton.Width + 5,
                            Top = finalSequenceButton.Top,
                            Text = @"NAFTA Spreadsheet",
                            Tag = sequence,
                            Margin = new Padding(5),
                            // Mono measures a button's text for its preferred size only when the
                            // button sizes itself.
                            AutoSize = true
                        };
                        naftaSpreadsheetButton.Width = naftaSpreadsheetButton.PreferredSize.Width;
                        naftaSpreadsheetButton.Height = 24;
                        naftaSpreadsheetButton.Click += NaftaButton_Click;
                        fitSequencePanel.Controls.Add(naftaSpreadsheetButton);
                    }

                    naftaSpreadsheetButton.Enabled = activate;
                }
            }

            // Only a completed final step of a non-EPA sequence gets an action button: the warning
            // when some fraction group summed to 1, otherwise the copy button.
            if (final && activate && !useEpaOptions)
            {
                if (results.FormationFractionsOptimisedTo1WithSink.Any())
                    AddFormationFractionWarningButton(fitSequencePanel, sequence, results);
                else
                    AddCopyFittedValuesButton(fitSequencePanel, sequence, results);
            }

            return linkPanel;
        }

        /// <summary>
        /// Asks for the destination first, so cancelling skips generation. Generation and saving
        /// report their failures separately; the package is disposed whether saving succeeds or
        /// fails, and the saved file is started only after a successful save.
        /// </summary>
        private void NaftaButton_Click(object sender, EventArgs e)
        {
            if (saveNaftaSpreadsheetDialog.ShowDialog(this) != DialogResult.OK)
                return;

            // The sequence is carried on the clicked button's Tag, set when AddFitStepLink created
            // it.
            var sequence = (CompletedFitSequence) ((Control) sender).Tag;
            ExcelPackage naftaSpreadsheet = null;
            try
            {
                naftaSpreadsheet = _spreadsheetGenerator.GenerateNaftaSpreadsheet(sequence);
            }
            catch (Exception anyException)
            {
                try
                {
                    naftaSpreadsheet?.Dispose();
                }
                catch
                {
                    // swallow. 
                }
                MessageBox.Show(string.Format(CultureInfo.CurrentCulture, UIStrings.NaftaSpreadsheetGenerationError, anyException.Message),
                    @"CAKE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                naftaSpreadsheet.SaveAs(new FileInfo(saveNaftaSpreadsheetDialog.FileName));
            }
            catch (Exception anyException)
            {
                MessageBox.Show(@"The spreadsheet could not be saved: " + anyException.Message, @"CAKE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            { //ensure any disposable objects are disposed.
                // Runs even when the catch above returns, so the package is disposed on both
                // paths.
                naftaSpreadsheet.Dispose();
            }

            Process.Start(saveNaftaSpreadsheetDialog.FileName);
        }

        private void FitStepButton_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Marks Enter and Space as input keys so they reach KeyDown on the link instead of
            // being taken for dialog navigation.
            e.IsInputKey |= e.KeyCode == Keys.Return || e.KeyCode == Keys.Space;
        }

        private void FitStepButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space)
                ActivateReport((Control) sender);
        }

        private void FitStepButton_Click(object sender, EventArgs e)
        {
            ActivateReport((Control) sender);
        }

        /// <summary>
        /// Appends each sequence's RTF in order, then enables the extra-curve options when any step
        /// of any sequence has extra data results.
        /// </summary>
        private string ConcatenatedReportRtf(IList<CompletedFitSequence> fitSequences, Func<FitResults, bool> filter)
        {
            var result = new StringBuilder();
            foreach (var sequence in fitSequences)
            {
                result.Append(GetSequenceRtf(sequence, filter));
            }

            ExtraMetabolitesEnabled = fitSequences.Any(seq => seq.Steps.Any(s => s.ExtraDataResults.Any()));

            return result.ToString();
        }

        /// <summary>
        /// Highlights the link and replaces the report with the RTF for its Tag. The old link is
        /// restored before the new colour is saved, so reactivating the same link saves its
        /// original colour, not the highlight.
        /// </summary>
        private void ActivateReport(Control fitLink)
        {
            if (fitLink == null)
                return;

            parentForm.StatusBarText = @"Starting report ...";

            if (_selectedFitLink != null)
                _selectedFitLink.BackColor = _savedFitLinkColour;

            _selectedFitLink = fitLink;
            _savedFitLinkColour = fitLink.BackColor;

            fitLink.BackColor = Color.FromArgb(213, 218, 128);

            string rtf;
            CompletedFitSequence completedFitSequence = null;
            // A single sequence decides the extra-curve options itself and omits the data set
            // name; lists and filter tuples leave completedFitSequence null, so the wrapper
            // receives no sequence.
            switch (fitLink.Tag)
            {
                case CompletedFitSequence  completedFitSequenceObj:
                    completedFitSequence = completedFitSequenceObj;
                    ExtraMetabolitesEnabled = completedFitSequence.Steps.Any(s => s.ExtraDataResults.Any());
                    rtf = GetSequenceRtf(completedFitSequenceObj, null, false);
                    break;
                case IList<CompletedFitSequence> sequences:
                    rtf = ConcatenatedReportRtf(sequences, null);
                    break;
                case Tuple<Func<FitResults, bool>, List<CompletedFitSequence>> tuple:
                    var filter = tuple.Item1;
                    var seqList = tuple.Item2;
                    rtf = ConcatenatedReportRtf(seqList, filter);
                    break;
                default:
                    throw new ArgumentException("Not a valid fit result or list of results");
            }

            // Clears the old content through the selection before new RTF is set.
            reportText.SelectAll();
            reportText.SelectedRtf = string.Empty;
            // The study's classifier is used when set; otherwise the application configuration's.
            var securityClassifierToUse = model.StudyOptions.SecurityClassifier ?? CAKEConfigurationManager.ApplicationConfiguration.SecurityClassifier;
            // The wrapped RTF is kept in the Tag, which Copy and Save read instead of the
            // control's own Rtf.
            reportText.Tag = rtf = ReportGenerator.WrapReport(rtf, completedFitSequence, model, securityClassifierToUse, ReportLocale, new DateTimeProvider());
            UpdateReportRtf(rtf);
            // Puts the caret at the start so the report opens at its top.
            reportText.Select(0, 0);

            parentForm.StatusBarText = @"Report finished";
        }

        /// <summary>
        /// Builds the header, one section per step passing the filter (all steps when the filter is
        /// null), and the footer, using the current advanced-report, chart and extra-curve settings
        /// for every step.
        /// </summary>
        private string GetSequenceRtf(CompletedFitSequence seq, Func<FitResults, bool> filter = null, bool showDataSetName = true)
        {
            if (filter == null)
                filter = _ => true;

            var sequenceBuilder = new StringBuilder();
            sequenceBuilder.Append(ReportGenerator.GetSequenceHeader(seq, ReportLocale, showDataSetName));

            foreach (var fitResults in seq.Steps.Where(filter))
            {
                parentForm.StatusBarText = @"Report: " + seq.DisplayName + @", step " + fitResults.Name;
                // Lets the status bar repaint between steps; any other queued input is also
                // processed here, in the middle of building the report.
                Application.DoEvents();
                var builder = new ReportGenerator(model, seq.InitialModelState, fitResults, seq.Options, ReportLocale);
                sequenceBuilder.Append(builder.GenerateRtf(model.StudyOptions.AdvancedReports, true, model.StudyOptions.IndividualCharts, SelectedExtraMetaboliteCurves()));
            }

            sequenceBuilder.Append(ReportGenerator.GetSequenceFooter(seq));

            return sequenceBuilder.ToString();
        }

        /// <summary>
        /// Stops the runner, disables the button at once rather than waiting for Running to change,
        /// and restarts R through the parent form.
        /// </summary>
        private void FitStopFit_Click(object sender, EventArgs e)
        {
            bindings.FitRunnerBindings.Runner.Stop();
            fitStopFit.Enabled = false;
            parentForm.StopAndRestartR();
        }

        private void CopyRtf_Click(object sender, EventArgs e)
        {
            CopyAllRtf();
        }

        /// <summary>
        /// Puts both the wrapped RTF and the plain text on the clipboard, so pasting works in
        /// editors with or without RTF support.
        /// </summary>
        private void CopyAllRtf()
        {
            var data = new DataObject();
            data.SetData(DataFormats.Rtf, reportText.Tag as string);
            data.SetData(DataFormats.Text, reportText.Text);
            Clipboard.SetDataObject(data);
        }

        /// <summary>
        /// Writes the wrapped RTF from the Tag to the chosen file; any failure is reported in a
        /// message box and nothing else changes.
        /// </summary>
        private void SaveRtf_Click(object sender, EventArgs e)
        {
            if (saveReportDialog.ShowDialog(this) != DialogResult.OK) return;

            try
            {
                using (var writer = new StreamWriter(saveReportDialog.FileName))
                {
                    writer.Write(reportText.Tag as string);
                }
            }
            catch (Exception anyException)
            {
                MessageBox.Show(@"The document could not be saved: " + anyException.Message, @"CAKE", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void MenuCopyAll_Click(object sender, EventArgs e)
        {
            CopyAllRtf();
        }

        private void ReportRtfContextMenu_VisibleChanged(object sender, EventArgs e)
        {
            // Enabled only when some text is selected at the moment the menu is shown or hidden.
            mnuCopySelection.Enabled = reportText.SelectionLength > 0;
        }

        private void MenuCopySelection_Click(object sender, EventArgs e)
        {
            reportText.Copy();
        }

        /// <summary>
        /// A right-click with at most one character selected selects the character just before the
        /// click point, so Copy Selection has something to copy: a click at index 5 selects index 4
        /// with length 1.
        /// </summary>
        private void ReportText_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && !string.IsNullOrEmpty(reportText.Text) && reportText.SelectionLength < 2)
            {
                var position = reportText.GetCharIndexFromPosition(e.Location);

                if (position > 0) //On leftmost character, this allows copying of first character only. Otherwise nothing is highlighted
                {
                    reportText.SelectionStart = position - 1;
                    reportText.SelectionLength = 1;
                }
            }
        }

        /// <summary>
        /// Last chart option a report was rebuilt for; starting null, the first real change always
        /// rebuilds.
        /// </summary>
        private IndividualChartOptions? lastIndividualChartsOption = null;
        /// <summary>
        /// Rebuilds only when a link is selected, the value differs from the last one handled, and
        /// the event came from the control pushing a value to the data source.
        /// </summary>
        private void GraphsForEachCompartment_BindingChanges(object sender, BindingCompleteEventArgs e)
        {
            if (_selectedFitLink != null)
                if (bindings?.StudyOptionsBindings?.IndividualCharts != lastIndividualChartsOption && e != null && e.BindingCompleteContext == BindingCompleteContext.DataSourceUpdate)
                {
                    lastIndividualChartsOption = bindings?.StudyOptionsBindings?.IndividualCharts;
                    ActivateReport(_selectedFitLink);
                }
        }

        /// <summary>
        /// Last advanced-reports value a report was rebuilt for; null at first, so the first change
        /// rebuilds.
        /// </summary>
        private bool? lastAdvancedReportsOption = null;
        /// <summary>
        /// Same rule as the chart option handler: selected link, changed value, and a data-source
        /// update.
        /// </summary>
        private void AdvancedReports_BindingChanges(object sender, BindingCompleteEventArgs e)
        {
            if (_selectedFitLink != null)
                if (bindings?.StudyOptionsBindings?.AdvancedReports != lastAdvancedReportsOption && e != null && e.BindingCompleteContext == BindingCompleteContext.DataSourceUpdate)
                {
                    lastAdvancedReportsOption = bindings?.StudyOptionsBindings?.AdvancedReports;
                    ActivateReport(_selectedFitLink);
                }
        }

        #region FitRunnerBindings event handlers

        private readonly UnableToDetermineDataGroupForCopyingParametersForm _unableToDetermineDataGroupForCopyingParametersForm;
        private readonly TopologyChangeWillDeleteDataForm _topologyChangeWillDeleteDataForm;
        /// <summary>
        /// Adds the results to their sequence and enables the step's link; only the final step
        /// opens a report.
        /// </summary>
        private void FitRunnerBindings_FitStepComplete(FitRunner source, FitStepIdentifier step)
        {
            var link = FindFitLink(source, step, true, true);
            bindings.FileBindings.IsDirty = true;

            //Report generation can take a while and stealing focus in the middle of a fit is disruptive.
            if (step.Step.Final)
                ActivateReport(link);
        }
        #endregion //FitRunnerBindings event handlers

        private static void ComboBox_MouseWheel(object sender, MouseEventArgs e)
        {
            ((HandledMouseEventArgs) e).Handled = true; // this prevents the scroll event from being processed. Not sure why the view WANTED to capture these, but it's a bother.
        }

        /// <summary>
        /// Setting the current value does nothing. Disabling hides the group and unchecks all three
        /// boxes; each box that actually changes raises CheckedChanged, which rebuilds the report
        /// when a link is selected. Both directions recolour the button, turn off its hover and
        /// press highlight while disabled, remove it from tab order and swap the tooltip text;
        /// enabling does not reopen the group.
        /// </summary>
        private bool ExtraMetabolitesEnabled
        {
            get => _extraMetabolitesEnabled;
            set
            {
                if (_extraMetabolitesEnabled == value)
                    return;
                _extraMetabolitesEnabled = value;

                if (!value)
                {
                    SetExtraMetaboliteOptionsVisible(false);
                    Dt1000Ffm1CheckBox.Checked = false;
                    Dt1000FfmDataCheckBox.Checked = false;
                    DtDataFfm1CheckBox.Checked = false;
                    UpdateExtraMetabolitesButtonTitle();
                }

                ExtraMetaboliteCurvesBtn.ForeColor = value ? SystemColors.ControlText : SystemColors.ControlDark;
                ExtraMetaboliteCurvesBtn.FlatAppearance.MouseOverBackColor = value ? default(Color) : Color.Transparent;
                ExtraMetaboliteCurvesBtn.FlatAppearance.MouseDownBackColor = value ? default(Color) : Color.Transparent;
                ExtraMetaboliteCurvesBtn.TabStop = value;

                _extraMetaboliteCurvesTooltip.RemoveAll();
                _extraMetaboliteCurvesTooltip.SetToolTip(ExtraMetaboliteCurvesBtn, value ? UIStrings.ExtraMetaboliteCurvesToolTipBody : UIStrings.ExplainDisabledExtraMetaboliteCurves);
            }
        }

        /// <summary>
        /// Replaces the button image before disposing the old one, so the button never holds a
        /// disposed image.
        /// </summary>
        private void SetExtraMetaboliteOptionsVisible(bool visible)
        {
            ExtraMetaboliteCurvesGroup.Visible = visible;
            var oldImage = ExtraMetaboliteCurvesBtn.Image;
            ExtraMetaboliteCurvesBtn.Image = new Bitmap(visible ? DownArrowImageStream : UpArrowImageStream);
            oldImage?.Dispose();
        }

        /// <summary>
        /// Counts the checked boxes out of three: two checked gives "2/3" inside the title
        /// template.
        /// </summary>
        private void UpdateExtraMetabolitesButtonTitle()
        {
            var selectedMetabolitesCount = 0;
            selectedMetabolitesCount += Dt1000Ffm1CheckBox.Checked ? 1 : 0;
            selectedMetabolitesCount += Dt1000FfmDataCheckBox.Checked ? 1 : 0;
            selectedMetabolitesCount += DtDataFfm1CheckBox.Checked ? 1 : 0;

            var labelText = $"{selectedMetabolitesCount}/3";
            ExtraMetaboliteCurvesBtn.Text = string.Format(CultureInfo.CurrentCulture, UIStrings.ExtraMetaboliteCurvesButtonTitleTemplate, labelText);
        }

        private void ExtraMetaboliteCurvesBtn_Click(object sender, EventArgs e)
        {
            // The button stays clickable while disabled, so the click is ignored here.
            if (!ExtraMetabolitesEnabled)
                return;

            SetExtraMetaboliteOptionsVisible(!ExtraMetaboliteCurvesGroup.Visible);
        }

        /// <summary>
        /// Any toggle refreshes the count and rebuilds the selected report with the new curve set.
        /// </summary>
        private void ExtraMetabolites_CheckedChanged(object sender, EventArgs e)
        {
            UpdateExtraMetabolitesButtonTitle();
            if (_selectedFitLink != null)
                ActivateReport(_selectedFitLink);
        }

        /// <summary>
        /// Curves are listed in a fixed order, each once, whatever order the boxes were checked in.
        /// </summary>
        private ICollection<FitMetCurve> SelectedExtraMetaboliteCurves()
        {
            var curvesToGenerate = new List<FitMetCurve>();
            if (Dt1000Ffm1CheckBox.Checked)
                curvesToGenerate.Add(FitMetCurve.DT1000_FFM1);
            if (Dt1000FfmDataCheckBox.Checked)
                curvesToGenerate.Add(FitMetCurve.DT1000_FFM_DATA);
            if (DtDataFfm1CheckBox.Checked)
                curvesToGenerate.Add(FitMetCurve.DT_DATA_FFM1);
            return curvesToGenerate;
        }

        /// <summary>
        /// Searches the control tree depth-first and returns the last matching link, with a match
        /// in nested controls replacing an earlier one. Only links tagged with a single
        /// CompletedFitSequence can match, excluding whole-sequence links, and data set, NAFTA
        /// flag, model type, optimiser and the A1, B1 and C1 model types must all agree.
        /// </summary>
        private LinkLabel GetFitLinkForSelectedFit(UniqueFitIdentifier fitNameParsed, Control.ControlCollection controls)
        {
            LinkLabel linkLabelWithFitName = null;
            foreach (Control control in controls)
            {
                if (control is LinkLabel linkLabel)
                {
                    if (linkLabel.Tag is CompletedFitSequence seq)
                    {
                        var uniqueFitIdentifier = new UniqueFitIdentifier(seq.DisplayName);
                        // For NAFTA fits the model type is taken from the first step's root model
                        // type rather than from the parsed name.
                        var matchingModelType = uniqueFitIdentifier.IsNafta ? seq.Steps.First().RootModelType : uniqueFitIdentifier.ParentModelType;
                        if (uniqueFitIdentifier.DataSet == fitNameParsed.DataSet
                            && uniqueFitIdentifier.IsNafta == fitNameParsed.IsNafta
                            && matchingModelType == fitNameParsed.ParentModelType
                            && uniqueFitIdentifier.OptimiserType == fitNameParsed.OptimiserType
                            && linkLabel.Text != WholeSequenceText
                            && uniqueFitIdentifier.A1ModelType == fitNameParsed.A1ModelType
                            && uniqueFitIdentifier.B1ModelType == fitNameParsed.B1ModelType
                            && uniqueFitIdentifier.C1ModelType == fitNameParsed.C1ModelType)
                        {
                            linkLabelWithFitName = linkLabel;
                        }
                    }
                }
                if (control.Controls.Count > 0)
                {
                    var nestedLink = GetFitLinkForSelectedFit(fitNameParsed, control.Controls);
                    if (nestedLink != null)
                    {
                        linkLabelWithFitName = nestedLink;
                    }
                }
            }
            return linkLabelWithFitName;
        }

        /// <summary>
        /// Rebuilds the selected report, so a changed number format takes effect through
        /// ReportLocale.
        /// </summary>
        private void InvariantLocaleCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            ReactivateSelectedReport();
        }
    }
}
