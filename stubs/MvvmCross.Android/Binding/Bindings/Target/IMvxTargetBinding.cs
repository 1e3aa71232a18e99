// Stands in for MvvmCross's Android platform: one bound property of a view.
namespace MvvmCross.Binding.Bindings.Target
{
    public interface IMvxTargetBinding
    {
        void SetValue(object value);
    }
}
