/*
 * Consumes input one line at a time, then is told the input is complete.
 */
namespace Com.Norritor.Cake.CakeApp.IO
{
    public interface IReader
    {
        void ReadLine(string line);
        void Complete();
    }
}
