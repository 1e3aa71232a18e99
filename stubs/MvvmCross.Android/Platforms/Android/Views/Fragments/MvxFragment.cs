// Stands in for MvvmCross's Android platform: a fragment bound to a view model. Its view model is set
// by the presenter (or by the code that makes it); its lifecycle, run by the fragment manager, drives
// the view model's View* methods.
using global::Android.OS;
using global::Android.Views;
using AndroidX.Fragment.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    public class MvxFragment : Fragment, IMvxFragmentView, IMvxLayoutInflaterHolder
    {
        public MvxFragment()
        {
            BindingContext = new MvxAndroidBindingContext(null, this);
        }

        public IMvxAndroidBindingContext BindingContext { get; set; }

        IMvxBindingContext IMvxBindingContextOwner.BindingContext
        {
            get => BindingContext;
            set => BindingContext = (IMvxAndroidBindingContext)value;
        }

        public IMvxViewModel ViewModel
        {
            get => BindingContext.DataContext as IMvxViewModel;
            // This only stores the view model, whereas MvvmCross's setter then calls
            // OnViewModelSet, which this stub lacks.
            set => BindingContext.DataContext = value;
        }

        LayoutInflater IMvxLayoutInflaterHolder.LayoutInflater => LayoutInflater.From(Activity);

        public MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>() where TOwner : class, IMvxBindingContextOwner =>
            new MvxFluentBindingDescriptionSet<TOwner, TSource>(this as TOwner);

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel?.ViewCreated();
        }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel?.ViewAppearing();
        }

        public override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        public override void OnPause()
        {
            ViewModel?.ViewDisappearing();
            base.OnPause();
        }

        public override void OnStop()
        {
            ViewModel?.ViewDisappeared();
            base.OnStop();
        }

        public override void OnDestroy()
        {
            ViewModel?.ViewDestroy();
            base.OnDestroy();
        }
    }

    public class MvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => base.ViewModel as TViewModel;
            set => base.ViewModel = value;
        }
    }
}
