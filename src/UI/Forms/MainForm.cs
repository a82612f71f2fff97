using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Com.Norritor.Cake.CakeApp.DataBinding;
using Com.Norritor.Cake.CakeApp.Execution;
using Com.Norritor.Cake.CakeApp.IO;
using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.Model.Reports;
using Com.Norritor.Cake.CakeApp.UI.Controls;
using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
    /// <summary>
    /// The main window. It keeps one DataModel and one UiBindings for its whole life, hosts the
    /// topology, parameters, data sheets, fit reports, fit summaries and the property panel over
    /// them, and owns the R process the fits run on.
    /// </summary>
    internal partial class MainForm : Form
    {
        /// <summary>
        /// The places of the topology drawing.
        /// </summary>
        private static readonly string[] CompartmentNames = { "Parent", "A1", "A2", "A3", "B1", "B2", "C1" };

        /// <summary>
        /// The open and save dialogs' filter: study files have the extension .cake.
        /// </summary>
        private const string StudyFileFilter = "Study files (*.cake)|*.cake|All files (*.*)|*.*";

        private readonly DataModel model;
        private readonly UiBindings bindings;
        private readonly PropertyPanelChart propertyPanelChart;
        private readonly FormSettings formSettings;
        private readonly MostRecentlyUsed mostRecentlyUsed;
        private RController rController;

        /// <summary>
        /// Per topology, the compartment last shown at each place of the drawing.
        /// </summary>
        private readonly Dictionary<Topology, Dictionary<string, Compartment>> unlinkedCompartments = new Dictionary<Topology, Dictionary<string, Compartment>>();
        private LogForm logForm;

        /// <summary>
        /// Set while the property panel's lists are refilled, so their check events do not write
        /// a half-built selection back.
        /// </summary>
        private bool refillingPropertyPanel;

        /// <summary>
        /// Builds the controls in the order their Initialise methods need, starts a new study and
        /// starts R.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            Icon = Program.Icon;

            model = new DataModel();
            bindings = new UiBindings(this, model, dataTabControl);

            // The parameter bindings read the topology as soon as the parameters control binds to
            // them, and the topology control asks this form for compartments while it initialises.
            bindings.ParameterPanelBindings.CurrentTopology = model.GetTopology(SelectedDataGroup);
            topologyControl.CompartmentPropertyChangeHandler = Compartment_PropertyChanged;
            topologyControl.Initialise(this, model, bindings, parametersControl);
            parametersControl.Initialise(this, model, bindings);
            // Initialise selects the first model type again, which raises no change, so the parent
            // grid is filled here.
            parametersControl.RefreshParentParameters();
            reportsControl.Initialise(this, model, bindings);

            propertyPanelChart = new PropertyPanelChart(bindings.PropertyPanelBindings, bindings.DataPanelBindings, propertyChart);
            InitialisePropertyPanel();
            InitialiseDataPanel();
            InitialiseStudyMenu();

            bindings.FitSummariesPanelBindings.PropertyChanged += FitSummariesPanelBindings_PropertyChanged;
            bindings.FitRunnerBindings.FitCompleted += FitRunnerBindings_FitCompleted;
            bindings.ParameterPanelBindings.CompartmentModelChanged += ParameterPanelBindings_CompartmentModelChanged;
            topologyControl.SwapCompartments += TopologyControl_SwapCompartments;

            bindings.DataPanelBindings.BecameDirty += Bindings_BecameDirty;
            bindings.StudyOptionsBindings.BecameDirty += Bindings_BecameDirty;
            ModelParamBinding.ParameterBecameDirty += Bindings_BecameDirty;
            FlowFractionBinding.ParameterBecameDirty += Bindings_BecameDirty;

            DataBindings.Add("Text", bindings.FileBindings, nameof(FileBindings.TitlebarText));
            foreach (var source in new BaseBindings[] { bindings.DataPanelBindings, bindings.ParameterPanelBindings, bindings.PropertyPanelBindings, bindings.FitRunnerBindings, bindings.FileBindings, bindings.StudyOptionsBindings, bindings.FitSummariesPanelBindings })
            {
                source.PropertyChanged += Bindings_PropertyChanged;
            }

            // The recent files go between Save As and the separator above Exit.
            mostRecentlyUsed = new MostRecentlyUsed(fileMenu, fileSeparator);
            mostRecentlyUsed.ItemSelected += MostRecentlyUsed_ItemSelected;

            NewStudy();

            formSettings = new FormSettings(this);
            if (formSettings.Load())
            {
                StartPosition = FormStartPosition.Manual;
                formSettings.ApplyTo(this);
            }

            StartR();
        }

        #region Members the controls and dialogs call

        /// <summary>
        /// The data group whose topology the window shows; null while the study has no groups,
        /// which stands for the default topology.
        /// </summary>
        public DataGroup SelectedDataGroup { get; set; }

        public TopologyControl TopologyControl => topologyControl;

        public string StatusBarText
        {
            get => statusLabel.Text;
            set => statusLabel.Text = value;
        }

        /// <summary>
        /// The compartment of that name in the shown topology, whether or not it is in use: one in
        /// the topology's tree, else the one kept for that place while it is unlinked, so the
        /// same object comes back until it is linked again.
        /// </summary>
        public Compartment FindCompartment(string name)
        {
            var topology = model.GetTopology(SelectedDataGroup);
            if (!unlinkedCompartments.TryGetValue(topology, out var compartments))
            {
                compartments = unlinkedCompartments[topology] = new Dictionary<string, Compartment>();
            }

            var compartment = topology.ParentCompartments[0].FlattenedTree.FirstOrDefault(x => x.Name == name);
            if (compartment == null && !compartments.TryGetValue(name, out compartment))
            {
                compartment = new Compartment(name, new CompModel(ModelType.SFO, false));
            }

            return compartments[name] = compartment;
        }

        public string LookupInCompartment(string raw, IDictionary<string, string> mapping)
        {
            return topologyControl.LookupInCompartment(raw, mapping);
        }

        /// <summary>
        /// Brings everything that shows the topology up to date after it changed: the drawing,
        /// the parameter grids, the data sheet columns and the property panel.
        /// </summary>
        public void RefreshAll()
        {
            topologyControl.UpdateTopology();
            topologyControl.UpdateCompartments();
            bindings.ParameterPanelBindings.CurrentTopology = model.GetTopology(SelectedDataGroup);
            bindings.ParameterPanelBindings.UpdateAll();
            parametersControl.RefreshParentParameters();
            parametersControl.RefreshMetaboliteModelSelections();
            RefreshDataSheets();
            bindings.PropertyPanelBindings.UpdateAll();
        }

        /// <summary>
        /// Points the window at SelectedDataGroup: new data sheets join it, and the topology and
        /// parameters shown are its own.
        /// </summary>
        public void RefreshAfterChangeDataGroup()
        {
            bindings.DataPanelBindings.SelectedDataGroup = SelectedDataGroup;
            bindings.ParameterPanelBindings.CurrentTopology = model.GetTopology(SelectedDataGroup);
            topologyControl.RefreshCompartmentDisplay(false);
            RefreshAll();
            topologyControl.SelectParentCompartmentDisplay();
            UpdateDataGroupUiControls();
        }

        public void SelectDataGroup(DataGroup dataGroup)
        {
            topologyControl.UpdateUIAfterGroupSelected(dataGroup);
        }

        public void SelectFitTab()
        {
            mainTabs.SelectedTab = fitsTab;
        }

        /// <summary>
        /// Refreshes what depends on the list of data groups: the group selector, the menu and the
        /// tab colours.
        /// </summary>
        public void UpdateDataGroupUiControls()
        {
            topologyControl.UpdateDataGroupSelector(bindings.DataPanelBindings.DataGroups, SelectedDataGroup);
            dataTabControl.Invalidate();
        }

        /// <summary>
        /// Creates a data group from the sheets the user picks, or with a new empty sheet. The
        /// first group takes every existing sheet, since the dialog needs each sheet's group.
        /// </summary>
        public void ActivateNewDataGroupDialog()
        {
            var dataPanelBindings = bindings.DataPanelBindings;
            var firstGroupAdded = !model.DataGroups.Any() && model.Data.Any();
            if (firstGroupAdded)
            {
                dataPanelBindings.AddDataGroup(model.Data.ToList());
            }

            using (var form = new NewDataGroupForm())
            {
                if (form.ShowDialog(this, model) != DialogResult.OK)
                {
                    if (firstGroupAdded)
                    {
                        dataPanelBindings.DeleteDataGroup(model.DataGroups.Single());
                    }

                    return;
                }

                var groupsBefore = dataPanelBindings.DataGroups.ToList();
                if (form.AddWithEmptyDataSet)
                {
                    dataPanelBindings.AddDataGroup();
                }
                else
                {
                    dataPanelBindings.AddDataGroup(form.CheckedDataSets.ToList());
                }

                bindings.FileBindings.IsDirty = true;
                SelectDataGroup(dataPanelBindings.DataGroups.Except(groupsBefore).Single());
            }
        }

        public void ShowFitOptionsDialog()
        {
            using (var form = new FitOptionsForm { Options = model.FitOptions })
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                form.SaveChanges(model);
            }

            // The automatic cells of the grids depend on the options.
            parametersControl.RefreshParentParameters();
            parametersControl.RefreshDataGrids();
            bindings.FileBindings.IsDirty = true;
        }

        public void StopAndRestartR()
        {
            rController?.StopAndRestart();
        }

        #endregion

        #region Start-up, new study and exit

        /// <summary>
        /// Empties the model in place, since every binding holds on to it, and shows one empty
        /// data sheet.
        /// </summary>
        private void NewStudy()
        {
            ShowStudy(null);
        }

        /// <summary>
        /// Empties the model in place and, given a study file, reads it into the model; then shows
        /// the study with its first data group, or one empty data sheet when it has none.
        /// </summary>
        private void ShowStudy(string path)
        {
            reportsControl.ClearFits();
            bindings.Clear();
            model.Clear();
            model.CompletedFits.Clear();
            // The panel's indices point into the sheets and fits just dropped.
            bindings.PropertyPanelBindings.SelectedDataSetIndices = new List<int>();
            bindings.PropertyPanelBindings.SelectedFitIndices = new List<int>();
            if (path != null)
            {
                StudyReader.ReadFile(path, model);
            }

            bindings.StudyOptionsBindings.Source = model.StudyOptions;
            bindings.DataPanelBindings.LoadDataGroups();
            SelectedDataGroup = model.DataGroups.FirstOrDefault();
            unlinkedCompartments.Clear();

            // The name grid checks new names against the map, which holds every compartment.
            foreach (var name in CompartmentNames.Where(x => !model.ComponentNameMap.ContainsKey(x)))
            {
                model.ComponentNameMap[name] = FindCompartment(name).ExportedName;
            }

            topologyControl.RefreshCompartmentDisplay(path == null);

            RefreshAfterChangeDataGroup();
            if (!model.Data.Any())
            {
                bindings.DataPanelBindings.AddDataSet();
            }

            bindings.UpdateAll();
            if (model.CompletedFits.Any())
            {
                reportsControl.RecreateFitSequencesPanel();
            }

            bindings.FitSummariesPanelBindings.UpdateFitSummariesTable();
            RefillPropertyPanelLists();

            bindings.FileBindings.Filename = path;
            bindings.FileBindings.IsDirty = false;
        }

        /// <summary>
        /// Starts R from the folder R.ini names, loading the program's R functions. When R cannot
        /// be started the window stays usable and says why.
        /// </summary>
        private void StartR()
        {
            var exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            try
            {
                var rPath = RController.FindR(new IniFile(Path.Combine(exeFolder, "R.ini")).IniReadValue("R", "Location"));
                var initCommands = string.Join("\n", Directory.GetFiles(Path.Combine(exeFolder, "R"), "*.R")
                    .OrderBy(x => x, StringComparer.Ordinal)
                    .Select(x => "source('" + x.Replace("\\", "/").Replace("'", "\\'") + "')"));
                var workingFolder = Path.Combine(Path.GetTempPath(), "Norritor", VersionInfo.AppName);
                Directory.CreateDirectory(workingFolder);

                rController = new RController(rPath, initCommands, workingFolder, null);
                rController.OutputParser = new RVersionParser(rController);
                rController.SendToR("cat(R.version.string, '\\n')");
            }
            catch (Exception ex)
            {
                Console.WriteLine("R could not be started: " + ex);
                MessageBox.Show("R could not be started, so no fit can be run: " + ex.Message, "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void NewStudyMenuItem_Click(object sender, EventArgs e)
        {
            if (ConfirmDiscardChanges())
            {
                NewStudy();
            }
        }

        private void ExitMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!ConfirmDiscardChanges())
            {
                e.Cancel = true;
                return;
            }

            // A minimised or maximised window would store bounds that are no use on the next start.
            if (WindowState == FormWindowState.Normal)
            {
                formSettings.CopyFrom(this);
                formSettings.Save();
            }
        }

        /// <summary>
        /// Runs when the window is disposed rather than on FormClosed: Mono's Application.Exit, which
        /// it also calls after an unhandled exception, closes and disposes the window without
        /// raising FormClosed, and a running R would keep the program alive.
        /// </summary>
        private void MainForm_Disposed(object sender, EventArgs e)
        {
            // Mono leaves an owned window open when its owner closes; an open log window would
            // block R's exit message, waiting for this window's ended message loop.
            logForm?.Close();
            bindings.FitRunnerBindings.Runner.Stop();
            if (rController != null)
            {
                rController.SuppressAutoRestart = true;
                rController.Stop();
                rController.Dispose();
            }

            ModelParamBinding.ParameterBecameDirty -= Bindings_BecameDirty;
            FlowFractionBinding.ParameterBecameDirty -= Bindings_BecameDirty;
        }

        /// <summary>
        /// Mono's bindings follow only "NameChanged" events, not INotifyPropertyChanged, so each
        /// change notice of the window's bindings is read into the controls bound to it here; a
        /// null or empty name stands for every property.
        /// </summary>
        private void Bindings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IEnumerable<Control> WithChildren(Control control) => new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(WithChildren));
            foreach (var binding in WithChildren(this).SelectMany(x => x.DataBindings.Cast<Binding>()).ToList())
            {
                if (binding.DataSource == sender && (string.IsNullOrEmpty(e.PropertyName) || binding.BindingMemberInfo.BindingField == e.PropertyName))
                {
                    binding.ReadValue();
                }
            }
        }

        private void Bindings_BecameDirty(object sender, EventArgs e)
        {
            bindings.FileBindings.IsDirty = true;
        }

        private void ParameterPanelBindings_CompartmentModelChanged(object sender, CompartmentModelChangedEventArgs e)
        {
            // The metabolite list is built from the models, which the switch replaced.
            bindings.ParameterPanelBindings.NotifyPropertyChanged(nameof(ParameterPanelBindings.MetaboliteParameters));
        }

        /// <summary>
        /// Keeps the study's name map in step with the names typed into the topology's name grid,
        /// and marks the study changed for any compartment change, sinks included.
        /// </summary>
        private void Compartment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is Compartment compartment && e.PropertyName == nameof(Compartment.ExportedName))
            {
                // Names belong to the study, so every group's compartment of that name takes it.
                model.ComponentNameMap[compartment.Name] = compartment.ExportedName;
                foreach (var other in model.DataGroupToTopologyDictionary.Values.Concat(new[] { model.DefaultTopology })
                             .SelectMany(x => x.ParentCompartments[0].FlattenedTree)
                             .Concat(unlinkedCompartments.Values.SelectMany(x => x.Values))
                             .Where(x => x.Name == compartment.Name))
                {
                    other.ExportedName = compartment.ExportedName;
                }

                RefreshDataSheets();
                bindings.ParameterPanelBindings.UpdateAll();
            }

            bindings.FileBindings.IsDirty = true;
        }

        #endregion

        #region Study files

        /// <summary>
        /// True when the study may be replaced: it has no unsaved changes, or the user saved them
        /// or chose to drop them.
        /// </summary>
        private bool ConfirmDiscardChanges()
        {
            if (!bindings.FileBindings.IsDirty)
            {
                return true;
            }

            var name = bindings.FileBindings.Filename == null ? "the new study" : Path.GetFileName(bindings.FileBindings.Filename);
            switch (MessageBox.Show(this, $"Save the changes to {name}?", "CAKE", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning))
            {
                case DialogResult.Yes:
                    return SaveStudy(false);
                case DialogResult.No:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Opens a study file. The file is read once into a spare model first, so a file that
        /// cannot be read leaves the open study as it was.
        /// </summary>
        private void OpenStudy(string path)
        {
            try
            {
                StudyReader.ReadFile(path, new DataModel());
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(this, $"{Path.GetFileName(path)} was saved by a newer version of the program and cannot be opened.\n\n{ex.Message}", "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(this, $"{Path.GetFileName(path)} cannot be opened.\n\n{ex.Message}", "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ShowStudy(path);
            mostRecentlyUsed.UsedFile(path);
        }

        /// <summary>
        /// Saves to the study's file, asking for one first with saveAs or when it has none yet.
        /// Returns whether the study was saved.
        /// </summary>
        private bool SaveStudy(bool saveAs)
        {
            var path = bindings.FileBindings.Filename;
            if (saveAs || path == null)
            {
                using (var dialog = new SaveFileDialog { Filter = StudyFileFilter, DefaultExt = "cake", FileName = Path.GetFileName(path) })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                    {
                        return false;
                    }

                    path = dialog.FileName;
                }
            }

            try
            {
                StudyWriter.WriteFile(path, model);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(this, $"The study cannot be saved to {path}.\n\n{ex.Message}", "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            bindings.FileBindings.Filename = path;
            bindings.FileBindings.IsDirty = false;
            mostRecentlyUsed.UsedFile(path);
            return true;
        }

        private void OpenMenuItem_Click(object sender, EventArgs e)
        {
            if (!ConfirmDiscardChanges())
            {
                return;
            }

            using (var dialog = new OpenFileDialog { Filter = StudyFileFilter })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    OpenStudy(dialog.FileName);
                }
            }
        }

        private void MostRecentlyUsed_ItemSelected(object sender, MruEventArgs e)
        {
            if (ConfirmDiscardChanges())
            {
                OpenStudy(e.Filename);
            }
        }

        private void SaveMenuItem_Click(object sender, EventArgs e)
        {
            SaveStudy(false);
        }

        private void SaveAsMenuItem_Click(object sender, EventArgs e)
        {
            SaveStudy(true);
        }

        #endregion

        #region Topology

        /// <summary>
        /// Swaps the places of two compartments in the drawing: links, sinks, the data in their
        /// columns and the names the user gave them all move with the substance.
        /// </summary>
        private void TopologyControl_SwapCompartments(object sender, SwapCompartmentsEventArgs e)
        {
            var first = e.Source.Name;
            var second = e.Destination.Name;
            string Swapped(string name) => name == first ? second : name == second ? first : name;

            var links = topologyControl.Links;
            // A reversed link has its Source and Destination swapped already.
            var oldFlows = links.Where(x => x.Active)
                .Select(x => (From: x.Source.Compartment.Name, To: x.Destination.Compartment.Name))
                .ToList();
            var newFlows = oldFlows.Select(x => (From: Swapped(x.From), To: Swapped(x.To))).ToList();
            Linkage LinkBetween(string one, string other) => links.SingleOrDefault(x =>
                (x.Source.Compartment.Name == one && x.Destination.Compartment.Name == other)
                || (x.Source.Compartment.Name == other && x.Destination.Compartment.Name == one));

            // Each flow of the swapped topology needs a link that can run that way.
            if (newFlows.Any(x => LinkBetween(x.From, x.To) is Linkage link
                                  && !link.IsBidirectional && link.Source.Compartment.Name != x.From
                                  || LinkBetween(x.From, x.To) == null))
            {
                MessageBox.Show(this, $"{e.Source.ExportedName} and {e.Destination.ExportedName} cannot be swapped: the topology would need a link that cannot be drawn.", "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var topology = model.GetTopology(SelectedDataGroup);
            var sinks = links.SelectMany(x => new[] { x.Source, x.Destination }).Distinct()
                .ToDictionary(x => x.Compartment.Name, x => x.Compartment.HasSink);
            var firstName = e.Source.ExportedName;
            var secondName = e.Destination.ExportedName;

            foreach (var page in dataTabControl.DataTabPages.OfType<DataTabPage>().Where(x => model.GetTopology(x.Bindings.Source) == topology))
            {
                page.Bindings.Data.SwapColumns(first, second);
            }

            // New links are formed before old ones are broken, so no compartment is left without
            // a link on the way and no data is dropped.
            foreach (var flow in newFlows.Except(oldFlows))
            {
                topologyControl.FormLinkBetweenCompartments(FindCompartment(flow.From), FindCompartment(flow.To));
            }

            foreach (var flow in oldFlows.Except(newFlows).Where(x => !newFlows.Contains((x.To, x.From))))
            {
                var link = LinkBetween(flow.From, flow.To);
                topologyControl.BreakLinkBetweenCompartments(link.Source, link.Destination);
            }

            foreach (var sink in sinks)
            {
                topologyControl.SetSinkForCompartmentEnabled(FindCompartment(sink.Key), sinks[Swapped(sink.Key)]);
            }

            // A default name is the compartment's key, which stays with its place.
            e.Source.ExportedName = secondName == second ? first : secondName;
            e.Destination.ExportedName = firstName == first ? second : firstName;

            RefreshAll();
            bindings.FileBindings.IsDirty = true;
        }

        #endregion

        #region Data sheets and data groups

        private void InitialiseDataPanel()
        {
            var dataPanelBindings = bindings.DataPanelBindings;
            addDataSheetButton.DataBindings.Add("Enabled", dataPanelBindings, nameof(DataPanelBindings.Editable));
            duplicateDataSheetButton.DataBindings.Add("Enabled", dataPanelBindings, nameof(DataPanelBindings.Editable));
            deleteDataSheetButton.DataBindings.Add("Enabled", dataPanelBindings, nameof(DataPanelBindings.MultiDataSetButtonsEnabled));

            // A renamed tab renames its data set, which marks the study changed.
            dataTabControl.SetUpdateDataSetBinding((name, index) =>
            {
                ((DataTabPage)dataTabControl.TabPages[index]).Bindings.Name = name;
                RefillPropertyPanelLists();
            });
            dataPanelBindings.PropertyChanged += DataPanelBindings_PropertyChanged;
            dataMenu.DropDownOpening += DataMenu_DropDownOpening;
        }

        /// <summary>
        /// Each sheet's columns follow the topology of its own data group.
        /// </summary>
        private void RefreshDataSheets()
        {
            foreach (var page in dataTabControl.DataTabPages.OfType<DataTabPage>())
            {
                page.Bindings.Data.CurrentTopology = model.GetTopology(page.Bindings.Source);
                page.UpdateData();
            }
        }

        private void DataPanelBindings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DataPanelBindings.SelectedIndex)
                && bindings.DataPanelBindings.SelectedIndex < dataTabControl.TabCount
                && dataTabControl.SelectedIndex != bindings.DataPanelBindings.SelectedIndex)
            {
                dataTabControl.SelectedIndex = bindings.DataPanelBindings.SelectedIndex;
            }
            else if (e.PropertyName == nameof(DataPanelBindings.DataSetCount))
            {
                RefillPropertyPanelLists();
            }
        }

        private void DataTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            bindings.DataPanelBindings.SelectedIndex = dataTabControl.SelectedIndex;
        }

        private void DataMenu_DropDownOpening(object sender, EventArgs e)
        {
            var editable = bindings.DataPanelBindings.Editable;
            addDataSheetMenuItem.Enabled = importDataSheetMenuItem.Enabled = duplicateDataSheetMenuItem.Enabled = renameDataSheetMenuItem.Enabled = editable;
            deleteDataSheetMenuItem.Enabled = bindings.DataPanelBindings.MultiDataSetButtonsEnabled;
            newDataGroupMenuItem.Enabled = editable && model.DataGroups.Count < 5;
            manageDataGroupsMenuItem.Enabled = editable && model.DataGroups.Any();
        }

        private void AddDataSheet_Click(object sender, EventArgs e)
        {
            bindings.DataPanelBindings.AddDataSet();
        }

        /// <summary>
        /// Reads a delimited data file into a new data sheet named after the file, in the
        /// selected data group; a file that fails a check is not imported and the check's
        /// description is shown.
        /// </summary>
        private void ImportDataSheetMenuItem_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "Data files (*.csv;*.txt)|*.csv;*.txt|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                DataSet dataSet;
                try
                {
                    dataSet = DataSetCsvIo.Read(model, model.GetTopology(SelectedDataGroup), dialog.FileName);
                }
                catch (DatasetValidationException ex)
                {
                    MessageBox.Show(this, ex.Message, "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                model.Data.Add(dataSet);
                bindings.DataPanelBindings.AddDataSet(dataSet);
            }
        }

        private void DuplicateDataSheet_Click(object sender, EventArgs e)
        {
            var page = bindings.DataPanelBindings.SelectedPage;
            if (page != null)
            {
                bindings.DataPanelBindings.DuplicateDataSet(page.Bindings.Source);
            }
        }

        private void DeleteDataSheet_Click(object sender, EventArgs e)
        {
            bindings.DataPanelBindings.RemoveCurrentDataSet();
            SelectRemainingDataGroup();
        }

        /// <summary>
        /// The same as a double click on the sheet's tab, asked in a dialog.
        /// </summary>
        private void RenameDataSheetMenuItem_Click(object sender, EventArgs e)
        {
            var page = bindings.DataPanelBindings.SelectedPage;
            var answer = page == null ? null : AskForText("Rename Data Sheet", "Name of the data sheet:", page.Bindings.Name);
            if (!string.IsNullOrWhiteSpace(answer))
            {
                page.Bindings.Name = page.Text = answer;
                RefillPropertyPanelLists();
            }
        }

        private void NewDataGroupMenuItem_Click(object sender, EventArgs e)
        {
            ActivateNewDataGroupDialog();
        }

        private void ManageDataGroupsMenuItem_Click(object sender, EventArgs e)
        {
            using (var form = new ManageDataGroupsForm())
            {
                form.ShowDialog(this, bindings.DataPanelBindings);
            }

            // The dialog only warns about groups its changes left empty; they go here.
            bindings.DataPanelBindings.DeleteEmptyDataGroups();
            SelectRemainingDataGroup();
            RefreshDataSheets();
            bindings.FileBindings.IsDirty = true;
        }

        /// <summary>
        /// After groups were deleted, shows the first group left, or the default topology when
        /// none is.
        /// </summary>
        private void SelectRemainingDataGroup()
        {
            if (SelectedDataGroup != null && !model.DataGroups.Contains(SelectedDataGroup))
            {
                if (model.DataGroups.Any())
                {
                    SelectDataGroup(model.DataGroups.First());
                }
                else
                {
                    SelectedDataGroup = null;
                    bindings.ParameterPanelBindings.DataGroupColorScheme = null;
                    RefreshAfterChangeDataGroup();
                }
            }

            UpdateDataGroupUiControls();
        }

        #endregion

        #region Study details and settings

        private void InitialiseStudyMenu()
        {
            foreach (var unit in StudyOptions.DefinedTimeUnits)
            {
                timeUnitsMenuItem.DropDownItems.Add(unit, null, (s, e) => SetUnits(() => model.StudyOptions.TimeUnits = unit));
            }

            foreach (var unit in StudyOptions.DefinedMeasurementUnits)
            {
                measurementUnitsMenuItem.DropDownItems.Add(unit, null, (s, e) => SetUnits(() => model.StudyOptions.MeasurementUnits = unit));
            }

            studyMenu.DropDownOpening += (s, e) =>
            {
                foreach (ToolStripMenuItem item in timeUnitsMenuItem.DropDownItems)
                {
                    item.Checked = item.Text == model.StudyOptions.TimeUnits;
                }

                foreach (ToolStripMenuItem item in measurementUnitsMenuItem.DropDownItems)
                {
                    item.Checked = item.Text == model.StudyOptions.MeasurementUnits;
                }
            };
        }

        /// <summary>
        /// Units appear in the data sheet columns, the fit summary headers and the property panel's
        /// chart axes.
        /// </summary>
        private void SetUnits(Action setUnits)
        {
            setUnits();
            RefreshDataSheets();
            RefillPropertyPanelLists();
            bindings.FitSummariesPanelBindings.UpdateAll();
            bindings.FitSummariesPanelBindings.UpdateFitSummariesTable();
            bindings.FileBindings.IsDirty = true;
        }

        /// <summary>
        /// Asks for one line of text; null when the user cancels.
        /// </summary>
        private string AskForText(string caption, string question, string defaultAnswer)
        {
            using (var form = new StringInputForm())
            {
                return form.ShowPrompt(this, caption, question, defaultAnswer, 0) == DialogResult.OK ? form.Answer : null;
            }
        }

        private void StudyNameMenuItem_Click(object sender, EventArgs e)
        {
            var answer = AskForText("Study Name", "Name of the study:", model.StudyOptions.Name);
            if (answer != null)
            {
                model.StudyOptions.Name = answer;
                bindings.PropertyPanelBindings.NotifyPropertyChanged(nameof(PropertyPanelBindings.Title));
                bindings.FileBindings.IsDirty = true;
            }
        }

        private void StudyDescriptionMenuItem_Click(object sender, EventArgs e)
        {
            var answer = AskForText("Study Description", "Description of the study:", model.StudyOptions.Description);
            if (answer != null)
            {
                model.StudyOptions.Description = answer;
                bindings.FileBindings.IsDirty = true;
            }
        }

        private void StudyDateMenuItem_Click(object sender, EventArgs e)
        {
            var answer = AskForText("Study Date", "Date of the study:", model.StudyOptions.Date.ToString("d", CultureInfo.CurrentCulture));
            if (answer == null)
            {
                return;
            }

            if (DateTime.TryParse(answer, CultureInfo.CurrentCulture, DateTimeStyles.None, out var date))
            {
                model.StudyOptions.Date = date;
                bindings.FileBindings.IsDirty = true;
            }
            else
            {
                MessageBox.Show(this, $"\"{answer}\" is not a date.", "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void StudyCommentsMenuItem_Click(object sender, EventArgs e)
        {
            var answer = AskForText("Study Comments", "Comments on the study:", model.StudyOptions.Comments);
            if (answer != null)
            {
                model.StudyOptions.Comments = answer;
                bindings.FileBindings.IsDirty = true;
            }
        }

        /// <summary>
        /// A blank classifier leaves the study to the default one of the settings.
        /// </summary>
        private void StudySecurityClassifierMenuItem_Click(object sender, EventArgs e)
        {
            var answer = AskForText("Security Classifier", "Security classifier printed on this study's reports (blank for the default):", model.StudyOptions.SecurityClassifier ?? string.Empty);
            if (answer != null)
            {
                bindings.StudyOptionsBindings.SecurityClassifier = string.IsNullOrWhiteSpace(answer) ? null : answer;
            }
        }

        private void SettingsMenu_DropDownOpening(object sender, EventArgs e)
        {
            var config = CAKEConfigurationManager.ApplicationConfiguration;
            focusMenuItem.Checked = config.ApplicationMode == KineticsGuidelines.Focus;
            epaMenuItem.Checked = config.ApplicationMode == KineticsGuidelines.Epa;
            focusEpaMenuItem.Checked = config.ApplicationMode == KineticsGuidelines.FocusEpa;
            icamaMenuItem.Checked = config.ApplicationMode == KineticsGuidelines.Icama;
            a4MenuItem.Checked = config.PreferredPaperSize == PreferredPaperSize.A4;
            usLetterMenuItem.Checked = config.PreferredPaperSize == PreferredPaperSize.USLetter;
            internationalFormatMenuItem.Checked = config.UseInternationalFormat;
        }

        /// <summary>
        /// The guidelines decide which parent models are offered.
        /// </summary>
        private void GuidelinesMenuItem_Click(object sender, EventArgs e)
        {
            CAKEConfigurationManager.ApplicationConfiguration.ApplicationMode =
                sender == epaMenuItem ? KineticsGuidelines.Epa
                : sender == focusEpaMenuItem ? KineticsGuidelines.FocusEpa
                : sender == icamaMenuItem ? KineticsGuidelines.Icama
                : KineticsGuidelines.Focus;
            CAKEConfigurationManager.SaveChanges();
            parametersControl.RefreshAvailableModelTypes();
            parametersControl.RefreshParentParameters();
        }

        private void PaperSizeMenuItem_Click(object sender, EventArgs e)
        {
            CAKEConfigurationManager.ApplicationConfiguration.PreferredPaperSize = sender == usLetterMenuItem ? PreferredPaperSize.USLetter : PreferredPaperSize.A4;
            CAKEConfigurationManager.SaveChanges();
        }

        /// <summary>
        /// The open report is written again in the chosen number format.
        /// </summary>
        private void InternationalFormatMenuItem_Click(object sender, EventArgs e)
        {
            var config = CAKEConfigurationManager.ApplicationConfiguration;
            config.UseInternationalFormat = !config.UseInternationalFormat;
            CAKEConfigurationManager.SaveChanges();
            reportsControl.ReactivateSelectedReport();
        }

        private void DefaultSecurityClassifierMenuItem_Click(object sender, EventArgs e)
        {
            var config = CAKEConfigurationManager.ApplicationConfiguration;
            var answer = AskForText("Default Security Classifier", "Security classifier printed on reports of studies that set none:", config.SecurityClassifier);
            if (answer != null)
            {
                config.SecurityClassifier = answer;
                CAKEConfigurationManager.SaveChanges();
            }
        }

        #endregion

        #region Fits

        /// <summary>
        /// Queues the fits chosen in the fit dialog and starts the first on R; earlier fits are
        /// dropped unless the user keeps them.
        /// </summary>
        private void RunFitsMenuItem_Click(object sender, EventArgs e)
        {
            if (bindings.FitRunnerBindings.Running)
            {
                return;
            }

            using (var form = new FitControlForm())
            {
                if (form.ShowDialog(this, bindings.DataPanelBindings) != DialogResult.OK)
                {
                    return;
                }

                if (!form.KeepExisting)
                {
                    // ClearFits clears the runner too, so it has to come before the new queue.
                    reportsControl.ClearFits();
                    model.CompletedFits.Clear();
                    bindings.FitSummariesPanelBindings.UpdateFitSummariesTable();
                }

                var runner = bindings.FitRunnerBindings.Runner;
                runner.Initialise(form.GetModelTypes(), form.GetDataSets(), form.ExtraSolverOption, form.NaftaProcessIsSelectedToRun);
                if (form.KeepExisting && !form.RerunDuplicates)
                {
                    runner.Exclude(model.CompletedFits);
                }
            }

            if (rController == null)
            {
                MessageBox.Show(this, "R is not running, so the fits cannot be run.", "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            bindings.FitRunnerBindings.Runner.StartNewFit(rController);
        }

        private void FitRunnerBindings_FitCompleted(object sender, EventArgs e)
        {
            bindings.FitSummariesPanelBindings.UpdateFitSummariesTable();
            RefillPropertyFits();
        }

        private void FitOptionsMenuItem_Click(object sender, EventArgs e)
        {
            if (!bindings.FitRunnerBindings.Running)
            {
                ShowFitOptionsDialog();
            }
        }

        private void AdvancedNaftaMenuItem_Click(object sender, EventArgs e)
        {
            using (var form = new AdvancedNaftaSpreadsheetForm(model, new NaftaSpreadsheetGenerator(new FileInfo(Program.NaftaTemplateFileLocation))))
            {
                form.Left = Left + 50;
                form.Top = Top + 50;
                form.ShowDialog(this);
            }
        }

        private void FitSummariesPanelBindings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FitSummariesPanelBindings.FitSummariesDataTable))
            {
                fitSummariesGrid.DataSource = bindings.FitSummariesPanelBindings.FitSummariesDataTable;
            }

            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(FitSummariesPanelBindings.Exportable))
            {
                exportSimpleSummaryMenuItem.Enabled = exportDetailedSummaryMenuItem.Enabled = exportSummaryWithGraphsMenuItem.Enabled =
                    bindings.FitSummariesPanelBindings.Exportable;
            }
        }

        private void ExportSimpleSummaryMenuItem_Click(object sender, EventArgs e)
        {
            ExportFitSummaries(bindings.FitSummariesPanelBindings.GetSimpleStatisticalSummaryInfo, SimpleStatisticalSummaryGenerator.GenerateSimpleStatisticalSummaryDocument);
        }

        private void ExportDetailedSummaryMenuItem_Click(object sender, EventArgs e)
        {
            ExportFitSummaries(bindings.FitSummariesPanelBindings.GetDetailedStatisticalSummaryInfo, DetailedStatisticalSummaryGenerator.GenerateDetailedStatisticalSummaryDocument);
        }

        private void ExportSummaryWithGraphsMenuItem_Click(object sender, EventArgs e)
        {
            ExportFitSummaries(bindings.FitSummariesPanelBindings.GetSummaryWithGraphsInfo, SummaryWithGraphsGenerator.GenerateSummaryWithGraphsDocument);
        }

        /// <summary>
        /// Exports the fits ticked in the fit summaries, or all of them when none is ticked, to a
        /// Word document the user names; the generator opens it once saved, and a failure of
        /// either is shown.
        /// </summary>
        private void ExportFitSummaries<T>(Func<string, T> summaryOfFit, Action<IEnumerable<T>, string, string> generate)
        {
            // A tick still being edited counts too.
            fitSummariesGrid.EndEdit();
            var rows = fitSummariesGrid.Rows.Cast<DataGridViewRow>().ToList();
            var ticked = rows.Where(x => Equals(x.Cells[selectFitColumn.Index].Value, true)).ToList();
            var fitNames = (ticked.Any() ? ticked : rows).Select(x => (string)x.Cells[FitSummariesPanelBindings.FitSequenceColHeader].Value).ToList();
            using (var dialog = new SaveFileDialog { Filter = @"Word Document|*.docx", DefaultExt = "docx" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                try
                {
                    generate(fitNames.Select(summaryOfFit).ToList(), dialog.FileName, bindings.FitSummariesPanelBindings.TimeUnits);
                }
                catch (Exception anyException)
                {
                    MessageBox.Show(this, @"The summary could not be exported or opened: " + anyException.Message, @"CAKE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Only the selection column can be edited.
        /// </summary>
        private void FitSummariesGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            foreach (DataGridViewColumn column in fitSummariesGrid.Columns)
            {
                column.ReadOnly = column != selectFitColumn;
            }
        }

        /// <summary>
        /// A click on a compartment's band, the top half of the header, shows or hides its
        /// columns.
        /// </summary>
        private void FitSummariesGrid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            var header = fitSummariesGrid.Columns[e.ColumnIndex].HeaderText;
            if (!header.Contains(":") || e.Y >= fitSummariesGrid.ColumnHeadersHeight / 2)
            {
                return;
            }

            var compartment = header.Split(':').First();
            var collapsed = bindings.FitSummariesPanelBindings.CollapsedCompartments;
            if (!collapsed.Remove(compartment))
            {
                collapsed.Add(compartment);
            }

            bindings.FitSummariesPanelBindings.UpdateFitSummariesTable();
        }

        #endregion

        #region Property panel

        private void InitialisePropertyPanel()
        {
            var propertyPanelBindings = bindings.PropertyPanelBindings;
            propertyTitleLabel.DataBindings.Add("Text", propertyPanelBindings, nameof(PropertyPanelBindings.Title));
            propertyTypeLabel.DataBindings.Add("Text", propertyPanelBindings, nameof(PropertyPanelBindings.TypeText));
            viewingDataSheetsLabel.DataBindings.Add("Text", propertyPanelBindings, nameof(PropertyPanelBindings.ViewingDataSheetText));

            ParametersControl.SetParameterGridProperties(propertyParameters);
            propertyParameters.CurrentCellDirtyStateChanged += parametersControl.ParameterGrid_CurrentCellDirtyStateChanged;
            propertyParameters.DataError += (s, e) => { };
            // Both grids edit the same parameters.
            propertyParameters.CellEndEdit += (s, e) => parametersControl.RefreshDataGrids();
            propertyParameters.DataBindings.Add("Visible", propertyPanelBindings, nameof(PropertyPanelBindings.ParametersVisible));
            propertyParameters.DataBindings.Add("ReadOnly", bindings.FitRunnerBindings, nameof(FitRunnerBindings.Running));
            propertyChart.DataBindings.Add("Visible", propertyPanelBindings, nameof(PropertyPanelBindings.GraphVisible));

            propertyPanelBindings.PropertyChanged += PropertyPanelBindings_PropertyChanged;
        }

        private void PropertyPanelBindings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Set here rather than bound, since a null list cannot be bound; an array, since
            // Mono's grid takes a list's columns from its first item, not from its item type.
            if (e.PropertyName == null || e.PropertyName == nameof(PropertyPanelBindings.ParameterBindings))
            {
                propertyParameters.DataSource = bindings.PropertyPanelBindings.ParameterBindings?.ToArray();
            }

            if (e.PropertyName == nameof(PropertyPanelChart.IsBlankChart))
            {
                exportChartButton.Enabled = !propertyPanelChart.IsBlankChart;
            }
            else if (e.PropertyName == nameof(PropertyPanelBindings.FitUpdated) && !refillingPropertyPanel)
            {
                RefillPropertyFits();
            }
        }

        /// <summary>
        /// Lists the data sheets, keeping those that were checked, or the sheet in view when none
        /// was; then lists their fits.
        /// </summary>
        private void RefillPropertyPanelLists()
        {
            var checkedNames = propertyDataSets.CheckedItems.Cast<string>().ToList();
            refillingPropertyPanel = true;
            propertyDataSets.Items.Clear();
            propertyDataSets.DisabledIndices.Clear();
            foreach (var name in bindings.PropertyPanelBindings.AvailableDataSets)
            {
                propertyDataSets.Items.Add(name, checkedNames.Contains(name));
            }

            if (propertyDataSets.CheckedIndices.Count == 0 && bindings.DataPanelBindings.SelectedIndex >= 0
                && bindings.DataPanelBindings.SelectedIndex < propertyDataSets.Items.Count)
            {
                propertyDataSets.SetItemChecked(bindings.DataPanelBindings.SelectedIndex, true);
            }

            propertyDataSets.DisableIfTooManyChecked();
            propertyDataSets.SetHorizontalScrollbarVisibility();
            refillingPropertyPanel = false;
            bindings.PropertyPanelBindings.SelectedDataSetIndices = propertyDataSets.CheckedIndices.Cast<int>().ToList();
            RefillPropertyFits();
        }

        /// <summary>
        /// Lists the fits of the checked data sheets, greying those without results for the
        /// selected compartment, and keeps the checked ones.
        /// </summary>
        private void RefillPropertyFits()
        {
            var checkedNames = propertyFits.CheckedItems.Cast<string>().ToList();
            refillingPropertyPanel = true;
            propertyFits.Items.Clear();
            foreach (var name in bindings.PropertyPanelBindings.AvailableFits)
            {
                propertyFits.Items.Add(name, checkedNames.Contains(name));
            }

            propertyFits.DataMissingIndices = bindings.PropertyPanelBindings.AvailableFitSequencesWithNoValidFit.ToList();
            refillingPropertyPanel = false;
            bindings.PropertyPanelBindings.SelectedFitIndices = propertyFits.CheckedIndices.Cast<int>().ToList();
        }

        private void PropertyDataSets_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (refillingPropertyPanel || propertyDataSets.DisabledIndices.Contains(e.Index))
            {
                return;
            }

            // ItemCheck comes before the change, so the new state is applied here first.
            propertyDataSets.ItemCheck -= PropertyDataSets_ItemCheck;
            propertyDataSets.SetItemCheckState(e.Index, e.NewValue);
            propertyDataSets.ItemCheck += PropertyDataSets_ItemCheck;
            propertyDataSets.DisableIfTooManyChecked();
            bindings.PropertyPanelBindings.SelectedDataSetIndices = propertyDataSets.CheckedIndices.Cast<int>().ToList();
            RefillPropertyFits();
        }

        private void PropertyFits_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (refillingPropertyPanel)
            {
                return;
            }

            propertyFits.ItemCheck -= PropertyFits_ItemCheck;
            propertyFits.SetItemCheckState(e.Index, e.NewValue);
            propertyFits.ItemCheck += PropertyFits_ItemCheck;
            bindings.PropertyPanelBindings.SelectedFitIndices = propertyFits.CheckedIndices.Cast<int>().ToList();
        }

        private void ExportChartButton_Click(object sender, EventArgs e)
        {
            using (var form = new PropertiesChartExportForm(propertyChart))
            {
                form.ShowDialog(this);
            }
        }

        #endregion

        #region Help

        private void LogMenuItem_Click(object sender, EventArgs e)
        {
            if (logForm == null || logForm.IsDisposed)
            {
                logForm = new LogForm();
                logForm.Show(this);
            }
            else
            {
                logForm.Activate();
            }
        }

        private void AboutMenuItem_Click(object sender, EventArgs e)
        {
            SplashScreen.ShowAbout(this);
        }

        #endregion

        /// <summary>
        /// Takes the version line R prints when asked at start-up, then stops listening.
        /// </summary>
        private sealed class RVersionParser : IROutputParser
        {
            private readonly IRController controller;

            public RVersionParser(IRController controller)
            {
                this.controller = controller;
            }

            public void ParseText(string text)
            {
                if (text.StartsWith("R version", StringComparison.Ordinal))
                {
                    VersionInfo.RVersion = text.Trim();
                    if (controller.OutputParser == this)
                    {
                        controller.OutputParser = null;
                    }
                }
            }

            public void ProcessClosed()
            {
            }
        }
    }
}
