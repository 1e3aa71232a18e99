using NormeTix.ViewModels;
using Android.App;

namespace NormeTix.Droid.Views
{
	public class SettingsView
	{
	}
}
