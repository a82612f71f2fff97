namespace Com.Norritor.Cake.CakeApp
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Runtime.InteropServices;

    public static class VersionInfo
    {
        public static string RVersion { get; set; }

        /// <summary>
        /// Application Name
        /// </summary>
        public const string AppName = @"CAKE";

        /// <summary>
        /// Version of this CAKE application
        /// </summary>
        public static String CakeVersion { get; }

        /// <summary>
        /// Version of this CAKE application in a System.Single format
        /// </summary>
        public static float NumericCakeVersion { get; }

        /// <summary>
        /// Build version of this CAKE application
        /// </summary>
        public static String BuildVersion { get; }

        /// <summary>
        /// Build Date of this CAKE application
        /// </summary>
        public static String BuildDate { get; }

        /// <summary>
        ///     Version of the .Net Framework this CAKE application expects.
        /// </summary>
        public static String NetVersion { get; }

        static VersionInfo()
        {
            NetVersion = RuntimeInformation.FrameworkDescription;

            // Only Major, Minor and Build are used below; the Revision part is ignored.
            var ver = Assembly.GetExecutingAssembly().GetName().Version;  // Version of this CAKE application

            var majorAndMinorVersion = $"{ver.Major}.{ver.Minor}";

            CakeVersion = majorAndMinorVersion + " (Release)";

            // Major.Minor as a float: version 2.3 gives 2.3f. Minor 10 reads as 2.1, the same as
            // minor 1, so this value cannot tell those apart.
            NumericCakeVersion = Convert.ToSingle(majorAndMinorVersion, System.Globalization.CultureInfo.InvariantCulture);

            BuildVersion = $"{ver.Major}.{ver.Minor}.{ver.Build}";

            // Throws at type initialisation if the assembly has no BuildDateAttribute; a date that
            // failed to parse gives a null BuildDate instead.
            var buildDateOrNull = Assembly.GetExecutingAssembly().GetCustomAttribute<BuildDateAttribute>().BuildDate;

            BuildDate = buildDateOrNull?.ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Compares only the text before the first space, so "2.3 (Release)" is treated as version
        /// 2.3. With allowOlder, a file from an older or equal version passes and only a newer one
        /// fails; without it, the versions must match exactly.
        /// </summary>
        public static bool Verify(string testVersion, bool throwException, bool allowOlder)
        {
            var cakeVersionFromTestSplit = testVersion.Split(' ');
            var cakeVersionToTestSplit = CakeVersion.Split(' ');

            var cakeVersionFromTest = new Version(cakeVersionFromTestSplit[0]);
            var cakeVersionToTest = new Version(cakeVersionToTestSplit[0]);

            // On a mismatch this either throws or returns false, depending on throwException; a
            // match always returns true.
            return !allowOlder && cakeVersionToTest != cakeVersionFromTest ||
                   allowOlder && cakeVersionToTest < cakeVersionFromTest
                ? throwException
                    ? throw new
                        InvalidOperationException("Version mismatch loading file\n" +
                                                  "Expected: " + CakeVersion + "\n" +
                                                  "Found: " + testVersion)
                    : false
                : true;
        }
    }
}
