/*
 * Holds one shared ApplicationConfiguration that is loaded from disk the first time the class is
 * used (a missing file leaves its defaults), and SaveChanges writes that same instance back.
 */
namespace Com.Norritor.Cake.CakeApp.UI
{
    static class CAKEConfigurationManager
    {
        static CAKEConfigurationManager()
        {
            ApplicationConfiguration = new ApplicationConfiguration();
            ApplicationConfiguration.Load();
        }

        public static ApplicationConfiguration ApplicationConfiguration { get; }

        public static void SaveChanges()
        {
            ApplicationConfiguration.Save();
        }
    }
}
