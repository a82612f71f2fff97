namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// One model parameter or flow fraction: the initial value sent to the fit, optional limits
    /// (null means unbounded on that side), whether it is fixed, and whether its value is implied
    /// by the other flow fractions of the same compartment.
    /// </summary>
    public class ModelParam
    {
        public ModelParam(double initialValue, double? lowerLimit = null, double? upperLimit = null, bool isFixed = false)
        {
            InitialValue = initialValue;
            LowerLimit = lowerLimit;
            UpperLimit = upperLimit;
            IsFixed = isFixed;
        }

        /// <summary>
        /// Copies every setting, so changing the copy leaves the original as it was.
        /// </summary>
        public ModelParam(ModelParam source)
            : this(source.InitialValue, source.LowerLimit, source.UpperLimit, source.IsFixed)
        {
            IsImplicit = source.IsImplicit;
        }

        public double InitialValue { get; set; }

        public double? LowerLimit { get; set; }

        public double? UpperLimit { get; set; }

        public bool IsFixed { get; set; }

        public bool IsImplicit { get; set; }
    }
}
