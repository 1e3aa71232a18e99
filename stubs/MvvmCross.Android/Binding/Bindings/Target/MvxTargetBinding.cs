// Stands in for MvvmCross's Android platform: the base of a target binding, holding its view. Bindings
// here run one way, from the view model to the view, and are never disposed.
using System;
using MvvmCross.Base;

namespace MvvmCross.Binding.Bindings.Target
{
    public abstract class MvxTargetBinding : IMvxTargetBinding
    {
        protected MvxTargetBinding(object target)
        {
            Target = target;
        }

        protected object Target { get; }

        public abstract Type TargetType { get; }

        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public abstract void SetValue(object value);

        public virtual void SubscribeToEvents()
        {
        }

        /// <summary>Raised when the view changes the value itself.</summary>
        public event EventHandler<MvxValueEventArgs<object>> ValueChanged;

        protected void FireValueChanged(object newValue) => ValueChanged?.Invoke(this, new MvxValueEventArgs<object>(newValue));

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }
}
