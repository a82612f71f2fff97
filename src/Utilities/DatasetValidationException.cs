namespace Com.Norritor.Cake.CakeApp.Utilities
{
    using System;

    /// <summary>
    /// Thrown when a data set file fails one of the <see cref="CsvImportValidator"/> checks; the
    /// message is the description of the failed check.
    /// </summary>
    public class DatasetValidationException : Exception
    {
        public DatasetValidationException(string message) : base(message)
        {
        }
    }
}
