using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Com.Norritor.Cake.CakeApp.IO;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// A node of the topology: a compartment with its kinetic model, the metabolites it forms and
    /// the fraction of its outflow going to each of them. Whatever does not flow to a metabolite
    /// goes to the sink; without a sink (real or pseudo) the fractions must sum to one, so the
    /// last one is implied by the others.
    /// </summary>
    public class Compartment : IDrawableCompartment, INotifyPropertyChanged
    {
        private const double DefaultFlowFraction = 0.5;

        private string exportedName;
        private bool hasSink;

        public Compartment(string name, CompModel model)
            : this(name, model, new SortedCompartmentsCollection(), new Dictionary<Compartment, ModelParam>())
        {
        }

        /// <summary>
        /// The collections are taken as they are, not copied, so compartments built with the same
        /// ones share their metabolites and flow fractions (as the parents of a Topology do).
        /// </summary>
        public Compartment(string name, CompModel model, SortedCompartmentsCollection metabolites, Dictionary<Compartment, ModelParam> flowFractions)
        {
            Name = name;
            exportedName = name;
            Model = model;
            Metabolites = metabolites;
            FlowFractions = flowFractions;
            hasSink = true;
        }

        /// <summary>
        /// Copies the whole subtree: every compartment below, its model parameters and flow
        /// fractions are new objects, so changing the copy leaves the source tree as it was. A
        /// compartment reached through several parents is copied once.
        /// </summary>
        public Compartment(Compartment source)
            : this(source, new Dictionary<Compartment, Compartment>())
        {
        }

        private Compartment(Compartment source, IDictionary<Compartment, Compartment> copies)
            : this(source.Name, new CompModel(source.Model))
        {
            copies[source] = this;
            exportedName = source.ExportedName;
            hasSink = source.HasSink;
            HasPseudoSink = source.HasPseudoSink;
            foreach (var metabolite in source.Metabolites)
            {
                if (!copies.TryGetValue(metabolite, out var copy))
                {
                    copy = new Compartment(metabolite, copies);
                }

                Metabolites.Add(copy);
                if (source.FlowFractions.TryGetValue(metabolite, out var flowFraction))
                {
                    FlowFractions[copy] = new ModelParam(flowFraction);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }

        /// <summary>
        /// The name the user gives the compartment; it is shown and exported in place of Name.
        /// </summary>
        public string ExportedName
        {
            get => exportedName;
            set
            {
                if (exportedName != value)
                {
                    exportedName = value;
                    OnPropertyChanged(nameof(ExportedName));
                }
            }
        }

        public CompModel Model { get; private set; }

        public SortedCompartmentsCollection Metabolites { get; }

        /// <summary>
        /// Fraction of this compartment's outflow that goes to each metabolite.
        /// </summary>
        public Dictionary<Compartment, ModelParam> FlowFractions { get; }

        public bool HasMetabolites => Metabolites.Count > 0;

        public bool HasSink
        {
            get => hasSink;
            set
            {
                if (hasSink != value)
                {
                    hasSink = value;
                    OnPropertyChanged(nameof(HasSink));
                }
            }
        }

        /// <summary>
        /// Set by a fit step that leaves metabolites out: their share then goes to a sink the
        /// user did not draw.
        /// </summary>
        public bool HasPseudoSink { get; set; }

        /// <summary>
        /// This compartment and every compartment below it, depth first, each once.
        /// </summary>
        public List<Compartment> FlattenedTree
        {
            get
            {
                var result = new List<Compartment>();
                AddSubtreeTo(result);
                return result;
            }
        }

        /// <summary>
        /// Internal names of the flattened tree, as a new list each time.
        /// </summary>
        public List<string> Names => FlattenedTree.Select(x => x.Name).ToList();

        /// <summary>
        /// Exported names of the flattened tree, in the same order as Names.
        /// </summary>
        public List<string> DisplayNames => FlattenedTree.Select(x => x.ExportedName).ToList();

        /// <summary>
        /// For every compartment in the tree that has metabolites but no sink, the name of the
        /// flow fraction to its last metabolite mapped to the names of its other flow fractions;
        /// the implicit one is one minus their sum.
        /// </summary>
        public IDictionary<string, IEnumerable<string>> ImplicitFlowFractionsMap
        {
            get
            {
                var result = new Dictionary<string, IEnumerable<string>>();
                foreach (var compartment in FlattenedTree.Where(x => x.HasMetabolites && !x.HasSink && !x.HasPseudoSink))
                {
                    var names = compartment.Metabolites.Select(x => FlowFractionName(compartment, x)).ToList();
                    result[names.Last()] = names.Take(names.Count - 1).ToList();
                }

                return result;
            }
        }

        IEnumerable<IDrawableCompartment> IDrawableCompartment.DrawableFlattenedTree => FlattenedTree;

        IEnumerable<IDrawableCompartment> IDrawableCompartment.DrawableMetabolites => Metabolites;

        /// <summary>
        /// Orders compartment names with Parent first, then by letters and then by number, so
        /// that A2 comes before A10.
        /// </summary>
        public static int NameSortComparer(string x, string y)
        {
            if (x == y)
            {
                return 0;
            }

            if (x == "Parent" || y == "Parent")
            {
                return x == "Parent" ? -1 : 1;
            }

            var mx = Regex.Match(x, @"^(\D*)(\d+)$");
            var my = Regex.Match(y, @"^(\D*)(\d+)$");
            if (mx.Success && my.Success && mx.Groups[1].Value == my.Groups[1].Value)
            {
                var byNumber = decimal.Parse(mx.Groups[2].Value).CompareTo(decimal.Parse(my.Groups[2].Value));
                if (byNumber != 0)
                {
                    return byNumber;
                }
            }

            return string.CompareOrdinal(x, y);
        }

        /// <summary>
        /// Replaces the characters that would split a column header in a data file.
        /// </summary>
        public static string AdjustCompartmentName(string name)
        {
            return DataSetCsvIo.AllowedDelimiters.Concat(new[] { '"' })
                .Aggregate(name, (current, c) => current.Replace(c, '_'));
        }

        public List<Compartment> GetCompartmentListIncludingAllMetabolites()
        {
            return FlattenedTree;
        }

        public IEnumerable<string> GetDfopMetaboliteNames()
        {
            return FlattenedTree.Where(x => x != this && x.Model.IsModelType(ModelType.DFOP)).Select(x => x.Name).ToList();
        }

        /// <summary>
        /// Adds the metabolite with a new flow fraction, unless it is one already.
        /// </summary>
        public void AddMetabolite(Compartment metabolite)
        {
            if (Metabolites.Contains(metabolite))
            {
                return;
            }

            Metabolites.Add(metabolite);
            FlowFractions[metabolite] = new ModelParam(DefaultFlowFraction, 0, 1);
            OnPropertyChanged(nameof(Metabolites));
        }

        public void RemoveMetabolite(Compartment metabolite)
        {
            Metabolites.Remove(metabolite);
            FlowFractions.Remove(metabolite);
            OnPropertyChanged(nameof(Metabolites));
        }

        public void ResetName()
        {
            ExportedName = Name;
        }

        /// <summary>
        /// Switches to a DFOP model: the one given (kept from an earlier switch) or a new one
        /// that takes over the current M0.
        /// </summary>
        public void ChangeToDfop(CompModel dfopModel)
        {
            ChangeModel(dfopModel, ModelType.DFOP);
        }

        public void ChangeToSfo(CompModel sfoModel)
        {
            ChangeModel(sfoModel, ModelType.SFO);
        }

        /// <summary>
        /// Writes copies of the parameters of the whole tree under the names the fit uses:
        /// "&lt;name&gt;_0" for M0, "&lt;parameter&gt;_&lt;name&gt;" for the others and
        /// "f_&lt;from&gt;_to_&lt;to&gt;" for flow fractions.
        /// </summary>
        public void SaveParameterStateTo(Dictionary<string, ModelParam> parameters)
        {
            foreach (var compartment in FlattenedTree)
            {
                foreach (var parameter in compartment.Model.Parameters)
                {
                    var key = parameter.Key == ModelParameterNames.M0
                        ? compartment.Name + "_0"
                        : parameter.Key + "_" + compartment.Name;
                    parameters[key] = new ModelParam(parameter.Value);
                }

                foreach (var metabolite in compartment.Metabolites.Where(x => compartment.FlowFractions.ContainsKey(x)))
                {
                    parameters[FlowFractionName(compartment, metabolite)] = new ModelParam(compartment.FlowFractions[metabolite]);
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }

        private static string FlowFractionName(Compartment from, Compartment to)
        {
            return "f_" + from.Name + "_to_" + to.Name;
        }

        private void ChangeModel(CompModel model, ModelType type)
        {
            if (model == null)
            {
                model = new CompModel(type, Model.TopLevel);
                model.Parameters[ModelParameterNames.M0] = new ModelParam(Model.M0);
            }

            Model = model;
            OnPropertyChanged(nameof(Model));
        }

        private void AddSubtreeTo(List<Compartment> result)
        {
            if (result.Contains(this))
            {
                return;
            }

            result.Add(this);
            foreach (var metabolite in Metabolites)
            {
                metabolite.AddSubtreeTo(result);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
