/*
 * Observable collection that re-raises each of its own CollectionChanged notifications as
 * CancellableCollectionChanged, attaching whatever TaskCancel is in Cancel at that moment. Setting
 * RaiseCollectionChangedEvent to false stops only the re-raised event, while the base
 * CollectionChanged keeps firing. Dispose detaches the internal handler, so the cancellable event
 * stops for good.
 */
using System;
using System.Collections.Specialized;
using MvvmCross.ViewModels;

namespace NormeTix.LocalModels
{
    public class MvxObservableCollectionWithCancel<T> : MvxObservableCollection<T>, IDisposable
    {
        public bool RaiseCollectionChangedEvent { get; set; } = true;

        public MvxObservableCollectionWithCancel()
            : base()
        {
            CollectionChanged += BaseCollection_CollectionChanged;
        }

        public void Dispose()
        {
            CollectionChanged -= BaseCollection_CollectionChanged;
        }

        public TaskCancel Cancel { get; set; }

        public event EventHandler<CancellableNotifyCollectionChangedEventArgs> CancellableCollectionChanged;

        private void BaseCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!RaiseCollectionChangedEvent)
                return;

            // Cancel is read when each change happens, so assigning a new TaskCancel affects only
            // later events, and handlers get null if none is set.
            var eventArgs = new CancellableNotifyCollectionChangedEventArgs(e)
            {
                TaskCancel = Cancel,
            };

            CancellableCollectionChanged?.Invoke(this, eventArgs);
        }
    }

    public class CancellableNotifyCollectionChangedEventArgs
    {
        public NotifyCollectionChangedEventArgs NotifyCollectionChangedEventArgs { get; set; }

        public TaskCancel TaskCancel { get; set; }

        public CancellableNotifyCollectionChangedEventArgs(NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventArgs = e;
        }
    }
}
