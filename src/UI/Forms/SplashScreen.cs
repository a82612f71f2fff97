/*
 * Shows the application's branding window in two ways: as a startup splash that runs its own
 * message loop from a background task, and as a modal About dialog with its close button shown.
 * Both modes store the form in one static field. Each new form starts a task that holds a static
 * lock for 2000 ms. CloseStartUpSplashScreen first waits for that task to take the lock, then
 * takes it itself, so the startup splash stays up at least that long. ShowSplashScreen must run
 * before CloseStartUpSplashScreen, which reads the stored form.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
    public partial class SplashScreen : Form
    {
        private const int MinimumSplashScreenDisplayTime = 2000;

        private static SplashScreen singletonSplashScreen;

        private static readonly object StartupLockObject = new object();

        /// <summary>
        /// The delay task sets this once it holds StartupLockObject, so a closer never takes the
        /// lock first.
        /// </summary>
        private readonly ManualResetEventSlim minimumDisplayTimeStarted = new ManualResetEventSlim();

        private SplashScreen()
        {
            this.InitializeComponent();
            this.versionLabel.Text = "Version " + VersionInfo.CakeVersion;
            // When BuildDate is null, the second line of the build label reads "Internal
            // development build" instead of a date.
            var buildDateString = VersionInfo.BuildDate != null ?
                "Built on " + VersionInfo.BuildDate : "Internal development build";
            this.buildNumber.Text = "CAKE Build " + VersionInfo.BuildVersion + Environment.NewLine + buildDateString;

            Icon = Program.Icon;
            ShowInTaskbar = false;
            UseWaitCursor = false;
            BringToFront();

            // The task holds StartupLockObject for the whole sleep, and CloseStartUpSplashScreen
            // waits until the task has taken it before taking the same lock, so a close request
            // waits until the 2000 ms have passed.
            Task.Factory.StartNew(() =>
                {
                    lock (StartupLockObject)
                    {
                        this.minimumDisplayTimeStarted.Set();
                        Thread.Sleep(MinimumSplashScreenDisplayTime);
                    }
                });
        }

        public static void ShowAbout(IWin32Window parent)
        {
            singletonSplashScreen = new SplashScreen();
            singletonSplashScreen.closeButton.Visible = true;
            singletonSplashScreen.ShowInTaskbar = false;
            singletonSplashScreen.UseWaitCursor = false;
            singletonSplashScreen.ShowDialog(parent);
            singletonSplashScreen.Dispose();
        }

        public static SplashScreen ShowSplashScreen()
        {
            if (singletonSplashScreen != null && !singletonSplashScreen.IsDisposed)
            {
                // A form that is still alive runs on another thread, so Show is marshalled there
                // through Invoke rather than creating a second form.
                singletonSplashScreen.Invoke(new MethodInvoker(singletonSplashScreen.Show));
            }
            else
            {
                singletonSplashScreen = new SplashScreen();
                // Application.Run gives the splash its own message loop on a pool thread, so the
                // caller's thread continues while it shows.
                Task.Factory.StartNew(() => Application.Run(singletonSplashScreen));
            }

            return singletonSplashScreen;
        }

        public static void CloseStartUpSplashScreen()
        {
            // Without this wait, the closer could win the lock before the delay task and close the
            // splash immediately.
            singletonSplashScreen.minimumDisplayTimeStarted.Wait();
            lock (StartupLockObject)
            {
                singletonSplashScreen.Invoke(new MethodInvoker(singletonSplashScreen.Close));
            }
        }

        private void CopyrightStatement_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // The relative file name resolves against the current working directory. Any
                // exception is reported as a missing licence.
                Process.Start("Licence.rtf");
            }
            catch (Exception)
            {
                Program.DisplayCriticalError("The licence agreement could not be found. Please refer to the " +
                                       "original installation or the CAKE website for the full terms.");
            }
        }

        private void CloseButton_MouseEnter(object sender, EventArgs e)
        {
            closeButton.ForeColor = Color.White;
        }

        private void CloseButton_MouseLeave(object sender, EventArgs e)
        {
            // Restores the default text colour that the MouseEnter handler replaced with white.
            closeButton.ForeColor = DefaultForeColor;
        }
    }
}
