// Stands in for MvvmCross's Android platform: a view's binding context, holding its data context (the view model).
namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
    }
}
