// Stands in for MvvmCross's Android platform: a target binding that hands each value to SetValueImpl with its view.
namespace MvvmCross.Binding.Bindings.Target
{
    public abstract class MvxConvertingTargetBinding : MvxTargetBinding
    {
        protected MvxConvertingTargetBinding(object target) : base(target)
        {
        }

        public override void SetValue(object value) => SetValueImpl(Target, value);

        protected abstract void SetValueImpl(object target, object value);
    }
}
