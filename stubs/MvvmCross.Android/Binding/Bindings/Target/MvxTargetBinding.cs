// Stands in for MvvmCross's Android platform: the base of a target binding, holding its view.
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

        public event EventHandler<MvxValueEventArgs<object>> ValueChanged;

        protected void FireValueChanged(object newValue) => ValueChanged?.Invoke(this, new MvxValueEventArgs<object>(newValue));

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }
}
