/*
 * Declares a bindable model parameter: a name, an initial value, optional lower and upper limits
 * and a fixed flag, with change notification and ordering.
 */
using System;
using System.ComponentModel;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    public interface IModelParamBinding : INotifyPropertyChanged, IComparable
    {
        string Name { get; }
        double InitialValue { get; set; }
        double? LowerLimit { get; set; }
        double? UpperLimit { get; set; }
        bool Fixed { get; set; }
    }
}
