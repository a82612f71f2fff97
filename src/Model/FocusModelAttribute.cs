using System;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// Marks a <see cref="ModelType"/> member as a model the FOCUS guidance allows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FocusModelAttribute : Attribute
    {
    }
}
