/*
 * Starts a real R through RController, using the R folder that R.ini names. The tests check that
 * the given user library overrides an inherited R_LIBS_USER, that disposing the controller ends
 * the R process, and that R quitting while restarts are suppressed is reported as no longer
 * running.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Execution
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Threading;
    using Com.Norritor.Cake.CakeApp.Execution;
    using Xunit;

    /// <summary>
    /// Starts R as the main window does, from the folder R.ini names.
    /// </summary>
    public class RControllerTests
    {
        /// <summary>
        /// Collects every line R prints into a blocking collection, so the test can wait for output
        /// with a time limit.
        /// </summary>
        private class Lines : IROutputParser
        {
            public BlockingCollection<string> Read { get; } = new BlockingCollection<string>();

            public void ParseText(string text) => Read.Add(text);

            public void ProcessClosed()
            {
            }
        }

        /// <summary>
        /// Starts R with no init commands, the temp folder as its working folder, and the given
        /// user library, which may be null.
        /// </summary>
        private static RController Start(string userLibDir)
        {
            var rPath = RController.FindR(new IniFile(Path.Combine(Path.GetDirectoryName(typeof(RController).Assembly.Location), "R.ini")).IniReadValue("R", "Location"));
            return new RController(rPath, string.Empty, Path.GetTempPath(), userLibDir);
        }

        [Fact]
        public void RRunsWithTheGivenUserLibraryOverAnInheritedOneAndEndsWithTheController()
        {
            var inherited = Environment.GetEnvironmentVariable("R_LIBS_USER");
            var library = Path.Combine(Path.GetTempPath(), "rlib");
            string[] fields;
            // An inherited value is set first so the test can show that the controller's library
            // replaces it.
            Environment.SetEnvironmentVariable("R_LIBS_USER", "/inherited");
            try
            {
                using (var controller = Start(library))
                {
                    var lines = new Lines();
                    controller.OutputParser = lines;
                    // R prints its R_LIBS_USER value and its process ID on one line, separated by
                    // a space.
                    controller.SendToR("cat(Sys.getenv('R_LIBS_USER'), Sys.getpid(), '\\n')");
                    Assert.True(lines.Read.TryTake(out var line, 20000));
                    fields = line.Split(' ');
                }
            }
            finally
            {
                // The original value is restored even when starting R or reading its output fails.
                Environment.SetEnvironmentVariable("R_LIBS_USER", inherited);
            }

            Assert.Equal(library, fields[0]);
            // The check for R's process under /proc applies on Linux: once the controller is
            // disposed, the process must be gone within 5 seconds.
            Assert.True(SpinWait.SpinUntil(() => !Directory.Exists("/proc/" + fields[1]), 5000));
        }

        [Fact]
        public void RThatExitsWhileRestartsAreSuppressedIsNoLongerRunning()
        {
            using (var controller = Start(null))
            {
                // With restarts suppressed, q() leaves R stopped instead of starting a new R.
                controller.SuppressAutoRestart = true;
                controller.SendToR("q()");

                Assert.True(SpinWait.SpinUntil(() => !controller.IsRRunning, 20000));
            }
        }
    }
}
