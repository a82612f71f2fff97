/*
 * UI tests that open MainForm as the program does, reach its private model and bindings by
 * reflection, and drive it through menu items, grids, topology links and modal dialogs. Each modal
 * dialog is answered by a Dialogs timer registered before the click that opens it. Every test gets
 * a fresh form from the constructor, and Dispose clears the unsaved flag before closing so no save
 * prompt blocks the run. Helpers paste into sheets, raise compartment swaps, link compartments,
 * create data groups and run fits on R by pumping the message loop. The assertions then check the
 * model, the bindings, the grid columns and the window title.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.UI.Forms
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Com.Norritor.Cake.CakeApp.DataBinding;
    using Com.Norritor.Cake.CakeApp.Model;
    using Com.Norritor.Cake.CakeApp.UI;
    using Com.Norritor.Cake.CakeApp.UI.Controls;
    using Com.Norritor.Cake.CakeApp.UI.Forms;
    using Com.Norritor.Cake.CakeApp.Utilities;
    using Xunit;
    using static Com.Norritor.Cake.CakeApp.Tests.UI.Dialogs;

    /// <summary>
    /// Each test opens the main window as the program does and works it through its menus,
    /// controls and dialogs.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts with its own new MainForm.
        /// </summary>
        private readonly MainForm form = new MainForm();
        private readonly DataModel model;
        private readonly UiBindings bindings;

        public MainFormTests()
        {
            // Showing the form and pumping messages once lets it finish loading before its private
            // fields are read.
            form.Show();
            Application.DoEvents();
            // model and bindings are private fields of MainForm, read by reflection through Field.
            model = Field<DataModel>(form, "model");
            bindings = Field<UiBindings>(form, "bindings");
        }

        public void Dispose()
        {
            // Closing asks to save unsaved changes; the tests leave them unsaved.
            bindings.FileBindings.IsDirty = false;
            form.Close();
            form.Dispose();
        }

        /// <summary>
        /// The first parent of the default topology; tests check its Metabolites and Names after
        /// links change.
        /// </summary>
        private Compartment Parent => model.DefaultTopology.ParentCompartments[0];

        private CustomTabControl Sheets => Find<CustomTabControl>(form, "dataTabControl");

        private DataTabPage Sheet(int index) => (DataTabPage)Sheets.TabPages[index];

        /// <summary>
        /// Header texts of the sheet's only grid, such as "Time (days)" and "Parent (%)".
        /// </summary>
        private string[] Columns(int sheet) => Sheet(sheet).Controls.OfType<DataGridView>().Single().Columns.Cast<DataGridViewColumn>().Select(x => x.HeaderText).ToArray();

        /// <summary>
        /// Pastes into the sheet from its first cell, as Ctrl+V does with tab-separated text.
        /// </summary>
        private void Paste(int sheet, string text)
        {
            // Main tab 1 is selected before a sheet's grid is used, as the other sheet tests also
            // do. The grid's first cell is made current so that the paste starts there.
            Find<TabControl>(form, "mainTabs").SelectedIndex = 1;
            var grid = Sheet(sheet).Controls.OfType<DataGridView>().Single();
            grid.CurrentCell = grid[0, 0];
            // PasteText is private on DataTabPage; tab and newline are passed as the column and
            // row separators.
            Call(Sheet(sheet), "PasteText", text, '\t', '\n');
        }

        private void RaiseSwap(string source, string destination)
        {
            // Reads the backing delegate of the SwapCompartments event and invokes it as the
            // topology control would raise it, so MainForm must have subscribed to it.
            var swap = Field<EventHandler<SwapCompartmentsEventArgs>>(form.TopologyControl, nameof(TopologyControl.SwapCompartments));
            swap(form.TopologyControl, new SwapCompartmentsEventArgs { Source = form.FindCompartment(source), Destination = form.FindCompartment(destination) });
        }

        /// <summary>
        /// Forms the link through the topology control, between compartments looked up by their
        /// names.
        /// </summary>
        private void Link(string source, string destination) => form.TopologyControl.FormLinkBetweenCompartments(form.FindCompartment(source), form.FindCompartment(destination));

        /// <summary>
        /// Makes a data group with a new empty sheet from the Data menu.
        /// </summary>
        private void NewGroupWithEmptySheet()
        {
            // The answer is registered before the click because the dialog is modal: PerformClick
            // blocks in the dialog's loop until the timer answers it.
            Answer<NewDataGroupForm>(x => { Find<CheckBox>(x, "emptyDataSetButton").Checked = true; Find<Button>(x, "createDataGroupButton").PerformClick(); });
            Menu(form, "newDataGroupMenuItem").PerformClick();
        }

        /// <summary>
        /// Starts the fits the fit dialog offers and waits until they are complete.
        /// </summary>
        private void RunFits(string parentModel = "SFO")
        {
            Answer<FitControlForm>(x =>
            {
                // Leaves ticked only the parent-model checkbox whose text equals parentModel.
                Find<GroupBox>(x, "ParentModels").Controls.OfType<CheckBox>().ToList().ForEach(y => y.Checked = y.Text == parentModel);
                Find<Button>(x, "startButton").PerformClick();
            });
            Menu(form, "runFitsMenuItem").PerformClick();

            var clock = Stopwatch.StartNew();
            // Keeps pumping while the runner is busy or no fit has been recorded yet, so the loop
            // neither ends before the fit starts nor during it. It gives up after 60 seconds.
            while ((bindings.FitRunnerBindings.Running || !model.CompletedFits.Any()) && clock.Elapsed.TotalSeconds < 60)
            {
                Application.DoEvents();
            }
        }

        [Fact]
        public void StartsWithOneEmptySheetTheParentInThePropertyPanelAndR()
        {
            Assert.Equal("(untitled) - CAKE", form.Text);
            Assert.Equal(1, Sheets.TabCount);
            Assert.Equal("Parent", Find<Label>(form, "propertyTitleLabel").Text);
            Assert.Equal(new[] { "Time (days)", "Parent (%)" }, Columns(0));

            var clock = Stopwatch.StartNew();
            // The R version arrives later, so messages are pumped for up to 20 seconds before it
            // is checked.
            while (VersionInfo.RVersion == null && clock.Elapsed.TotalSeconds < 20)
            {
                Application.DoEvents();
            }

            Assert.StartsWith("R version", VersionInfo.RVersion);
        }

        [Fact]
        public void ClosingKeepsTheWindowBoundsForTheNextStart()
        {
            // Also where the culture's minus sign is not '-'.
            var thread = System.Threading.Thread.CurrentThread;
            var culture = thread.CurrentCulture;
            // The culture is cloned so its number format can be changed. With U+2212 as its
            // negative sign, -30 would format with that sign instead of '-'.
            thread.CurrentCulture = (System.Globalization.CultureInfo)culture.Clone();
            thread.CurrentCulture.NumberFormat.NegativeSign = "\u2212";
            // A negative X makes the sign matter; the bounds are written as the form closes.
            form.Bounds = new System.Drawing.Rectangle(-30, 40, 1000, 700);
            form.Close();
            // The culture is restored before the settings are loaded, so the read has to cope with
            // what the U+2212 culture wrote.
            thread.CurrentCulture = culture;

            // A form named MainForm reads the same stored settings that the closed main window
            // wrote.
            var settings = new FormSettings(new Form { Name = "MainForm" });
            Assert.True(settings.Load());
            var next = new Form();
            settings.ApplyTo(next);
            Assert.Equal(new System.Drawing.Rectangle(-30, 40, 1000, 700), next.Bounds);
        }

        [Fact]
        public void NewStudyEmptiesTheStudyInPlace()
        {
            // A second sheet, a link and a study name give every part of the reset something to
            // undo.
            Menu(form, "addDataSheetMenuItem").PerformClick();
            Link("Parent", "A1");
            model.StudyOptions.Name = "Soil A";

            // The changes leave the study unsaved, so New Study shows a message box; No lets it go
            // on.
            AnswerMessageBox(DialogResult.No);
            Menu(form, "newStudyMenuItem").PerformClick();

            // The same instance must remain: the study is emptied in place and not replaced.
            Assert.Same(model, Field<DataModel>(form, "model"));
            Assert.Single(model.Data);
            Assert.Equal(1, Sheets.TabCount);
            Assert.Equal("New Study", model.StudyOptions.Name);
            Assert.Empty(Parent.Metabolites);
            Assert.Equal("(untitled) - CAKE", form.Text);
        }

        [Fact]
        public void ASavedStudyOpensFromTheRecentFilesAfterTheUnsavedChangesPrompt()
        {
            // A unique temporary path, removed in finally.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cake");
            try
            {
                Link("Parent", "A1");
                Menu(form, "addDataSheetMenuItem").PerformClick();
                model.StudyOptions.Name = "Soil A";
                // With Filename set, Save writes the study without asking for a file.
                bindings.FileBindings.Filename = path;
                Menu(form, "saveMenuItem").PerformClick();
                Assert.Equal(Path.GetFileName(path) + " - CAKE", form.Text);

                Menu(form, "newStudyMenuItem").PerformClick();
                model.StudyOptions.Name = "Unsaved";
                // Marks the new study unsaved so that opening from recent files raises the prompt.
                bindings.FileBindings.IsDirty = true;
                // Cancel on the prompt stops the open, so the unsaved name stays.
                AnswerMessageBox(DialogResult.Cancel);
                // Recent-file items are named by the prefix followed by the full path.
                Menu(form, "_mru_menuitem_" + path).PerformClick();
                Assert.Equal("Unsaved", model.StudyOptions.Name);

                // No goes on without saving and opens the file, bringing back its name, both
                // sheets, the link and the title.
                AnswerMessageBox(DialogResult.No);
                Menu(form, "_mru_menuitem_" + path).PerformClick();
                Assert.Equal("Soil A", model.StudyOptions.Name);
                Assert.Equal(2, Sheets.TabCount);
                Assert.Equal(new[] { "Parent", "A1" }, Parent.Names);
                Assert.Equal(Path.GetFileName(path) + " - CAKE", form.Text);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void EveryKindOfChangeMarksTheStudyUnsaved()
        {
            // Each change starts from a clean flag, so a change that fails to set it fails here.
            // The title gains an asterisk after "(untitled)".
            void Changes(Action change)
            {
                bindings.FileBindings.IsDirty = false;
                change();
                Assert.True(bindings.FileBindings.IsDirty);
                Assert.Equal("(untitled)* - CAKE", form.Text);
            }

            Changes(() => Sheet(0).Bindings.Name = "Soil A");
            // Row 1 of parentParameters is the one whose value reaches parameter k, as the
            // assertion below shows.
            Changes(() => Find<DataGridView>(form, "parentParameters").Rows[1].Cells["InitialValue"].Value = 0.25);
            Changes(() => form.TopologyControl.SetSinkForCompartmentEnabled(Parent, false));
            Changes(() => bindings.StudyOptionsBindings.AdvancedReports = false);
            Assert.Equal(0.25, Parent.Model.Parameters[ModelParameterNames.k].InitialValue);
            Assert.False(Parent.HasSink);
        }

        [Fact]
        public void LinkingAMetaboliteAddsItsParametersAndDataColumn()
        {
            Link("Parent", "A1");

            Assert.Equal("A1", Assert.Single(Parent.Metabolites).Name);
            Assert.Equal(new[] { "Time (days)", "Parent (%)", "A1 (%)" }, Columns(0));
            Assert.Contains(Find<DataGridView>(form, "metaboliteParameters").Rows.Cast<DataGridViewRow>(), x => x.Cells["Name"].Value.ToString() == "A1 k");

            // Breaks the only link by the two displays it joins, which removes A1 and its data
            // column again.
            form.TopologyControl.BreakLinkBetweenCompartments(form.TopologyControl.Links[0].Source, form.TopologyControl.Links[0].Destination);

            Assert.Empty(Parent.Metabolites);
            Assert.Equal(new[] { "Time (days)", "Parent (%)" }, Columns(0));
        }

        [Fact]
        public void BreakingALinkStopsWhenTheDataWarningIsCancelled()
        {
            Link("Parent", "C1");
            // C1 gets a value, so breaking its link would delete data and bring up the warning.
            Paste(0, "Time\tParent\tC1\n0\t100\t5");
            // Cancel must stop the break even though the "don't warn again" box is ticked.
            Answer<TopologyChangeWillDeleteDataForm>(x => { Find<CheckBox>(x, "dontWarnAgainCheckBox").Checked = true; x.DialogResult = DialogResult.Cancel; });

            form.TopologyControl.BreakLinkBetweenCompartments(Field<CompartmentDisplay>(form.TopologyControl, "parentDisplay"), Field<CompartmentDisplay>(form.TopologyControl, "c1display"));

            Assert.Equal("C1", Assert.Single(Parent.Metabolites).Name);
        }

        [Fact]
        public void AClickOnASinkDrawnAboveItsCompartmentIsASinkClick()
        {
            var a1 = Field<CompartmentDisplay>(form.TopologyControl, "a1display");
            var sinkClicks = 0;
            a1.SinkClick += (s, e) => sinkClicks++;
            // A left click at (34, 18) in the A1 display's own coordinates, a point where its sink
            // is drawn above the compartment.
            var sink = new MouseEventArgs(MouseButtons.Left, 1, 34, 18, 0);

            // The protected press and release handlers are called as a pair, the way a click
            // delivers them.
            Call(a1, "OnMouseDown", sink);
            Call(a1, "OnMouseUp", sink);

            Assert.Equal(1, sinkClicks);
        }

        [Fact]
        public void SwappingCompartmentsMovesTheirLinksDataAndNames()
        {
            Link("Parent", "A1");
            Link("Parent", "C1");
            // B1 is not in the topology yet, so a click on its two-way link with C1 links it from C1,
            // reversed.
            Call(form.TopologyControl, "Link_Click", Find<Linkage>(form, "b1_c1"), EventArgs.Empty);
            // A1 is exported as M1, so the pasted M1 column lands in A1.
            form.FindCompartment("A1").ExportedName = "M1";
            Paste(0, "Time\tParent\tM1\n0\t100\t5");

            // After the swap, C1 holds the value 5 pasted for A1, and the export name M1 moves
            // with the data to C1 while A1 gets its own name back. B1, which hung below C1, is now
            // A1's metabolite.
            RaiseSwap("A1", "C1");

            Assert.Equal(new[] { "Parent", "A1", "B1", "C1" }, Parent.Names);
            Assert.Equal("B1", Assert.Single(form.FindCompartment("A1").Metabolites).Name);
            Assert.Equal(5, model.Data[0].Data.Single(x => x.Time == 0).GetValue("C1"));
            Assert.Equal("M1", form.FindCompartment("C1").ExportedName);
            Assert.Equal("A1", form.FindCompartment("A1").ExportedName);
        }

        [Fact]
        public void ASwapThatNeedsALinkTheDrawingLacksIsRefused()
        {
            Link("Parent", "A1");
            Link("A1", "A2");
            // The caption is read only after the message box has been answered.
            var message = AnswerMessageBox(DialogResult.OK);

            // The chain is Parent → A1 → A2. Swapping A1 and A2 is refused with a message box, and
            // the links stay as they were.
            RaiseSwap("A1", "A2");

            Assert.Equal("CAKE", message());
            Assert.Equal("A1", Assert.Single(Parent.Metabolites).Name);
            Assert.Equal("A2", Assert.Single(form.FindCompartment("A1").Metabolites).Name);
        }

        [Fact]
        public void ASelectedCompartmentShowsItsParametersAndDataInThePropertyPanel()
        {
            Link("Parent", "A1");
            // A1 gets a row of data before it is selected.
            Paste(0, "Time\tParent\tA1\n1\t90\t7");

            // SelectCompartmentDisplay is private on the topology control.
            Call(form.TopologyControl, "SelectCompartmentDisplay", Field<CompartmentDisplay>(form.TopologyControl, "a1display"));

            Assert.Equal("A1", Find<Label>(form, "propertyTitleLabel").Text);
            Assert.Contains(Find<DataGridView>(form, "propertyParameters").Rows.Cast<DataGridViewRow>(), x => x.Cells["Name"].Value.ToString() == "k");
            Assert.True(Find<Button>(form, "exportChartButton").Enabled);
        }

        [Fact]
        public void APrimaryMetaboliteSwitchesBetweenSfoAndDfop()
        {
            Link("Parent", "A1");
            // Cleared so the assertion shows that the model switch itself marks the study unsaved.
            bindings.FileBindings.IsDirty = false;

            form.parametersControl.SetPrimaryMetaboliteModelType("A1", ModelType.DFOP);

            Assert.Equal(ModelType.DFOP, form.FindCompartment("A1").Model.Type);
            Assert.Contains(Find<DataGridView>(form, "metaboliteParameters").Rows.Cast<DataGridViewRow>(), x => x.Cells["Name"].Value.ToString() == "A1 k1");
            Assert.True(bindings.FileBindings.IsDirty);
        }

        [Fact]
        public void TheDataMenuAddsDuplicatesRenamesAndDeletesSheets()
        {
            Menu(form, "addDataSheetMenuItem").PerformClick();
            Menu(form, "duplicateDataSheetMenuItem").PerformClick();
            Assert.Equal(3, Sheets.TabCount);
            // Add and duplicate leave three sheets, with the duplicate at index 2 selected and
            // deletable.
            Assert.Equal(2, Sheets.SelectedIndex);
            Assert.True(Find<Button>(form, "deleteDataSheetButton").Enabled);

            // The rename dialog is modal, so its answer is set up before the menu click.
            Answer<StringInputForm>(x => { Find<TextBox>(x, "answer").Text = "Soil B"; Find<Button>(x, "ok").PerformClick(); });
            Menu(form, "renameDataSheetMenuItem").PerformClick();
            Assert.Equal("Soil B", model.Data[2].Name);
            Assert.Equal("Soil B", Sheets.TabPages[2].Text);

            Menu(form, "deleteDataSheetMenuItem").PerformClick();
            // Two deletes leave a single sheet, and delete is then disabled.
            Menu(form, "deleteDataSheetMenuItem").PerformClick();
            Assert.Single(model.Data);
            Assert.False(Find<Button>(form, "deleteDataSheetButton").Enabled);
        }

        [Fact]
        public void SheetValuesAreTypedPastedClearedAndCut()
        {
            // The header row is followed by three rows, at times 0, 7 and 14.
            Paste(0, "Time\tParent\n0\t100\n7\t50\n14\t25");
            var grid = Sheet(0).Controls.OfType<DataGridView>().Single();
            var rows = model.Data[0].Data;
            void Type(int column, int row, string text)
            {
                grid.CurrentCell = grid[column, row];
                grid.BeginEdit(true);
                grid.EditingControl.Text = text;
                grid.EndEdit();
            }

            // The grid's last row is the blank row for new entries.
            var blank = grid.Rows.Count - 1;
            // An empty entry first, then 21 in the same blank row. Times 21 and value 12 make a
            // real row, and a NaN-time blank row follows it as the model's last row.
            Type(0, blank, "");
            Type(0, blank, "21");
            Type(1, blank, "12");
            Assert.Equal(12, rows.Single(x => x.Time == 21).GetValue("Parent"));
            Assert.True(double.IsNaN(rows.Last().Time));

            grid.ClearSelection();
            grid[1, rows.IndexOf(rows.Single(x => x.Time == 7))].Selected = true;
            // Delete on a selected cell sets its value to NaN but keeps the row at time 7.
            Call(Sheet(0), "Grid_KeyDown", grid, new KeyEventArgs(Keys.Delete));
            Assert.True(double.IsNaN(rows.Single(x => x.Time == 7).GetValue("Parent")));

            grid.CurrentCell = grid[1, rows.IndexOf(rows.Single(x => x.Time == 14))];
            // Ctrl+Delete removes the whole row holding the current cell, here time 14.
            Call(Sheet(0), "Grid_KeyDown", grid, new KeyEventArgs(Keys.Control | Keys.Delete));
            Assert.DoesNotContain(rows, x => x.Time == 14);
            Clipboard.SetText("Time\tParent\n14\t25");
            // The Ctrl+V paste is not checked; an exception from it still fails the test.
            Call(Sheet(0), "Grid_KeyDown", grid, new KeyEventArgs(Keys.Control | Keys.V));
        }

        [Fact]
        public void APastedColumnIsFoundUnderANameWithBracketsAndAUnit()
        {
            Link("Parent", "A1");
            form.FindCompartment("A1").ExportedName = "M1 (acid)";

            // The header adds " (%)" after a name that already ends in brackets, and the column
            // must still map to A1.
            Paste(0, "Time\tParent\tM1 (acid) (%)\n0\t100\t5");

            Assert.Equal(5, model.Data[0].Data.Single(x => x.Time == 0).GetValue("A1"));
        }

        [Fact]
        public void ASheetRenameBegunWhileAnotherIsOpenEndsTheOpenOne()
        {
            Find<TabControl>(form, "mainTabs").SelectedIndex = 1;
            Application.DoEvents();
            // The text box of the first rename is kept. Beginning a second rename must dispose it
            // and make a new one.
            Sheets.BeginEditingDataSetName(Sheet(0));
            var open = Field<TextBox>(Sheets, "tabLabelTextBox");

            Sheets.BeginEditingDataSetName(Sheet(0));

            Assert.True(open.IsDisposed);
            Assert.False(Field<TextBox>(Sheets, "tabLabelTextBox").IsDisposed);
        }

        [Fact]
        public void CtrlXCopiesTheSelectedValuesAndLeavesThemEmpty()
        {
            Paste(0, "Time\tParent\n0\t100\n7\t50");
            var grid = Sheet(0).Controls.OfType<DataGridView>().Single();
            // Row 1 holds time 7 and Parent 50, the value Ctrl+X takes.
            grid.CurrentCell = grid[1, 1];
            grid.Focus();

            // ^x is Ctrl+X in SendKeys notation, typed into the grid's own handle.
            Press(grid, "^x");

            Assert.False(grid.IsCurrentCellInEditMode);
            Assert.True(double.IsNaN(model.Data[0].Data[1].GetValue("Parent")));
            Assert.Equal("50", Clipboard.GetText());
        }

        [Fact]
        public void CtrlVPastesRowsOntoTheBlankLastRow()
        {
            Paste(0, "Time\tParent\n0\t100");
            var grid = Sheet(0).Controls.OfType<DataGridView>().Single();
            // The current cell is in the blank last row, so the clipboard rows are added after
            // time 0.
            grid.CurrentCell = grid[0, grid.Rows.Count - 1];
            grid.Focus();
            Clipboard.SetText("Time\tParent\n7\t50\n14\t25");

            Press(grid, "^v");

            Assert.False(grid.IsCurrentCellInEditMode);
            // Parent values in time order: 100 from the first paste, 50 and 25 from the clipboard;
            // the blank NaN-time row is left out.
            Assert.Equal(new[] { 100.0, 50, 25 }, model.Data[0].Data.Where(x => !double.IsNaN(x.Time)).Select(x => x.GetValue("Parent")));
        }

        [Fact]
        public void ASheetsListKeepsItsRowsInOrderAndClearsItsGrid()
        {
            // No header row this time; values go in from the first cell.
            Paste(0, "0\t100\n7\t50\n14\t25");
            var rows = Sheet(0).Bindings.Data;

            // The sheet's binding list wraps the model rows in the same order, and clearing it
            // empties the grid.
            Assert.Equal(model.Data[0].Data, rows.Select(x => x.Source));
            rows.Clear();
            Assert.Equal(0, Sheet(0).Controls.OfType<DataGridView>().Single().Rows.Count);
        }

        [Fact]
        public void ANewGroupTakesSheetsOfTwoGroups()
        {
            // Makes a second group holding its own new sheet, so each of the two sheets is in a
            // different group.
            NewGroupWithEmptySheet();

            // A group made from both sheets ends as the only group, and every sheet is assigned to
            // it.
            bindings.DataPanelBindings.AddDataGroup(model.Data.ToList());

            var group = Assert.Single(model.DataGroups);
            Assert.All(model.Data, x => Assert.Same(group, model.DataGroupAssignments[x]));
        }

        [Fact]
        public void ASecondGroupsRenamedColumnHoldsItsCompartmentsValues()
        {
            NewGroupWithEmptySheet();
            Link("Parent", "A1");
            form.FindCompartment("A1").ExportedName = "M1";

            // Sheet 1 belongs to the new group; its M1 column must still be stored under A1.
            Paste(1, "Time\tParent\tM1\n0\t100\t5");

            Assert.Equal(5, model.Data[1].Data[0].GetValue("A1"));
        }

        [Fact]
        public void EachModelOfANaftaFitWithResultsCountsAsValid()
        {
            // A completed fit built by hand, with one SFO step whose results cover Parent.
            var fit = new CompletedFitSequence("Data Set 1 (NAFTA Process)", model, 0, null, new FitOptions(), "R", "1.0");
            fit.Steps.Add(new FitResults(ModelType.SFO, "SFO", model.Data[0], true, new string[0]) { DataResults = { ["Parent"] = new CompartmentResults("Parent", "Parent") } });
            model.CompletedFits.Add(fit);

            // The fit is listed as sequence name and model, and no sequence counts as lacking a
            // valid fit.
            Assert.Equal(new[] { "Data Set 1 (NAFTA Process) - SFO" }, bindings.PropertyPanelBindings.AvailableFits);
            Assert.Empty(bindings.PropertyPanelBindings.AvailableFitSequencesWithNoValidFit);
        }

        [Fact]
        public void DataGroupsAreCreatedSelectedAndDeleted()
        {
            NewGroupWithEmptySheet();

            var groups = model.DataGroups.ToList();
            // The new group is the second one. It is selected and it holds the new sheet.
            Assert.Equal(2, groups.Count);
            Assert.Same(groups[1], form.SelectedDataGroup);
            Assert.Same(groups[1], model.DataGroupAssignments[model.Data[1]]);
            var selector = Find<ComboBox>(form, "dataGroupSelectorCombobox");
            Assert.True(selector.Visible);
            Assert.Equal(groups, selector.Items.Cast<DataGroup>());

            // Choosing the first group in the selector makes its topology the parameter panel's.
            selector.SelectedItem = groups[0];
            Assert.Same(groups[0], form.SelectedDataGroup);
            Assert.Same(model.GetTopology(groups[0]), bindings.ParameterPanelBindings.CurrentTopology);

            // Deletes the second group in the dialog; its sheet falls back to the first group, and
            // the selector drops it.
            Answer<ManageDataGroupsForm>(x =>
            {
                Find<ListBox>(x, "dataGroupsListBox").SelectedIndex = 1;
                Find<Button>(x, "deleteButton").PerformClick();
                x.Close();
            });
            Menu(form, "manageDataGroupsMenuItem").PerformClick();

            Assert.Equal(new[] { groups[0] }, model.DataGroups);
            Assert.Same(groups[0], model.DataGroupAssignments[model.Data[1]]);
            Assert.Equal(new[] { groups[0] }, selector.Items.Cast<DataGroup>());
        }

        [Fact]
        public void AFitRecordsTheTopologyOfItsDataSetsGroupWhicheverGroupIsSelected()
        {
            NewGroupWithEmptySheet();
            // C1 is linked while the new group is selected, then the first group is selected. The
            // fit must therefore take its topology from its data set's group, not from the
            // selection.
            Link("Parent", "C1");
            Find<ComboBox>(form, "dataGroupSelectorCombobox").SelectedItem = model.DataGroups.First();

            var runner = bindings.FitRunnerBindings.Runner;
            runner.Initialise(new[] { 0 }, new[] { 1 }, ExtraSolverOptions.DoNotUse, false);
            runner.StartNewFit(new Execution.RecordingRController());

            // The fit is already in CompletedFits when StartNewFit returns.
            var fit = Assert.Single(model.CompletedFits);
            Assert.Equal(new[] { "C1" }, fit.InitialModelState.Metabolites.Select(x => x.Name));
        }

        [Fact]
        public void ASheetIsMovedToAnotherGroupByAClickInTheGroupsGrid()
        {
            NewGroupWithEmptySheet();
            var groups = model.DataGroups.ToList();

            // Filled inside the dialog handler and checked after the modal dialog has closed.
            object[] ticks = null;
            Func<string> prompt = null;
            Answer<ManageDataGroupsForm>(x =>
            {
                Find<TabControl>(x, "manageDataGroupsTabControl").SelectedIndex = 1;
                var grid = Find<DataGridView>(x, "dataSetAssignmentGridView");
                // A click makes the cell current, then clicks its content, as on Mono. A second
                // click on the ticked cell keeps it ticked once the cell is left.
                grid.CurrentCell = grid[1, 1];
                Call(grid, "OnCellContentClick", new DataGridViewCellEventArgs(1, 1));
                Call(grid, "OnCellContentClick", new DataGridViewCellEventArgs(1, 1));
                grid.EndEdit();
                // Read after the edit ends: column 1 ticked and column 2 unticked for row 1.
                ticks = new[] { grid[1, 1].Value, grid[2, 1].Value };
                // Closing raises a warning box, so its answer is registered before Close.
                prompt = AnswerMessageBox(DialogResult.Yes);
                x.Close();
            });
            Menu(form, "manageDataGroupsMenuItem").PerformClick();

            Assert.Equal(new object[] { true, false }, ticks);
            Assert.Equal("CAKE Warning", prompt());
            // Yes deletes the emptied second group. The sheet joins the first group and its tab
            // takes that group's highlight colour.
            Assert.Same(groups[0], model.DataGroupAssignments[model.Data[1]]);
            Assert.Equal(new[] { groups[0] }, model.DataGroups);
            Assert.Equal(groups[0].ColorScheme.TableHighlightColor, Sheet(1).TabColor);
        }

        [Fact]
        public void NoToDeletingAnEmptiedGroupKeepsTheDataItsTopologyShowed()
        {
            NewGroupWithEmptySheet();
            Link("Parent", "A1");
            Find<TabControl>(form, "mainTabs").SelectedIndex = 1;
            var grid = Sheet(1).Controls.OfType<DataGridView>().Single();
            // Time 0 and value 5 go into the new sheet's first row; column 2 is A1, after Time and
            // Parent.
            foreach (var (column, text) in new[] { (0, "0"), (2, "5") })
            {
                grid.CurrentCell = grid[column, 0];
                grid.BeginEdit(true);
                grid.EditingControl.Text = text;
                grid.EndEdit();
            }

            var kept = 0.0;
            Answer<ManageDataGroupsForm>(x =>
            {
                Find<TabControl>(x, "manageDataGroupsTabControl").SelectedIndex = 1;
                var groups = Find<DataGridView>(x, "dataSetAssignmentGridView");
                groups.CurrentCell = groups[1, 1];
                Call(groups, "OnCellContentClick", new DataGridViewCellEventArgs(1, 1));
                groups.EndEdit();
                // Moving the sheet to the other group would delete A1's data, so the warning comes
                // up and is continued.
                Answer<TopologyChangeWillDeleteDataForm>(d => { Find<CheckBox>(d, "dontWarnAgainCheckBox").Checked = true; Find<Button>(d, "continueButton").PerformClick(); });
                // The first Close asks about deleting the emptied group. No keeps it, so A1's
                // value, read before the second Close, is still 5.
                AnswerMessageBox(DialogResult.No);
                x.Close();
                kept = model.Data[1].Data[0].GetValue("A1");
                // The second Close raises the prompt again, and this time Yes is answered.
                AnswerMessageBox(DialogResult.Yes);
                x.Close();
            });
            Menu(form, "manageDataGroupsMenuItem").PerformClick();

            Assert.Equal(5, kept);
        }

        [Fact]
        public void StudyDetailsAreEditedFromTheStudyMenu()
        {
            // Answers the next text prompt with the given text and OK.
            void Type(string text) => Answer<StringInputForm>(x => { Find<TextBox>(x, "answer").Text = text; Find<Button>(x, "ok").PerformClick(); });

            Type("Soil study");
            Menu(form, "studyNameMenuItem").PerformClick();
            // The date text must become StudyOptions.Date as 1 March 2024.
            Type("2024-03-01");
            Menu(form, "studyDateMenuItem").PerformClick();
            Type("Confidential");
            Menu(form, "studySecurityClassifierMenuItem").PerformClick();
            // Picking weeks relabels both the sheet's time column and the chart's X axis.
            Menu(form, "timeUnitsMenuItem").DropDownItems.Cast<ToolStripItem>().Single(x => x.Text == "weeks").PerformClick();

            Assert.Equal("Soil study", model.StudyOptions.Name);
            Assert.Equal(new DateTime(2024, 3, 1), model.StudyOptions.Date);
            Assert.Equal("Confidential", model.StudyOptions.SecurityClassifier);
            Assert.Equal("Time (weeks)", Columns(0)[0]);
            Assert.Equal("Time (weeks)", Find<System.Windows.Forms.DataVisualization.Charting.Chart>(form, "propertyChart").ChartAreas[0].AxisX.Title);
            Assert.True(bindings.FileBindings.IsDirty);
        }

        [Fact]
        public void SettingsAreSavedForTheNextStart()
        {
            var config = CAKEConfigurationManager.ApplicationConfiguration;
            // The current settings are kept and written back in finally, so the stored
            // configuration is left as it was.
            var (mode, paper, classifier) = (config.ApplicationMode, config.PreferredPaperSize, config.SecurityClassifier);
            try
            {
                Menu(form, "epaMenuItem").PerformClick();
                Menu(form, "usLetterMenuItem").PerformClick();
                Answer<StringInputForm>(x => { Find<TextBox>(x, "answer").Text = "Level=Public"; Find<Button>(x, "ok").PerformClick(); });
                Menu(form, "defaultSecurityClassifierMenuItem").PerformClick();

                // A fresh configuration loads from storage, so the menu choices must have been
                // saved and not only changed in memory.
                var saved = new ApplicationConfiguration();
                Assert.True(saved.Load());
                Assert.Equal(KineticsGuidelines.Epa, saved.ApplicationMode);
                Assert.Equal(CakeApp.Model.Reports.PreferredPaperSize.USLetter, saved.PreferredPaperSize);
                Assert.Equal("Level=Public", saved.SecurityClassifier);
                // In Epa mode the parameter model choice lists no FOMC entry.
                Assert.DoesNotContain(Find<ComboBox>(form, "paramModelChoice").Items.Cast<object>(), x => x.ToString().Contains("FOMC"));
            }
            finally
            {
                (config.ApplicationMode, config.PreferredPaperSize, config.SecurityClassifier) = (mode, paper, classifier);
                CAKEConfigurationManager.SaveChanges();
            }
        }

        [Fact]
        public void TheFitOptionsDialogWritesTheStudysOptions()
        {
            // Picks OLS and confirms; the dialog must write it to the study's fit options.
            Answer<FitOptionsForm>(x => { Find<RadioButton>(x, "ols").Checked = true; Find<Button>(x, "okButton").PerformClick(); });

            Menu(form, "fitOptionsMenuItem").PerformClick();

            Assert.Equal(OptimiserType.OLS, model.FitOptions.OptimiserType);
            Assert.True(bindings.FileBindings.IsDirty);
        }

        [Fact]
        public void AFitChosenInTheFitDialogRunsOnRAndIsReported()
        {
            Paste(0, "Time\tParent\n0\t100\n3\t74\n7\t50\n14\t25\n28\t6");
            string progress = null;
            // Reads the progress label at the moment the fit starts.
            bindings.FitRunnerBindings.FitStarted += (s, e) => progress = Find<Label>(form, "fitCurrentFitLabel").Text;

            RunFits();

            // "0/1": one fit queued and none complete yet.
            Assert.Equal("Fitting... (0/1 complete)", progress);
            var fit = Assert.Single(model.CompletedFits);
            Assert.NotEmpty(fit.Steps);
            Assert.Same(Find<TabPage>(form, "fitsTab"), Find<TabControl>(form, "mainTabs").SelectedTab);
            Assert.Equal(1, bindings.FitSummariesPanelBindings.FitSummariesDataTable.Rows.Count);

            // A click on the compartment's band folds its columns into one.
            var summaries = Find<FitSummariesDataGridView>(form, "fitSummariesGrid");
            var parentColumn = summaries.Columns.Cast<DataGridViewColumn>().First(x => x.HeaderText.StartsWith("Parent:")).Index;
            // Row -1 is the header row. The click on Parent's band folds its columns into one,
            // headed "Parent:- - - -".
            Call(form, "FitSummariesGrid_ColumnHeaderMouseClick", summaries, new DataGridViewCellMouseEventArgs(parentColumn, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
            Assert.Contains(summaries.Columns.Cast<DataGridViewColumn>(), x => x.HeaderText == "Parent:- - - -");
        }

        [Fact]
        public void TheFitDialogShownAgainKeepsALongNamedDataSetUnchecked()
        {
            // A long data set name with commas.
            model.Data[0].Name = "Soil A, northern field site, 2019";
            Paste(0, "Time\tParent\n0\t100\n7\t50");
            CheckBox Box(FitControlForm x) => Find<GroupBox>(x, "dataSets").Controls.OfType<CheckBox>().Single();

            var ticked = true;
            using (var fit = new FitControlForm())
            {
                // The same form is shown twice. Unticking the box in the first showing must carry
                // into the second.
                Answer<FitControlForm>(x => { Box(x).Checked = false; x.Close(); });
                fit.ShowDialog(form, bindings.DataPanelBindings);
                Answer<FitControlForm>(x => { ticked = Box(x).Checked; x.Close(); });
                fit.ShowDialog(form, bindings.DataPanelBindings);
            }

            Assert.False(ticked);
        }

        [Fact]
        public void AFitsStepLinksShowTheirNamesAndItsCopyButtonMakesTheFittedValuesInitialValues()
        {
            Link("Parent", "A1");
            // Six time points for Parent and A1 give the fit data for both.
            Paste(0, "Time\tParent\tA1\n0\t100\t0\n3\t74\t10\n7\t50\t18\n14\t25\t25\n28\t6\t20");
            RunFits();

            // Each completed sequence's row panel is named "seq_" followed by its display name.
            var row = Find<FlowLayoutPanel>(form, "seq_" + model.CompletedFits[0].DisplayName);
            foreach (var link in row.Controls.OfType<LinkLabel>())
            {
                using (var picture = new System.Drawing.Bitmap(link.Width, link.Height))
                {
                    // Its name is painted over the background; the unpainted border stays transparent.
                    link.DrawToBitmap(picture, link.ClientRectangle);
                    var pixels = Enumerable.Range(0, link.Width * link.Height).Select(i => picture.GetPixel(i % link.Width, i / link.Width));
                    Assert.Contains(pixels, x => x.A == 255 && x.ToArgb() != link.BackColor.ToArgb());
                }
            }

            // The row, up to its copy button, lies in its sequence's box below the title.
            var copy = row.Controls.OfType<Button>().Single();
            var box = row.Parent;
            // The copy button's area is mapped through screen coordinates into the box's client
            // coordinates and must lie inside its display rectangle. The row must also begin below
            // GroupLabel.
            Assert.True(box.Controls["GroupLabel"].Bottom <= row.Top && box.DisplayRectangle.Contains(box.RectangleToClient(copy.RectangleToScreen(copy.ClientRectangle))));

            // Yes confirms the copy; A1's k must then equal the fitted k_A1 to six decimal places.
            AnswerMessageBox(DialogResult.Yes);
            copy.PerformClick();
            Assert.Equal(model.CompletedFits[0].Steps.Last().FittedMeans["k_A1"], form.FindCompartment("A1").Model.Parameters[ModelParameterNames.k].InitialValue, 6);
        }

        [Fact]
        public void CopyingFittedValuesTakesACompartmentsOwnValueBeforeTheSharedOne()
        {
            // HS fits k1 as "k1", the DFOP metabolite A1 as "k1_A1".
            Link("Parent", "A1");
            var models = Find<ComboBox>(form, "paramModelChoice");
            // Selecting HS and switching A1 to DFOP gives both compartments a k1 parameter.
            models.SelectedItem = models.Items.Cast<object>().Single(x => x.ToString().Contains("HS"));
            form.parametersControl.SetPrimaryMetaboliteModelType("A1", ModelType.DFOP);
            Paste(0, "Time\tParent\tA1\n0\t100\t0\n3\t74\t10\n7\t50\t18\n14\t25\t25\n28\t6\t20\n56\t1\t12");
            RunFits("HS");

            AnswerMessageBox(DialogResult.Yes);
            Find<FlowLayoutPanel>(form, "seq_" + model.CompletedFits[0].DisplayName).Controls.OfType<Button>().Single().PerformClick();
            // A1's k1 must take k1_A1, not the shared k1.
            Assert.Equal(model.CompletedFits[0].Steps.Last().FittedMeans["k1_A1"], form.FindCompartment("A1").Model.Parameters[ModelParameterNames.k1].InitialValue, 6);
        }

        [Fact]
        public void TheRecentFilesFileKeepsTheSaveLimitsMostRecentNames()
        {
            // With a limit of 1 only the last name is stored, and a new instance reads it back.
            var recent = new MostRecentlyUsed(null, null) { SaveLimit = 1 };
            recent.UsedFile("a.cake");
            recent.UsedFile("b.cake");

            Assert.Equal(new[] { "b.cake" }, new MostRecentlyUsed(null, null).Names);
        }

        [Fact]
        public void TheLogWindowShowsAndSavesTheLog()
        {
            // A fresh writer over TextWriter.Null replaces the program's, so the log holds only
            // this test's lines.
            typeof(Program).GetProperty(nameof(Program.LogWriter)).SetValue(null, new LogWriter(System.IO.TextWriter.Null, 1000));
            Program.LogWriter.WriteLine("Fitting started");

            Menu(form, "logMenuItem").PerformClick();
            Application.DoEvents();
            var log = Application.OpenForms.OfType<LogForm>().Single();
            Assert.Contains("Fitting started", Find<RichTextBox>(log, "logRichTextBox").Text);

            log.Close();
            var file = Path.GetTempFileName();
            try
            {
                LogExporter.ExportToLogfile(file).Wait();
                // The exported file is read as UTF-16 and must match the log held in memory.
                Assert.Equal(Program.LogWriter.GetCurrentLogs(), File.ReadAllText(file, System.Text.Encoding.Unicode));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ExitEndsWithTheLogWindowOpen()
        {
            typeof(Program).GetProperty(nameof(Program.LogWriter)).SetValue(null, new LogWriter(System.IO.TextWriter.Null, 1000));
            Menu(form, "logMenuItem").PerformClick();
            Application.DoEvents();

            // The log window stays open while the main window closes.
            form.Close();

            // R's wait thread writes its exit to the log once the window's loop has ended.
            Assert.True(System.Threading.Tasks.Task.Run(() => Program.LogWriter.WriteLine("R has exited.")).Wait(5000));
        }

        [Fact]
        public void RStopsWhenTheWindowIsDisposedWithoutItsCloseEvents()
        {
            // Mono's Application.Exit, which follows an unhandled exception, closes no other way.
            var exited = new System.Threading.ManualResetEventSlim();
            // MainForm's private R controller signals when its R process exits.
            Field<CakeApp.Execution.RController>(form, "rController").ProcessExited += (s, e) => exited.Set();

            // Dispose alone, with no close events, must still end R within 5 seconds.
            form.Dispose();

            Assert.True(exited.Wait(5000));
        }

        [Fact]
        public void TheAdvancedNaftaDialogOpensWithItsHelp()
        {
            string help = null;
            Answer<AdvancedNaftaSpreadsheetForm>(x => { help = Find<Label>(x, "HelpText").Text; x.Close(); });

            Menu(form, "advancedNaftaMenuItem").PerformClick();

            // The help label is read inside the dialog, then checked once it has closed.
            Assert.StartsWith("Choose up to three", help);
        }

        [Fact]
        public void TheAdvancedNaftaDialogOffersOnlyFitsOfOneCompartment()
        {
            // Two fits: one covering Parent and A1, and one covering only Parent.
            foreach (var names in new[] { new[] { "Parent", "A1" }, new[] { "Parent" } })
            {
                var fit = new CompletedFitSequence(string.Join("+", names), model, 0, null, model.FitOptions, null, null);
                fit.Steps.Add(new FitResults(ModelType.SFO, "Final", model.Data[0], false, new string[0]));
                foreach (var name in names)
                {
                    fit.Steps[0].DataResults[name] = new CompartmentResults(name, name);
                }

                model.CompletedFits.Add(fit);
            }

            string[] offered = null;
            Exception error = null;
            Answer<AdvancedNaftaSpreadsheetForm>(x =>
            {
                var first = Find<ComboBox>(x, "FirstFitComboBox");
                offered = first.Items.Cast<object>().Select(i => i.ToString()).ToArray();
                error = Record.Exception(() => first.SelectedIndex = first.Items.Count - 1);
                x.Close();
            });
            Menu(form, "advancedNaftaMenuItem").PerformClick();

            // Only the one-compartment fit is offered, after an empty first item, and choosing it
            // raises no exception.
            Assert.Equal(new[] { "", "Parent" }, offered);
            Assert.Null(error);
        }

        [Fact]
        public void AnUnlinkedPlaceKeepsItsCompartmentUntilItIsLinked()
        {
            var a1 = form.FindCompartment("A1");
            // Renaming A1 before it is linked must keep the same compartment object, which the
            // link then puts under Parent.
            a1.ExportedName = "M1";

            Assert.Same(a1, form.FindCompartment("A1"));
            Link("Parent", "A1");
            Assert.Same(a1, Assert.Single(Parent.Metabolites));
        }

        [Fact]
        public void ACompartmentRenamedInTheNameGridNamesItsDataColumn()
        {
            Link("Parent", "A1");
            var names = Find<DataGridView>(form, "topologyNameMapping");

            // Column 0 holds the compartment's own name and column 1 the exported name, which is
            // typed over.
            names.CurrentCell = names.Rows.Cast<DataGridViewRow>().Single(x => x.Cells[0].Value.ToString() == "A1").Cells[1];
            names.BeginEdit(true);
            names.EditingControl.Text = "M1";
            names.EndEdit();

            Assert.Equal("M1", form.FindCompartment("A1").ExportedName);
            Assert.Equal("M1", model.ComponentNameMap["A1"]);
            // The new name reaches the compartment, the model's name map and the sheet's column
            // header.
            Assert.Equal(new[] { "Time (days)", "Parent (%)", "M1 (%)" }, Columns(0));
        }

        [Fact]
        public void ARefusedCompartmentNameIsPutBackAfterItsMessage()
        {
            var names = Find<DataGridView>(form, "topologyNameMapping");
            names.CurrentCell = names.Rows.Cast<DataGridViewRow>().Single(x => x.Cells[0].Value.ToString() == "A2").Cells[1];
            names.BeginEdit(true);
            names.EditingControl.Text = "B1";
            // EndEdit shows the refusal, so its answer is registered first. Afterwards the editor
            // text is back to A2.
            var message = AnswerMessageBox(DialogResult.OK);

            names.EndEdit();

            Assert.Equal("CAKE", message());
            Assert.Equal("A2", names.EditingControl.Text);
        }

        [Fact]
        public void ImportingADataFileAddsASheetNamedAfterItOrSaysWhyNot()
        {
            // A randomly named temporary folder, deleted with its files in finally.
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string message = null;
            void Import(string name, string content)
            {
                File.WriteAllText(Path.Combine(folder, name), content);
                // The file dialog is found by its type name. Its path box is the plain drop-down
                // ComboBox, and Open accepts the typed path.
                Answer<Form>(
                    x =>
                    {
                        x.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = Path.Combine(folder, name);
                        x.Controls.OfType<Button>().Single(c => c.Text == "Open").PerformClick();
                    },
                    "DialogForm");
                Menu(form, "importDataSheetMenuItem").PerformClick();
            }

            try
            {
                // Semicolon-separated data with headers T and P becomes sheet "Soil A", and its
                // second column is read as Parent.
                Import("Soil A.csv", "T;P\n0;100\n7;50\n");
                // The second file is refused; the text of the refusal is read from the message
                // box's private msgbox_text field.
                Answer<Form>(x => { message = Field<string>(x, "msgbox_text"); x.DialogResult = DialogResult.OK; }, "MessageBoxForm");
                Import("Soil B.csv", "Time,Soil\n0,1\n");
            }
            finally
            {
                Directory.Delete(folder, true);
            }

            // Only the first import adds a sheet, so there are two sheets in all.
            Assert.Equal(2, Sheets.TabCount);
            Assert.Equal("Soil A", Sheet(1).Text);
            Assert.Equal(new[] { 100.0, 50 }, Sheet(1).Bindings.Source.Data.Where(x => !double.IsNaN(x.Time)).Select(x => x.GetValue("Parent")));
            Assert.Equal("Given header is not valid.", message);
        }
    }
}
