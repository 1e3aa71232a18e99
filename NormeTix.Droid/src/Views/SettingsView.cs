using NormeTix.ViewModels;
using Android.App;
using MvvmCross.Platforms.Android.Views;

namespace NormeTix.Droid.Views
{
	/// <summary>
	/// The settings screen the menu opens; its commands lead on to the notification, area and
	/// my-information screens.
	/// </summary>
	[Activity(Label = "Settings", Theme = "@style/AppThemeNoActionBar")]
	public class SettingsView : MvxActivity<SettingViewModel>
	{
	}
}
