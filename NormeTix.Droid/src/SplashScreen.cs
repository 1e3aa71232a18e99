using Android.App;
using Android.OS;
using MvvmCross;
using MvvmCross.ViewModels;

namespace NormeTix.Droid
{
    /// <summary>
    /// The launcher. It sets MvvmCross up (Setup's overrides in MvvmCross's order, with
    /// App.Initialize among them), then AppStart opens the first screen. NoHistory takes it off
    /// the back stack once that screen shows.
    /// </summary>
    [Activity(MainLauncher = true, NoHistory = true, Theme = "@style/AppThemeNoActionBar")]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            new Setup().Initialize();
            Mvx.IoCProvider.Resolve<IMvxAppStart>().Start();
        }
    }
}
