/*
 * Draws a fixed diagram of seven compartment displays joined by ten links, and turns clicks on
 * links, sinks and compartments into changes on the model's compartments. Initialise must run
 * first: it stores the form, model and bindings, calls RefreshCompartmentDisplay while Links is
 * still null, then builds Links. Clicking a link goes through ToggleLink, which chooses a
 * bidirectional or unidirectional toggle; these may ask the user before observed data is lost,
 * then add or remove the transfer on the source compartment, refresh the main form and mark the
 * file dirty. The name grid is bound to compartmentMapping, and edits are checked against
 * ComponentNameMap and reserved aliases. A data-group selector, shown only when groups exist,
 * switches the selected group and the compartment colours.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using Com.Norritor.Cake.CakeApp.DataBinding;
using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.Properties;
using Com.Norritor.Cake.CakeApp.UI.Forms;
using Com.Norritor.Cake.CakeApp.Utilities;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using Com.Norritor.Cake.CakeApp.Model.TopologyImage;

namespace Com.Norritor.Cake.CakeApp.UI.Controls
{
    public partial class TopologyControl : UserControl
    {
        /// <summary>
        /// Null until Initialise assigns it, so any member that reads Links before then would
        /// throw.
        /// </summary>
        public IList<Linkage> Links { get; private set; }

        private MainForm parentForm;
        private ParametersControl parametersControl;
        private UiBindings bindings;
        private DataModel model;
        /// <summary>
        /// Decides which way FormLinkBetweenCompartments treats as forward: the direction whose
        /// source sorts first.
        /// </summary>
        private static readonly ParentThenAlphabeticallyComparer CompartmentNameComparer = new ParentThenAlphabeticallyComparer();
        /// <summary>
        /// Rebuilt on every RefreshCompartmentDisplay; it is the grid's data source, the fallback
        /// table for LookupInCompartment and the input for the copied topology image.
        /// </summary>
        private BindingList<Compartment> compartmentMapping;
        /// <summary>
        /// Kept so the previous menu can be disposed when a new one is shown, and again in Dispose.
        /// </summary>
        private ContextMenu currentContextMenu;
        /// <summary>
        /// One instance is reused for this control's lifetime, so its DontWarnAgain choice carries
        /// over between warnings.
        /// </summary>
        private TopologyChangeWillDeleteDataForm topologyChangeWillDeleteDataForm;
        /// <summary>
        /// True for an active, non-parent display that no active link points into. For example, if
        /// p_b1 and a1_b1 are both off, b1display qualifies even while it is still marked active.
        /// </summary>
        private bool CompartmentNotChild(CompartmentDisplay x)
        {
            return x.Active && x.Compartment.Name != "Parent" && !Links.Any(y => y.Active && y.Destination == x);
        }

        public TopologyControl()
        {
            InitializeComponent();
            // Caps typed exported names at 18 characters in the Name column.
            dgvName.MaxInputLength = 18;
            copyTopologyToolTip.SetToolTip(topologyCopyButton, "Copy an image (EMF) of the current topology to the Clipboard.");

            topologyChangeWillDeleteDataForm = new TopologyChangeWillDeleteDataForm();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                currentContextMenu?.Dispose();
                topologyChangeWillDeleteDataForm?.Dispose();
            }
            base.Dispose(disposing);
        }

        public PropertyChangedEventHandler CompartmentPropertyChangeHandler { get; set; }

        /// <summary>
        /// Right edge of the rightmost display; with the designer layout this is 229 + 98 = 327.
        /// </summary>
        public int PreferredWidth()
        {
            return c1display.Location.X + c1display.Width;
        }

        /// <summary>
        /// Raised by the context-menu items, with the right-clicked display as sender.
        /// </summary>
        public event EventHandler<SwapCompartmentsEventArgs> SwapCompartments;

        public void UpdateTopology()
        {
            // Where is lazy, so each link is tested after earlier links may have activated its
            // source. Because Links lists p_a1 before a1_a2 before a2_a3, one pass can activate a
            // whole chain from the parent.
            foreach (var link in Links.Where(x => x.Source.Active && x.Active))
            {
                link.Destination.Active = true;
            }

            // Also lazy, so it is evaluated again on every loop check.
            var orphanedDisplays =
                topologyPanel.Controls.OfType<CompartmentDisplay>().Where(CompartmentNotChild);
            // Each pass deactivates at least one display, and deactivated displays no longer
            // match, so the loop ends. Switching off a display's outgoing links can orphan their
            // destinations, and those are caught on the next pass.
            while (orphanedDisplays.Any())
            {
                foreach (var orphanedDisplay in orphanedDisplays.ToList())
                {
                    // ToList is needed because ToggleLinkState changes Active, and Active is what
                    // this query filters on.
                    foreach (
                        var badLink in Links.Where(x => x.Active && x.Source == orphanedDisplay).ToList())
                    {
                        ToggleLinkState(badLink);
                    }

                    orphanedDisplay.Active = false;
                }
            }

            // Redraws every link, including ones the passes above did not touch.
            foreach (var link in Links)
            {
                link.Invalidate();
            }
        }

        internal void Initialise(MainForm initParentForm, DataModel initModel, UiBindings initBindings,
            ParametersControl initParametersControl)
        {
            parentForm = initParentForm;
            model = initModel;
            bindings = initBindings;
            parametersControl = initParametersControl;

            // Runs before Links is assigned, so the UpdateActive step at the end of
            // RefreshCompartmentDisplay is skipped on this first call.
            RefreshCompartmentDisplay(true);

            // The order matters to UpdateTopology's single pass: each link comes after the links
            // that feed its source.
            Links = new List<Linkage>
            {
                p_a1,
                p_b1,
                p_c1,
                a1_a2,
                a1_b1,
                b1_a2,
                b1_b2,
                b1_c1,
                a2_a3,
                a2_b2
            };

            // The topology panel is disabled while a fit is running, and the name grid is disabled
            // when the data panel is not editable.
            topologyPanel.DataBindings.Add("Enabled", bindings.FitRunnerBindings, "NotRunning");
            topologyNameMapping.DataBindings.Add("Enabled", bindings.DataPanelBindings, "Editable");

            foreach (var c in topologyPanel.Controls.OfType<CompartmentDisplay>())
            {
                // Selection code casts each display's Tag to IPropertyProvider, so every display
                // needs this provider before it can be clicked.
                c.Tag = new CompartmentDisplayPropertyProvider(c,bindings.PropertyPanelBindings,bindings.DataPanelBindings);
            }
        }

        public void RefreshCompartmentDisplay(bool resetCompartmentNamesToDefault)
        {
            // The parent comes from the first parent compartment of the selected data group's
            // topology; the other displays are looked up by key through the main form.
            parentDisplay.Compartment = model.GetTopology(parentForm.SelectedDataGroup).ParentCompartments[0];
            a1display.Compartment = parentForm.FindCompartment("A1");
            b1display.Compartment = parentForm.FindCompartment("B1");
            c1display.Compartment = parentForm.FindCompartment("C1");
            a2display.Compartment = parentForm.FindCompartment("A2");
            b2display.Compartment = parentForm.FindCompartment("B2");
            a3display.Compartment = parentForm.FindCompartment("A3");

            // Each call detaches and then reattaches the handler, so repeated refreshes leave one
            // subscription per compartment.
            InitializeCompartment(parentDisplay.Compartment);
            InitializeCompartment(a1display.Compartment);
            InitializeCompartment(a2display.Compartment);
            InitializeCompartment(a3display.Compartment);
            InitializeCompartment(b1display.Compartment);
            InitializeCompartment(b2display.Compartment);
            InitializeCompartment(c1display.Compartment);

            // This order (parent, the A chain, the B chain, C1) is the row order shown in the
            // grid.
            compartmentMapping = new BindingList<Compartment>()
            {
                parentDisplay.Compartment,
                a1display.Compartment,
                a2display.Compartment,
                a3display.Compartment,
                b1display.Compartment,
                b2display.Compartment,
                c1display.Compartment
            };
            // When names are kept and a map exists, each exported name is taken from
            // ComponentNameMap by key. Otherwise only the names that differ from their key are
            // reset.
            if (resetCompartmentNamesToDefault == false && model.ComponentNameMap.Count > 0)
            {
                foreach (var compartment in compartmentMapping)
                {
                    if (compartment.ExportedName != model.ComponentNameMap[compartment.Name])
                    {
                        compartment.ExportedName = model.ComponentNameMap[compartment.Name];
                    }
                }
            }
            else
            {
                foreach (var compartment in compartmentMapping)
                {
                    //Only reset the names that diverge from the internal defaults.
                    if (compartment.Name != compartment.ExportedName)
                    {
                        compartment.ResetName();
                    }
                }
            }

            topologyNameMapping.AutoGenerateColumns = false;
            topologyNameMapping.DataSource = compartmentMapping;

            // Null on the first call from Initialise; on later calls each link re-reads its active
            // state from the compartments just assigned.
            if (Links != null)
            {
                foreach (var link in Links)
                {
                    link.UpdateActive();
                }
            }
        }

        public void UpdateCompartments()
        {
            foreach (var compartmentDisplay in topologyPanel.Controls.OfType<CompartmentDisplay>())
            {
                compartmentDisplay.Invalidate();
            }
        }

        public void SelectParentCompartmentDisplay()
        {
            SelectCompartmentDisplay(parentDisplay);
        }

        private void SelectCompartmentDisplay(Control compartmentDisplay)
        {
            // Selecting is done by handing the display's Tag to the property panel. The extra
            // notification makes bound views recompute that property for the new selection.
            bindings.PropertyPanelBindings.SelectedObject = (IPropertyProvider)compartmentDisplay.Tag;
            bindings.PropertyPanelBindings.NotifyPropertyChanged("AvailableFitSequencesWithNoValidFit");
        }

        /// <summary>
        /// Splits on '+', maps each part, and joins the parts back with '+'. For example, "A1+B1"
        /// with the mapping {A1: Gut} gives "Gut+B1". Split always yields at least one part, so
        /// Aggregate never sees an empty list.
        /// </summary>
        public string LookupInCompartment(string raw, IDictionary<string, string> mapping)
        {
            var split = raw.Split('+');
            var units = new List<string>();
            foreach (var op in split)
            {
                // With no mapping, each part is matched against compartment keys in
                // compartmentMapping; each match adds that compartment's exported name, and an
                // unmatched part is kept as it is.
                if (mapping == null || mapping.Count == 0)
                {
                    var matched = false;
                    foreach (var compartment in compartmentMapping)
                    {
                        if (compartment.Name.Equals(op, StringComparison.InvariantCulture))
                        {
                            units.Add(compartment.ExportedName);
                            matched = true;
                        }
                    }

                    if (!matched)
                    {
                        units.Add(op);
                    }
                    continue;

                }
                var isCompartment = mapping.ContainsKey(op);
                units.Add(!isCompartment ? op : mapping[op]);
            }

            return units.Aggregate((l, r) => l + "+" + r);
        }

        public void SetSinkForCompartmentEnabled(Compartment compartment, bool enabled = true)
        {
            // Single throws unless exactly one display holds a compartment with this name.
            var compartmentDisplay =
                topologyPanel.Controls.OfType<CompartmentDisplay>().Single(x => x.Compartment.Name == compartment.Name);
            // The sink is toggled only when its state differs from the one requested, and
            // ToggleSink ignores inactive displays.
            if (compartmentDisplay.SinkEnabled != enabled)
            {
                ToggleSink(compartmentDisplay);
            }
        }

        public void FormLinkBetweenCompartments(Compartment source, Compartment destination)
        {
            var sourceCompartmentDisplay =
                topologyPanel.Controls.OfType<CompartmentDisplay>().Single(x => x.Compartment.Name == source.Name);
            var destinationCompartmentDisplay =
                topologyPanel.Controls.OfType<CompartmentDisplay>().Single(x => x.Compartment.Name == destination.Name);
            // The link is found in either orientation, because a designer link has one fixed
            // Source and Destination.
            var link =
                Links.Single(
                    x =>
                        (x.Source == sourceCompartmentDisplay && x.Destination == destinationCompartmentDisplay) ||
                        (x.Source == destinationCompartmentDisplay && x.Destination == sourceCompartmentDisplay));

            // Any comparer result other than -1 counts as reversed, meaning the source does not
            // sort first.
            var reverse = CompartmentNameComparer.Compare(source.Name, destination.Name) != -1;
            // A bidirectional link with both ends active cycles off → forward → reversed → off. An
            // inactive link therefore needs 1 toggle for forward or 2 for reversed. An active
            // reversed link needs 2 to become forward (off, then forward); an active forward link
            // needs 1 to become reversed; a link already in the wanted state needs 0.
            var toggles = link.Active
                ? (link.IsReversed && !reverse ? 2 : (!link.IsReversed && reverse ? 1 : 0))
                : reverse ? 2 : 1;

            for (var i = 0; i < toggles; i++)
            {
                ToggleLink(link);
            }
        }

        /// <summary>
        /// Either argument order is accepted, because the link is matched in both orientations.
        /// </summary>
        public void BreakLinkBetweenCompartments(CompartmentDisplay source, CompartmentDisplay destination)
        {
            var link =
                Links.Single(
                    x => (x.Source == source && x.Destination == destination) || (x.Source == destination && x.Destination == source));
            // At most two toggles end a two-way link; the loop stops when a toggle changes nothing,
            // as when the data warning is cancelled or the source is inactive.
            while (link.Active)
            {
                var reversed = link.IsReversed;
                ToggleLink(link);
                if (link.Active && link.IsReversed == reversed)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// An active link's transfer is removed before Reverse and added again afterwards, read
        /// from the Source and Destination the link reports after the flip. This keeps the
        /// compartments in step with the link's direction.
        /// </summary>
        private static void ReverseLink(Linkage link)
        {
            if (link.Active)
            {
                BreakLink(link);
            }

            link.Reverse();

            if (link.Active)
            {
                FormLink(link);
            }
        }

        /// <summary>
        /// Only flips the state and updates the transfer. Confirmation, refresh and dirty marking
        /// are left to the callers.
        /// </summary>
        private static void ToggleLinkState(Linkage link)
        {
            link.Active = !link.Active;

            if (link.Active)
            {
                FormLink(link);
            }
            else
            {
                BreakLink(link);
            }
        }

        private static void FormLink(Linkage link)
        {
            // The transfer is registered on the source compartment, with the destination
            // compartment as the argument.
            link.Source.Compartment.AddMetabolite(link.Destination.Compartment);
        }

        private static void BreakLink(Linkage link)
        {
            link.Source.Compartment.RemoveMetabolite(link.Destination.Compartment);
        }

        private void CompartmentDisplay_SinkClick(object sender, EventArgs e)
        {
            // The designer routes both SinkClick and ArrowClick of every display here.
            ToggleSink((CompartmentDisplay)sender);
        }

        private void ToggleSink(CompartmentDisplay compartmentDisplay)
        {
            if (compartmentDisplay.Active)
            {
                   
                compartmentDisplay.SinkEnabled = !compartmentDisplay.SinkEnabled;
                    
                //Ensure parent topologies are kept up to date
                if (compartmentDisplay == parentDisplay)
                {
                    // Only the first parent compartment is displayed, so its sink state is copied
                    // to every parent compartment of the selected group's topology.
                    foreach (var c in model.GetTopology(parentForm.SelectedDataGroup).ParentCompartments)
                    {
                        c.HasSink = compartmentDisplay.Compartment.HasSink;
                    }
                }
                // The toggled display becomes the selection, and the parent parameters and
                // parameter panel are refreshed to match the new sink state.
                bindings.PropertyPanelBindings.SelectedObject = (IPropertyProvider) compartmentDisplay.Tag;
                parametersControl.RefreshParentParameters();
                bindings.ParameterPanelBindings.UpdateAll();
                
            }
        }
      
        private void InitializeCompartment(Compartment compartment)
        {
            compartment.PropertyChanged -= CompartmentPropertyChangeHandler;
            compartment.PropertyChanged += CompartmentPropertyChangeHandler;
        }
        
        private void Link_Click(object sender, EventArgs e)
        {
            var clickedLink = sender as Linkage;
            if (clickedLink != null)
            {
                ToggleLink(clickedLink);
            }
        }

        private void ToggleLink(Linkage link)
        {
            //Remember the active compartment before the visuals are refreshed - to ensure the right one is selected after refreshing the visuals
            var initiallyActiveSource = link.Active == true ? link.Source : null;

            // Bidirectional links have a direction to manage; unidirectional ones are only on or
            // off.
            if (link.IsBidirectional)
            {
                BidirectionalLinkToggle(link);
            }
            else
            {
                UnidirectionalLinkToggle(link);
            }
            
            //Because the valid active values of the link might have changed during the toggle, the compartment
            //clicked on might no longer exist in the CompartmentDisplay list.If that is the case just use the initial one 
            //before the toggle took place.
            if (link.Active == false && initiallyActiveSource != null)
            {
                this.bindings.PropertyPanelBindings.SelectedObject = initiallyActiveSource.Tag as IPropertyProvider;
            } 
            else if (link.Source.Active)
            {
                this.bindings.PropertyPanelBindings.SelectedObject = (link.Source.Tag as IPropertyProvider);
            }
            else if (link.Destination.Active)
            {
                this.bindings.PropertyPanelBindings.SelectedObject = (link.Destination.Tag as IPropertyProvider);
            }
        }

        private void BidirectionalLinkToggle(Linkage link)
        {
            // With neither end active there is nothing the link could carry, so the click does
            // nothing and nothing is refreshed.
            if (!link.Source.Active && !link.Destination.Active)
                return;

            // With only the destination active, the link is flipped so that its active end becomes
            // the source, then switched.
            if (!link.Source.Active && link.Destination.Active)
            {
                ReverseLink(link);
                ToggleLinkState(link);
            }
            else if (link.Source.Active && !link.Destination.Active)
            {
                ToggleLinkState(link);
            }
            else if (link.Source.Active && link.Destination.Active)
            {
                // With both ends active, the cycle is off → forward → reversed → off. The user is
                // asked before any change to an active link, because reversing or removing it can
                // drop compartments that hold data.
                if (link.Active && !link.IsReversed)
                {
                    if (!this.CheckWhetherLinkDeactivationShouldContinue(link))
                    {
                        return;
                    }
                    ReverseLink(link);
                }
                else if (link.Active && link.IsReversed)
                {
                    if (!this.CheckWhetherLinkDeactivationShouldContinue(link))
                    {
                        return;
                    }
                    // Switching off before reversing lets an inactive link rest in the forward
                    // orientation, which is the state the next click expects.
                    ToggleLinkState(link);
                    ReverseLink(link);
                }
                else if (link.IsReversed)
                {
                    // An inactive link left reversed is first turned forward, so the next
                    // activation starts the cycle from forward.
                    ReverseLink(link);
                    ToggleLinkState(link);
                }
                else
                {
                    ToggleLinkState(link);
                }
            }

            // Reached only when the toggle was not abandoned: the main form is refreshed,
            // observations for compartments that are now hidden are dropped, and the file is
            // marked unsaved.
            this.parentForm.RefreshAll();
            this.bindings.DataPanelBindings.RemoveHiddenDataFromObservations();
            this.bindings.FileBindings.IsDirty = true;
        }

        private void UnidirectionalLinkToggle(Linkage link)
        {
            // With an inactive source, the link can be neither formed nor broken.
            if (!link.Source.Active)
                return;

            // The user is asked only when this is the last active link into an active destination,
            // because only then does the destination lose its supply. For example, switching off
            // a1_a2 while b1_a2 is active gives a count of 2, so no prompt appears.
            if ((link.Destination.Active && link.Active)
                && Links.Count(x => x.Active && x.Destination == link.Destination) == 1)
            {
                if (!this.CheckWhetherLinkDeactivationShouldContinue(link))
                {
                    return;
                }
            }

            ToggleLinkState(link);

            this.parentForm.RefreshAll();
            this.bindings.DataPanelBindings.RemoveHiddenDataFromObservations();
            this.bindings.FileBindings.IsDirty = true;
        }

        private bool CheckWhetherLinkDeactivationShouldContinue(Linkage link)
        {
            // Callers pass only active links, since the question is about what switching one off
            // would delete.
            if (!link.Active)
            {
                throw new ArgumentException("The given link is already inactive.");
            }
            // Data groups count as on only when the selector has items, which
            // UpdateDataGroupSelector arranges.
            bool datagroupsEnabled = this.dataGroupSelectorCombobox.Items.Count > 0;
            Topology topology = datagroupsEnabled ? model.DataGroupToTopologyDictionary[(DataGroup)dataGroupSelectorCombobox.SelectedItem] : model.DefaultTopology;

            // The topology reports the compartments that would go together with the link's
            // destination.
            var compartmentsToBeDeleted = topology.GetCompartmentsToBeDeleted(link.Destination.Compartment);

            // With groups on, the candidate data sets are those assigned to the selected group;
            // because SelectedItem is typed as object, that comparison is by reference. With
            // groups off, every data set is a candidate.
            var containingDataSetsForGroup = datagroupsEnabled
                ? model.DataGroupAssignments.Where(x => x.Value == dataGroupSelectorCombobox.SelectedItem)
                    .Select(x => x.Key)
                : model.Data;
            var containingDataSetsForSelectedDataGroup = new List<DataSet>();

            foreach (var dataset in containingDataSetsForGroup)
            {
                // A data set counts when any of its points has a concentration for a compartment
                // that would be deleted and that concentration is not NaN. NaN values are treated
                // as no observation.
                if (dataset.Data.Any(x => compartmentsToBeDeleted.Any(y => x.Concentrations.ContainsKey(y.Name) && !double.IsNaN(x.Concentrations[y.Name]))))
                {
                    containingDataSetsForSelectedDataGroup.Add(dataset);
                }
            }

            if (!containingDataSetsForSelectedDataGroup.Any())
                return true;

            // If the user chose not to be warned again, the change goes ahead silently; otherwise
            // only Cancel stops it.
            if (!this.topologyChangeWillDeleteDataForm.DontWarnAgain)
            {
                var res = this.topologyChangeWillDeleteDataForm.ShowDialog(this,
                 compartmentsToBeDeleted.Select(x => x.Name), containingDataSetsForSelectedDataGroup.Select(x => x.Name));

                if(res == DialogResult.Cancel)
                {
                    return false;
                }
            }

            return true;
        }
        
        private void CompartmentDisplay_MouseClick(object sender, MouseEventArgs e)
        {
            var compartmentDisplay = (CompartmentDisplay)sender;
            switch (e.Button)
            {
                case MouseButtons.Left:
                    SelectCompartmentDisplay(compartmentDisplay);
                    break;
                // The context menu appears only for an active display and only when at least one
                // other active display exists to swap with.
                case MouseButtons.Right:
                    if (compartmentDisplay.Active && ActiveCompartmentDisplays().Count() > 1)
                    {
                        ShowContextMenu(compartmentDisplay, e.Location);
                    }
                    break;
            }
        }

        private IEnumerable<CompartmentDisplay> ActiveCompartmentDisplays()
        {
            // The fixed order here sets the order of the swap menu entries.
            return (new[] { parentDisplay, a1display, a2display, a3display, b1display, b2display, c1display }).Where(
                compartmentDisplay => compartmentDisplay.Active);
        }

        private MenuItem[] ContextMenuItems(CompartmentDisplay compartmentDisplay)
        {
            // The first entry is a disabled heading, followed by one entry per other active
            // display, labelled with its exported name.
            var menuItems = new List<MenuItem>()
                            {
                                new MenuItem("Swap with compartment:") { Enabled = false },
                            };

            menuItems.AddRange(from dest in ActiveCompartmentDisplays()
                where dest != compartmentDisplay
                select
                    new MenuItem(dest.Compartment.ExportedName,
                        (o, e) =>
                        {
                            
                            // Each query iteration gets its own dest, so every menu item swaps
                            // with the display it names.
                            SwapCompartments(compartmentDisplay, new SwapCompartmentsEventArgs
                            {
                                Source = compartmentDisplay.Compartment,
                                Destination = dest.Compartment
                            });
                        }));

            return menuItems.ToArray();
        }

        private void ShowContextMenu(CompartmentDisplay compartmentDisplay, Point location)
        {
            if (currentContextMenu != null)
            {
                currentContextMenu.Dispose();
            }

            currentContextMenu = new ContextMenu(ContextMenuItems(compartmentDisplay));
            currentContextMenu.Show(compartmentDisplay, location);
        }

        private void TopologyNameMapping_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Column 0 holds the read-only key; only edits to the Name column are checked.
            if (e.ColumnIndex == 0) return;

            var keyCell = ((DataGridView)sender)[0, e.RowIndex];

            var key = keyCell.Value;
            if (key == null) return;
            var currentCompartmentName = key.ToString();

            // The current exported name comes from ComponentNameMap by key, so this row can keep
            // its own name unchanged.
            var currentExportedName = model.ComponentNameMap[currentCompartmentName];
            // The uniqueness check uses the adjusted value, while the reserved-name check below
            // uses it with whitespace trimmed.
            var formattedNewFriendlyName = Compartment.AdjustCompartmentName(e.FormattedValue.ToString());
            var trimmedFriendlyName = formattedNewFriendlyName.Trim();

            // A duplicate is refused unless it is this compartment's own current name.
            if (model.ComponentNameMap.Values.Any(x => x.Equals(formattedNewFriendlyName, StringComparison.InvariantCulture))
                && !currentExportedName.Equals(formattedNewFriendlyName, StringComparison.InvariantCulture))
            {
                MessageBox.Show("Compartment names must be unique.", "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // The refused name is put back: Mono validates the cell again when the window is
                // activated after the message, which would otherwise repeat the message for good.
                ((DataGridView)sender).EditingControl.Text = currentExportedName;
                e.Cancel = true;
                return;
            }

            // Case-insensitive lookup of the new name among the reserved aliases; null when it is
            // not one of them.
            var trimmedFriendlyNameIsColumnAlias = FocusConstants.ReservedAliases.SingleOrDefault(x => x.Equals(trimmedFriendlyName, StringComparison.InvariantCultureIgnoreCase));
            var sameAsKey = trimmedFriendlyName == currentCompartmentName;
            // A compartment may take its own key, or an alias whose column mapping points at its
            // own key.
            var sameAsEquivalentColumnAlias = trimmedFriendlyNameIsColumnAlias != null && currentCompartmentName == FocusConstants.ColumnAliases[trimmedFriendlyNameIsColumnAlias];
            // Keys plus reserved aliases, de-duplicated and sorted, used both for matching and for
            // the message text.
            var notAllowedNames = model.ComponentNameMap.Keys.Concat(FocusConstants.ReservedAliases).Distinct().OrderBy(x => x, new ParentThenAlphabeticallyComparer()).ToList();

            if (!sameAsKey && !sameAsEquivalentColumnAlias && notAllowedNames.Any(x => x.Equals(trimmedFriendlyName, StringComparison.InvariantCultureIgnoreCase)))
            {
                MessageBox.Show(string.Format(CultureInfo.CurrentCulture, "The compartment keys ({0}) are reserved names.", notAllowedNames.NaturalLanguageJoin()), "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                ((DataGridView)sender).EditingControl.Text = currentExportedName;
                e.Cancel = true;
            }

        }

        private void TopologyControl_Resized(object sender, EventArgs e)
        {
            // Width follows the control, and a height of 0 leaves height unbounded, so the
            // auto-sized label wraps instead of widening the control.
            namesInfoLabel.MaximumSize = new Size(Width, 0);
        }

        private void TopologyCopyButton_Click(object sender, EventArgs e)
        {
            using (var stream = TopologyImageGenerator.DrawTopology(compartmentMapping, new TopologyGraphicsProvider()))
            {
                // The stream is rewound so that Metafile reads the image from its start.
                stream.Position = 0;
                using (var image = new Metafile(stream))
                {
                    ClipboardMethods.PutEnhMetafileOnClipboard(Handle, image);
                }
            }
        }

        private void DataGroupSelectorCombobox_SelectedValueChanged(object sender, EventArgs e)
        {
            var selectedGroup = (DataGroup)dataGroupSelectorCombobox.SelectedItem;
            // A null selection, as can occur while Items is being cleared, and re-selecting the
            // current group are both ignored.
            if (parentForm.SelectedDataGroup == selectedGroup || selectedGroup == null) return;
            UpdateUIAfterGroupSelected(selectedGroup);
        }

        internal void FocusTopologyPanel() => topologyPanel.Focus();

        /// <summary>
        /// Fills the group selector with the data groups and selects the given one. With no groups
        /// the selector is left empty and hidden, which reads as data groups being off.
        /// </summary>
        internal void UpdateDataGroupSelector(IEnumerable<DataGroup> dataGroups, DataGroup selectedGroup)
        {
            dataGroupSelectorCombobox.Items.Clear();
            dataGroupSelectorCombobox.Items.AddRange(dataGroups.Cast<object>().ToArray());
            // Setting the selection runs the SelectedValueChanged handler, which returns early
            // when the group matches parentForm.SelectedDataGroup.
            dataGroupSelectorCombobox.SelectedItem = selectedGroup;
            // A change of Visible runs DataGroupSelectorCombobox_VisibleChanged, which sets or
            // clears the parameter panel's colour scheme.
            dataGroupSelectorLabel.Visible = dataGroupSelectorCombobox.Visible = dataGroupSelectorCombobox.Items.Count > 0;
            dataGroupSelectorCombobox.Refresh();
        }

        internal void UpdateUIAfterGroupSelected(DataGroup selectedGroup)
        {
            // The group is stored first, so that the colour updates and the main form's refresh
            // all see the new group.
            parentForm.SelectedDataGroup = selectedGroup;
            UpdateCompartmentColours(selectedGroup.ColorScheme);
            bindings.ParameterPanelBindings.DataGroupColorScheme = selectedGroup.ColorScheme;
            parentForm.RefreshAfterChangeDataGroup();
        }

        internal void UpdateCompartmentColours(ColorScheme colorScheme)
        {
            foreach (var compartmentDisplay in topologyPanel.Controls.OfType<CompartmentDisplay>().ToList())
            {
                compartmentDisplay.ActiveColor = colorScheme.CompartmentFillColor;
                compartmentDisplay.ActiveSinkColor = colorScheme.ActiveSinkColor;
                compartmentDisplay.SelectionBorderColor = colorScheme.CompartmentSelectedBoundaryColor;
                // Refresh repaints each display at once with the new colours instead of waiting
                // for the next paint.
                compartmentDisplay.Refresh();
            }
        }

        private void DataGroupSelectorCombobox_DrawItem(object sender, DrawItemEventArgs e)
        {
            // An index below 0 means there is no item to draw, so nothing is painted.
            if (e.Index < 0)
            {
                return;
            }

            var dataGroup = (DataGroup)dataGroupSelectorCombobox.Items[e.Index];
            e.DrawBackground();
            var g = e.Graphics;
            using (var brush = new SolidBrush(dataGroup.ColorScheme.CompartmentFillColor))
            using (var font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular))
            {
                g.FillRectangle(brush, e.Bounds);
                var textSize = g.MeasureString(dataGroup.DisplayName, font);
                // The text is centred vertically in the item bounds; for example, bounds 30 high
                // and text 20 high put the text 5 pixels below the top.
                var drawPoint = new Point(e.Bounds.Location.X, Convert.ToInt32(e.Bounds.Location.Y + (e.Bounds.Height - textSize.Height) / 2));
                e.Graphics.DrawString(dataGroup.DisplayName, font, Brushes.Black, drawPoint);
            }
            e.DrawFocusRectangle();
        }

        private void DataGroupSelectorCombobox_VisibleChanged(object sender, EventArgs e)
        {
            if (dataGroupSelectorCombobox.Visible)
            {
                // Shown means groups exist, so the selected group's colour scheme goes to the
                // parameter panel; hidden clears it to null.
                bindings.ParameterPanelBindings.DataGroupColorScheme = ((DataGroup)dataGroupSelectorCombobox.SelectedItem).ColorScheme;
            }
            else
            {
                bindings.ParameterPanelBindings.DataGroupColorScheme = null;
            }
        }
    }
}
