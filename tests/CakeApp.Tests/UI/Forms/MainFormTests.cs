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
    using Xunit;
    using static Com.Norritor.Cake.CakeApp.Tests.UI.Dialogs;

    /// <summary>
    /// Each test opens the main window as the program does and works it through its menus,
    /// controls and dialogs.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        private readonly MainForm form = new MainForm();
        private readonly DataModel model;
        private readonly UiBindings bindings;

        public MainFormTests()
        {
            form.Show();
            Application.DoEvents();
            model = Field<DataModel>(form, "model");
            bindings = Field<UiBindings>(form, "bindings");
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
        }

        private Compartment Parent => model.DefaultTopology.ParentCompartments[0];

        private CustomTabControl Sheets => Find<CustomTabControl>(form, "dataTabControl");

        private DataTabPage Sheet(int index) => (DataTabPage)Sheets.TabPages[index];

        private string[] Columns(int sheet) => Sheet(sheet).Controls.OfType<DataGridView>().Single().Columns.Cast<DataGridViewColumn>().Select(x => x.HeaderText).ToArray();

        private void Link(string source, string destination) => form.TopologyControl.FormLinkBetweenCompartments(form.FindCompartment(source), form.FindCompartment(destination));

        [Fact]
        public void StartsWithOneEmptySheetTheParentInThePropertyPanelAndR()
        {
            Assert.Equal("(untitled) - CAKE", form.Text);
            Assert.Equal(1, Sheets.TabCount);
            Assert.Equal("Parent", Find<Label>(form, "propertyTitleLabel").Text);
            Assert.Equal(new[] { "Time (days)", "Parent (%)" }, Columns(0));

            var clock = Stopwatch.StartNew();
            while (VersionInfo.RVersion == null && clock.Elapsed.TotalSeconds < 20)
            {
                Application.DoEvents();
            }

            Assert.StartsWith("R version", VersionInfo.RVersion);
        }

        [Fact]
        public void ClosingKeepsTheWindowBoundsForTheNextStart()
        {
            form.Bounds = new System.Drawing.Rectangle(30, 40, 1000, 700);
            form.Close();

            var settings = new FormSettings(new Form { Name = "MainForm" });
            Assert.True(settings.Load());
            var next = new Form();
            settings.ApplyTo(next);
            Assert.Equal(new System.Drawing.Rectangle(30, 40, 1000, 700), next.Bounds);
        }

        [Fact]
        public void NewStudyEmptiesTheStudyInPlace()
        {
            Menu(form, "addDataSheetMenuItem").PerformClick();
            Link("Parent", "A1");
            model.StudyOptions.Name = "Soil A";

            Menu(form, "newStudyMenuItem").PerformClick();

            Assert.Same(model, Field<DataModel>(form, "model"));
            Assert.Single(model.Data);
            Assert.Equal(1, Sheets.TabCount);
            Assert.Equal("New Study", model.StudyOptions.Name);
            Assert.Empty(Parent.Metabolites);
            Assert.Equal("(untitled) - CAKE", form.Text);
        }

        [Fact]
        public void EveryKindOfChangeMarksTheStudyUnsaved()
        {
            void Changes(Action change)
            {
                bindings.FileBindings.IsDirty = false;
                change();
                Assert.True(bindings.FileBindings.IsDirty);
                Assert.Equal("(untitled)* - CAKE", form.Text);
            }

            Changes(() => Sheet(0).Bindings.Name = "Soil A");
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

            form.TopologyControl.BreakLinkBetweenCompartments(form.TopologyControl.Links[0].Source, form.TopologyControl.Links[0].Destination);

            Assert.Empty(Parent.Metabolites);
            Assert.Equal(new[] { "Time (days)", "Parent (%)" }, Columns(0));
        }

        [Fact]
        public void ARenamedCompartmentNamesItsDataColumnInEveryGroup()
        {
            Link("Parent", "A1");

            form.FindCompartment("A1").ExportedName = "M1";

            Assert.Equal("M1", model.ComponentNameMap["A1"]);
            Assert.Equal(new[] { "Time (days)", "Parent (%)", "M1 (%)" }, Columns(0));
        }

        [Fact]
        public void ImportingADataFileAddsASheetNamedAfterItOrSaysWhyNot()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string message = null;
            void Import(string name, string content)
            {
                File.WriteAllText(Path.Combine(folder, name), content);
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
                Import("Soil A.csv", "T;P\n0;100\n7;50\n");
                Answer<Form>(x => { message = Field<string>(x, "msgbox_text"); x.DialogResult = DialogResult.OK; }, "MessageBoxForm");
                Import("Soil B.csv", "Time,Soil\n0,1\n");
            }
            finally
            {
                Directory.Delete(folder, true);
            }

            Assert.Equal(2, Sheets.TabCount);
            Assert.Equal("Soil A", Sheet(1).Text);
            Assert.Equal(new[] { 100.0, 50 }, Sheet(1).Bindings.Source.Data.Select(x => x.GetValue("Parent")));
            Assert.Equal("Given header is not valid.", message);
        }
    }
}
