using System;
using System.Collections.Generic;
using System.Linq;
using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// The list is kept ordered by name, parent first, by re-sorting after every Add. Insert is
    /// refused, and the indexer setter does not re-sort.
    /// </summary>
    public class SortedCompartmentsCollection : IList<Compartment>
    {
        readonly List<Compartment> list = new List<Compartment>();

        /// <summary>
        /// Rebuilds the list in parent-then-name order. This also restores any order broken by the
        /// indexer setter.
        /// </summary>
        public void Sort()
        {
            var parentThenAlphabeticallyComparer = new ParentThenAlphabeticallyComparer();

            // OrderBy is a stable sort, so compartments the comparer ranks as equal keep their
            // relative order.
            var sortedCompartments = list.OrderBy(m => m.Name, parentThenAlphabeticallyComparer).ToList();
            list.Clear();
            list.AddRange(sortedCompartments);
        }

        public bool Exists(Predicate<Compartment> match)
        {
            return list.Exists(match);
        }

        public void Add(Compartment compartment)
        {
            list.Add(compartment);

            // Each Add costs a full sort of the list.
            Sort();
        }

        public void Insert(int index, Compartment compartment)
        {
            // Any given index would be undone by the sort that follows the next Add.
            throw new InvalidOperationException("This collection doesn't support inserting compartments. Use Add() instead.");
        }

        public void Clear()
        {
            list.Clear();
        }

        public bool Contains(Compartment compartment)
        {
            return list.Contains(compartment);
        }

        public void CopyTo(Compartment[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public bool Remove(Compartment compartment)
        {
            // Removing an item leaves the rest in order, so no re-sort is needed.
            return list.Remove(compartment);
        }

        public int Count => list.Count;
        public bool IsReadOnly => false;

        public int IndexOf(Compartment compartment)
        {
            return list.IndexOf(compartment);
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public Compartment this[int index]
        {
            get => list[index];
            // Assigning here can leave the list out of order until the next Add or Sort.
            set => list[index] = value;
        }

        public IEnumerator<Compartment> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
