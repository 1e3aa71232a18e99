// Stand-in for MvvmCross's interaction: the view model raises a request, the view handles it.
using System;
using MvvmCross.Base;

namespace MvvmCross.ViewModels
{
    public interface IMvxInteraction<T>
    {
        event EventHandler<MvxValueEventArgs<T>> Requested;
    }

    public class MvxInteraction<T> : IMvxInteraction<T>
    {
        public event EventHandler<MvxValueEventArgs<T>> Requested;

        public void Raise(T request) => Requested?.Invoke(this, new MvxValueEventArgs<T>(request));
    }
}
