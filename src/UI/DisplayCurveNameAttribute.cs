using System;

namespace Com.Norritor.Cake.CakeApp.UI
{
    /// <summary>
    /// The name that tags a <see cref="FitMetCurve"/>'s series in a chart.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DisplayCurveNameAttribute : Attribute
    {
        public DisplayCurveNameAttribute(string curveName)
        {
            CurveName = curveName;
        }

        public string CurveName { get; }
    }
}
