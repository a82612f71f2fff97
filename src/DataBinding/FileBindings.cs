/*
 * Holds the current file name and the unsaved-changes flag, and builds the window title from them.
 * Each setter raises notifications for itself and for TitlebarText, but only when the value
 * actually changes.
 */
using System.IO;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    public class FileBindings :
        BaseBindings
    {
        private string filename;
        private bool dirty;

        public string Filename
        {
            get
            {
                return filename;
            }
            set
            {
                if (filename != value)
                {
                    filename = value;
                    NotifyPropertyChanged(nameof(Filename));
                    NotifyPropertyChanged(nameof(TitlebarText));
                }
            }
        }

        public bool IsDirty
        {
            get
            {
                return dirty;
            }
            set
            {
                if (dirty != value)
                {
                    dirty = value;
                    NotifyPropertyChanged(nameof(IsDirty));
                    NotifyPropertyChanged(nameof(TitlebarText));
                }
            }
        }

        public string TitlebarText
        {
            get
            {
                // A path whose file name is run.cake, with dirty set, gives "run.cake* - CAKE". A
                // null filename with dirty clear gives "(untitled) - CAKE".
                return (filename == null ? "(untitled)" : Path.GetFileName(filename)) + (dirty ? "*" : string.Empty) + " - CAKE";
            }
        }
    }
}
