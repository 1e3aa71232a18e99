/*
 * Fragment shown as a TIMESHEETS tab under four different host view models. It lists timesheets in
 * a recycler whose adapter asks the view model for the next page when the end of the list is
 * reached. OnCreateView builds the view and the handler list, OnResume subscribes every handler,
 * OnPause unsubscribes them, and OnDestroyView empties the list. Back and toolbar navigation both
 * restore a parent title when one is set.
 */
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using NormeTix.Droid.CustomViews;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using System;
using System.Collections.Generic;

namespace NormeTix.Droid.Views
{
    [MvxTabLayoutPresentation(Title = "TIMESHEETS", ActivityHostViewModelType = typeof(EditJobTabViewModel), TabLayoutResourceId = Resource.Id.editAssetTabLayout, ViewPagerResourceId = Resource.Id.editAssetViewPager)]
    [MvxTabLayoutPresentation(Title = "TIMESHEETS", ActivityHostViewModelType = typeof(EditInspectionTabViewModel), TabLayoutResourceId = Resource.Id.editAssetTabLayout, ViewPagerResourceId = Resource.Id.editAssetViewPager)]
    [MvxTabLayoutPresentation(Title = "TIMESHEETS", ActivityHostViewModelType = typeof(EditSingleInspectionViewModel), TabLayoutResourceId = Resource.Id.editAssetTabLayout, ViewPagerResourceId = Resource.Id.editAssetViewPager)]
    [MvxTabLayoutPresentation(Title = "TIMESHEETS", ActivityHostViewModelType = typeof(CapitalWorkTaskTabViewModel), TabLayoutResourceId = Resource.Id.editAssetTabLayout, ViewPagerResourceId = Resource.Id.editAssetViewPager)]

    public class TimesheetListView : ClosableFragment<TimesheetListViewModel>
    {
        private View _rootView;
        string _parentTitle;

        AndroidX.AppCompat.Widget.Toolbar _toolbar;
        RecyclerWithAsyncLoadAdapter<TimesheetListItemViewModel> _recyclerAdapter;

        private readonly List<IHandler> _handlers = new List<IHandler>();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            _rootView = this.BindingInflate(Resource.Layout.view_timesheetlist, null);

            // Walks up from the container through each ancestor ViewGroup and searches its
            // descendants for a toolbar. The loop stops at the first toolbar found or when a
            // parent is not a ViewGroup; the activity-wide search is the fallback.
            for (ViewGroup vgs = container; _toolbar == null && vgs != null; vgs = vgs.Parent as ViewGroup)
            {
                _toolbar = vgs.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            }

            if (_toolbar == null)
            {
                _toolbar = Activity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            }

            var recyclerView = _rootView.FindViewById<MvvmCross.DroidX.RecyclerView.MvxRecyclerView>(Resource.Id.list);
            _recyclerAdapter = new RecyclerWithAsyncLoadAdapter<TimesheetListItemViewModel>(BindingContext);
            recyclerView.Adapter = _recyclerAdapter;
            // The page number is raised before loading, so each end-of-list event requests the
            // following page. Starting from ListPage 1, one event sets it to 2 and then loads
            // more.
            _handlers.Add(new Handler<EventHandler<NormeTix.Droid.CustomViews.MvxRecyclerAdapterWithEvents<NormeTix.ViewModels.TimesheetListItemViewModel>.EndOfListEventArgs>>(
                async (sender, e) =>
                {
                    ViewModel.ListPage += 1;
                    await ViewModel.LoadMoreTimesheets();

                },
                handler => _recyclerAdapter.EndOfList += handler,
                handler => _recyclerAdapter.EndOfList -= handler)
                );
            _handlers.Add(new Handler<EventHandler<AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs>>(
                  Toolbar_NavigationOnClick,
                  handler => _toolbar.NavigationClick += handler,
                  handler => _toolbar.NavigationClick -= handler)
                );

            HasOptionsMenu = true;
            return _rootView;
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnPause means events arrive only while the
        /// fragment is resumed, and never twice across repeated resume cycles.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            _handlers.ForEach(handler => handler.AddHandler());
        }

        public override void OnPause()
        {
            base.OnPause();
            _handlers.ForEach(handler => handler.RemoveHandler());
        }

        /// <summary>
        /// The handlers capture the old view's adapter and toolbar. If the list were not emptied,
        /// the next OnCreateView would append a second set and each event would run twice after
        /// OnResume.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // OnCreateView adds the handlers anew for the next view.
            _handlers.Clear();
        }

        public override bool OnBackPressed()
        {
            // A null or blank parent title leaves the toolbar title unchanged.
            if (!string.IsNullOrWhiteSpace(_parentTitle))
            {
                _toolbar.Title = _parentTitle;
            }
            return base.OnBackPressed();
        }

        /// <summary>
        /// Closes through the view model first, then restores the parent title.
        /// </summary>
        void Toolbar_NavigationOnClick(object sender, AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs e)
        {
            ViewModel.CloseCommand.Execute(null);
            if (!string.IsNullOrWhiteSpace(_parentTitle)) 
            {
                _toolbar.Title = _parentTitle;
            }
        }
    }
}
