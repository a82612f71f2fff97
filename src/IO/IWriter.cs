/*
 * Produces its whole output as a single string.
 */
namespace Com.Norritor.Cake.CakeApp.IO
{
    public interface IWriter
    {
        string Write();
    }
}
