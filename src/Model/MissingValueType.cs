/*
 * Kinds of missing value; NotApplicable is first and so the default value.
 */
namespace Com.Norritor.Cake.CakeApp.Model
{
    public enum MissingValueType
    {
        NotApplicable, NotRequired, NotDetermined, FixedParameter, NotRecorded, NotRelevantForFormation
    }
}
