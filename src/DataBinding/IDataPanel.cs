/*
 * Abstracts the tab control holding the data set pages, so bindings can add, insert, remove, list
 * and clear them.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    public interface IDataPanel
    {
        void AddTabPage(TabPage tabPage);
        void InsertTabPage(int index, TabPage tabPage);
        void RemoveTabPage(TabPage tabPage);
        IReadOnlyList<TabPage> DataTabPages { get; }
        void ClearTabPages();
    }
}
