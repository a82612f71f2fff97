namespace Com.Norritor.Cake.CakeApp.Utilities
{
    /// <summary>
    /// Represents a validation message.
    /// <br/>
    /// Used when importing FOCUS CSV datasets.
    /// </summary>
    public class CsvImportMessage
    {
        /// <summary>
        /// Callers check this against Severity.Error to decide whether to reject the dataset.
        /// </summary>
        public Severity Severity { get; }

        public string Description { get; }

        public CsvImportMessage(Severity severity, string description)
        {
            Severity = severity;
            this.Description = description;
        }
    }
}
