// Stand-in for MvvmCross's observable collection with range operations. AddRange raises one Add with
// all new items; ReplaceWith and RemoveItems raise one Reset.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace MvvmCross.ViewModels
{
    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        public MvxObservableCollection()
        {
        }

        public MvxObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            var added = items.ToList();
            var index = Count;
            added.ForEach(Items.Add);
            OnRangeChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, index));
        }

        public void ReplaceWith(IEnumerable<T> items)
        {
            var replacements = items.ToList();
            Items.Clear();
            replacements.ForEach(Items.Add);
            OnRangeChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void RemoveItems(IEnumerable<T> items)
        {
            items.ToList().ForEach(item => Items.Remove(item));
            OnRangeChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnRangeChanged(NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(e);
        }
    }
}
