/*
 * Builds the ordered fit steps that fit a parent compartment and then its metabolites, one
 * generation at a time. Each newly reached compartment is first fitted alone, with all earlier
 * compartments fixed, and then every compartment added so far is fitted together. For example,
 * with P → A, P → B and A → C, the steps are {P}, {P fixed, A}, {P fixed, B}, {P, A, B}, {P, A, B
 * fixed, C} and then all four compartments together.
 */
using Com.Norritor.Cake.CakeApp.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.Execution
{
    public class FitSequence : AbstractFitSequence
    {
        private Compartment rootCompartment;
        public FitSequence(Compartment root)
        {
            rootCompartment = root;
            ConstructFitSequence();
        }

        /// <summary>
        /// Gets or sets the compartment to use as the start point of fitting by this instance
        /// </summary>
        public Compartment RootCompartment
        {
            get { return rootCompartment; }
            set
            {
                if (Running)
                    throw new InvalidOperationException("Cannot change the compartment while a fit is running");

                // The root is stored before the sequence is rebuilt, so the new steps are built
                // from this compartment.
                rootCompartment = value;
                ConstructFitSequence();
            }
        }

        protected override void PrepareFitSteps()
        {
            var compartmentsAdded = new List<Compartment>(){rootCompartment};
            var alreadyAdded = new List<Compartment>();
            var allCompartments = rootCompartment.GetCompartmentListIncludingAllMetabolites();

            while (compartmentsAdded.Any())
            {
                // Sorting by name keeps the step order the same on every run, whatever order the
                // tree lists its metabolites in.
                var addingThisStep = compartmentsAdded.OrderBy(x => x.Name).ToList();
                foreach (var newCompartment in addingThisStep)
                {
                    // No isolated step is added in the first round, because the root has no fixed
                    // predecessors and the combined step below already fits it alone.
                    if (alreadyAdded.Any())
                    {
                        var setStates = alreadyAdded.ToDictionary(x => x.Name, x => FitState.FIXED);
                        setStates.Add(newCompartment.Name, FitStateForCompartment(newCompartment, alreadyAdded.Concat(new[] { newCompartment })));
                        FitSteps.Add(new FitStep(rootCompartment, setStates, false));
                    }
                }

                alreadyAdded.AddRange(addingThisStep);

                FitSteps.Add(new FitStep(rootCompartment, alreadyAdded.ToDictionary(x => x.Name, x => FitStateForCompartment(x, alreadyAdded)), false));

                // A compartment becomes eligible in the next round only once every compartment
                // listing it as a metabolite has been added, so a metabolite with two parents
                // waits for both. The loop ends when nothing is eligible.
                compartmentsAdded = (from remainingCompartment in allCompartments.Where(x => !alreadyAdded.Contains(x)).ToList()
                                           let unfittedParents = allCompartments.Where(x => x.HasMetabolites && x.Metabolites.Contains(remainingCompartment) && !alreadyAdded.Contains(x))
                                           where !unfittedParents.Any()
                                           select remainingCompartment).ToList();
            }
        }

        /// <summary>
        /// Implicit flow fraction keys are taken out before the base class applies the initial
        /// values, so no initial value is applied to them.
        /// </summary>
        protected override void ApplyInitialValues(int stepNumber)
        {
            // remove the implicit flow fractions from the initial values dictionary
            foreach (var implicitFlowFraction in rootCompartment.FlattenedTree.SelectMany(x => x.ImplicitFlowFractionsMap.Keys).Distinct())
                if (InitialValues.ContainsKey(implicitFlowFraction))
                    InitialValues.Remove(implicitFlowFraction);
            base.ApplyInitialValues(stepNumber);
        }
    }
}
