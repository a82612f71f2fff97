/*
 * Guideline choices for kinetics; NotSet is first and so the default value.
 */
namespace Com.Norritor.Cake.CakeApp.Model
{
    public enum KineticsGuidelines
    {
        NotSet, Focus, Epa, FocusEpa, Icama
    }
}
