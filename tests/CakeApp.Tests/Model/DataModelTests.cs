/*
 * Tests how DataModel picks a topology for data sets and groups, and how data sets are named and
 * duplicated.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Model
{
    using System.Linq;
    using Com.Norritor.Cake.CakeApp.Model;
    using Xunit;

    public class DataModelTests
    {
        [Fact]
        public void DataSetsUseTheirGroupsTopologyAndTheDefaultOtherwise()
        {
            var model = new DataModel();
            var grouped = new DataSet(model);
            model.Data.Add(grouped);
            var ungrouped = new DataSet(model);
            model.Data.Add(ungrouped);
            var group = new DataGroup("Group 1", DataGroupColorSchemes.ColorSchemes.First());
            var topology = new Topology();
            model.DataGroupToTopologyDictionary[group] = topology;
            model.DataGroupAssignments[grouped] = group;

            Assert.Same(topology, model.GetTopology(grouped));
            Assert.Same(model.DefaultTopology, model.GetTopology(ungrouped));
            // A null group falls back to the default topology.
            Assert.Same(model.DefaultTopology, model.GetTopology((DataGroup)null));
            Assert.Same(topology.ParentCompartments[0], model.GetParentCompartment(group));
            // Topologies come back once each, in the order their data sets first appear.
            Assert.Equal(new[] { topology, model.DefaultTopology }, model.GetTopologies(new[] { grouped, ungrouped, grouped }));
            // Unnamed sets are numbered by their position in the model: 1 and 2.
            Assert.Equal(new[] { "Data Set 1", "Data Set 2" }, model.Data.Select(x => x.Name));
        }

        [Fact]
        public void ADuplicateCopiesTheObservationsAndGroupsWithItsSource()
        {
            var model = new DataModel();
            var source = new DataSet(model);
            model.Data.Add(source);
            var observation = new Observation(3, new[] { "Parent" });
            observation.SetValue("Parent", 70);
            source.Data.Add(observation);

            // Duplicating copies the observations, so a later edit to the copy leaves the source
            // at 70.
            var copy = new DataSet(model, source);
            model.Data.Add(copy);
            var copyOfCopy = new DataSet(model, copy);
            copy.Data[0].SetValue("Parent", 10);

            // A copy of a copy is named after the first source with the next number, and it
            // records that first source, not its direct source.
            Assert.Equal("Data Set 1 (3)", copyOfCopy.Name);
            Assert.Equal(source.Name, copyOfCopy.DuplicationSourceDataSetName);
            Assert.Equal(70, source.Data[0].GetValue("Parent"));
            Assert.True(source.HasDataFor("Parent"));
            Assert.False(source.HasDataFor("A1"));
        }
    }
}
