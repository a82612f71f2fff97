namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// Names under which R reports the parent's parameters in the fitted means and initials of a
    /// fit step (compartment-suffixed, e.g. "k_Parent"), and the model parameter names they map
    /// from.
    /// </summary>
    public static class FitResultsParameterNames
    {
        /// <summary>
        /// The rate constant's key in a compartment model's parameters.
        /// </summary>
        public const string K = "k";

        /// <summary>
        /// The IORE exponent, which R reports without a compartment suffix.
        /// </summary>
        public const string N = "N";

        public const string Parent0 = "Parent_0";

        public const string ParentK = "k_Parent";

        public const string ParentK1 = "k1_Parent";

        public const string ParentK2 = "k2_Parent";

        public const string ParentG = "g_Parent";
    }
}
