/*
 * Feeds the property panel from the selected object and the study's data. When nothing is
 * selected, the panel shows the study name and the type "Study", and graph, extended properties
 * and parameters report false. Data sets chosen by index decide which completed fit sequences are
 * offered, and fits chosen by index are counted per data set. The index lists are held as whole
 * values, and setting one notifies only when a different list object is assigned.
 */
using System.Linq;
using System.Collections.Generic;

using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.UI;
using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    public class PropertyPanelBindings : BaseBindings
    {
        private readonly DataModel source;

        private IEnumerable<int> selectedDataSetIndices;
        private IEnumerable<int> selectedFitIndices;

        private IPropertyProvider selectedObject;

        internal PropertyPanelBindings(DataModel source)
        {
            this.source = source;

            // Starting with empty lists lets AvailableFits, ViewingDataSheetText and
            // SelectedDataSetFitCount be read before any choice is made.
            SelectedDataSetIndices = new List<int>();
            SelectedFitIndices     = new List<int>();
        }

        public IPropertyProvider SelectedObject
        {
            get { return selectedObject; }
            set
            {
                // At most one object holds Selected = true: the old one is cleared before the new
                // one is set, and UpdateAll runs after both.
                if (selectedObject != null)
                {
                    selectedObject.Selected = false;
                }

                selectedObject = value;

                if (selectedObject != null)
                {
                    selectedObject.Selected = true;
                }

                UpdateAll();
            }
        }

        public bool GraphVisible
        {
            get
            {
                return selectedObject?.GraphVisible ?? false;
            }
        }

        public bool ExtendedPropertiesVisible
        {
            get
            {
                return selectedObject?.ExtendedPropertiesVisible ?? false;
            }
        }

        public bool ParametersVisible
        {
            get
            {
                return selectedObject?.ParametersVisible ?? false;
            }
        }

        public IList<IList<PointD>> DisplaySeries
        {
            get { return selectedObject?.DisplaySeries; }
        }

        public string Title
        {
            get
            {
                if (selectedObject != null)
                {
                    return selectedObject.Title;
                }
                else
                {
                    return source.StudyOptions.Name;
                }
            }
        }

        public string TypeText
        {
            get
            {
                if (selectedObject != null)
                {
                    // For example, TypeText "Fit" on an active object gives "Fit (Active)".
                    return selectedObject.TypeText + " (" + (selectedObject.Active ? "Active)" : "Inactive)");
                }
                else
                {
                    return "Study";
                }
            }
        }

        public IList<IModelParamBinding> ParameterBindings
        {
            get
            {
                return selectedObject?.ParameterBindings;
            }
        }

        public IList<string> AvailableDataSets
        {
            get { return source.Data.Select(x => x.Name).ToList(); }
        }

        public IEnumerable<int> SelectedDataSetIndices
        {
            get
            {
                return selectedDataSetIndices;
            }

            set
            {
                // object.Equals compares lists by reference, so assigning a new list with the same
                // indices still notifies. ViewingDataSheetText is notified too because it is built
                // from these indices.
                if (!Equals(selectedDataSetIndices, value))
                {
                    selectedDataSetIndices = value;
                    NotifyPropertyChanged(nameof(SelectedDataSetIndices));
                    NotifyPropertyChanged(nameof(ViewingDataSheetText));
                }
            }
        }

        public IList<string> AvailableFits
        {
            get
            {
                // Each selected index becomes a data set name, so an index beyond
                // AvailableDataSets throws. A sequence is kept when UIUtils.FitMatchesDataSet
                // matches its DisplayName to any of those names, and it then expands into its fit
                // names.
                return source.CompletedFits.Where(x => SelectedDataSetIndices.Select(i => AvailableDataSets[i])
                                                                             .Any(y => UIUtils.FitMatchesDataSet(x.DisplayName, y)))
                                               .SelectMany(GetFitNamesFromSequence)
                                               .ToList();
            }
        }

        /// <summary>
        /// Named in the notice sent when a running fit adds or updates a step, so the fit list and
        /// the chart refresh; it reads the same names as AvailableFits.
        /// </summary>
        public IList<string> FitUpdated => AvailableFits;

        private IEnumerable<string> GetFitNamesFromSequence(CompletedFitSequence completedFitSequence)
        {
            var uniqueFitIdentifier   = new UniqueFitIdentifier(completedFitSequence.DisplayName);
            var displayingNames       = new List<string>();
            // A sequence whose identifier reports IsNafta lists one entry for each of SFO, DFOP
            // and IORE that has a step of that name, in that order. For display name D with SFO
            // and IORE steps, this gives "D - SFO" and "D - IORE". A sequence with none of the
            // three contributes nothing.
            if (uniqueFitIdentifier.IsNafta)
            {
                var modelTypesToIdentify  = new List<string>
                                                {
                                                    "SFO",
                                                    "DFOP",
                                                    "IORE"
                                                };
                foreach (var modelType in modelTypesToIdentify)
                {
                    if (completedFitSequence.Steps.Any(fr => fr.Name == modelType))
                    {
                        displayingNames.Add(completedFitSequence.DisplayName + " - " + modelType);
                    }
                }

                return displayingNames;
            }

            // Any other sequence appears once, under its display name.
            displayingNames.Add(completedFitSequence.DisplayName);
            return displayingNames;
        }

        public IEnumerable<int> SelectedFitIndices
        {
            get
            {
                return selectedFitIndices;
            }

            set
            {
                // Uses the same reference comparison as SelectedDataSetIndices, but notifies only
                // this property.
                if (!Equals(selectedFitIndices, value))
                {
                    selectedFitIndices = value;
                    NotifyPropertyChanged(nameof(SelectedFitIndices));
                }
            }
        }

        public IEnumerable<int> AvailableFitSequencesWithNoValidFit
        {
            get
            {
                // Keeps the fit names for which no completed sequence producing that name has a
                // step with results keyed by Title, which is the selected object's title or else
                // the study name. It returns their positions in AvailableFits. IndexOf gives the
                // first position, so a repeated name yields that same index each time.
                return AvailableFits.Where(fitName => !source.CompletedFits
                                                             .Any(completedFitSequence => GetFitNamesFromSequence(completedFitSequence).Contains(fitName) & 
                                                                                          completedFitSequence.Steps.Any(z => z.DataResults.ContainsKey(Title))))
                                              .Select(x => AvailableFits.IndexOf(x));
            }
        }

        public IDictionary<string, int> SelectedDataSetFitCount
        {
            get
            {
                // An index outside AvailableFits passes a null name to UniqueFitIdentifier. The
                // names are then grouped by DataSet; for example, fits from data sets X, X and Y
                // give X: 2 and Y: 1.
                return SelectedFitIndices
                    .Select(x => new UniqueFitIdentifier(AvailableFits.ElementAtOrDefault(x)).DataSet)
                    .GroupBy(i => i)
                    .ToDictionary(x => x.Key, x => x.Count());
            }
        }

        /// <summary>
        /// With data sets a, b and c and indices 0 and 2, this reads "Viewing data sheet(s) a, c";
        /// an empty selection reads "(none)".
        /// </summary>
        public string ViewingDataSheetText =>
            $@"Viewing data sheet(s) {(!SelectedDataSetIndices.Any() 
                                            ? "(none)" 
                                            : string.Join(", ", SelectedDataSetIndices.Select(x => AvailableDataSets[x])))}";
    }
}
