using System.Collections.Generic;
using System.Linq;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// A named sheet of observations belonging to a study.
    /// </summary>
    public class DataSet
    {
        private string duplicationSourceDataSetName;

        /// <summary>
        /// An empty data set with a name no other data set of the study has.
        /// </summary>
        public DataSet(DataModel model)
        {
            Data = new List<Observation>();
            Name = UniqueName(model, "Data Set ", 1);
        }

        /// <summary>
        /// A copy of source with its own observations, named after the data set it was first
        /// duplicated from.
        /// </summary>
        public DataSet(DataModel model, DataSet source)
        {
            duplicationSourceDataSetName = source.DuplicationSourceDataSetName;
            Data = source.Data.Select(x =>
            {
                var observation = new Observation(x.Time, Enumerable.Empty<string>());
                foreach (var concentration in x.Concentrations)
                {
                    observation.SetValue(concentration.Key, concentration.Value);
                }

                return observation;
            }).ToList();
            Name = UniqueName(model, duplicationSourceDataSetName + " (", 2, ")");
        }

        public string Name { get; set; }

        public List<Observation> Data { get; }

        /// <summary>
        /// Name of the data set this one was duplicated from; a data set that is no copy gives
        /// its own name, so it groups with its copies.
        /// </summary>
        public string DuplicationSourceDataSetName => duplicationSourceDataSetName ?? Name;

        /// <summary>
        /// True when some observation holds a value (not NaN) for the compartment.
        /// </summary>
        public bool HasDataFor(string compartmentName)
        {
            return Data.Any(x => !double.IsNaN(x.GetValue(compartmentName)));
        }

        public override string ToString()
        {
            return Name;
        }

        internal static string UniqueName(DataModel model, string prefix, int first, string suffix = "")
        {
            var number = first;
            while (model.Data.Any(x => x.Name == prefix + number + suffix))
            {
                number++;
            }

            return prefix + number + suffix;
        }
    }
}
