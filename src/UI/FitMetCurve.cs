using System.ComponentModel;
using System.Drawing;

namespace Com.Norritor.Cake.CakeApp.UI
{
    /// <summary>
    /// The extra metabolite curves a fit chart can show: the metabolite with a DT50 of 1000
    /// and/or a formation fraction of 1 in place of the fitted values.
    /// </summary>
    public enum FitMetCurve
    {
        [Description("DT50 = 1000; ffm = 1")]
        [DisplayCurveName("DT1000_FFM1")]
        [PlotColour(KnownColor.Red)]
        DT1000_FFM1,

        [Description("DT50 = 1000; ffm = as fitted")]
        [DisplayCurveName("DT1000_FFM_DATA")]
        [PlotColour(KnownColor.Blue)]
        DT1000_FFM_DATA,

        [Description("DT50 = as fitted; ffm = 1")]
        [DisplayCurveName("DT_DATA_FFM1")]
        [PlotColour(KnownColor.Green)]
        DT_DATA_FFM1
    }
}
