using Android.App;
using Android.Content.PM;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace NormeTix.Droid.Views
{
    /// <summary>
    /// The activity that shows an inspection's tabs (EditInspectionTabViewModel); the register,
    /// timesheet and container tabs are shown in it as fragments.
    /// </summary>
    [MvxActivityPresentation]
    [Activity(Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class EditInspectionTabView : ClosableActivity<EditInspectionTabViewModel>
    {
    }
}
