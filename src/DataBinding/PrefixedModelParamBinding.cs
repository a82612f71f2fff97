/*
 * Presents another parameter binding under a name with a fixed prefix. Values, limits and the
 * fixed flag read and write straight through to the wrapped binding, which keeps all the state.
 * Change notices from the wrapped binding are re-raised under the same property name, so views
 * bound to this object stay current.
 */
using System;

using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    public class PrefixedModelParamBinding : BaseBindings, IModelParamBinding
    {
        private readonly string prefix;
        private readonly IModelParamBinding parent;

        internal PrefixedModelParamBinding(IModelParamBinding parent, string prefix)
        {
            this.parent = parent;
            this.prefix = prefix;

            parent.PropertyChanged += (s, e) => NotifyPropertyChanged(e.PropertyName);
        }
        public string Name
        {
            get { return prefix + parent.Name; }
        }

        public double InitialValue
        {
            get { return parent.InitialValue; }
            set { parent.InitialValue = value; }
        }

        public double? LowerLimit
        {
            get { return parent.LowerLimit; }
            set { parent.LowerLimit = value; }
        }

        public double? UpperLimit
        {
            get { return parent.UpperLimit; }
            set { parent.UpperLimit = value; }
        }

        public bool Fixed
        {
            get { return parent.Fixed; }
            set { parent.Fixed = value; }
        }

        /// <summary>
        /// Orders by the prefixed Name using an invariant-culture comparison. Anything that is not
        /// an IModelParamBinding, null included, gives -1, which places this object first.
        /// </summary>
        public int CompareTo(object obj)
        {
            var o = obj as IModelParamBinding;
            
            if (o != null)
            {
                return String.Compare(Name, o.Name, StringComparison.InvariantCulture);
            }
            else
            {
                return -1;
            }
        }
    }
}
