/*
 * Carries the full path of the file whose recently-used menu item was clicked.
 */
namespace Com.Norritor.Cake.CakeApp.UI
{
    public class MruEventArgs
    {
        public string Filename { get; }

        public MruEventArgs(string filename)
        {
            Filename = filename;
        }
    }
}
