/*
 * Extends ObservableCollection with batch add, insert and remove. These change the backing Items
 * list directly, then raise a single collection event plus Count and indexer property changes.
 * Each batch and Move raises BeginChange before touching the list. A CancellationToken only
 * suppresses the notifications, because the items have already changed when it is checked.
 * GetItemTemplateIndex supports multi-view lists through an optional delegate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Valvonix.Toolbox.Tools
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>, IMvxMultiListView, INotifyCollectionChangedEx
    {
        /// <summary>
        /// When this is null, GetItemTemplateIndex returns 0 for every position.
        /// </summary>
        private Func<int, T, int> getItemTemplateIndex;

        public ObservableCollectionEx() { }

        public ObservableCollectionEx(IEnumerable<T> collection) : base(collection) { }

        public event EventHandler<EventArgs> BeginChange;

        /// <summary>
        /// Add a list code of items
        /// </summary>
        /// <param name="list">IEnumerable item</param>
        public virtual ObservableCollectionEx<T> AddRange(IEnumerable<T> list, CancellationToken? cancel = null)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));

            // The count before inserting is the start index of the Add event. With 3 items, adding
            // [a, b] places them at 3 and 4 and reports index 3.
            var baseCount = Count;
            // Materialized once, so the source is enumerated a single time and the same list goes
            // into the event.
            var lt = list.ToList();
            if (lt.Count == 0) return this;
            BeginChange?.Invoke(this, EventArgs.Empty);

            // Inserting through Items bypasses InsertItem, so no per-item events fire.
            var index = baseCount;
            // ReSharper disable once ForeachCanBeConvertedToQueryUsingAnotherGetEnumerator
            foreach (var item in lt)
                Items.Insert(index++, item);
            if (!cancel.HasValue || !cancel.Value.IsCancellationRequested)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, lt, baseCount));
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            }

            return this;
        }

        public virtual void RemoveRange(IEnumerable<T> list, CancellationToken? cancel = null)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));

            var lt = list.ToList();
            if (lt.Count == 0)
                return;

            BeginChange?.Invoke(this, EventArgs.Empty);

            // ReSharper disable once ForeachCanBeConvertedToQueryUsingAnotherGetEnumerator
            var index = lt.Min(item => Items.IndexOf(item));
            foreach (var item in lt)
            {
                // Items.Remove removes only the first equal element.
                Items.Remove(item);
            }

            if (!cancel.HasValue || !cancel.Value.IsCancellationRequested)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, lt, index));
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            }
        }

        /// <summary>
        /// Introduce a collection of items at a specific index.
        /// </summary>
        /// <param name="index">Starting index</param>
        /// <param name="list">IEnumerable item</param>
        public virtual void InsertRange(int index, IEnumerable<T> list, CancellationToken? cancel = null)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));

            // Unlike AddRange, there is no empty check here, so an empty list still raises
            // BeginChange and an empty Add event.
            BeginChange?.Invoke(this, EventArgs.Empty);

            var baseIndex = index;
            var lt = list.ToList();

            // ReSharper disable once ForeachCanBeConvertedToQueryUsingAnotherGetEnumerator
            foreach (var item in lt)
                Items.Insert(index++, item);
            if (!cancel.HasValue || !cancel.Value.IsCancellationRequested)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, lt, baseIndex));
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            }
        }

        public virtual int FindIndex(Func<T, bool> predicate)
        {
            var index = 0;

            // ReSharper disable once LoopCanBeConvertedToQuery
            // ReSharper disable once UseMethodAny.0
            // ReSharper disable once ForeachCanBeConvertedToQueryUsingAnotherGetEnumerator
            foreach (var obj in this)
            {
                if (predicate(obj))
                    return index;
                index++;
            }

            return -1;
        }

        /// <summary>
        /// The null-conditional also skips the indexer, so with no delegate even an out-of-range
        /// position returns 0.
        /// </summary>
        public virtual int GetItemTemplateIndex(int position) => getItemTemplateIndex?.Invoke(position, this[position]) ?? 0;

        public virtual void Move(int oldIndex, int newIndex, bool notifyChanged)
        {
            // Throws InvalidOperationException when called from a CollectionChanged handler while
            // more than one handler is attached.
            CheckReentrancy();

            // Read before BeginChange, so an invalid oldIndex throws before listeners hear of any
            // change.
            var item = this[oldIndex];
            BeginChange?.Invoke(this, EventArgs.Empty);

            Items.RemoveAt(oldIndex);
            // newIndex applies after the removal: [a, b, c] with Move(0, 2) becomes [b, c], then
            // [b, c, a].
            Items.Insert(newIndex, item);

            // With notifyChanged false, the order changes silently and no event is raised.
            if (notifyChanged)
            {
                OnPropertyChanged("Item[]");
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
