/*
 * Draws observed data points and fitted curves for the compartment and data sets selected in the
 * property panel. A selection change, a fit change or a null notification rebuilds the chart from
 * scratch. The rebuild reads the display series from the panel bindings, gathers completed fit
 * sequences that match each selected data set, and keeps those whose keys are selected. It then
 * adds the fit line series first and the observed point series after them. Each data set gets a
 * base color from its position in the selection, and further fits sharing that color are lightened
 * in turn. When nothing can be drawn, the series are removed, a notice title is shown and
 * IsBlankChart is raised through the bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Com.Norritor.Cake.CakeApp.Execution;
using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.UI;
using Com.Norritor.Cake.CakeApp.Utilities;
using Color = System.Drawing.Color;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    /// <summary>
    ///     Note that the chart doesn't use many of the normal data bindings (such as Model and ModelChanged).
    ///     This is in large part because the chart draws too slowly, and updates even in inappropriate places
    ///     such as when the tree displayed in the property panel is expanded or contracted.
    /// </summary>
    internal class PropertyPanelChart : FitChart
    {
        /// <summary>
        /// Panel state read on every redraw: the selected object, the selected data set and fit
        /// indices, their available names and the display series.
        /// </summary>
        private readonly PropertyPanelBindings bindings;

        private readonly DataPanelBindings dataBindings;
        /// <summary>
        /// Observed points per selected data set, in selection order. Copied from the bindings just
        /// before each redraw and null until the first matching notification.
        /// </summary>
        private IList<IList<PointD>> displaySeries;

        private bool isBlankChart;

        /// <summary>
        /// Draws on the given chart. The single compartment only sets the axis titles, since every
        /// update rebuilds the series; from then on the chart follows the panel's selection of
        /// compartment, data sets and fits.
        /// </summary>
        internal PropertyPanelChart(PropertyPanelBindings bindings, DataPanelBindings dataBindings, Chart chart)
            : base(dataBindings.Source, chart, new List<string> { "Parent" }, FitChartMode.ObservedAndFit, Enumerable.Empty<FitMetCurve>())
        {
            this.bindings = bindings;
            this.dataBindings = dataBindings;
            bindings.PropertyChanged += Bindings_PropertyChanged;
        }

        /// <summary>
        /// Redraws when the selection or a fit changes; a null name stands for every property.
        /// </summary>
        private void Bindings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == null
                || e.PropertyName == nameof(PropertyPanelBindings.SelectedDataSetIndices)
                || e.PropertyName == nameof(PropertyPanelBindings.SelectedFitIndices)
                || e.PropertyName == nameof(PropertyPanelBindings.FitUpdated))
            {
                // Taken before UpdateChart because AddObservationsToChart reads this field, not
                // the bindings.
                displaySeries = bindings.DisplaySeries;
                UpdateChart();
            }
        }

        public bool IsBlankChart
        {
            get => isBlankChart;
            set
            {
                isBlankChart = value;
                // The handler in this class ignores this name, so notifying from inside
                // UpdateChart does not start another redraw.
                bindings?.NotifyPropertyChanged("IsBlankChart");
            }
        }

        private Dictionary<string, FitResults> FindFits(string compartmentName, DataSet dataSet)
        {
            // Keeps fit sequences whose display name matches the data set and that have at least
            // one step with results for the compartment, then flattens their keyed results. A key
            // repeated across sequences makes ToDictionary throw.
            return Model.CompletedFits
                .Where(x => x.DisplayName.FitMatchesDataSet(dataSet.Name) &&
                            x.Steps.Any(y => y.DataResults.ContainsKey(compartmentName)))
                .SelectMany(x => GetDictOfFitsForSequence(x, compartmentName))
                .ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        private static Dictionary<string, FitResults> GetDictOfFitsForSequence(
            CompletedFitSequence completedFitSequence, string compartmentName)
        {
            var uniqueFitIdentifier = new UniqueFitIdentifier(completedFitSequence.DisplayName);
            // Such a sequence yields three entries, one per model name. Each holds the last step
            // with results for the compartment under that name, or null if there is none.
            if (uniqueFitIdentifier.IsNafta)
            {
                return new Dictionary<string, FitResults>
                {
                    {
                        completedFitSequence.DisplayName + " - SFO",
                        completedFitSequence.Steps.LastOrDefault(fr =>
                            fr.DataResults.ContainsKey(compartmentName) & fr.Name == "SFO")
                    },
                    {
                        completedFitSequence.DisplayName + " - DFOP",
                        completedFitSequence.Steps.LastOrDefault(fr =>
                            fr.DataResults.ContainsKey(compartmentName) & fr.Name == "DFOP")
                    },
                    {
                        completedFitSequence.DisplayName + " - IORE",
                        completedFitSequence.Steps.LastOrDefault(fr =>
                            fr.DataResults.ContainsKey(compartmentName) & fr.Name == "IORE")
                    }
                };
            }

            // Other sequences yield one entry under their own display name, holding their last
            // step with results for the compartment.
            return new Dictionary<string, FitResults>
            {
                {
                    completedFitSequence.DisplayName,
                    completedFitSequence.Steps.LastOrDefault(fr => fr.DataResults.ContainsKey(compartmentName))
                }
            };
        }

        private void UpdateChart()
        {
            IsBlankChart = false;
            // Setting the compartment again takes the axis titles from the study's units now.
            Compartments = Compartments;
            Chart.Titles.Clear(); //Only ever set to a "No data available" title.
            var selectedObject = bindings.SelectedObject as CompartmentDisplayPropertyProvider;
            var compartmentName = selectedObject?.Key;
            var selectedDataSetIndices = bindings.SelectedDataSetIndices.ToList();
            if (selectedDataSetIndices.Contains(-1))
            {
                //Don't show anything on the chart if no datasets are selected.
                ClearChart();
                return;
            }

            // Maps the selected indices to names in AvailableDataSets, then keeps the source data
            // sets with those names in source order.
            var selectedDataSets = dataBindings.Source.Data
                .Where(x => selectedDataSetIndices.Select(i => bindings.AvailableDataSets[i])
                    .Contains(x.Name)).ToList();
            // Without a selected compartment there is no name to look fits up by.
            if (selectedObject == null || !selectedDataSets.Any())
            {
                ClearChart();
                return;
            }

            // Merging across data sets also throws on a duplicate key.
            var availableFits = selectedDataSets.SelectMany(x => FindFits(compartmentName, x))
                .ToDictionary(pair => pair.Key, pair => pair.Value);
            var selectedFitIndices = bindings.SelectedFitIndices;
            // ElementAtOrDefault turns an index past the end of AvailableFits into null, which
            // matches no key, so such an index selects nothing.
            var selectedFits = availableFits.Where(x =>
                    selectedFitIndices.Select(i => bindings.AvailableFits.ElementAtOrDefault(i)).Contains(x.Key))
                .ToList();

            var plotColors = GetPlotColorMap();
            // Re-create the series list so that the new series will be plotted on top of the old.
            Chart.Series.Clear();
            // Fits are added before observations, so the point series come later in the
            // collection. Both methods number their series from the count already present.
            AddFitsToChart(plotColors, selectedFits, compartmentName);
            AddObservationsToChart(plotColors);
        }

        private void AddObservationsToChart(Dictionary<string, Color> plotColors)
        {
            if (!displaySeries.Any())
            {
                ClearChart();
                return;
            }

            var allSeriesNotPlotted = true;
            // Counts the fit series already added, so the observed series are indexed after them.
            var startingNumberOfSeries = Chart.Series.Count;

            var indexOfObservedDataSet = 0;

            foreach (var dataList in displaySeries)
            {
                // The nth display series is taken to belong to the nth selected data set index,
                // read against Source.Data.
                var dataSetName = dataBindings.Source.Data[bindings.SelectedDataSetIndices.ElementAt(indexOfObservedDataSet)].Name;
                var newSeries = Chart.Series.Add("Observed " + dataSetName);
                newSeries.ChartType = SeriesChartType.Point;
                newSeries.Color = plotColors[dataSetName];
                var chartSeriesIndex = indexOfObservedDataSet + startingNumberOfSeries;

                // The cast needs each entry to be a List<PointD> at runtime; any other IList type
                // throws InvalidCastException.
                SetSeries(Compartments[0], chartSeriesIndex, (List<PointD>)dataList);

                Chart.Series[chartSeriesIndex].LegendText = dataSetName;
                indexOfObservedDataSet++;

                // An empty data set keeps its series but is hidden from the legend.
                if (!dataList.Any())
                {
                    Chart.Series[chartSeriesIndex].IsVisibleInLegend = false;
                }

                // Stays true only if every data set is empty, in which case the whole chart is
                // replaced by the no-data title.
                allSeriesNotPlotted &= !dataList.Any();
            }

            if (allSeriesNotPlotted)
            {
                ClearChart();
            }
        }

        private void AddFitsToChart(Dictionary<string, Color> plotColors,
            List<KeyValuePair<string, FitResults>> selectedFits, string compartmentName)
        {
            var startingNumberOfSeries = Chart.Series.Count;
            var indexOfFitsPlotted = 0;
            var storedColors = new List<Color>();
            foreach (var pair in selectedFits)
            {
                var selectedFit = pair.Value;
                var selectedFitKey = pair.Key;
                var fit = selectedFit.GetFit(compartmentName);

                var uniqueFitIdentifier = new UniqueFitIdentifier(selectedFitKey);
                var newSeries = Chart.Series.Add("Fit " + uniqueFitIdentifier.FitName);
                newSeries.ChartType = SeriesChartType.Line;
                // The base color is looked up by the data set part of the fit key, so that name
                // must be one of the selected data sets in the color map.
                newSeries.Color = plotColors[uniqueFitIdentifier.DataSet];
                // The series still holds its base color here, so this counts earlier fits from the
                // same data set; storedColors keeps base colors for that reason. For three fits of
                // one data set, the counts 0, 1 and 2 give the base color and then two lighter
                // shades.
                var timesPlotted = storedColors.Count(x => x == newSeries.Color);
                newSeries.Color = AdjustColorByNumber(newSeries.Color, timesPlotted);

                storedColors.Add(plotColors[uniqueFitIdentifier.DataSet]);
                var chartSeriesIndex = indexOfFitsPlotted + startingNumberOfSeries;

                SetSeries(Compartments[0], chartSeriesIndex, fit);

                Chart.Series[chartSeriesIndex].IsVisibleInLegend = true;
                indexOfFitsPlotted++;
            }
        }


        /// <summary>
        /// Shared by every empty case. IsBlankChart becomes true, and the next UpdateChart removes
        /// the title again.
        /// </summary>
        private void ClearChart()
        {
            Chart.Series.Clear();
            var noDataTitle = new Title
            {
                Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular),
                Text = "No Data Available In Current Selection."
            };
            Chart.Titles.Add(noDataTitle);
            IsBlankChart = true;
        }

        private Dictionary<string, Color> GetPlotColorMap()
        {

            // Example: with AvailableDataSets [A, B, C] and selected indices [2, 0], C gets Navy
            // and A gets Red. Only four colors exist, so a fifth selected data set is out of
            // range, and a repeated name throws in ToDictionary.
            var dataList = bindings.SelectedDataSetIndices.Select(x => bindings.AvailableDataSets.ElementAt(x))
                .ToList();
            return dataList
                .ToDictionary(x => x, x => PlotColors[dataList.IndexOf(x)]);
        }

        /// <summary>
        /// Builds a new list on every access.
        /// </summary>
        private static List<Color> PlotColors => new List<Color>
        {
            Color.Navy,
            Color.Red,
            Color.FromArgb(30, 90, 40),
            Color.FromArgb(128, 75, 24)
        };

        /// <summary>
        ///     Adjusts the color based on the number of other fits plotted with the same color.
        /// </summary>
        /// <param name="color">Base color to use</param>
        /// <param name="numberAlreadyPlotted">Number of other plots with the same base color</param>
        /// <returns>The adjusted color</returns>
        private static Color AdjustColorByNumber(Color color, int numberAlreadyPlotted)
        {
            // From the fourth fit sharing one base color onward, every fit is drawn in black.
            switch (numberAlreadyPlotted)
            {
                case 0:
                    return color;
                case 1:
                    return ControlPaint.Light(color, 0.8f);
                case 2:
                    return ControlPaint.Light(color, 1.2f);
                default:
                    return Color.Black;
            }
        }

        
    }
}
