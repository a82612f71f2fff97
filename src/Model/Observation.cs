using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// One row of a data set: a sampling time and the measured amount per compartment name. NaN
    /// marks a missing value. Observations sort by time.
    /// </summary>
    public class Observation : IComparable<Observation>
    {
        public Observation(double time, IEnumerable<string> compartmentNames)
        {
            Time = time;
            Concentrations = compartmentNames.ToDictionary(x => x, x => double.NaN);
        }

        public double Time { get; set; }

        public Dictionary<string, double> Concentrations { get; }

        /// <summary>
        /// NaN when there is no value for the compartment.
        /// </summary>
        public double GetValue(string compartmentName)
        {
            return Concentrations.TryGetValue(compartmentName, out var value) ? value : double.NaN;
        }

        public void SetValue(string compartmentName, double value)
        {
            Concentrations[compartmentName] = value;
        }

        public int CompareTo(Observation other)
        {
            return other == null ? 1 : Time.CompareTo(other.Time);
        }
    }
}
