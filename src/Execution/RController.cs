/*
 * Runs R's Rterm as a child process with redirected standard streams, sends it command text and
 * passes each output line to a replaceable parser while collecting error lines. The constructor
 * resolves the R and user-library folders against the running assembly's folder, then starts R and
 * sends the init commands. Three background threads read stdout, read stderr and wait for exit.
 * When R exits, the wait thread notifies listeners and, if StopAndRestart asked for it and
 * auto-restart is not suppressed, starts a fresh process, which resends the init commands. FindR
 * picks the subfolder under a given root whose Rterm.exe has the latest creation time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Com.Norritor.Cake.CakeApp.Execution
{
    public class RController : IRController, IDisposable
    {
        /// <summary>
        /// Subfolders tried under each R install folder, chosen by this process's bitness so that
        /// the Rterm found matches it.
        /// </summary>
        private static readonly string[] RSubPaths = Environment.Is64BitProcess ? new[]{@"x64", @"bin\x64"} : new[] { @"i386", @"bin\i386" };

        /// <summary>
        /// May be null, in which case output lines are read and dropped; Start resets it to null,
        /// so a parser must be set again after every restart.
        /// </summary>
        public IROutputParser OutputParser { get; set; }

        /// <summary>
        /// Filled by the stderr reader thread; each Start replaces it with a new list.
        /// </summary>
        public List<string> Errors { get; private set; }

        public event EventHandler ProcessExited;
        /// <summary>
        /// Serialises the dispose-and-restart decision in WaitForExit.
        /// </summary>
        private readonly object lockObject = new object();
        private readonly string initCommands;
        private readonly string rPath;
        private readonly string workingDirectory;
        private Process process;
        private ProcessStartInfo processStartInfo;

        private readonly string rLibsDirectory;

        public RController(string path, string initCommands, string workingDirectory, string rUserLibDir)
        {
            var assemblyLocationDirName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".";

            this.initCommands = initCommands;
            // Path.Combine returns the second path when it is rooted, so absolute paths are kept
            // and relative ones resolve against the assembly folder; a blank path gives null.
            this.rPath = string.IsNullOrWhiteSpace(path) ? null : Path.GetFullPath(Path.Combine(assemblyLocationDirName, path));
            this.workingDirectory = workingDirectory;
            this.rLibsDirectory = string.IsNullOrWhiteSpace(rUserLibDir) ? null : Path.GetFullPath(Path.Combine(assemblyLocationDirName, rUserLibDir));

            // R is started during construction, so the object is live as soon as it exists.
            this.Start();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Set before Stop so that the exit-wait thread disposes and clears the process
                // instead of restarting it.
                this.SuppressAutoRestart = true;
                this.Stop();
                this.process?.Dispose();
            }
        }

        private void Start()
        {
            if (process != null)
            {
                return;
            }

            // When rPath is null, the file name becomes "/Rterm.exe" and the process
            // start fails.
            this.processStartInfo = new ProcessStartInfo(this.rPath + "/Rterm.exe")
                                    {
                                        Arguments = "--vanilla --slave",
                                        UseShellExecute = false,
                                        ErrorDialog = true,
                                        CreateNoWindow = true,
                                        RedirectStandardError = true,
                                        RedirectStandardInput = true,
                                        RedirectStandardOutput = true,
                                        WorkingDirectory = this.workingDirectory
                                    };
            if (!string.IsNullOrWhiteSpace(this.rLibsDirectory))
            {
                // Replaces any R_LIBS_USER inherited from this process's environment.
                this.processStartInfo.EnvironmentVariables["R_LIBS_USER"] = this.rLibsDirectory;
            }


            // A restart gets a clean error list and no parser.
            OutputParser = null;
            Errors = new List<string>();
            StartR();
            // Init commands are resent on every start, restarts included, so the R session state
            // they create is rebuilt.
            SendToR(initCommands);
        }

        protected void StartR()
        {
            if (process != null)
            {
                return;
            }

            Console.WriteLine(@"Starting R.");

            process = new Process { StartInfo = this.processStartInfo };
            process.Start();

            // Each reader loops until its stream ends, which happens when R exits.
            var stdOutThread = new Thread(() => ReadStdOut(process.StandardOutput));
            stdOutThread.Start();

            Errors.Clear();
            // The lambda captures the list current at this moment, so lines go to that list even
            // if Errors is later replaced.
            var stdErrThread = new Thread(() => ReadStdErr(process.StandardError, Errors));
            stdErrThread.Start();

            // WaitForExit reads the process field when the thread begins running, not when the
            // thread is created.
            var waitThread = new Thread(this.WaitForExit);
            waitThread.Start();

            Console.WriteLine(@"R was started.");
        }

        /// <summary>
        /// True from start until the exit handling clears the field.
        /// </summary>
        public bool IsRRunning => process != null;

        private void NotifyClosed()
        {
            ProcessExited?.Invoke(this, new EventArgs());
            OutputParser?.ProcessClosed();
        }

        private void ReadStdOut(TextReader stream)
        {
            string line;
            while ((line = stream.ReadLine()) != null)
            {
                OutputParser?.ParseText(line);
            }
        }

        private static void ReadStdErr(TextReader stream, ICollection<string> errors)
        {
            string line;
            while ((line = stream.ReadLine()) != null)
            {
                errors.Add(line);
                Console.WriteLine(@"StdErr: " + line);
            }
        }

        #region Querying And Restarting

        public bool Restarting { get; private set; }

        /// <summary>
        /// Returns -1 for null and -2 when reading the ID throws. For example, two null processes
        /// compare equal as -1 and -1.
        /// </summary>
        private static int TryGetProcessId(Process processToQuery)
        {
            try
            {
                return processToQuery?.Id ?? -1;
            }
            catch (InvalidOperationException)
            {
                // If the process has gone, reading its ID
                // will throw this exception.
                return -2;
            }
        }

        /// <summary>
        /// Wait for the R process to exit, notifying
        /// if it does whether or not it will be restarted.
        /// </summary>
        public void WaitForExit()
        {
            // A snapshot is taken because a restart or Dispose can replace or null the field while
            // this thread waits.
            var processToQuery = process;
            if (processToQuery != null)
            {
                Console.WriteLine(@"Starting wait for R exit.");
                processToQuery.WaitForExit();
                Console.WriteLine(@"R has exited.");
                NotifyClosed();

                if (SuppressAutoRestart)
                {
                    // If we suppress the restart, stop here, but allow the thread
                    // to complete gracefully.
                    processToQuery.Dispose();
                    process = null;
                    return;
                }

                lock (lockObject)
                {
                    // Acts only if the field still refers to the same process this thread watched,
                    // judged by the IDs TryGetProcessId returns. A process started meanwhile is
                    // left alone.
                    if (TryGetProcessId(process) == TryGetProcessId(processToQuery))
                    {
                        // Same core process - close and restart or not?

                        process.Dispose();
                        process = null;
                        if (Restarting)
                        {
                            Console.WriteLine(@"R will be restarted.");
                            Restarting = false;
                            // Runs inside the lock on this wait thread; the new StartR spawns a
                            // new set of reader and wait threads for the new process.
                            Start();
                        }
                    }
                }
            }
        }

        public void SendToR(string cmd)
        {
            Console.WriteLine(@"---- START OF COMMANDS SENT TO R ----");
            Console.WriteLine(cmd);
            Console.WriteLine(@"---- END OF COMMANDS SENT TO R ------");
            // With no process running, the command is only logged.
            process?.StandardInput.WriteLine(cmd);
        }

        public bool SuppressAutoRestart { get; set; }

        public void Stop()
        {
            var proc = process;
            try
            {
                // Killing makes the wait thread's WaitForExit return, and that thread handles
                // disposal and any restart. Stop does not clear the field itself, and a kill that
                // throws is ignored.
                proc?.Kill();
            }
            catch (Exception)
            {
                // Not worried about failure to kill.
            }
        }

        public void StopAndRestart()
        {
            // The flag must be set before the kill so the wait thread sees it when the process
            // ends.
            Restarting = true;
            Stop();
        }

        #endregion

        #region Find R

        /// <summary>
        /// Locate the directory containing the Rterm program.
        /// </summary>
        /// <param name="userPath">Optional install path if user already knows where program is (e.g. read from an ini file or environment variable)</param>
        /// <returns>Exception thrown if not found</returns>
        public static string FindR(string userPath)
        {
            if (!string.IsNullOrEmpty(userPath))
            {
                var result = FindRIn(userPath);
                if (result != null)
                {
                    return result;
                }
            }
            // Only the given path is searched, so an empty path, or a path with no Rterm in it,
            // ends here.
            throw new InvalidOperationException(@"Unable to locate R");
        }

        /// <summary>
        /// Look for the most recent version of R in the specified folder
        /// </summary>
        /// <param name="rRoot">Root folder to search for R programs</param>
        /// <returns>NULL if not found (else the folder path containing Rterm) </returns>
        private static string FindRIn(string rRoot)
        {
            if (!Directory.Exists(rRoot))
            {
                return null;
            }

            var possiblePaths = Directory.GetDirectories(rRoot);

            string foundRPath = null;
            var rTERMCreated = DateTime.MinValue;

            foreach (var possiblePath in possiblePaths)
            {
                foreach (var rSubPath in RSubPaths)
                {
                    var possibleRPath = Path.Combine(possiblePath, rSubPath);
                    var testPath = Path.Combine(possibleRPath, @"Rterm.exe");

                    // Example: if R-a and R-b both contain x64\Rterm.exe, the one created later
                    // wins. An equal creation time keeps the earlier match, because the comparison
                    // is strict.
                    if (File.Exists(testPath) && File.GetCreationTime(testPath) > rTERMCreated)
                    {
                        foundRPath = possibleRPath;
                        rTERMCreated = File.GetCreationTime(testPath);
                    }
                }
            }

            return foundRPath;
        }
        #endregion
    }
}
