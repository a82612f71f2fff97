/*
 * Adapts one compartment display to the IPropertyProvider interface that the property panel reads.
 * Title, key and active state come from the compartment. Selection reads and writes through to the
 * display. DisplaySeries builds one list of (time, concentration) points per data set chosen in
 * the property panel bindings, using only this compartment's values. Parameter bindings are
 * rebuilt on every read.
 */
using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.UI.Controls;
using System.Collections.Generic;
using System.Linq;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    internal class CompartmentDisplayPropertyProvider :
        IPropertyProvider
    {
        private readonly CompartmentDisplay compartmentDisplay;
        private readonly PropertyPanelBindings propertyPanelBindings;
        private readonly DataPanelBindings dataPanelBindings;

        internal CompartmentDisplayPropertyProvider(CompartmentDisplay compartmentDisplay, PropertyPanelBindings propertyPanelBindings, DataPanelBindings dataPanelBindings)
        {
            this.compartmentDisplay = compartmentDisplay;
            this.propertyPanelBindings = propertyPanelBindings;
            this.dataPanelBindings = dataPanelBindings;
        }

        public IList<IList<PointD>> DisplaySeries
        {
            get
            {
                // If the selected indices contain -1, no data set is used. Otherwise each index is
                // mapped to a name through AvailableDataSets, and every source data set with a
                // matching name is kept. For example, indices {0, 2} keep the data sets named at
                // positions 0 and 2.
                var dsIndices = propertyPanelBindings.SelectedDataSetIndices;
                var dataSets =
                    !dsIndices.Contains(-1) ?
                        dataPanelBindings.Source.Data.Where(x => dsIndices.Select(i => propertyPanelBindings.AvailableDataSets[i]).Contains(x.Name))
                        .ToList() :
                    Enumerable.Empty<DataSet>();
                // Callers get null, not an empty list, when nothing is selected or no name
                // matches.
                if (!dataSets.Any()) return null;
                var result = new List<IList<PointD>>();
                foreach (var ds in dataSets)
                {
                    var list = new List<PointD>();
                    foreach (var o in ds.Data)
                    {
                        // Observations with a NaN time, or with no entry for this compartment's
                        // name, are skipped. A data set with no usable points still adds an empty
                        // list, so the result holds one list per matched data set.
                        if (!double.IsNaN(o.Time) && o.Concentrations.ContainsKey(compartmentDisplay.Compartment.Name))
                        {
                            var value = o.Concentrations[compartmentDisplay.Compartment.Name];
                            if (!double.IsNaN(value))
                            {
                                list.Add(new PointD(o.Time, value));
                            }
                        }
                    }
                    result.Add(list);
                }
                return result;
            }
        }

        public bool ExtendedPropertiesVisible => false;

        public bool ParametersVisible => true;

        public bool GraphVisible => true;

        public string TypeText => "Compartment";

        public string Title => compartmentDisplay.Compartment.ExportedName;

        public string Key => compartmentDisplay.Compartment.Name;

        public bool Active => compartmentDisplay.Active;

        public bool Selected
        {
            get
            {
                return compartmentDisplay.Selected;
            }
            set
            {
                compartmentDisplay.Selected = value;
            }
        }

        /// <summary>
        /// A new collection is built on each get, so changes to a returned list are not seen by the
        /// next read.
        /// </summary>
        public IList<IModelParamBinding> ParameterBindings =>
            new System.Collections.ObjectModel.ObservableCollection<IModelParamBinding>(ModelParamBinding.GetBindingList(compartmentDisplay.Compartment, null));
    }
}
