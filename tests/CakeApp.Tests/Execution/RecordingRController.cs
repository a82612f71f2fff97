namespace Com.Norritor.Cake.CakeApp.Tests.Execution
{
    using System;
    using System.Collections.Generic;
    using Com.Norritor.Cake.CakeApp.Execution;

    /// <summary>
    /// Keeps what the fit code sends to R; a test plays R by handing lines to the parser.
    /// </summary>
    internal class RecordingRController : IRController
    {
        public List<string> Sent { get; } = new List<string>();

        public IROutputParser OutputParser { get; set; }

        public List<string> Errors { get; } = new List<string>();

        public bool Restarting => false;

        public bool IsRRunning => true;

        public event EventHandler ProcessExited;

        public void SendToR(string cmd) => Sent.Add(cmd);

        public void Reply(string output)
        {
            foreach (var line in output.Split('\n'))
            {
                OutputParser.ParseText(line.TrimEnd('\r'));
            }
        }

        /// <summary>
        /// R has exited, told in the order RController tells it.
        /// </summary>
        public void Exit()
        {
            ProcessExited?.Invoke(this, EventArgs.Empty);
            OutputParser?.ProcessClosed();
        }

        public void WaitForExit()
        {
        }

        public void Stop()
        {
        }
    }
}
