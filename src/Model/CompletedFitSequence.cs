using System.Collections.Generic;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// A fit sequence as the reports and summaries show it: the results of its steps in the
    /// order they ran, the compartment tree and options it started from, and the program and R
    /// versions that produced it.
    /// </summary>
    public class CompletedFitSequence
    {
        /// <param name="displayName">The sequence name, e.g. "Soil A (SFO, A1=DFOP)"</param>
        /// <param name="model">The data model the data set belongs to</param>
        /// <param name="dataIndex">The index of the fitted data set in the model's data</param>
        /// <param name="initialModelState">The parent compartment the sequence started from, or null; a copy is kept</param>
        /// <param name="options">The fit options</param>
        /// <param name="rVersion">The R version string</param>
        /// <param name="generatorCakeVersion">The program version</param>
        public CompletedFitSequence(string displayName, DataModel model, int dataIndex, Compartment initialModelState, FitOptions options, string rVersion, string generatorCakeVersion)
        {
            DisplayName = displayName;
            Model = model;
            DataIndex = dataIndex;
            // A copy, so later edits of the initial values leave the record of this fit alone.
            InitialModelState = initialModelState == null ? null : new Compartment(initialModelState);
            Options = options;
            RVersion = rVersion;
            GeneratorCakeVersion = generatorCakeVersion;
        }

        public string DisplayName { get; }

        public DataModel Model { get; }

        public int DataIndex { get; }

        public Compartment InitialModelState { get; }

        public FitOptions Options { get; set; }

        public string RVersion { get; }

        public string GeneratorCakeVersion { get; }

        public List<FitResults> Steps { get; } = new List<FitResults>();

        /// <summary>
        /// Replaces the earlier results of the same step with the results of a rerun, and takes
        /// the options that rerun used.
        /// </summary>
        public void Update(FitOptions options, FitResults results)
        {
            var index = Steps.IndexOf(results);
            if (index >= 0)
            {
                Steps[index] = results;
            }

            Options = options;
        }
    }
}
