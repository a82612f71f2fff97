using System.Collections.Generic;
using System.Linq;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// The study: its options, data sets, data groups with their topologies, and the fit options.
    /// Data sets in no group, and everything while there are no groups, use the default topology.
    /// </summary>
    public class DataModel
    {
        public DataModel()
        {
            StudyOptions = new StudyOptions();
            FitOptions = new FitOptions();
            Data = new List<DataSet>();
            DataGroups = new List<DataGroup>();
            DataGroupAssignments = new Dictionary<DataSet, DataGroup>();
            DataGroupToTopologyDictionary = new Dictionary<DataGroup, Topology>();
            DefaultTopology = new Topology();
            ComponentNameMap = new Dictionary<string, string>();
        }

        public StudyOptions StudyOptions { get; }

        public FitOptions FitOptions { get; private set; }

        public List<DataSet> Data { get; }

        public List<DataGroup> DataGroups { get; set; }

        public Dictionary<DataSet, DataGroup> DataGroupAssignments { get; }

        public Dictionary<DataGroup, Topology> DataGroupToTopologyDictionary { get; }

        public Topology DefaultTopology { get; set; }

        /// <summary>
        /// Compartment name to the name the user gave it.
        /// </summary>
        public Dictionary<string, string> ComponentNameMap { get; }

        /// <summary>
        /// The fits of the study.
        /// </summary>
        public List<CompletedFitSequence> CompletedFits { get; } = new List<CompletedFitSequence>();

        /// <summary>
        /// The topology of the data set's group, or the default one when it has none.
        /// </summary>
        public Topology GetTopology(DataSet dataSet)
        {
            return dataSet != null && DataGroupAssignments.TryGetValue(dataSet, out var dataGroup)
                ? GetTopology(dataGroup)
                : DefaultTopology;
        }

        /// <summary>
        /// The group's topology; no group (null) or one without a topology gives the default one.
        /// </summary>
        public Topology GetTopology(DataGroup dataGroup)
        {
            return dataGroup != null && DataGroupToTopologyDictionary.TryGetValue(dataGroup, out var topology)
                ? topology
                : DefaultTopology;
        }

        /// <summary>
        /// The topologies the data sets use, each once.
        /// </summary>
        public IEnumerable<Topology> GetTopologies(IEnumerable<DataSet> dataSets)
        {
            return dataSets.Select(GetTopology).Distinct().ToList();
        }

        /// <summary>
        /// Empties the study in place for a new one: this object stays, since every binding holds
        /// on to it. The completed fits are left to whoever clears the fit reports.
        /// </summary>
        public void Clear()
        {
            StudyOptions.Clear();
            FitOptions = new FitOptions();
            Data.Clear();
            DataGroups = new List<DataGroup>();
            DataGroupAssignments.Clear();
            DataGroupToTopologyDictionary.Clear();
            DefaultTopology = new Topology();
            ComponentNameMap.Clear();
        }

        public Compartment GetParentCompartment(DataGroup dataGroup)
        {
            return GetTopology(dataGroup).ParentCompartments[0];
        }
    }
}
