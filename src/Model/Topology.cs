/*
 * Holds the compartment graph of a model, with one parent compartment for each ModelType value,
 * and answers questions about it. Walks go downward through Metabolites: RunOnCompartments visits
 * every parent's graph depth-first with one shared visited list, and AnyCompartment and CanFit
 * build on it. SetSinkValue and Clear touch every parent, while the other members read only the
 * first parent's tree. CopyMetabolites replaces the first parent's links with those of another
 * topology.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Norritor.Cake.CakeApp.Model
{
    public class Topology
    {
        // Helper class to allow to sort numbers 1-7, where 1 only comes in front of 10+, whereas
        // 2 goes before 10 etc.; used for sorting the displayed drop-down list.
        private class DisplayNamesSorter : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                return Compartment.NameSortComparer(x, y);
            }
        }

        public Topology()
        {
            ParentCompartments = new List<Compartment>();
            // All parents are built with the same drawing collection and sub-topology dictionary,
            // so that state is shared across model types; Clear then puts each parent into its
            // reset state.
            var drawing = new SortedCompartmentsCollection();
            var subTopologies = new Dictionary<Compartment, ModelParam>();
            foreach (ModelType model in Enum.GetValues(typeof(ModelType)))
            {
                ParentCompartments.Add(new Compartment("Parent", new CompModel(model, true), drawing, subTopologies));
            }
            Clear();
        }

        public List<Compartment> ParentCompartments { get; }

        public bool AnyPrimaryMetabolitesDfop
        {
            get { return PrimaryMetabolites.Any(x => x.Model.IsModelType(ModelType.DFOP)); }
        }

        public List<string> CompartmentNames
        {
            get
            {
                // The list comes from the first parent and is sorted in place before it is
                // returned.
                var names = ParentCompartments[0].Names;
                names.Sort(Compartment.NameSortComparer);
                return names;
            }
        }

        public List<string> CompartmentDisplayNames
        {
            get
            {
                var exportedNames = ParentCompartments[0].DisplayNames;
                // Names and DisplayNames are paired by position, so they must list compartments in
                // the same order; sorting uses the internal name and only the display name is
                // kept.
                return ParentCompartments[0].Names
                    .Zip(exportedNames, Tuple.Create)
                    .OrderBy(s => s.Item1, new DisplayNamesSorter())
                    .Select(s => s.Item2)
                    .ToList();
            }

        }

        /// <summary>
        /// ToDictionary throws on a repeated key, so names must be unique within the first parent's
        /// flattened tree.
        /// </summary>
        public IDictionary<string, string> CompartmentNamesAgainstExportedNames =>
            ParentCompartments[0].FlattenedTree.ToDictionary(x => x.Name, x => x.ExportedName);

        public void SetSinkValue(string compartmentName, bool sinkValue)
        {
            // Every parent's tree is searched, so the matching compartment under each model type
            // changes; Distinct keeps an object reached twice from being visited twice.
            foreach (var compartment in ParentCompartments.SelectMany(x => x.FlattenedTree).Where(x => x.Name == compartmentName).Distinct())
            {
                compartment.HasSink = sinkValue;
            }
        }

        /// <summary>
        /// First-parent metabolites that no other compartment in its tree also lists by name.
        /// Example: with Parent→A1, Parent→B1 and A1→B1, only A1 is primary, since B1 is also fed
        /// by A1.
        /// </summary>
        private IEnumerable<Compartment> PrimaryMetabolites
        {
            get
            {
                var parentCompartment = ParentCompartments.First();

                var compartmentsWithMetabolitesExceptParent =
                    parentCompartment.GetCompartmentListIncludingAllMetabolites()
                        .Where(x => x != parentCompartment && x.HasMetabolites);
                return
                    parentCompartment.Metabolites.Where(
                        m =>
                            !compartmentsWithMetabolitesExceptParent.SelectMany(x => x.Metabolites)
                                .Any(x => x.Name.Equals(m.Name, StringComparison.InvariantCulture)));
            }
        }

        public void Clear()
        {
            ParentCompartments.ForEach(
                c =>
                {
                    c.Metabolites.Clear();
                    c.HasSink = true;
                    c.FlowFractions.Clear();
                    c.Model.Clear();
                });
        }

        public bool AnyCompartment(Func<Compartment, bool> predicate)
        {
            // Runs the full walk and counts matches rather than stopping at the first one.
            return RunOnCompartments(predicate).Count > 0;
        }

        public List<Compartment> RunOnCompartments(Func<Compartment, bool> predicate)
        {
            var ret = new List<Compartment>();
            var processed = new List<Compartment>();
            // The processed list is shared across parents, so a compartment reachable from several
            // parents or by several routes is tested and added only once.
            foreach (var headCompartment in ParentCompartments)
            {
                CheckSubCompartments(headCompartment, predicate, ret, processed);
            }

            return ret;
        }


        public bool CanFit(DataSet data)
        {
            // Data must exist for every leaf compartment and every compartment whose model is top
            // level; one with metabolites and a non-top-level model needs none.
            return !AnyCompartment(c => (!c.HasMetabolites || c.Model.TopLevel) && !data.HasDataFor(c.Name));
        }

        public List<Compartment> GetCompartmentsToBeDeleted(Compartment compartment)
        {
            var result = new List<Compartment>();
            var subTree = compartment.FlattenedTree;
            if (ParentCompartments[0].FlattenedTree.Count(x => x.Metabolites.Contains(compartment)) > 1)
            {
                // Compartment appears as child of several others; deleting it would not actually
                // delete anything
                return result;
            }

            // A subtree member is listed only when no route to it survives outside the deleted
            // part. Example: deleting A1 with Parent→A1, A1→B1 and Parent→B1 leaves B1 out, since
            // Parent still feeds it.
            foreach (var child in subTree)
            {
                if (!IsStillActiveAfterAncestorRemoved(child, compartment))
                {
                    result.Add(child);
                }
            }
            return result;
        }

        public void CopyMetabolites(Topology source)
        {
            var topCompartment = ParentCompartments.First();
            topCompartment.Metabolites.Clear();
            // Links are taken from a new Compartment built from the source's first parent, not
            // from that parent directly; only this topology's first parent is changed.
            var metabolitesToCopy = new Compartment(source.ParentCompartments.First());
            foreach (var m in metabolitesToCopy.Metabolites)
            {
                topCompartment.Metabolites.Add(m);
            }

            topCompartment.HasSink = metabolitesToCopy.HasSink;

            topCompartment.FlowFractions.Clear();
            foreach (var ff in metabolitesToCopy.FlowFractions)
            {
                topCompartment.FlowFractions.Add(ff.Key, ff.Value);
            }
        }

        /// <summary>
        /// Recursive: a node stays active when one of its direct parents in the first parent's tree
        /// lies outside the ancestor's subtree, or when a parent inside it is itself still active;
        /// the ancestor always counts as removed.
        /// </summary>
        private bool IsStillActiveAfterAncestorRemoved(Compartment compartment, Compartment ancestor)
        {
            if (compartment == ancestor)
            {
                return false;
            }

            var whole = ParentCompartments.First().FlattenedTree;
            var subTree = ancestor.FlattenedTree;
            var parents = whole.Where(x => x.Metabolites.Contains(compartment));
            if (parents.Any(x => !subTree.Contains(x)))
            {
                return true;
            }
            return parents.Any(x => IsStillActiveAfterAncestorRemoved(x, ancestor));
        }

        private void CheckSubCompartments(Compartment headCompartment, Func<Compartment, bool> predicate, ICollection<Compartment> addTo, ICollection<Compartment> scanned)
        {
            // A compartment is marked visited before its metabolites are walked, so shared
            // metabolites and loops are handled only once.
            if (scanned.Contains(headCompartment))
            {
                return;
            }
            scanned.Add(headCompartment);

            if (predicate.Invoke(headCompartment))
            {
                addTo.Add(headCompartment);
            }

            if (!headCompartment.HasMetabolites)
            {
                return;
            }

            foreach (var metabolite in headCompartment.Metabolites)
            {
                CheckSubCompartments(metabolite, predicate, addTo, scanned);
            }
        }
    }
}
