// Stand-in for MvvmCross's setup: builds the container, registers the core services and plugins
// (each only if the platform has not registered its own), then calls the overrides in MvvmCross's
// order: InitializeFirstChance, CreateApp, the app's Initialize, InitializeLastChance.
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Json;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.WebBrowser;
using MvvmCross.ViewModels;

namespace MvvmCross.Core
{
    public abstract class MvxSetup
    {
        public virtual void Initialize()
        {
            InitializeIoC();
            InitializeFirstChance();
            var app = CreateApp();
            Mvx.IoCProvider.RegisterSingleton(app);
            app.Initialize();
            InitializeLastChance();
        }

        protected virtual void InitializeIoC()
        {
            var ioc = MvxIoCProvider.Initialize();
            ioc.RegisterSingleton(ioc);
            RegisterDefault<IMvxNavigationService, MvxNavigationService>(ioc);
            RegisterDefault<IMvxMessenger, MvxMessengerHub>(ioc);
            RegisterDefault<IMvxJsonConverter, MvxJsonConverter>(ioc);
            RegisterDefault<IMvxLocationWatcher, MvxLocationWatcher>(ioc);
            RegisterDefault<IMvxWebBrowserTask, MvxWebBrowserTask>(ioc);
            RegisterDefault<IMvxLog, MvxConsoleLog>(ioc);
        }

        protected virtual void InitializeFirstChance()
        {
        }

        protected abstract IMvxApplication CreateApp();

        protected virtual void InitializeLastChance()
        {
        }

        private static void RegisterDefault<TInterface, TType>(IMvxIoCProvider ioc) where TInterface : class where TType : class, TInterface
        {
            if (!ioc.CanResolve(typeof(TInterface)))
                ioc.LazyConstructAndRegisterSingleton<TInterface, TType>();
        }
    }
}
