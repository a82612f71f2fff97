/*
 * Identifies one queued fit sequence by its data set index and either a model index or the
 * combined-process flag. GetName builds the display text that FitRunner.Exclude compares against
 * completed sequences, for example "Set1 (SFO, M1=DFOP) with X".
 */
using Com.Norritor.Cake.CakeApp.Model;
using System;
using System.Linq;

namespace Com.Norritor.Cake.CakeApp.Execution
{
    public class FitSequenceIdentifier
    {
        public FitSequenceIdentifier()
        {
            IsEpaFitSequence = false;
        }

        public int DataIndex { get; set; }

        public int ModelIndex { get; set; }

        public bool IsEpaFitSequence { get; set; }

        public string GetName(DataModel model, FitOptions options)
        {
            var result = new System.Text.StringBuilder();
            result.Append(model.Data[DataIndex].Name);
            result.Append(" (");
            if (IsEpaFitSequence)
            {
                result.Append("NAFTA Process");
            }
            else
            {
                result.Append(model.GetTopology(model.Data[DataIndex]).ParentCompartments[ModelIndex].Model.Type);
            }

            // DFOP metabolite names are sorted, so the same set of metabolites always produces the
            // same name.
            var dfopNames = model.GetTopology(model.Data[DataIndex]).ParentCompartments[ModelIndex].GetDfopMetaboliteNames().ToList();
            dfopNames.Sort();
            var dfopMetabolites = dfopNames.Select(x => x + "=DFOP").ToList();
            if (dfopMetabolites.Any())
            {
                result.Append(", ");
                result.Append(String.Join(", ", dfopMetabolites));
            }

            result.Append(")");
            // No suffix is added for IRLS, so names for the default optimiser stay short.
            if (options.OptimiserType != OptimiserType.IRLS)
                result.Append($" with {options.OptimiserType}");
            return result.ToString();
        }
    }
}
