/*
 * Describes what a selectable item offers a display: title and type text, active and selected
 * state, which areas are visible, series of points to plot, and its parameter bindings.
 */
using System.Collections.Generic;
using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    public interface IPropertyProvider
    {
        string Title { get; }
        string TypeText { get; }
        bool Active { get; }
        bool Selected { get; set; }
        bool GraphVisible { get; }
        bool ExtendedPropertiesVisible { get; }
        bool ParametersVisible { get; }
        IList<IList<PointD>> DisplaySeries { get; }
        IList<IModelParamBinding> ParameterBindings { get;  }
    }
}
