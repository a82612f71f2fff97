/*
 * Keeps recently used file paths, newest first, stored one per line in MRU.txt under local
 * application data, and shows up to ten of them as numbered items in a menu. The constructor reads
 * the file and then calls Attach to insert a separator and the items at a chosen place. UsedFile
 * moves a path to the front, rebuilds the menu and saves at once. Clicking an item raises
 * ItemSelected with the path kept in that item's Tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Com.Norritor.Cake.CakeApp.UI
{
    public class MostRecentlyUsed
    {
        private readonly ToolStripMenuItem menu;
        private readonly ToolStripItem before;
        private const int DisplayLimit = 10;
        /// <summary>
        /// Detach removes every item whose Name starts with this prefix, and both separator names
        /// start with it too, so they are removed along with the file items.
        /// </summary>
        private const string MruItemPrefix = "_mru_menuitem_";
        private const string MruSeparatorName = "_mru_menuitem_separator";

        public List<string> Names { get; }

        public delegate void MruEventHandler(object sender, MruEventArgs e);

        public event MruEventHandler ItemSelected;

        public string File { get; }

        /// <summary>
        /// At most SaveLimit names, the most recent, are saved.
        /// </summary>
        public int SaveLimit { get; set; } = 50;

        public MostRecentlyUsed(ToolStripMenuItem menu, ToolStripItem before)
        {
            var path = Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData);

            File = path + "/Norritor/CAKE/MRU.txt";
            Names = new List<string>();

            // A missing file gives an empty list, and every line is added as read, with no length
            // limit or duplicate check.
            if (System.IO.File.Exists(File))
            {
                using (var reader = new StreamReader(File))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        Names.Add(line);
                    }
                }
            }

            this.menu = menu;
            this.before = before;

            Attach();
        }

        public void Attach()
        {
            // Removing the old items first keeps repeated Attach calls from adding duplicates.
            Detach();

            if (menu == null)
            {
                return;
            }

            // Items go just before the given item, or at the end when it is null or not in the
            // menu.
            var position = before == null ? -1 : menu.DropDownItems.IndexOf(before);
            if (position < 0)
            {
                position = menu.DropDownItems.Count;
            }

            var sep = new ToolStripSeparator {
                Name = MruSeparatorName,
                Visible = Names.Count > 0
            };

            menu.DropDownItems.Insert(position, sep);
            position++;

            for (var i = 0; i < Names.Count && i < DisplayLimit; i++)
            {
                // Names are numbered from 1 and show only the file name. For example, the third
                // entry "C:\data\run.dat" becomes "&3 run.dat", where '&' makes the digit an
                // access key, and the tenth entry gets no '&'.
                var text = (i + 1) + " " + Path.GetFileName(Names[i]);

                if (i < 9)
                {
                    text = "&" + text;
                }

                var item = new ToolStripMenuItem(text)
                {
                    Name = MruItemPrefix + Names[i],
                    Tag = Names[i]
                };

                item.Click += (s, e) =>
                {
                    var sender = (ToolStripMenuItem)s;
                    ItemSelected?.Invoke(this, new MruEventArgs((string)sender.Tag));
                };

                menu.DropDownItems.Insert(position, item);
                position++;
            }

            // A closing separator is added only when the items sit before a real menu item that is
            // not already a separator.
            if (before != null && !(before is ToolStripSeparator))
            {
                sep = new ToolStripSeparator
                {
                    Name = MruSeparatorName + "_end",
                    Visible = Names.Count > 0
                };

                menu.DropDownItems.Insert(position, sep);
            }
        }

        public void Detach()
        {
            if (menu == null)
            {
                return;
            }

            // Walking from the end means that items removed from the collection as they are
            // disposed don't shift the indices still to be visited.
            for (var i = menu.DropDownItems.Count - 1; i >= 0; i--)
            {
                if (menu.DropDownItems[i].Name.StartsWith(
                    MruItemPrefix, StringComparison.InvariantCulture))
                {
                    menu.DropDownItems[i].Dispose();
                }
            }
        }

        public void Save()
        {
            var path = Path.GetDirectoryName(File);

            if (path == null)
            {
                throw new InvalidOperationException(
                    "File name was not parseable.");
            }

            Directory.CreateDirectory(path);

            using (var writer = new StreamWriter(File))
            {
                // Take keeps the first SaveLimit names, which are the most recent.
                foreach (var name in Names.Take(SaveLimit))
                {
                    writer.WriteLine(name);
                }
            }
        }

        public void UsedFile(string file)
        {
            // Matching uses exact, case-sensitive string equality, so paths that differ only in
            // case stay separate entries.
            if (Names.Contains(file))
            {
                Names.Remove(file);
            }

            Names.Insert(0, file);

            // The menu is rebuilt and the file written on every use, so the list survives without
            // any separate save.
            Attach();
            Save();
        }
    }
}
