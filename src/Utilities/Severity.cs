namespace Com.Norritor.Cake.CakeApp.Utilities
{
    /// <summary>
    /// How serious a <see cref="CsvImportMessage"/> is: an error stops the import, a warning lets
    /// it go on.
    /// </summary>
    public enum Severity
    {
        Valid,
        Warning,
        Error
    }
}
