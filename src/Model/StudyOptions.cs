/*
 * Holds the descriptive settings of a study together with the fixed lists of measurement and time
 * units it may use; the constructor calls Clear, so a new instance starts from exactly the
 * defaults Clear restores.
 */
using System;

namespace Com.Norritor.Cake.CakeApp.Model
{
    public class StudyOptions
    {
        private static readonly string[] DefinedMeasurementUnitsValue = { "%", "‰", "ppm", "ppb", "mg/kg", "g/ha" };
        private static readonly string[] DefinedTimeUnitsValue = { "days", "weeks", "hours" };

        public StudyOptions()
        {
            Clear();
        }

        /// <summary>
        /// Hands out the shared static array itself, so any change to its elements is seen by every
        /// caller and changes what Clear picks.
        /// </summary>
        public static string[] DefinedMeasurementUnits
        {
            get { return DefinedMeasurementUnitsValue; }
        }

        public static string[] DefinedTimeUnits
        {
            get { return DefinedTimeUnitsValue; }
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime Date { get; set; }

        public string MeasurementUnits { get; set; }

        public string TimeUnits { get; set; }

        public string SecurityClassifier { get; set; }

        public string Comments { get; set; }

        public bool AdvancedReports { get; set; }

        public IndividualChartOptions IndividualCharts { get; set; } 

        public void Clear()
        {
            Description = Comments =  string.Empty;
            Name = "New Study";
            // Each default is the first entry of its list, "%" and "days", so reordering the
            // arrays changes the defaults.
            MeasurementUnits = DefinedMeasurementUnitsValue[0];
            TimeUnits = DefinedTimeUnitsValue[0];
            SecurityClassifier = null;
            Date = DateTime.Now;
            AdvancedReports = true;
            IndividualCharts = IndividualChartOptions.Yes;
        }
    }
}
