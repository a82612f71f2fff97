// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): the collections
// of areas, legends, series and titles.
using System.Collections.ObjectModel;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// Chart elements in drawing order. Names must be unique within a collection; every change
    /// asks the owning chart to repaint.
    /// </summary>
    public class ElementCollection<T> : Collection<T> where T : ChartNamedElement, new()
    {
        private readonly Action changed;

        internal ElementCollection(Action changed)
        {
            this.changed = changed;
        }

        /// <summary>
        /// Throws ArgumentException when no element has the name.
        /// </summary>
        public T this[string name] =>
            this.FirstOrDefault(x => x.Name == name)
            ?? throw new ArgumentException($"No {typeof(T).Name} named '{name}' is in the collection.");

        /// <summary>
        /// Creates an element with the name, appends it and returns it.
        /// </summary>
        public T Add(string name)
        {
            var element = new T { Name = name };
            Add(element);
            return element;
        }

        protected override void InsertItem(int index, T item)
        {
            if (!string.IsNullOrEmpty(item.Name) && this.Any(x => x.Name == item.Name))
            {
                throw new ArgumentException(
                    $"A {typeof(T).Name} named '{item.Name}' is already in the collection.");
            }

            base.InsertItem(index, item);
            changed();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            changed();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            changed();
        }
    }
}
