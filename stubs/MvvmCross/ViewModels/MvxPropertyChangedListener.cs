// Stand-in for MvvmCross's listener that runs handlers when named properties of an object change.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace MvvmCross.ViewModels
{
    public class MvxPropertyChangedListener : IDisposable
    {
        private readonly INotifyPropertyChanged _notificationObject;
        private readonly List<KeyValuePair<string, Action>> _handlers = new List<KeyValuePair<string, Action>>();

        public MvxPropertyChangedListener(INotifyPropertyChanged notificationObject)
        {
            _notificationObject = notificationObject;
            // The source keeps a strong handle on this listener until Dispose. MvvmCross's
            // listener subscribes weakly.
            _notificationObject.PropertyChanged += OnPropertyChanged;
        }

        public MvxPropertyChangedListener Listen<TProperty>(Expression<Func<TProperty>> property, Action handler)
        {
            lock (_handlers)
                _handlers.Add(new KeyValuePair<string, Action>(MvxNotifyPropertyChanged.NameOf(property), handler));
            return this;
        }

        public MvxPropertyChangedListener Listen<TProperty>(Expression<Func<TProperty>> property, EventHandler<PropertyChangedEventArgs> handler) =>
            Listen(property, () => handler(_notificationObject, new PropertyChangedEventArgs(MvxNotifyPropertyChanged.NameOf(property))));

        public void Clear()
        {
            lock (_handlers)
                _handlers.Clear();
        }

        public void Dispose()
        {
            Clear();
            _notificationObject.PropertyChanged -= OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            List<Action> matching;
            lock (_handlers)
                matching = _handlers.Where(h => string.IsNullOrEmpty(e.PropertyName) || h.Key == e.PropertyName).Select(h => h.Value).ToList();
            matching.ForEach(handler => handler());
        }
    }
}
