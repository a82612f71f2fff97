using System;
using System.Drawing;

namespace Com.Norritor.Cake.CakeApp.UI
{
    /// <summary>
    /// The colour a <see cref="FitMetCurve"/> is drawn in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PlotColourAttribute : Attribute
    {
        public PlotColourAttribute(KnownColor colour)
        {
            Colour = Color.FromKnownColor(colour);
        }

        public Color Colour { get; }
    }
}
