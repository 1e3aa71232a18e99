/*
 * Builds the job preview screen: binds the tab bar's visibility to ShowTabs, sends tab selections
 * and toolbar navigation to view model commands, and waits for the view model's initialize task
 * before showing its initial view models and naming the tabs.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.Widget;
using NormeTix.ViewModels;
using NormeTix.Droid.Extensions;
using Google.Android.Material.Tabs;
using MvvmCross.Binding.BindingContext;

namespace NormeTix.Droid.Views
{
	/// <summary>
	/// Activity hosting a job's preview tabs (details and documents); each tab's fragment places
	/// itself here through its MvxTabLayoutPresentation.
	/// </summary>
	[Activity(Label = "Preview Job", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
	public class JobQuickViewTabView : ClosableActivity<JobQuickViewTabViewModel>
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.JobQuickViewTabLayout);
			SetupBinding();
			SetupViews();

			ViewModel.RunOnInitializeTaskCompleted(() =>
			{
				ViewModel.ShowInitialViewModelsCommand.Execute(null);
				var tabLayout = FindViewById<TabLayout>(Resource.Id.tabLayout);
				for (int i = 0; i < tabLayout.TabCount; i++)
				{
					// Titles come from ViewModel.Tabs by tab position, so Tabs needs at least as
					// many entries as the tab bar has tabs.
					tabLayout.GetTabAt(i).SetText(ViewModel.Tabs[i].Title);
				}
			}, true);
		}

		private void SetupBinding()
		{
			var tabs = FindViewById<TabLayout>(Resource.Id.tabLayout);
			var set = this.CreateBindingSet<JobQuickViewTabView, JobQuickViewTabViewModel>();
			set.Bind(tabs).For("Visibility").To(vm => vm.ShowTabs).WithConversion("Visibility");
			set.Apply();
			// The tab's zero-based position goes to the command, the same index used for the
			// titles.
			tabs.TabSelected += (sender, e) => ViewModel.TabSelectedCommand.Execute(e.Tab.Position);
		}

		private void SetupViews()
		{
			var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			toolbar.NavigationClick += (sender, e) => ViewModel.CloseCommand.Execute(null);
		}
	}
}
