/*
 * Exposes the metabolite parameters of the current topology to bound UI, along with the SFO/DFOP
 * switch of the A1, B1 and C1 metabolites. CurrentTopology must be set before any of these members
 * is read, because each one dereferences it and its parent compartments. When a metabolite's model
 * is switched, the model being left goes into a per-metabolite cache, and the cache of the other
 * kind is handed to the change, so toggling back and forth reuses earlier models. Each real switch
 * then raises CompartmentModelChanged. Parameter lists are returned as arrays of bindings, ordered
 * by the bindings' own comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    public class ParameterPanelBindings : BaseBindings
    {
        private readonly DataModel source;

        private ColorScheme                      dataGroupColorScheme;
        /// <summary>
        /// These fields hold the models that A1, B1 and C1 had just before each switch, one field
        /// per direction. A field stays null until its metabolite is first switched away from that
        /// type, and every field lasts for the life of this instance.
        /// </summary>
        private CompModel a1CachedSfoModel;
        private CompModel a1CachedDfopModel;
        private CompModel b1CachedSfoModel;
        private CompModel b1CachedDfopModel;
        private CompModel c1CachedSfoModel;
        private CompModel c1CachedDfopModel;
        
        public ColorScheme DataGroupColorScheme
        {
            get => dataGroupColorScheme;
            set
            {
                dataGroupColorScheme = value;
                // Raised on every set, even when the same scheme is assigned again.
                NotifyPropertyChanged(nameof(DataGroupColorScheme));
            }
        }
        
        public IList<IModelParamBinding> MetaboliteParameters
        {
            get
            {
                // Only the first parent compartment is walked, and an empty ParentCompartments
                // fails here.
                var comp = CurrentTopology.ParentCompartments[0];
                var list = new List<IModelParamBinding>();
                var seen = new List<Compartment>();
                // The parent itself contributes no bindings; only the metabolites below it do,
                // each one once.
                AddChildrenToList(list, comp, seen);
                // Sorting relies on each binding's IComparable implementation. A
                // PrefixedModelParamBinding compares its prefixed Name, so for example "A1 k"
                // sorts before "B1 k".
                list.Sort();
                // An array: Mono's grids take the columns of a list from its first item, which the
                // other binding types then fail; of an array they take the element type.
                return list.ToArray();
            }
        }

        public Topology CurrentTopology { get; set; }

        public event EventHandler<CompartmentModelChangedEventArgs> CompartmentModelChanged;

        internal ParameterPanelBindings(DataModel source)
        {
            this.source = source;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when at least one of A1, B1 and C1 is
        /// both primary and currently DFOP.
        /// </summary>
        public bool AnyPrimaryMetaboliteIsDfop => A1IsPrimaryMetabolite && A1IsChangedToDfop ||
                                                  B1IsPrimaryMetabolite && B1IsChangedToDfop ||
                                                  C1IsPrimaryMetabolite && C1IsChangedToDfop;

        /// <summary>
        /// A1IsPrimaryMetabolite determines if A1 is a primary metabolite.
        /// </summary>
        public bool A1IsPrimaryMetabolite
        {
            get => CompartmentIsPrimaryMetabolite("A1");
        }

        /// <summary>
        /// A1IsChangedToDfop determines if A1 is set to DFOP.
        /// </summary>
        public bool A1IsChangedToDfop
        {
            get
            {
                // Only the direct metabolites of each parent compartment are searched, and the
                // first one named A1 wins; no match reads as false.
                var a1 = CurrentTopology.ParentCompartments
                                        .SelectMany(x => x.Metabolites)
                                        .FirstOrDefault(x => x.Name == "A1");
                return a1 != null && a1.Model.Type.Equals(ModelType.DFOP);
            }
            set
            {
                var a1 = CurrentTopology.ParentCompartments
                                        .SelectMany(x => x.Metabolites)
                                        .FirstOrDefault(x => x.Name == "A1");

                if (a1 == null)
                {
                    return;
                }

                // Only a real change of type acts: true on an SFO model, or false on a DFOP one.
                // Any other combination, including a model type that is neither, leaves the model,
                // the caches and the event untouched.
                if (value && a1.Model.Type == ModelType.SFO)
                {
                    // The outgoing model is cached before the switch so that a later false can
                    // hand it back. The DFOP cache passed here stays null until A1 has once been
                    // switched from DFOP to SFO.
                    a1CachedSfoModel = a1.Model;
                    a1.ChangeToDfop(a1CachedDfopModel);
                    // Raised after the switch, so handlers see the new model.
                    OnCompartmentModelChanged(new CompartmentModelChangedEventArgs("A1", ModelType.SFO, ModelType.DFOP));
                }
                else if (!value && a1.Model.Type == ModelType.DFOP)
                {
                    a1CachedDfopModel = a1.Model;
                    a1.ChangeToSfo(a1CachedSfoModel);
                    OnCompartmentModelChanged(new CompartmentModelChangedEventArgs("A1", ModelType.DFOP, ModelType.SFO));
                }

            }
        }

        /// <summary>
        /// B1IsPrimaryMetabolite determines if B1 is a primary metabolite.
        /// </summary>
        public bool B1IsPrimaryMetabolite
        {
            get => CompartmentIsPrimaryMetabolite("B1");
        }

        /// <summary>
        /// B1IsChangedToDfop determines if B1 is set to DFOP.
        /// </summary>
        public bool B1IsChangedToDfop
        {
            // Same steps as A1IsChangedToDfop, applied to the metabolite named B1 and its own pair
            // of caches.
            get
            {
                var b1 = CurrentTopology.ParentCompartments
                                        .SelectMany(x => x.Metabolites)
                                        .FirstOrDefault(x => x.Name == "B1");
                return b1 != null && b1.Model.Type.Equals(ModelType.DFOP);
            }
            set
            {
                var b1 = CurrentTopology.ParentCompartments
                                        .SelectMany(x => x.Metabolites)
                                        .FirstOrDefault(x => x.Name == "B1");

                if (b1 == null)
                {
                    return;
                }

                if (value && b1.Model.Type == ModelType.SFO)
                {
                    b1CachedSfoModel = b1.Model;
                    b1.ChangeToDfop(b1CachedDfopModel);
                    OnCompartmentModelChanged(new CompartmentModelChangedEventArgs("B1", ModelType.SFO, ModelType.DFOP));
                }
                else if (!value && b1.Model.Type == ModelType.DFOP)
                {
                    b1CachedDfopModel = b1.Model;
                    b1.ChangeToSfo(b1CachedSfoModel);
                    OnCompartmentModelChanged(new CompartmentModelChangedEventArgs("B1", ModelType.DFOP, ModelType.SFO));
                }

            }
        }

        /// <summary>
        /// C1IsPrimaryMetabolite determines if C1 is a primary metabolite.
        /// </summary>
        public bool C1IsPrimaryMetabolite
        {
            get => CompartmentIsPrimaryMetabolite("C1");
        }

        /// <summary>
        /// C1IsChangedToDfop determines if C1 is set to DFOP.
        /// </summary>
        public bool C1IsChangedToDfop
        {
            // Same steps as A1IsChangedToDfop, applied to the metabolite named C1 and its own pair
            // of caches.
            get
            {
                var c1 = CurrentTopology.ParentCompartments
                                        .SelectMany(x => x.Metabolites)
                                        .FirstOrDefault(x => x.Name == "C1");
                return c1 != null && c1.Model.Type.Equals(ModelType.DFOP);
            }
            set
            {
                var c1 = CurrentTopology.ParentCompartments
                                        .SelectMany(x => x.Metabolites)
                                        .FirstOrDefault(x => x.Name == "C1");

                if (c1 == null)
                {
                    return;
                }

                if (value && c1.Model.Type == ModelType.SFO)
                {
                    c1CachedSfoModel = c1.Model;
                    c1.ChangeToDfop(c1CachedDfopModel);
                    OnCompartmentModelChanged(new CompartmentModelChangedEventArgs("C1", ModelType.SFO, ModelType.DFOP));
                }
                else if (!value && c1.Model.Type == ModelType.DFOP)
                {
                    c1CachedDfopModel = c1.Model;
                    c1.ChangeToSfo(c1CachedSfoModel);
                    OnCompartmentModelChanged(new CompartmentModelChangedEventArgs("C1", ModelType.DFOP, ModelType.SFO));
                }

            }
        }
        /// <summary>
        /// CompartmentIsPrimaryMetabolite returns bool if the compartment name is a primary metabolite or not
        /// </summary>
        private bool CompartmentIsPrimaryMetabolite(string name)
        {
            // First throws when there are no parent compartments, and only the first one is
            // considered.
            var topCompartment = CurrentTopology.ParentCompartments.First();

            // Every compartment under the top one that has metabolites of its own.
            var children = topCompartment.GetCompartmentListIncludingAllMetabolites()
                                         .Where(x => x != topCompartment && x.HasMetabolites);
            // A name is primary only when the top compartment lists it directly and no compartment
            // below also lists it; the comparison is case-sensitive. Example: the top holds A1 and
            // B1, and A1 holds B1; A1 is primary, B1 is not.
            if (topCompartment.HasMetabolites && topCompartment.Metabolites.Exists(x => x.Name.Equals(name, StringComparison.InvariantCulture)))
            {
                return !children
                      .SelectMany(x => x.Metabolites)
                      .Any(x => x.Name.Equals(name, StringComparison.InvariantCulture));
            }
            else
            {
                return false;
            }
        }

        private void OnCompartmentModelChanged(CompartmentModelChangedEventArgs eventArgs)
        {
            CompartmentModelChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Depth first, so a metabolite's own metabolites are added before it. The seen list keeps
        /// a compartment reached through two parents from being added twice. Each metabolite's
        /// bindings are built with its ExportedName plus a space as the prefix.
        /// </summary>
        private void AddChildrenToList(List<IModelParamBinding> list, Compartment comp, List<Compartment> seen)
        {
            foreach (var metab in comp.Metabolites)
            {
                if (!seen.Contains(metab))
                {
                    AddChildrenToList(list, metab, seen);
                    list.AddRange(ModelParamBinding.GetBindingList(metab, metab.ExportedName + " "));
                    seen.Add(metab);
                }
            }
        }

        /// <summary>
        /// Uses the given topology, not CurrentTopology. Single throws when no parent compartment,
        /// or more than one, has modelType. It passes an empty prefix, where MetaboliteParameters
        /// passes the metabolite's ExportedName and a space.
        /// </summary>
        internal IList<IModelParamBinding> GetModelParameterSource(ModelType modelType, Topology topology)
        {
            // An array, for the reason MetaboliteParameters gives.
            return ModelParamBinding.GetBindingList(topology.ParentCompartments.Single(x => x.Model.Type == modelType), string.Empty).ToArray();
        }
    }
}
