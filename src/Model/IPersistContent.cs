/*
 * Saves content to a string and reads an object back from a string.
 */
namespace Com.Norritor.Cake.CakeApp.Model
{
    public interface IPersistContent
    {
        string Save();
        object Read(string msg);
    }
}
