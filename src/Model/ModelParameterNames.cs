namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// Keys of <see cref="CompModel.Parameters"/>; they are also the parameter names the R model
    /// code is given, with the compartment name appended where the model needs it.
    /// </summary>
    public static class ModelParameterNames
    {
        public const string M0 = "M0";
        public const string k = "k";
        public const string alpha = "alpha";
        public const string beta = "beta";
        public const string k1 = "k1";
        public const string k2 = "k2";
        public const string g = "g";
        public const string tb = "tb";
        public const string N = "N";
    }
}
