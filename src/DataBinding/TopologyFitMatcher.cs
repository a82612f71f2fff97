/*
 * Decides whether a completed fit sequence was run on a topology of the same shape as the current
 * one. It compares compartments and metabolites by name and count only, in any order, and does not
 * compare model types. A null sequence, initial state, current compartment or flattened tree gives
 * false.
 */
using System.Linq;

using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    public static class TopologyFitMatcher
    {
        public static bool FitSequenceMatchesCurrentTopology(CompletedFitSequence completedFitSequence, Compartment currentParentCompartment)
        {
            if (completedFitSequence?.InitialModelState == null)
            {
                return false;
            }

            var completedFitSeqTopology = completedFitSequence.InitialModelState.FlattenedTree;
            if (currentParentCompartment == null || completedFitSeqTopology == null)
            {
                return false;
            }

            var currentCompartments = currentParentCompartment.FlattenedTree;
            var fitSequenceCompartments = completedFitSequence.InitialModelState.FlattenedTree;
            // Both trees must hold the same number of compartments, and every current name must
            // appear in the fit's tree. For example, A, A1 against A, B1 fails on A1.
            if (currentCompartments.Count != fitSequenceCompartments.Count ||
                currentCompartments.Any(x => !fitSequenceCompartments.Any(y => y.Name == x.Name)))
            {
                return false;
            }

            foreach (var currentCompartment in currentCompartments)
            {
                var fitSequenceCompartment = fitSequenceCompartments.First(x => x.Name == currentCompartment.Name);
                // For each compartment, both sides must agree on having metabolites, and if they
                // do, on the count and names of those metabolites.
                if (currentCompartment.HasMetabolites != fitSequenceCompartment.HasMetabolites)
                {
                    return false;
                }

                if (currentCompartment.HasMetabolites)
                {
                    if (currentCompartment.Metabolites.Count != fitSequenceCompartment.Metabolites.Count ||
                        currentCompartment.Metabolites.Any(x => !fitSequenceCompartment.Metabolites.Any(y => y.Name == x.Name)))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
