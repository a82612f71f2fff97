namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// A named group of data sets that share one topology; its colour scheme marks it in the UI.
    /// </summary>
    public class DataGroup
    {
        public DataGroup(string displayName, ColorScheme colorScheme)
        {
            DisplayName = displayName;
            ColorScheme = colorScheme;
        }

        public string DisplayName { get; set; }

        public ColorScheme ColorScheme { get; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
