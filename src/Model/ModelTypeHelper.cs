/*
 * Extension methods that tell whether a ModelType member carries FocusModelAttribute or
 * EpaModelAttribute, found by reflection on the enum field of the same name.
 */
using System;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// Reads the guideline attributes that <see cref="ModelType"/> members carry.
    /// </summary>
    public static class ModelTypeHelper
    {
        public static bool IsFocusModel(this ModelType modelType)
        {
            return HasAttribute<FocusModelAttribute>(modelType);
        }

        public static bool IsEpaModel(this ModelType modelType)
        {
            return HasAttribute<EpaModelAttribute>(modelType);
        }

        private static bool HasAttribute<TAttribute>(ModelType modelType) where TAttribute : Attribute
        {
            // An undefined numeric value has no field of that name, so GetField returns null and
            // the result is false.
            var field = typeof(ModelType).GetField(modelType.ToString());
            return field != null && Attribute.IsDefined(field, typeof(TAttribute));
        }
    }
}
