/*
 * Tests Compartment trees. They check that copies are deep, that flow fractions follow sink and
 * metabolite changes, that model switches keep or restore state, and how names sort.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using Com.Norritor.Cake.CakeApp.DataBinding;
    using Com.Norritor.Cake.CakeApp.Model;
    using Xunit;

    public class CompartmentTests
    {
        /// <summary>
        /// Gives an SFO compartment with the false flag, as the tests use for metabolites.
        /// </summary>
        private static Compartment Metabolite(string name) => new Compartment(name, new CompModel(ModelType.SFO, false));

        [Fact]
        public void CopyHasItsOwnTreeParametersAndFlowFractions()
        {
            var topology = new Topology();
            var parent = topology.ParentCompartments[0];
            var a1 = Metabolite("A1");
            var b1 = Metabolite("B1");
            parent.AddMetabolite(a1);
            parent.AddMetabolite(b1);
            // B1 hangs under both Parent and A1, so the tree shares one node. The copy must keep
            // that node shared.
            a1.AddMetabolite(b1);
            parent.FlowFractions[a1].InitialValue = 0.3;

            // The copy constructor copies the whole tree. Every change below is made on the copy,
            // and the asserts check that the originals did not change.
            var copy = new Compartment(parent);
            var copyA1 = copy.Metabolites.Single(x => x.Name == "A1");
            copy.Model.M0.InitialValue = 50;
            copy.FlowFractions[copyA1].IsFixed = true;
            copyA1.Metabolites.Clear();

            Assert.Equal(new[] { "Parent", "A1", "B1" }, copy.Names);
            // The shared B1 is copied once, so the same copy appears both as a direct metabolite
            // and in the flattened tree.
            Assert.Same(copy.Metabolites.Single(x => x.Name == "B1"), copy.FlattenedTree.Single(x => x.Name == "B1"));
            Assert.Equal(0.3, copy.FlowFractions[copyA1].InitialValue);
            // The original's M0 stays at 100, the value it started with.
            Assert.Equal(100, parent.Model.M0.InitialValue);
            Assert.False(parent.FlowFractions[a1].IsFixed);
            Assert.Contains(b1, a1.Metabolites);
            Assert.DoesNotContain(copy.FlattenedTree, x => x == a1 || x == b1);
        }

        [Fact]
        public void WithoutSinkTheLastFlowFractionIsImpliedByTheOthers()
        {
            var parent = new Compartment("Parent", new CompModel(ModelType.SFO, true));
            var a1 = Metabolite("A1");
            var b1 = Metabolite("B1");
            parent.AddMetabolite(b1);
            parent.AddMetabolite(a1);
            Assert.Empty(parent.ImplicitFlowFractionsMap);

            // B1 was added before A1, yet B1's fraction is the implied one. Here "last" follows
            // name order, not insertion order.
            parent.HasSink = false;

            Assert.Equal(new[] { "f_Parent_to_A1" }, parent.ImplicitFlowFractionsMap["f_Parent_to_B1"]);
            // Only explicit flow fractions get a binding, so the implied one to B1 has none.
            Assert.Equal(new[] { "flow to A1" }, FlowFractionBinding.GetBindingList(parent, string.Empty).Select(x => x.Name));
            var saved = new Dictionary<string, ModelParam>();
            parent.SaveParameterStateTo(saved);
            // Saved order is the parent's own parameters, then its flow fractions including the
            // implicit one, then each metabolite in name order.
            Assert.Equal(new[] { "Parent_0", "k_Parent", "f_Parent_to_A1", "f_Parent_to_B1", "A1_0", "k_A1", "B1_0", "k_B1" }, saved.Keys);
        }

        [Fact]
        public void RenamingAMetaboliteRenamesItsFlowAndRemovingItDropsTheFlowFraction()
        {
            var parent = new Compartment("Parent", new CompModel(ModelType.SFO, true));
            var a1 = Metabolite("A1");
            parent.AddMetabolite(a1);
            var binding = FlowFractionBinding.GetBindingList(parent, string.Empty).Single();

            // The binding was taken before the rename and the removal. Its name follows the
            // exported name even after the metabolite leaves.
            a1.ExportedName = "M1";
            parent.RemoveMetabolite(a1);

            Assert.Equal("flow to M1", binding.Name);
            Assert.False(parent.HasMetabolites);
            Assert.Empty(parent.FlowFractions);
        }

        [Fact]
        public void SwitchingToDfopKeepsM0AndSwitchingBackRestoresTheCachedModel()
        {
            var a1 = Metabolite("A1");
            var sfo = a1.Model;
            sfo.M0.InitialValue = 2;

            // Passing null means there is no cached DFOP model, so a new one is built that carries
            // over M0 = 2.
            a1.ChangeToDfop(null);
            Assert.Equal(new[] { "M0", "k1", "k2", "g" }, a1.Model.Parameters.Keys);
            Assert.Equal(2, a1.Model.M0.InitialValue);

            // Passing the earlier model restores that exact instance, not a copy.
            a1.ChangeToSfo(sfo);
            Assert.Same(sfo, a1.Model);
        }

        [Fact]
        public void NamesSortWithParentFirstAndNumbersByValue()
        {
            var names = new List<string> { "A10", "B1", "A2", "Parent", "A1" };
            // A10 sorts after A2 because the digits compare by value (10 > 2). Parent sorts first
            // whatever the letters.
            names.Sort(Compartment.NameSortComparer);
            Assert.Equal(new[] { "Parent", "A1", "A2", "A10", "B1" }, names);
        }
    }
}
