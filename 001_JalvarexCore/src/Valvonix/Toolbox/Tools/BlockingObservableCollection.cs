/*
 * Runs each overridden mutation and lookup under one private lock, so these members do not
 * interleave across threads. Collection events raised by the base members fire while the lock is
 * held. Monitor locks are reentrant, so a handler on the same thread may use the collection again.
 * Members not overridden here, such as enumeration, take no lock.
 */
using System.Collections.Generic;
using System.Threading;

namespace Valvonix.Toolbox.Tools
{
    public class BlockingObservableCollection<T> : ObservableCollectionEx<T>
    {
        private readonly object sync = new object();

        protected override void InsertItem(int index, T item)
        {
            lock (sync)
                base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            lock (sync)
                base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            lock (sync)
                base.ClearItems();
        }

        protected override void SetItem(int index, T item)
        {
            lock (sync)
                base.SetItem(index, item);
        }

        /// <summary>
        /// The base AddRange inserts through Items directly rather than through InsertItem, so the
        /// lock must be taken here. Returning this matches the base result.
        /// </summary>
        public override ObservableCollectionEx<T> AddRange(IEnumerable<T> list, CancellationToken? cancel = null)
        {
            lock (sync)
                base.AddRange(list, cancel);
            return this;
        }

        public override void InsertRange(int index, IEnumerable<T> list, CancellationToken? cancel = null)
        {
            lock (sync)
                base.InsertRange(index, list, cancel);
        }

        public override void RemoveRange(IEnumerable<T> list, CancellationToken? cancel = null)
        {
            lock (sync)
                base.RemoveRange(list, cancel);
        }

        public override int FindIndex(System.Func<T, bool> predicate)
        {
            lock (sync)
                return base.FindIndex(predicate);
        }

        public override void Move(int oldIndex, int newIndex, bool notifyChanged)
        {
            lock (sync)
                base.Move(oldIndex, newIndex, notifyChanged);
        }

        /// <summary>
        /// Holding the lock while the item at position is read keeps the locked mutators from
        /// shifting it mid-lookup.
        /// </summary>
        public override int GetItemTemplateIndex(int position)
        {
            lock (sync)
                return base.GetItemTemplateIndex(position);
        }
    }
}
