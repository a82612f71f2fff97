using System;
using System.Collections.Generic;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// Rewrites IORE parameters as the FOMC parameters of the same curve. IORE, dC/dt = -k C^N
    /// with N &gt; 1, is FOMC, C = C0 (1 + t/beta)^-alpha, with alpha = 1 / (N - 1) and
    /// beta = alpha C0^(1 - N) / k.
    /// </summary>
    public static class FomcIoreParametersConverter
    {
        /// <summary>
        /// Returns M0, alpha and beta, or null when the IORE parameters have no FOMC equivalent
        /// (N not above 1, or k or M0 not positive). alpha is fixed when N is; beta only when k, N
        /// and M0 all are. alpha's limits follow from N's; both stay positive.
        /// </summary>
        public static Dictionary<string, ModelParam> CreateFomcModelParamsFromIore(Dictionary<string, ModelParam> ioreParameters)
        {
            var k = ioreParameters[ModelParameterNames.k];
            var n = ioreParameters[ModelParameterNames.N];
            var m0 = ioreParameters[ModelParameterNames.M0];
            if (!(n.InitialValue > 1) || !(k.InitialValue > 0) || !(m0.InitialValue > 0))
            {
                return null;
            }

            var alpha = 1 / (n.InitialValue - 1);
            var beta = alpha * Math.Pow(m0.InitialValue, 1 - n.InitialValue) / k.InitialValue;

            // N rising towards its upper limit makes alpha fall towards its lower limit.
            double? alphaLower = n.UpperLimit > 1 ? 1 / (n.UpperLimit - 1) : 0;
            double? alphaUpper = n.LowerLimit > 1 ? 1 / (n.LowerLimit - 1) : null;

            return new Dictionary<string, ModelParam>
            {
                { ModelParameterNames.M0, new ModelParam(m0) },
                { ModelParameterNames.alpha, new ModelParam(alpha, alphaLower, alphaUpper, n.IsFixed) },
                { ModelParameterNames.beta, new ModelParam(beta, 0, null, k.IsFixed && n.IsFixed && m0.IsFixed) },
            };
        }
    }
}
