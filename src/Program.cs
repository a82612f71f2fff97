/*
 * Starts the Windows Forms application. It first builds a LogWriter around the original console
 * output, shows a splash screen, and fills in any unset configuration values from the current
 * culture, saving each one it changes. It then runs the main form. The displayedForm field is
 * shared state: it holds the splash screen at first and the main form once that form activates or
 * starts closing. DisplayCriticalError parents its message boxes to whichever of these forms is
 * current at the time. Console output is redirected into the LogWriter only after the writer has
 * captured the original console writer, so its echo never loops back into itself.
 */
namespace Com.Norritor.Cake.CakeApp
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using Norritor.Cake.CakeApp.Model;
    using Norritor.Cake.CakeApp.UI;
    using Norritor.Cake.CakeApp.UI.Forms;
    using Norritor.Cake.CakeApp.Utilities;

    /// <summary>
    /// Assembly-level attribute that parses an eight-digit year, month and day string using the
    /// invariant culture. Any other form leaves BuildDate null instead of throwing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    internal class BuildDateAttribute : Attribute
    {
        internal BuildDateAttribute(string value)
        {
            if (DateTime.TryParseExact(value, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var result))
            {
                this.BuildDate = result;
            }
        }

        internal DateTime? BuildDate { get; }
    }

    internal static class Program
    {
        /// <summary>
        /// Computed once, when the type is initialized, as a file path beside the executing
        /// assembly's location on disk.
        /// </summary>
        internal static readonly string NaftaTemplateFileLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "NAFTATemplate.xlsx");
        private static Icon icon;
        private static MainForm mainForm;
        private static Form displayedForm;

        /// <summary>
        /// Loaded from the embedded icon resource on first access and reused on every later access.
        /// </summary>
        internal static Icon Icon => icon ?? (icon = new Icon(
            Assembly.GetExecutingAssembly().GetManifestResourceStream("Com.Norritor.Cake.CakeApp.Images.CAKE.ico")));

        public static LogWriter LogWriter { get; private set; }

        /// <summary>
        /// Can be called from any thread. When the current form belongs to another thread, Invoke
        /// marshals the message box onto that form's UI thread and blocks until it is dismissed.
        /// The call relies on Main having assigned displayedForm already.
        /// </summary>
        public static void DisplayCriticalError(string message)
        {
            if (displayedForm.InvokeRequired)
            {
                displayedForm.Invoke((MethodInvoker)(() => MessageBox.Show(displayedForm, message, @"CAKE Critical Error", MessageBoxButtons.OK, MessageBoxIcon.Error)));
            }
            else
            {
                MessageBox.Show(displayedForm, message, @"CAKE Critical Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        [STAThread]
        private static void Main()
        {
            // The log keeps at most 100000000 characters in memory. It wraps Console.Out before
            // SetOut replaces it, so echoed text still reaches the real console.
            LogWriter = new LogWriter(Console.Out, 100000000);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The splash screen owns error dialogs until the main form takes over in
            // MainForm_ActivatedOrClosing.
            displayedForm = SplashScreen.ShowSplashScreen();
            // Each Configure step writes and saves only when its setting still holds its default
            // or null value, so choices already saved are never overwritten.
            ConfigurePreferredPaperSize();
            ConfigureApplicationMode();
            ConfigureSecurityClassifier();
            mainForm = new MainForm();

            // One handler serves both events, so the splash screen closes even if the main form
            // starts closing without ever activating.
            mainForm.Activated += MainForm_ActivatedOrClosing;
            mainForm.Closing += MainForm_ActivatedOrClosing;
            Console.SetOut(LogWriter);
            Application.Run(mainForm);
        }

        private static void MainForm_ActivatedOrClosing(object sender, EventArgs e)
        {
            SplashScreen.CloseStartUpSplashScreen();
            displayedForm = mainForm;
            // Unsubscribing from both events makes this handler run only once, whichever event
            // fires first.
            mainForm.Activated -= MainForm_ActivatedOrClosing;
            mainForm.Closing -= MainForm_ActivatedOrClosing;
        }

        private static void ConfigurePreferredPaperSize()
        {
            var config = CAKEConfigurationManager.ApplicationConfiguration;

            // Set paper size based on culture if default value.
            if (config.PreferredPaperSize == default)
            {
                // A substring match on the culture's English display name. For example, "English
                // (United States)" selects USLetter and "German (Germany)" selects A4.
                config.PreferredPaperSize = CultureInfo.CurrentCulture.EnglishName.Contains("Canada") || CultureInfo.CurrentCulture.EnglishName.Contains("United States")
                    ? Model.Reports.PreferredPaperSize.USLetter
                    : Model.Reports.PreferredPaperSize.A4;
                CAKEConfigurationManager.SaveChanges();
            }
        }

        private static void ConfigureApplicationMode()
        {
            var config = CAKEConfigurationManager.ApplicationConfiguration;

            // Set application mode based on culture if default value.
            if (config.ApplicationMode == default)
            {
                var cultureName = CultureInfo.CurrentCulture.EnglishName;
                // For example, "Spanish (Mexico)" gives KineticsGuidelines.Epa and "Chinese
                // (Simplified, China)" gives Icama. Any other culture falls through to Focus.
                if (cultureName.Contains("Canada") || cultureName.Contains("United States") || cultureName.Contains("Mexico"))
                {
                    config.ApplicationMode = KineticsGuidelines.Epa;
                }
                else if (cultureName.Contains("China"))
                {
                    config.ApplicationMode = KineticsGuidelines.Icama;
                }
                else
                {
                    config.ApplicationMode = KineticsGuidelines.Focus;
                }

                CAKEConfigurationManager.SaveChanges();
            }
        }

        private static void ConfigureSecurityClassifier()
        {
            var config = CAKEConfigurationManager.ApplicationConfiguration;
            // Only null triggers the default; an empty string that is already stored is kept.
            if (config.SecurityClassifier == null)
            {
                config.SecurityClassifier = "Internal use only";
                CAKEConfigurationManager.SaveChanges();
            }
        }
    }
}
