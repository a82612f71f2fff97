/*
 * Keeps a data model's data sets, group assignments and per-group topologies in step with the tab
 * pages of a data panel, one DataTabPage with DataSetBindings per data set. Adding, duplicating
 * and removing data sets changes Source.Data, DataGroupAssignments and the panel together. A group
 * only exists while some data set is assigned to it, and DataGroups is copied back into
 * Source.DataGroups after each group change. Running-state changes from the fit runner bindings
 * are passed on to every page and to Editable. SelectedIndex tracks the current tab, and reading
 * SelectedPage clamps it into range.
 */
using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.UI;
using Com.Norritor.Cake.CakeApp.UI.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    //handles DataPanel
    public class DataPanelBindings : BaseBindings
    {
        private readonly FitRunnerBindings runnerBindings;
        private readonly IDataPanel dataPanel;
        /// <summary>
        /// Backing field of SelectedIndex; RemoveCurrentDataSet writes -1 here directly so that the
        /// next setter call always counts as a change and notifies.
        /// </summary>
        private int selectedIndex;
        /// <summary>
        /// Used to keep DataGroups sorted when AddDataGroup inserts a group.
        /// </summary>
        private DataGroupComparer dataGroupComparer; 

        internal DataPanelBindings(DataModel source, IDataPanel dataPanel, FitRunnerBindings runnerBindings)
        {
            this.Source = source;
            this.dataPanel = dataPanel;
            this.runnerBindings = runnerBindings;
            // Subscribing here lets a fit starting or stopping refresh every page's FitRunning and
            // this Editable.
            this.runnerBindings.PropertyChanged += this.RunnerBindings_PropertyChanged;
            dataGroupComparer = new DataGroupComparer();
            // BindingList wraps the given list rather than copying it, so edits through DataGroups
            // reach source.DataGroups until that property is replaced by a copy.
            this.DataGroups = new BindingList<DataGroup>(source.DataGroups);
        }

        private void RunnerBindings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null property name means all properties changed, so it is handled like a Running
            // change.
            if (e.PropertyName == nameof(FitRunnerBindings.Running) || e.PropertyName == null)
            {
                // OfType skips any tab page that is not a DataTabPage.
                foreach (DataTabPage page in this.dataPanel.DataTabPages.OfType<DataTabPage>())
                {
                    page.Bindings.NotifyPropertyChanged(nameof(DataSetBindings.FitRunning));
                }
                this.NotifyPropertyChanged(nameof(this.Editable));
            }
        }

        internal DataModel Source { get; }

        public BindingList<DataGroup> DataGroups { get; set; }

        public DataGroup SelectedDataGroup { get; set; }

        public Dictionary<DataSet, DataGroup> DataGroupDictionary => this.Source.DataGroupAssignments; 

        public int DataSetCount => this.Source.Data.Count;

        public bool SeveralDataSets => this.DataSetCount > 1;

        public bool Editable => !this.runnerBindings.Running;

        public bool MultiDataSetButtonsEnabled => this.SeveralDataSets && this.Editable;

        public int SelectedIndex
        {
            get => this.selectedIndex;
            set
            {
                if (this.selectedIndex != value)
                {
                    this.selectedIndex = value;
                    this.NotifyPropertyChanged(nameof(SelectedIndex));
                    // ViewingDataSheetText depends on the selection, so it is refreshed with it.
                    this.NotifyPropertyChanged(nameof(ViewingDataSheetText));
                }
            }
        }

        /// <summary>
        /// Reading this can change SelectedIndex and raise notifications: with 3 pages and
        /// selectedIndex 5 it sets SelectedIndex to 2 and returns page 2. It is null with no pages,
        /// or when the page is not a DataTabPage.
        /// </summary>
        internal DataTabPage SelectedPage
        {
            get
            {
                if (this.dataPanel.DataTabPages.Count == 0)
                {
                    return null;
                }

                if (this.selectedIndex < 0)
                {
                    this.SelectedIndex = 0;
                }
                else if (this.selectedIndex >= this.dataPanel.DataTabPages.Count)
                {
                    this.SelectedIndex = this.dataPanel.DataTabPages.Count - 1;
                }

                return this.dataPanel.DataTabPages[this.SelectedIndex] as DataTabPage;
            }
        }

        /// <summary>
        /// Clamps like SelectedPage but leaves the selection alone: index -1 gives page 0, and
        /// index 9 with 4 pages gives page 3.
        /// </summary>
        internal DataTabPage GetTabAtIndex(int index)
        {
            if (this.dataPanel.DataTabPages.Count == 0)
            {
                return null;
            }

            if (index < 0)
            {
                index = 0;
            }
            else if (index >= this.dataPanel.DataTabPages.Count)
            {
                index = this.dataPanel.DataTabPages.Count - 1;
            }

            return this.dataPanel.DataTabPages[index] as DataTabPage;
        }

        public string ViewingDataSheetText
        {
            get
            {
                // Reading SelectedPage here may clamp the selection as a side effect.
                return $"Viewing data sheet {(this.SelectedPage == null ? "(none)" : this.SelectedPage.Bindings.Name)}";
            }
        }

        internal void LoadDataGroups()
        {
            // Rewraps whatever list Source.DataGroups holds now.
            this.DataGroups = new BindingList<DataGroup>(this.Source.DataGroups);
        }

        //adds a new data set in a new data group
        internal void AddDataGroup()
        {
            // The data set joins Source.Data and gets its own group before its page is built, so
            // AddDataSet finds it already assigned and builds the page with the new group's
            // topology.
            DataSet dataSet = new DataSet(this.Source);
            this.Source.Data.Add(dataSet);
            //add to groups
            this.AddDataGroup(new List<DataSet>() { dataSet });
            //add data tab page
            this.AddDataSet(dataSet);
        }


        public void AddDataGroup(IEnumerable<DataSet> dataSets)
        {
            // Taken before the group is added; only the first group gets the default topology.
            bool isFirstDataGroup = !this.DataGroups.Any();

            // At most five groups; this check also guarantees at least one of the five candidate
            // names below is unused.
            if (this.DataGroups.Count >= 5)
            {
                throw new InvalidOperationException($"There can be at most {5} data groups.");
            }
            //assign color scheme
            string dataGroupName = Enumerable.Range(1, 5)
                .Select(x => $"Group {x}")
            .Where(x => !this.DataGroups.Select(y => y.DisplayName).Contains(x))
            .First();

            // First scheme not held by any existing group; First throws InvalidOperationException
            // if every scheme is taken.
            ColorScheme colorScheme = DataGroupColorSchemes.ColorSchemes
                .Where(x => !this.DataGroups.Any(y => y.ColorScheme == x))
                .First();

            DataGroup dataGroup = new DataGroup(dataGroupName, colorScheme);
            
            // Must run before the assignments below change, because it copies metabolites from the
            // group the data sets belong to now.
            Topology topology = this.GetNewDataGroupTopology(isFirstDataGroup, dataSets);

            this.Source.DataGroupToTopologyDictionary.Add(dataGroup, topology); 
            
            // Moving data sets here can leave their old group empty; DeleteEmptyDataGroups then
            // drops it.
            foreach (var dataSet in dataSets)
            {
                //make the dataGroup
                this.Source.DataGroupAssignments[dataSet] = dataGroup;
            }

            //insert it in the correct place
            if (this.DataGroups.All(x => dataGroupComparer.Compare(dataGroup, x) > 0))
            {
                this.DataGroups.Add(dataGroup);
            }
            else
            {
                int insertAt = this.DataGroups.Count(x => dataGroupComparer.Compare(dataGroup, x) > 0);
                this.DataGroups.Insert(insertAt, dataGroup);
            }

            // If dataSets is empty, the new group has no members and is removed again here.
            this.DeleteEmptyDataGroups();

            // From here on Source.DataGroups is a separate copy of DataGroups.
            this.Source.DataGroups = this.DataGroups.ToList(); 
        }

        public void DeleteEmptyDataGroups()
        {
            // A group counts as empty when no data set is assigned to it; ToList snapshots the
            // matches so removing from DataGroups does not disturb the enumeration.
            foreach (var dataGroup in this.DataGroups.Where(x => !this.Source.DataGroupAssignments.Values.Contains(x)).ToList())
            {
                this.DataGroups.Remove(dataGroup);
                this.Source.DataGroupToTopologyDictionary.Remove(dataGroup); 
            }
            this.Source.DataGroups = this.DataGroups.ToList(); 
        }

        public void RemoveHiddenDataFromObservations()
        {
            foreach (var dataSet in this.Source.Data)
            {
                RemoveHiddenDataFromObservations(dataSet);
            }
        }

        /// <summary>
        /// Drops each concentration whose key is not a compartment name in the first parent
        /// compartment's flattened tree: with names Parent and M1, an observation holding Parent,
        /// M1 and M2 loses M2.
        /// </summary>
        private void RemoveHiddenDataFromObservations(DataSet dataSet)
        {
            var topology = this.Source.GetTopology(dataSet);

            foreach (var observation in dataSet.Data)
            {
                // Iterates over a copy so keys can be removed from the original dictionary during
                // the loop.
                foreach (var key in new Dictionary<string, double>(observation.Concentrations).Keys)
                {
                    if (!topology.ParentCompartments[0].FlattenedTree.Select(x => x.Name).Contains(key))
                    {
                        observation.Concentrations.Remove(key);
                    }
                }
            }
        }

        public void DeleteDataGroup(DataGroup dataGroup)
        {
            this.DataGroups.Remove(dataGroup);
            // When the last group goes, its topology becomes DefaultTopology, which
            // GetNewDataGroupTopology hands to the next first group.
            if (!this.DataGroups.Any())
            {
                //keep the topology of the last data group as the default one
                this.Source.DefaultTopology = this.Source.DataGroupToTopologyDictionary[dataGroup]; 
            }
            this.Source.DataGroupToTopologyDictionary.Remove(dataGroup);

            if (this.DataGroups.Any())
            {
                // The members of the deleted group move to DataGroups[0], the first group in
                // sorted order; with no group left, every assignment is cleared.
                var dataSetsToReassign = this.Source.DataGroupAssignments
                    .Where(kvp => kvp.Value == dataGroup)
                    .Select(kvp => kvp.Key)
                    .ToList(); 

                foreach (var dataSet in dataSetsToReassign)
                {
                    this.Source.DataGroupAssignments[dataSet] = this.DataGroups[0]; 
                }
            }
            else
            {
                this.Source.DataGroupAssignments.Clear();
            }

            this.Source.DataGroups = this.DataGroups.ToList(); 

            // Runs after reassignment, so each data set is checked against the topology it gets
            // from its new assignment.
            this.RemoveHiddenDataFromObservations(); 
        }

        internal DataSet AddDataSet()
        {
            // Appended to Source.Data before its page is built, so the page is added at the end
            // and selected.
            DataSet dataSet = new DataSet(this.Source);
            this.Source.Data.Add(dataSet);
            this.AddDataSet(dataSet);
            return dataSet;
        }
        
        internal void AddDataSet(DataSet dataSet)
        {
            this.AddDataSet(dataSet, true); 
        }

        private Topology GetNewDataGroupTopology(bool isFirstDataGroup, IEnumerable<DataSet> dataSets)
        {
            Topology topology;
            // The first group takes Source.DefaultTopology; any later group starts from a new
            // Topology.
            if (isFirstDataGroup)
            {
                topology = this.Source.DefaultTopology;
            }
            else
            {
                topology = new Topology();
                //copy the metabolites of the data group the data sets are currently assigned to
                var dataGroups = dataSets
                    .Select(x => this.Source.DataGroupAssignments.ContainsKey(x) ? this.Source.DataGroupAssignments[x] : null)
                    .Distinct()
                    .ToList();
                var dataGroup = dataGroups.Count == 1 ? dataGroups[0] : null;
                if (dataGroup != null)
                {
                    topology.CopyMetabolites(this.Source.DataGroupToTopologyDictionary[dataGroup]);
                }
            }
            return topology; 
        }

        //duplicates the data set and places it after the last data set duplicated from the same source
        internal DataSet DuplicateDataSet(DataSet dataSet)
        {
            DataSet duplicate = new DataSet(this.Source, dataSet);

            // The duplicate is not yet in Source.Data, so this lists only existing data sets;
            // Last() needs at least one of them.
            var sameSourceDataSets = this.Source.Data.Where(x => x.DuplicationSourceDataSetName == duplicate.DuplicationSourceDataSetName).ToList();

            // If the sets at indices 1 and 3 share the source name, the duplicate goes to index 4,
            // and its tab page goes to the same index so pages stay aligned with Source.Data.
            int insertAt = this.Source.Data.IndexOf(sameSourceDataSets.Last());

            this.Source.Data.Insert(insertAt + 1, duplicate);
            this.AddDataSet(duplicate, true, insertAt + 1);

            // AddDataSet selects nothing when given an index, so the duplicate is selected here.
            this.SelectedIndex = insertAt + 1; 

            return duplicate;
        }

        private void AddDataSet(DataSet dataSet, bool updateDataTabPage, int insertIndex = -1)
        {
            // An unassigned data set joins SelectedDataGroup only when groups exist; a null
            // SelectedDataGroup is stored as a null assignment.
            if ((this.Source.DataGroups.Count > 0) && !this.Source.DataGroupAssignments.ContainsKey(dataSet))
            {
                this.Source.DataGroupAssignments[dataSet] = this.SelectedDataGroup;
            }
            this.NotifyMultiple(new string[] { nameof(this.DataSetCount), nameof(this.SeveralDataSets), nameof(this.MultiDataSetButtonsEnabled) });
            // The topology is looked up after the assignment above, so the page uses the data
            // set's group topology.
            DataSetBindings bindings = new DataSetBindings(dataSet, this.Source, this.runnerBindings){Data ={ CurrentTopology = this.Source.GetTopology(dataSet)} };

            // Any change inside the data set's bindings marks these bindings dirty.
            bindings.BecameDirty += (s, e) => this.Dirty();

            var page = new DataTabPage(bindings, new DataGridViewProvider());
            // The data set is already in Source.Data, so an index below its count also covers a
            // duplicate placed last; -1 falls through to AddTabPage.
            if (insertIndex > -1 && insertIndex < this.Source.Data.Count) //usual case where we are duplicating an existing DataSet
            {
                this.dataPanel.InsertTabPage(insertIndex, page);
            }
            else //Usual case when we are adding a new DataSet
            {
                this.dataPanel.AddTabPage(page);
            }
            if (insertIndex == -1)
            {
                // Only the append path selects the new page: with 3 data sets SelectedIndex
                // becomes 2.
                this.SelectedIndex = this.DataSetCount - 1; //surely the last sheet is what should be selected when adding a new data sheet
                
            }
            this.Dirty();

            // UpdateAll passes false and refreshes every page itself once all pages exist.
            if (updateDataTabPage)
            {
                page.UpdateData();
            }
        }

        internal DataTabPage RemoveCurrentDataSet()
        {
            if (this.SelectedIndex < 0)
            {
                return null;
            }
            // The old index is kept to choose the next selection after the page is gone.
            int idx = this.selectedIndex;
            var target = this.dataPanel.DataTabPages[this.SelectedIndex];
            // The tab page is removed first; the data set and its group assignment leave the model
            // only if the page is a DataTabPage.
            this.dataPanel.RemoveTabPage(target);

            this.Dirty();

            if (target is DataTabPage page)
            {
                this.Source.Data.Remove(page.Bindings.Source);
                this.Source.DataGroupAssignments.Remove(page.Bindings.Source); 
                page.ClearBindings();
                this.NotifyMultiple(new string[] { nameof(this.DataSetCount), nameof(this.SeveralDataSets), nameof(this.MultiDataSetButtonsEnabled) });
                // Without this reset, removing page 0 would set SelectedIndex to 0 again and raise
                // no notification.
                this.selectedIndex = -1;//this forces SelectedIndex to be set again, so that listeners are notified
                // Selects the page before the removed one, or page 0 when the first was removed:
                // removing index 2 selects 1.
                this.SelectedIndex = idx > 0 ? idx - 1 : idx;

                // The removed data set may have been its group's last member.
                this.DeleteEmptyDataGroups(); 
                return page;
            }
            return null;
        }

        /// <summary>
        /// Brings the panel in line with Source.Data in four steps: clear every page's bindings,
        /// drop pages whose data set is gone, add pages for data sets that lack one, then refresh
        /// every page.
        /// </summary>
        public override void UpdateAll()
        {
            base.UpdateAll();

            var pagesWithBindingsToClear = this.dataPanel.DataTabPages.OfType<DataTabPage>().ToList(); 

            foreach (var page in pagesWithBindingsToClear)
            {
                page.ClearBindings();
            }

            // ToList snapshots the pages so removing them from the panel does not disturb the
            // enumeration.
            var pagesToRemove = this.dataPanel.DataTabPages.OfType<DataTabPage>().Reverse()
                .Where(x => !this.Source.Data.Contains(x.Bindings.Source)).ToList();

            foreach (var page in pagesToRemove)
            {
                this.dataPanel.RemoveTabPage(page);
            }

            var dataToAddPages = this.Source.Data.Where(x => this.FindTabPage(x) == null).ToList(); 

            foreach (var dataSetToAdd in dataToAddPages)
            {
                // New pages are always appended at the end of the panel whatever their position in
                // Source.Data, and each one added moves the selection to the last page.
                this.AddDataSet(dataSetToAdd, false); 
            }

            foreach (var tabPage in this.dataPanel.DataTabPages.OfType<DataTabPage>())
            {
                tabPage.UpdateData();
            }
        }

        internal DataTabPage FindTabPage(DataSet data)
        {
            // Matches a page by its Bindings.Source with ==; null when no page shows the data set.
            return this.dataPanel.DataTabPages.OfType<DataTabPage>().FirstOrDefault(tab => tab.Bindings.Source == data);
        }

        public override void Clear()
        {
            // Empties the panel, then the groups and selected group, then the base state.
            this.dataPanel.ClearTabPages();

            this.DataGroups.Clear();
            this.SelectedDataGroup = null;

            base.Clear();
        }
    }
}
