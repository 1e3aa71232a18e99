// Stands in for MvvmCross's Android platform: an activity bound to a view model. Its view model is
// the one the presenter showed it for (found from its Intent), and its lifecycle, run by the device,
// drives the view model's View* methods.
using global::Android.OS;
using global::Android.Views;
using AndroidX.AppCompat.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views
{
    public abstract class MvxActivity : AppCompatActivity, IMvxBindingContextOwner, IMvxLayoutInflaterHolder
    {
        protected MvxActivity()
        {
            BindingContext = new MvxAndroidBindingContext(this, this);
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
            set => BindingContext.DataContext = value;
        }

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>() where TOwner : class, IMvxBindingContextOwner =>
            new MvxFluentBindingDescriptionSet<TOwner, TSource>(this as TOwner);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The saved Bundle is not handed to the view model here, and the activity never calls
            // SaveState or ReloadState. MvvmCross's activity saves and restores view-model state
            // through those methods.
            ViewModel ??= MvxAndroidViewPresenter.ViewModelFor(Intent);
            MvxAndroidViewPresenter.Activities.Add(this);
            base.OnCreate(savedInstanceState);
            ViewModel?.ViewCreated();
        }

        protected override void OnStart()
        {
            base.OnStart();
            ViewModel?.ViewAppearing();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        protected override void OnPause()
        {
            ViewModel?.ViewDisappearing();
            base.OnPause();
        }

        protected override void OnStop()
        {
            ViewModel?.ViewDisappeared();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            ViewModel?.ViewDestroy(IsFinishing);
            MvxAndroidViewPresenter.Activities.Remove(this);
            base.OnDestroy();
        }
    }

    public abstract class MvxActivity<TViewModel> : MvxActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => base.ViewModel as TViewModel;
            set => base.ViewModel = value;
        }
    }
}
