/*
 * Creates a pager adapter, attaches it to the pager view and fills it with one page per view model
 * tab. It refills the pages on every TabsUpdated event, from subscription in OnCreate until
 * OnDestroy.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.ViewPager.Widget;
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
        /// <summary>
        /// Assigned in OnCreate before the handler is subscribed or called, so the handler never
        /// sees it null.
        /// </summary>
        private CustomFragmentPagerAdapter _adapter;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            _adapter = new CustomFragmentPagerAdapter(this, SupportFragmentManager);
            FindViewById<ViewPager>(Resource.Id.pager_main).Adapter = _adapter;

            ViewModel.TabsUpdated += ViewModel_TabsUpdated;
            // Called once directly so tabs already present at creation get pages without waiting
            // for an event.
            ViewModel_TabsUpdated(this, EventArgs.Empty);
        }

        protected override void OnDestroy()
        {
            // Unsubscribing stops the view model from calling into this destroyed activity's
            // adapter.
            ViewModel.TabsUpdated -= ViewModel_TabsUpdated;

            base.OnDestroy();
        }

        /// <summary>
        /// One page for each of the view model's tabs, in its order.
        /// </summary>
        private void ViewModel_TabsUpdated(object sender, EventArgs e)
        {
            // Switch arms are tried top to bottom, so a view model matching several types gets the
            // first; unlisted types give a null FragmentType.
            _adapter.SetFragments(ViewModel.Tabs.Select(tab => new CustomFragmentPagerAdapter.FragmentInfo
            {
                FragmentType = tab.ViewModel switch
                {
                    EditInspectionGroupViewModel _ => typeof(EditInspectionGroupView),
                    ContainerContentListViewModel _ => typeof(ContainerContentListView),
                    InspectionMapViewModel _ => typeof(InspectionMapView),
                    DocumentListViewModel _ => typeof(DocumentListView),
                    TimesheetListViewModel _ => typeof(TimesheetListView),
                    InspectionViewModel _ => typeof(InspectionView),
                    _ => null
                },
                Title = tab.Title,
                ViewModel = tab.ViewModel
            }).ToList());
        }
    }
}
