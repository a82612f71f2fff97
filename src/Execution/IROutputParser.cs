/*
 * Receives text output from R and a notice that the process closed.
 */
namespace Com.Norritor.Cake.CakeApp.Execution
{
    public interface IROutputParser
    {
        void ParseText(string text);
        void ProcessClosed();
    }
}
