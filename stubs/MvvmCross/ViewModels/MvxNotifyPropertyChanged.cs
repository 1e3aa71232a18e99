// Stand-in for MvvmCross's INotifyPropertyChanged base; events are raised inline on the calling thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Base;

namespace MvvmCross.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property) => RaisePropertyChanged(NameOf(property));

        public virtual Task RaisePropertyChanged([CallerMemberName] string whichProperty = "") =>
            RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));

        /// <summary>An empty property name tells listeners that every property may have changed.</summary>
        public virtual Task RaiseAllPropertiesChanged() => RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));

        public virtual Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            PropertyChanged?.Invoke(this, changedArgs);
            return Task.CompletedTask;
        }

        internal static string NameOf(LambdaExpression property) =>
            ((property.Body as MemberExpression) ?? (MemberExpression)((UnaryExpression)property.Body).Operand).Member.Name;
    }
}
