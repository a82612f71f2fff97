/*
 * Exposes one flow-fraction ModelParam of a parent compartment as an editable parameter binding.
 * It keeps the initial value inside its limits and the limits ordered, and it signals dirty on
 * every effective change. GetBindingList builds one binding per destination compartment,
 * optionally wraps it with a prefix, and forwards each binding's BecameDirty to the static
 * ParameterBecameDirty event. Name follows the destination's ExportedName through its
 * PropertyChanged event.
 */
namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Utilities;
    using Model;

    public class FlowFractionBinding : BaseBindings, IModelParamBinding
    {
        private readonly ModelParam source;

        /// <summary>
        /// Static, so one subscription hears dirty signals from every flow-fraction binding created
        /// through GetFfBinding.
        /// </summary>
        public static event EventHandler ParameterBecameDirty;

        private FlowFractionBinding(Compartment source, Compartment dest)
        {
            // The edited parameter is the entry stored under dest in the parent's FlowFractions
            // dictionary.
            this.source = source.FlowFractions[dest];
            dest.PropertyChanged += Dest_PropertyChanged;
            Name = "flow to " + dest.ExportedName;
        }

        private void Dest_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Compartment dest = sender as Compartment;
            if (dest != null && e.PropertyName == "ExportedName")
            {
                Name = "flow to " + dest.ExportedName;
                NotifyPropertyChanged("Name");
            }
        }

        public bool Fixed
        {
            get { return source.IsFixed; }
            set
            {
                // Setting the current value again raises no notification and no dirty signal.
                if (source.IsFixed != value)
                {
                    source.IsFixed = value;
                    NotifyPropertyChanged("Fixed");
                    Dirty();
                }
            }
        }
        public string Name { get; private set; }
        public double InitialValue
        {
            get
            {
                return source.InitialValue;
            }
            set
            {
                if (source.InitialValue != value)
                {
                    // Clamps into the limits, e.g. lower 0 and upper 1 turn 1.5 into 1; a null
                    // limit is not enforced.
                    if (LowerLimit != null && value < LowerLimit)
                    {
                        value = (double)LowerLimit;
                    }
                    else if (UpperLimit != null && value > UpperLimit)
                    {
                        value = (double)UpperLimit;
                    }

                    source.InitialValue = value;
                    NotifyPropertyChanged("InitialValue");
                    Dirty();
                }
            }
        }
        public double? UpperLimit
        {
            get
            {
                return source.UpperLimit;
            }
            set
            {
                if (source.UpperLimit != value)
                {
                    source.UpperLimit = value;
                    NotifyPropertyChanged("UpperLimit");
                    if (value != null)
                    {
                        // An upper limit at or below the lower one pushes the lower limit down by
                        // max(|value|/10, 0.1). For example, upper 0.5 against lower 0.8 sets
                        // lower to 0.4, which no longer triggers the reverse adjustment.
                        if (LowerLimit != null && value <= LowerLimit)
                            LowerLimit = (double)value - Math.Max(Math.Abs((double)value) / 10.0, 0.1);

                    }

                    // Pulls the initial value down to the new upper limit; the lower-limit setter
                    // above may already have moved it.
                    if (value != null && InitialValue > value)
                    {
                        InitialValue = (double)value;
                    }
                    Dirty();
                }
            }
        }
        public double? LowerLimit
        {
            get
            {
                return source.LowerLimit;
            }
            set
            {
                if (source.LowerLimit != value)
                {
                    source.LowerLimit = value;
                    NotifyPropertyChanged("LowerLimit");
                    if (value != null)
                    {
                        // This mirrors the upper-limit rule: lower 0.8 against upper 0.5 raises
                        // upper to 0.8 + max(0.08, 0.1) = 0.9.
                        if (UpperLimit != null && value >= UpperLimit)
                            UpperLimit = (double)value + Math.Max(Math.Abs((double)value) / 10.0, 0.1);

                    }

                    // Lifts the initial value up to the new lower limit.
                    if (value != null && InitialValue < value)
                    {
                        InitialValue = (double)value;
                    }
                    Dirty();
                }
            }
        }

        public static List<IModelParamBinding> GetBindingList(Compartment parent, string prefix)
        {
            // The keys are copied to an array so its length can identify the last item in
            // TakeWhile.
            Compartment[] ffs = new Compartment[parent.FlowFractions.Count];
            parent.FlowFractions.Keys.CopyTo(ffs, 0);

            var comparer = new ParentThenAlphabeticallyComparer();

            // Without a sink, the last destination in sorted order is omitted, so three
            // destinations give two bindings; with a sink, all are returned.
            return ffs
                .OrderBy(x => x.Name, comparer)
                .TakeWhile((_, i) => parent.HasSink || (i != ffs.Length - 1))
                .Select(metabolite => GetFfBinding(parent, metabolite, prefix))
                .ToList();
        }

        private static IModelParamBinding GetFfBinding(Compartment source, Compartment dest, string prefix)
        {
            var ffBinding = new FlowFractionBinding(source, dest);
            // Forwards each binding's dirty signal to the shared static event, keeping the
            // original sender.
            ffBinding.BecameDirty += (s, e) => ParameterBecameDirty?.Invoke(s, e);
            // A null or empty prefix returns the binding unwrapped.
            return string.IsNullOrEmpty(prefix) ? (IModelParamBinding) ffBinding : new PrefixedModelParamBinding(ffBinding, prefix);
        }

        /// <summary>
        /// Sorts by Name with invariant culture; anything that is not an IModelParamBinding
        /// compares as -1, placing this binding first.
        /// </summary>
        public int CompareTo(object obj)
        {
            var modelParamBinding = obj as IModelParamBinding;
            return modelParamBinding != null ? string.Compare(this.Name, modelParamBinding.Name, StringComparison.InvariantCulture) : -1;
        }
    }
}
