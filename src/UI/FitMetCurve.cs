using System.ComponentModel;
using System.Drawing;

namespace Com.Norritor.Cake.CakeApp.UI
{
    /// <summary>
    /// Extra curves a fit chart can show: the fit and its components, and the metabolite curves
    /// with a DT50 of 1000 and/or a formation fraction of 1 (the extra metabolite curves).
    /// </summary>
    public enum FitMetCurve
    {
        [Description("Fit")]
        [DisplayCurveName("Fit")]
        [PlotColour(KnownColor.Black)]
        Fit,

        [Description("Component 2")]
        [DisplayCurveName("Component2")]
        [PlotColour(KnownColor.DarkGray)]
        Component2,

        [Description("Component 3")]
        [DisplayCurveName("Component3")]
        [PlotColour(KnownColor.Gray)]
        Component3,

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
