// Stands in for MvvmCross's Android platform: the app's setup. On top of MvvmCross's order
// (container, InitializeFirstChance, CreateApp, the app's Initialize, InitializeLastChance) it
// registers the Android view presenter with the views of the setup's assembly, and at the start of
// InitializeLastChance fills the target binding registry through FillTargetFactories.
using global::Android.Views;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Core;
using MvvmCross.Platforms.Android.Binding.Target;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Core
{
    public abstract class MvxAndroidSetup<TApplication> : MvxSetup where TApplication : class, IMvxApplication
    {
        protected override void InitializeIoC()
        {
            base.InitializeIoC();
            Mvx.IoCProvider.RegisterSingleton<IMvxViewPresenter>(new MvxAndroidViewPresenter(new[] { GetType().Assembly }));
        }

        protected override void InitializeLastChance()
        {
            var registry = new MvxTargetBindingFactoryRegistry();
            FillTargetFactories(registry);
            Mvx.IoCProvider.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(registry);
            base.InitializeLastChance();
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterCustomBindingFactory<View>("Visibility", view => new MvxViewVisibilityBinding(view));
        }
    }
}
