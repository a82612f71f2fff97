namespace Com.Norritor.Cake.CakeApp.Utilities
{
    /// <summary>
    /// How serious a data import message is.
    /// </summary>
    public enum Severity
    {
        Valid,
        Warning,
        Error
    }
}
