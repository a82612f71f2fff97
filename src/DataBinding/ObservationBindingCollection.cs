/*
 * Adapts a list of observations for data-binding grids by pairing each Observation with an
 * ObservationBinding in a dictionary, while row order always comes from the source list itself.
 * Adding, inserting, replacing, removing and clearing change the source and the dictionary
 * together under SyncRoot, and raise ListChanged after releasing the lock. BeginUpdate and
 * EndUpdate nest a counter that silences ListChanged, with one Reset when the outermost update
 * ends. The grid's pending new row is a non-permanent binding appended by AddNew. Add keeps it
 * last by inserting before it, and PermanentCount leaves it out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    /// <summary>
    ///     Buffered wrapper around a concentration/time database.
    /// </summary>
    public sealed class ObservationBindingCollection : IList<ObservationBinding>, IBindingList, ITypedList
    {
        private readonly IList<Observation> source; // Underlying concentration database
        /// <summary>
        /// Keyed by Observation, so observations the dictionary treats as equal share one entry.
        /// GetEnumerator, the indexer and CopyTo look up every source item here.
        /// </summary>
        private readonly IDictionary<Observation, ObservationBinding> mirror;
        private readonly DataModel model;
        /// <summary>
        /// Nesting depth of BeginUpdate calls; InvokeListChanged stays silent while it is above
        /// zero.
        /// </summary>
        private volatile int updateDepth;

        public ObservationBindingCollection(IList<Observation> source, DataModel model)
        {
            this.source = source;
            this.model = model;
            SyncRoot = new object();
            AutoSort = false;
            mirror = new Dictionary<Observation, ObservationBinding>();
            Rebuild();
        }

        /// <summary>
        /// When null, bindings and column lists fall back to the model's DefaultTopology.
        /// </summary>
        public Topology CurrentTopology { get; set; }

        /// <summary>
        ///     Rebuilds the ObservationBinding mirror to match the underlying list of observations.
        /// </summary>
        public void Rebuild()
        {
            // Every binding is recreated as permanent. Bindings handed out earlier are no longer
            // in the dictionary, and Contains reports false for them.
            mirror.Clear();
            foreach (var o in source)
            {
                var ob = new ObservationBinding(this, o, model, true);
                ob.PropertyChanged += BindingPropertyChangedHandler;
                mirror[o] = ob;
            }
            InvokeListChanged(new ListChangedEventArgs(ListChangedType.Reset, -2));
        }

        public void SwapColumns(string c1, string c2)
        {
            // Swaps the two named values inside every observation in place. No item events fire,
            // only one Reset at the end.
            foreach (var o in source)
            {
                var temp = o.GetValue(c1);
                var temp2 = o.GetValue(c2);
                o.SetValue(c1, temp2);
                o.SetValue(c2, temp);
            }
            InvokeListChanged(new ListChangedEventArgs(ListChangedType.Reset, -3));
        }

        public bool AutoSort { get; set; }

        #region ICollection

        public bool IsSynchronized => false;

        public object SyncRoot { get; }

        public bool IsFixedSize => false;

        #endregion

        #region IEnumerable

        /// <summary>
        /// Enumerates in source order, the order the indexer uses.
        /// </summary>
        public IEnumerator<ObservationBinding> GetEnumerator()
        {
            return source.Select(o => mirror[o]).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        public bool IsReadOnly => source.IsReadOnly;

        public int Count => source.Count;

        public int PermanentCount
        {
            get
            {
                var count = Count;
                // Only the last row can be the pending new one, so at most one is subtracted.
                // Three rows with an uncommitted last row give 2; an empty list gives 0.
                return count - (count > 0 && !this[count - 1].Permanent ? 1 : 0);
            }
        }

        /// <summary>
        ///     Suppresses list change notifications during long updates.
        /// </summary>
        public void BeginUpdate()
        {
            updateDepth++;
        }

        /// <summary>
        ///     Reenables list change notifications.
        /// </summary>
        public void EndUpdate()
        {
            // Unbalanced calls throw rather than let the depth go negative, which would keep the
            // zero check in InvokeListChanged from passing.
            if (updateDepth <= 0)
                throw new InvalidOperationException("Can't EndUpdate, no updates in progress");
            updateDepth--;
            // Only the outermost EndUpdate notifies, with a Reset because individual changes were
            // not reported.
            if (updateDepth == 0)
                InvokeListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        public bool IsUpdating => updateDepth > 0;

        public ObservationBinding this[int index]
        {
            get => mirror[source[index]];
            set
            {
                lock (SyncRoot)
                {
                    // The old binding is unhooked and dropped before the new one takes its slot,
                    // so it stops raising ItemChanged for this index.
                    mirror[source[index]].PropertyChanged -= BindingPropertyChangedHandler;
                    mirror.Remove(source[index]);
                    source[index] = value.Source;
                    mirror[value.Source] = value;
                    value.PropertyChanged += BindingPropertyChangedHandler;
                }
                // Raised after the lock is released, so handlers that read the list do not run
                // while SyncRoot is held.
                InvokeListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
            }
        }

        object IList.this[int index]
        {
            get => this[index];
            set => this[index] = (ObservationBinding)value;
        }

        #region Removing observations

        public bool Remove(ObservationBinding obs)
        {
            // Located by its Observation, not by binding reference.
            var index = source.IndexOf(obs.Source);
            if (index >= 0)
            {
                RemoveAt(index);
                return true;
            }
            return false;
        }

        void IList.Remove(object o)
        {
            Remove((ObservationBinding)o);
        }

        public void RemoveAt(int index)
        {
            lock (SyncRoot)
            {
                var o = source[index];
                source.RemoveAt(index);
                mirror.Remove(o);
            }
            InvokeListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }

        #endregion

        #region Indexing

        public int IndexOf(ObservationBinding observation)
        {
            return source.IndexOf(observation.Source);
        }

        int IList.IndexOf(object o)
        {
            return IndexOf((ObservationBinding)o);
        }

        #endregion

        public void CopyTo(ObservationBinding[] target, int index)
        {
            // Copies the bindings into a list in source order first; target must have room from
            // index onward, or List.CopyTo throws.
            source.Select(o => mirror[o]).ToList().CopyTo(target, index);
        }

        void ICollection.CopyTo(Array target, int index)
        {
            // An Array that is not ObservationBinding[] fails this cast with InvalidCastException.
            CopyTo((ObservationBinding[])target, index);
        }

        public bool Contains(ObservationBinding obs)
        {
            return mirror.Values.Contains(obs);
        }

        bool IList.Contains(object o)
        {
            return Contains((ObservationBinding)o);
        }

        public void Clear()
        {
            lock (SyncRoot)
            {
                source.Clear();
                // Handlers are removed before the dictionary is emptied, while the bindings can
                // still be reached.
                foreach (var ob in mirror.Values)
                    ob.PropertyChanged -= BindingPropertyChangedHandler;
                mirror.Clear();
            }
            InvokeListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        #region Adding observations

        public void Add(ObservationBinding obs)
        {
            Add(obs, true);
        }

        public void Add(ObservationBinding obs, bool ignoreNew)
        {
            // With ignoreNew, an uncommitted last row stays last. With rows 0..2 and row 2
            // pending, the new binding is inserted at 2 and the pending row moves to 3.
            if (ignoreNew && Count > 0 && !mirror[source[Count - 1]].Permanent)
            {
                Insert(Count - 1, obs);
                return;
            }
            lock (SyncRoot)
            {
                source.Add(obs.Source);
                mirror[obs.Source] = obs;
                obs.PropertyChanged += BindingPropertyChangedHandler;
            }
            InvokeListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, Count - 1));
        }

        int IList.Add(object obj)
        {
            Add((ObservationBinding)obj);
            // Looked up again because Add may have inserted before a pending row instead of
            // appending.
            return IndexOf((ObservationBinding)obj);
        }

        public void Insert(int before, ObservationBinding obs)
        {
            lock (SyncRoot)
            {
                source.Insert(before, obs.Source);
                mirror[obs.Source] = obs;
                obs.PropertyChanged += BindingPropertyChangedHandler;
            }
            InvokeListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, before));
        }

        void IList.Insert(int index, object o)
        {
            Insert(index, (ObservationBinding)o);
        }

        #endregion

        #region Editing

        private void BindingPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            var b = (ObservationBinding)sender;
            // The row's current index is found by its Observation, since sorting and inserting
            // move rows. A binding no longer in the source raises nothing.
            var index = source.IndexOf(b.Source);
            if (index >= 0)
                InvokeListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
        }

        #endregion

        #region Sorting

        public void SortIfPossible(bool forceSort)
        {
            // Non-short-circuit OR. Sorts only when the source is a concrete List<Observation>,
            // using the default comparison for Observation; otherwise nothing happens.
            if (AutoSort | forceSort)
                if (source is List<Observation> list)
                {
                    list.Sort();
                    // Reset, since a sort may move any number of rows.
                    InvokeListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
                }
        }

        #endregion

        #region ITypedList Members

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] accessors)
        {
            // A throwaway, unsubscribed binding exists only to produce the column descriptors; its
            // NaN time and values are never stored.
            return new ObservationBinding(this, new Observation(double.NaN, model.DefaultTopology.CompartmentNames), model, false).GetProperties();
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return typeof(ObservationBinding).Name;
        }

        #endregion

        #region IBindingList Members

        public object AddNew()
        {
            Console.WriteLine("AddNew");
            // The new row is not permanent: the grid's EndEdit commits it and CancelEdit removes
            // it again.
            var newObs = new ObservationBinding(this, new Observation(double.NaN, model.DefaultTopology.CompartmentNames), model, false);
            // ignoreNew is false, so the row is appended at the very end and becomes the pending
            // last row.
            Add(newObs, false);
            return newObs;
        }

        public event ListChangedEventHandler ListChanged;

        private void InvokeListChanged(ListChangedEventArgs e)
        {
            // While an update is in progress, events are dropped, not queued.
            if (updateDepth == 0)
                ListChanged?.Invoke(this, e);
        }

        bool IBindingList.AllowEdit => true;

        bool IBindingList.AllowNew => true;

        bool IBindingList.AllowRemove => true;

        bool IBindingList.SupportsChangeNotification => true;

        /// <summary>
        /// Sorting and searching are reported as unsupported; the members below that would provide
        /// them throw NotSupportedException.
        /// </summary>
        bool IBindingList.SupportsSearching => false;

        bool IBindingList.SupportsSorting => false;

        bool IBindingList.IsSorted => throw new NotSupportedException();

        ListSortDirection IBindingList.SortDirection => throw new NotSupportedException();

        PropertyDescriptor IBindingList.SortProperty => throw new NotSupportedException();

        void IBindingList.AddIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            throw new NotSupportedException();
        }

        int IBindingList.Find(PropertyDescriptor property, object key)
        {
            throw new NotSupportedException();
        }

        void IBindingList.RemoveIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        void IBindingList.RemoveSort()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
