using System.Collections.Generic;
using System.Linq;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// The kinetic model of one compartment: its type and its parameters, keyed by
    /// <see cref="ModelParameterNames"/>. Every type has M0, the amount at time zero; a top-level
    /// (parent) model starts at 100 and is fitted, any other starts at 0 and is fixed.
    /// </summary>
    public class CompModel
    {
        public CompModel(ModelType type, bool topLevel)
        {
            Type = type;
            TopLevel = topLevel;
            Parameters = new Dictionary<string, ModelParam>();
            Clear();
        }

        /// <summary>
        /// Copies the type and every parameter, so the copy can be changed on its own.
        /// </summary>
        internal CompModel(CompModel source)
        {
            Type = source.Type;
            TopLevel = source.TopLevel;
            Parameters = source.Parameters.ToDictionary(x => x.Key, x => new ModelParam(x.Value));
        }

        public ModelType Type { get; }

        public bool TopLevel { get; }

        public Dictionary<string, ModelParam> Parameters { get; }

        public ModelParam M0 => Parameters[ModelParameterNames.M0];

        public bool IsModelType(ModelType modelType)
        {
            return Type == modelType;
        }

        /// <summary>
        /// Puts back the default parameters of the model type.
        /// </summary>
        public void Clear()
        {
            Parameters.Clear();
            Parameters.Add(ModelParameterNames.M0, TopLevel ? new ModelParam(100, 0) : new ModelParam(0, 0, isFixed: true));
            switch (Type)
            {
                case ModelType.SFO:
                    Parameters.Add(ModelParameterNames.k, new ModelParam(0.1, 0));
                    break;
                case ModelType.FOMC:
                    Parameters.Add(ModelParameterNames.alpha, new ModelParam(1, 0));
                    Parameters.Add(ModelParameterNames.beta, new ModelParam(10, 0));
                    break;
                case ModelType.DFOP:
                    Parameters.Add(ModelParameterNames.k1, new ModelParam(0.1, 0));
                    Parameters.Add(ModelParameterNames.k2, new ModelParam(0.01, 0));
                    Parameters.Add(ModelParameterNames.g, new ModelParam(0.5, 0, 1));
                    break;
                case ModelType.HS:
                    Parameters.Add(ModelParameterNames.k1, new ModelParam(0.1, 0));
                    Parameters.Add(ModelParameterNames.k2, new ModelParam(0.01, 0));
                    Parameters.Add(ModelParameterNames.tb, new ModelParam(10, 0));
                    break;
                case ModelType.IORE:
                    Parameters.Add(ModelParameterNames.k, new ModelParam(0.1, 0));
                    Parameters.Add(ModelParameterNames.N, new ModelParam(1, 0));
                    break;
            }
        }
    }
}
