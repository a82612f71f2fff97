namespace Com.Norritor.Cake.CakeApp.UI.Controls
{
    /// <summary>
    /// Where a compartment display draws its sink; LowerRight is the default (zero) value.
    /// </summary>
    public enum SinkLocation
    {
        LowerRight,
        Top,
        Right,
        Left
    }
}
