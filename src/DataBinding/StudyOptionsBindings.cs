/*
 * Binds the study options to the UI: each setter writes to Source, raises a change notice for its
 * own property and then calls Dirty, in that order.
 */
using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    public class StudyOptionsBindings : BaseBindings
    {
        public StudyOptions Source { get; set; }
        public StudyOptionsBindings(StudyOptions source)
        {
            Source = source;
        }
        
        public string SecurityClassifier
        {
            get => Source.SecurityClassifier;
            set
            {
                Source.SecurityClassifier = value;
                NotifyPropertyChanged(nameof(SecurityClassifier));
                Dirty();
            }
        }

        public bool AdvancedReports
        {
            get => Source.AdvancedReports;
            set
            {
                Source.AdvancedReports = value;
                NotifyPropertyChanged(nameof(AdvancedReports));
                Dirty();
            }
        }

        public IndividualChartOptions IndividualCharts
        {
            get => Source.IndividualCharts;
            set
            {
                Source.IndividualCharts = value;
                NotifyPropertyChanged(nameof(IndividualCharts));
                Dirty();
            }
        }

        /// <summary>
        /// Passes through IndividualCharts, so a set notifies IndividualCharts and calls Dirty but
        /// raises no notice for IndividualChartsAsInt. The cast accepts any int, since C# does not
        /// check that an enum value is defined.
        /// </summary>
        public int IndividualChartsAsInt
        {
            get => (int)IndividualCharts;
            set => IndividualCharts = (IndividualChartOptions)value;
        }
    }
}
