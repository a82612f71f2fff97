/*
 * Exposes each parameter of a compartment's model as a bindable object whose getters and setters
 * read and write the model's own parameter record, keeping no copy. The setters keep lower limit,
 * upper limit and initial value consistent: moving one bound past the other pushes that other
 * bound outward, and the initial value is clamped into the range. Each setter raises a property
 * notification and then calls Dirty. GetBinding forwards every binding's BecameDirty to the static
 * ParameterBecameDirty event, so one handler hears changes from all parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    public class ModelParamBinding : BaseBindings, IModelParamBinding
    {
        public static event EventHandler ParameterBecameDirty;

        public string Name { get; }
        internal string ParameterName { get; }

        public double InitialValue
        {
            get => source.Parameters[this.ParameterName].InitialValue;
            set
            {
                // A null limit leaves that side unbounded. With limits 0..10, setting 12 stores
                // 10.
                if (LowerLimit != null && value < LowerLimit)
                    value = (double) LowerLimit;
                else if (UpperLimit != null && value > UpperLimit)
                    value = (double) UpperLimit;

                source.Parameters[ParameterName].InitialValue = value;
                NotifyPropertyChanged(nameof(InitialValue));
                Dirty();
            }
        }

        public double? LowerLimit
        {
            get => source.Parameters[ParameterName].LowerLimit;
            set
            {
                source.Parameters[ParameterName].LowerLimit = value;
                NotifyPropertyChanged(nameof(LowerLimit));
                // Pushes the upper bound above the new lower bound by a tenth of the lower bound's
                // magnitude, at least 0.1: lower 5 against upper 4 gives upper 5.5, and lower 0
                // against upper -1 gives 0.1. The new upper is strictly above the lower, so the
                // UpperLimit setter does not push back.
                if (value != null && UpperLimit != null && (double) value >= UpperLimit)
                    UpperLimit = (double) value + Math.Max(Math.Abs((double) value) / 10, 0.1);
                if (value != null && InitialValue < (double) value)
                    InitialValue = (double) value;
                Dirty();
            }
        }

        public double? UpperLimit
        {
            get => source.Parameters[ParameterName].UpperLimit;
            set
            {
                source.Parameters[ParameterName].UpperLimit = value;
                NotifyPropertyChanged(nameof(UpperLimit));
                // Mirrors the LowerLimit rule: upper 5 against lower 6 gives lower 4.5.
                if (value != null && LowerLimit != null && (double) value <= LowerLimit)
                    LowerLimit = (double) value - Math.Max(Math.Abs((double) value) / 10, 0.1);
                if (value != null && InitialValue > (double) value)
                    InitialValue = (double) value;
                Dirty();
            }
        }

        public bool Fixed
        {
            get => source.Parameters[ParameterName].IsFixed;
            set
            {
                source.Parameters[ParameterName].IsFixed = value;
                NotifyPropertyChanged(nameof(Fixed));
                Dirty();
            }
        }

        public static IList<IModelParamBinding> GetBindingList(Compartment c, string prefix)
        {
            var list = new List<IModelParamBinding>();
            // Model parameters come first, in the dictionary's enumeration order, followed by the
            // flow-fraction bindings for the same compartment.
            list.AddRange(c.Model.Parameters.Select(param => GetBinding(c.Model, param.Key, prefix)));
            list.AddRange(FlowFractionBinding.GetBindingList(c, prefix));
            return list;
        }

        private static IModelParamBinding GetBinding(CompModel model, string paramName, string prefix)
        {
            var pb = new ModelParamBinding(model, paramName);
            pb.BecameDirty += (s, e) => { ParameterBecameDirty?.Invoke(s, e); };

            IModelParamBinding rvalue;
            // A non-empty prefix wraps the binding in PrefixedModelParamBinding; the dirty
            // forwarding stays attached to the inner binding.
            if (!string.IsNullOrEmpty(prefix))
                rvalue = new PrefixedModelParamBinding(pb, prefix);
            else
                rvalue = pb;
            return rvalue;
        }

        public int CompareTo(object obj)
        {
            // Anything that is not a parameter binding sorts after this one.
            return obj is IModelParamBinding b ? string.Compare(Name, b.Name, StringComparison.InvariantCulture) : -1;
        }

        private readonly CompModel source;

        private ModelParamBinding(CompModel source, string paramName)
        {
            this.source = source;
            Name = this.ParameterName = paramName;
        }
    }
}
