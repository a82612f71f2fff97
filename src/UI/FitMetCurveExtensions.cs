/*
 * Reads attributes placed on FitMetCurve enum members. DisplayCurveName returns the attribute's
 * name, or null when the attribute is absent, and PlotColour falls back to black. Both look up the
 * enum member by name through reflection.
 */
using Com.Norritor.Cake.CakeApp.Model;
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace Com.Norritor.Cake.CakeApp.UI
{
    public static class FitMetCurveExtensions
    {
        public static string DisplayCurveName(this FitMetCurve curve)
        {
            return curve.GetCustomAttribute<DisplayCurveNameAttribute>()?.CurveName;
        }

        public static Color PlotColour(this FitMetCurve curve)
        {
            return curve.GetCustomAttribute<PlotColourAttribute>()?.Colour ?? Color.Black;
        }

        private static TAttribute GetCustomAttribute<TAttribute>(this FitMetCurve curve)
        {
            var type = curve.GetType();
            var name = Enum.GetName(type, curve);
            // Single throws unless exactly one member has this name, and SingleOrDefault returns
            // null when the attribute is missing.
            return (TAttribute)type
                .GetMember(name)
                .Single()
                .GetCustomAttributes(typeof(TAttribute), inherit: false)
                .SingleOrDefault();
        }
    }
}
