// Stands in for MvvmCross's Android platform: a fragment bound to a view model.
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    public interface IMvxFragmentView : IMvxBindingContextOwner
    {
        IMvxViewModel ViewModel { get; set; }
    }
}
