using System.Collections.Generic;

namespace Com.Norritor.Cake.CakeApp.Execution
{
    /// <summary>
    /// Runs and talks to an R process; text that R prints goes to OutputParser.
    /// </summary>
    public interface IRController
    {
        IROutputParser OutputParser { get; set; }
        List<string> Errors { get; }
        // Is R in the process of restarting itself?
        bool Restarting { get; }
        // Is R running?
        bool IsRRunning { get; }
        void WaitForExit();
        void SendToR(string cmd);
        void Stop();
        event System.EventHandler ProcessExited; 
    }
}
