using System.Collections.Generic;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// The fits of the study, kept apart because they need the fit classes.
    /// </summary>
    public partial class DataModel
    {
        public List<CompletedFitSequence> CompletedFits { get; } = new List<CompletedFitSequence>();
    }
}
