/*
 * Checks how a Topology shares one metabolite tree among its parent compartments, and which
 * observations make a data set fittable.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Model
{
    using System.Linq;
    using Com.Norritor.Cake.CakeApp.Model;
    using Xunit;

    public class TopologyTests
    {
        [Fact]
        public void MetabolitesAndSinksAreSharedByEveryParentModel()
        {
            var topology = new Topology();
            var a1 = new Compartment("A1", new CompModel(ModelType.SFO, false));
            var a2 = new Compartment("A2", new CompModel(ModelType.SFO, false));
            // The metabolite is added only under the first parent, yet every parent must list it
            // afterwards.
            topology.ParentCompartments[0].AddMetabolite(a1);
            a1.AddMetabolite(a2);

            // The sink is switched off by the parent's name, and the change must show on every
            // parent model.
            topology.SetSinkValue("Parent", false);

            Assert.All(topology.ParentCompartments, p => Assert.Equal(new[] { "Parent", "A1", "A2" }, p.Names));
            Assert.All(topology.ParentCompartments, p => Assert.False(p.HasSink));
            // Deleting A1 also takes its descendant A2, and A1 comes first.
            Assert.Equal(new[] { a1, a2 }, topology.GetCompartmentsToBeDeleted(a1));
            Assert.Equal(new[] { "Parent", "A1", "A2" }, topology.CompartmentNames);
        }

        [Fact]
        public void DataMustCoverTheParentAndEveryLeaf()
        {
            var model = new DataModel();
            var topology = model.DefaultTopology;
            var a1 = new Compartment("A1", new CompModel(ModelType.SFO, false));
            var a2 = new Compartment("A2", new CompModel(ModelType.SFO, false));
            topology.ParentCompartments[0].AddMetabolite(a1);
            a1.AddMetabolite(a2);
            var data = new DataSet(model);
            var observation = new Observation(0, topology.CompartmentNames);
            data.Data.Add(observation);
            observation.SetValue("Parent", 100);

            // Only Parent has a value so far, and A2, the leaf, has none.
            Assert.False(topology.CanFit(data));
            observation.SetValue("A2", 0);
            // A1 still has no value, so an intermediate compartment does not need data for the fit
            // to be allowed.
            Assert.True(topology.CanFit(data));
        }
    }
}
