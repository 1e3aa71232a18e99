/*
 * Makes an MvvmCross observable collection in which inserting, removing, replacing and clearing
 * each run while holding one private lock, so two of these changes never overlap on the same
 * instance; each override only wraps the base call in that lock.
 */
using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// An observable collection whose changes are made one at a time.
    /// </summary>
    public class ThreadSafeObservableCollection<T> : MvxObservableCollection<T>
    {
        /// <summary>
        /// Shared by all four overrides, one lock per collection instance.
        /// </summary>
        private readonly object _lock = new object();

        public ThreadSafeObservableCollection()
        {
        }

        public ThreadSafeObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        protected override void InsertItem(int index, T item)
        {
            lock (_lock) base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            lock (_lock) base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            lock (_lock) base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            lock (_lock) base.ClearItems();
        }
    }
}
