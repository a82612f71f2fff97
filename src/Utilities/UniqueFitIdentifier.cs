using Com.Norritor.Cake.CakeApp.Model;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Com.Norritor.Cake.CakeApp.Utilities
{
    /// <summary>
    /// Identifies a fit by data set, optimiser and model types, either from parts or by parsing a
    /// saved fit name.
    /// </summary>
    public class UniqueFitIdentifier
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UniqueFitIdentifier" /> class.
        /// Used in results workflow to merge results in UI
        /// </summary>
        /// <param name="dataSet">The data set.</param>
        /// <param name="optimiserType">Type of the optimiser.</param>
        /// <param name="parentModelType">Type of the parent model.</param>
        public UniqueFitIdentifier(string dataSet, OptimiserType optimiserType, ModelType parentModelType)
        {
            DataSet = dataSet;
            OptimiserType = optimiserType;
            ParentModelType = parentModelType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UniqueFitIdentifier" /> class.
        /// </summary>
        /// <param name="fitName">Used for setting the identifier from the saved 
        /// fit name.</param>
        /// <exception cref="System.ArgumentException">String fitName did not match any of the valid
        /// patterns, got  + fitName</exception>
        public UniqueFitIdentifier(string fitName)
        {
            FitName = fitName;

            // For IRLS optimiser <dataset> (<model_selection>)
            // For OLS or MCMC optimiser <dataset> (<model_selection>) with <optimiser>
            Match eurMatch = Regex.Match(fitName, @"^(.+) \((.+?)\)$");
            Match eurWithOptimiserMatch = Regex.Match(fitName, @"^(.+) \((.+?)\) with (OLS|MCMC)$");
            // For IRLS optimiser with a NAFTA process <dataset> (<model_selection>) - <NAFTA_Process>
            // For OLS or MCMC optimiser with a NAFTA process <dataset> (<model_selection>) with <optimiser> - <NAFTA_Process>
            Match naftaMatch = Regex.Match(fitName, @"^(.+) \((.+?)\) - (.+?)$");
            Match naftaWithOptimiserMatch = Regex.Match(fitName, @"^(.+) \((.+?)\) with (OLS|MCMC) - (.+?)$");

            // A non-short-circuit OR is used, but both matches are already computed, so the result
            // is the same as ||.
            if (eurMatch.Success | eurWithOptimiserMatch.Success)
            {
                // The plain pattern also matches "... with OLS" names when the text before " with"
                // ends in ')', so it is checked first and the optimiser then defaults to IRLS.
                var m = eurMatch.Success ? eurMatch : eurWithOptimiserMatch;
                DataSet = m.Groups[1].Value;
                SetModelType(m.Groups[2].Value);
                if (eurMatch.Success) OptimiserType = OptimiserType.IRLS;
                else SetOptimiserType(m.Groups[3].Value);
            }
            else if (naftaMatch.Success | naftaWithOptimiserMatch.Success)
            {
                IsNafta = true;
                var m = naftaMatch.Success ? naftaMatch : naftaWithOptimiserMatch;
                DataSet = m.Groups[1].Value;
                // In NAFTA names the model types come from the last group (the process), not from
                // the parenthesised selection.
                int groupIndex = naftaMatch.Success ? 3 : 4;
                SetModelType(m.Groups[groupIndex].Value);
                if (naftaMatch.Success) OptimiserType = OptimiserType.IRLS;
                else SetOptimiserType(m.Groups[3].Value);
            }
            else throw new ArgumentException(
                "String fitName did not match any of the valid patterns, got " + fitName);
        }

        /// <summary>
        /// Gets name of the fit. Used for reference afterwards.
        /// </summary>
        /// <value>
        /// The name of the fit.
        /// </value>
        public string FitName { get; }

        /// <summary>
        /// Gets the data set.
        /// </summary>
        /// <value>
        /// The data set.
        /// </value>
        public string DataSet { get; }

        /// <summary>
        /// Gets the type of the optimiser.
        /// </summary>
        /// <value>
        /// The type of the optimiser.
        /// </value>
        public OptimiserType OptimiserType { get; private set; }

        /// <summary>
        /// Gets the type of the parent model.
        /// </summary>
        /// <value>
        /// The type of the parent model.
        /// </value>
        public ModelType ParentModelType { get; private set; }

        /// <summary>
        /// Gets the type of the a1 model.
        /// </summary>
        /// <value>
        /// The type of the a1 model.
        /// </value>
        public ModelType A1ModelType { get; private set; }

        /// <summary>
        /// Gets the type of the b1 model.
        /// </summary>
        /// <value>
        /// The type of the b1 model.
        /// </value>
        public ModelType B1ModelType { get; private set; }

        /// <summary>
        /// Gets the type of the c1 model.
        /// </summary>
        /// <value>
        /// The type of the c1 model.
        /// </value>
        public ModelType C1ModelType { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is NAFTA.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is nafta; otherwise, <c>false</c>.
        /// </value>
        public bool IsNafta { get; private set; }

        /// <summary>
        /// Sets the type of the optimiser.
        /// </summary>
        /// <param name="optimiserType">Type of the optimiser.</param>
        /// <exception cref="System.ArgumentException">Expected optimiser type to be 'OLS' or 'MCMC', but got ' +
        /// optimiserType</exception>
        private void SetOptimiserType(string optimiserType)
        {
            switch (optimiserType)
            {
                case "OLS":
                    OptimiserType = OptimiserType.OLS;
                    break;
                case "MCMC":
                    OptimiserType = OptimiserType.MCMC;
                    break;
                default:
                    // All cases have been checked via REGEX, so this is unlikely to ever be thrown
                    throw new ArgumentException("Expected optimiser type to be 'OLS' or 'MCMC', but got '" +
                        optimiserType + "'");
            }
        }

        /// <summary>
        /// Sets the type of the model.
        /// </summary>
        /// <param name="modelType">Type of the model.</param>
        /// <exception cref="System.ArgumentException">Expected parent model type to be 'SFO',
        /// 'DFOP', 'HS', 'FOMC', 'IORE' or 'NAFTA Process', but got ' + modelType</exception>
        private void SetModelType(string modelType)
        {
            // Example: "SFO, A1=DFOP" gives parent SFO and A1 type DFOP.
            var fitModelTypes = modelType.Split(',').Select(x => x.Trim());
            var parentFit = fitModelTypes.First();

            switch (parentFit)
            {
                case "SFO":
                    ParentModelType = ModelType.SFO;
                    break;
                case "DFOP":
                    ParentModelType = ModelType.DFOP;
                    break;
                case "HS":
                    ParentModelType = ModelType.HS;
                    break;
                case "FOMC":
                    ParentModelType = ModelType.FOMC;
                    break;
                case "IORE":
                    ParentModelType = ModelType.IORE;
                    break;
                // NAFTA Process sets only the flag and leaves ParentModelType at its default.
                case "NAFTA Process":
                    IsNafta = true;
                    break;
                default:
                    throw new ArgumentException("Expected parent model type to be 'SFO', 'DFOP', 'HS', " +
                        "'FOMC', 'IORE' or 'NAFTA Process', but got '" + modelType + "'");
            }

            foreach (var childFit in fitModelTypes.Skip(1))
            {
                // Child fits other than these are ignored
                switch (childFit)
                {
                    case "A1=DFOP":
                        A1ModelType = ModelType.DFOP;
                        break;
                    case "B1=DFOP":
                        B1ModelType = ModelType.DFOP;
                        break;
                    case "C1=DFOP":
                        C1ModelType = ModelType.DFOP;
                        break;
                }
            }
        }
    }
}
