// Stands in for MvvmCross's Android platform: one bound property of a view.
using System;
using MvvmCross.Base;

namespace MvvmCross.Binding.Bindings.Target
{
    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetType { get; }
        MvxBindingMode DefaultMode { get; }
        void SetValue(object value);
        void SubscribeToEvents();

        /// <summary>Raised when the view changes the value itself (two-way bindings).</summary>
        event EventHandler<MvxValueEventArgs<object>> ValueChanged;
    }
}
