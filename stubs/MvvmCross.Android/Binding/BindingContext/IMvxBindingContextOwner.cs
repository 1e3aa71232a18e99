// Stands in for MvvmCross's Android platform: a view that owns a binding context.
namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }
}
