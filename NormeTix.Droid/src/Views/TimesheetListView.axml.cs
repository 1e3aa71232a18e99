/*
 * Shows a portrait activity listing timesheets in a recycler view with a toolbar. OnCreate sets up
 * the adapter and registers two event subscriptions in _handlers, then attaches them all at once.
 * OnDestroy detaches the same list. Reaching the end of the list loads the next page, and the
 * toolbar's navigation button closes the screen through the view model.
 */
using System;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using NormeTix.ViewModels;
using MvvmCross.DroidX.RecyclerView;
using System.Collections.Generic;
using NormeTix.Droid.CustomViews;

namespace NormeTix.Droid.Views
{
	[global::Android.App.Activity(
		Label = "Timesheets"
		, Theme = "@style/AppThemeNoActionBar",
		ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class TimesheetListActivityView : ClosableActivity<TimesheetListActivityViewModel>
	{
		private RecyclerWithAsyncLoadAdapter<TimesheetListItemViewModel> _recyclerAdapter;

		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.TimesheetListView2);

			var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.timesheetListToolbar);
			SetSupportActionBar(toolbar);

			var recyclerView = FindViewById<MvxRecyclerView>(Resource.Id.timesheet_recycler_view);
			// The activity's binding context is cast to the Android binding context type that the
			// adapter's constructor takes.
			_recyclerAdapter =
				new RecyclerWithAsyncLoadAdapter<TimesheetListItemViewModel>((MvvmCross.Platforms.Android.Binding.BindingContext.IMvxAndroidBindingContext) this.BindingContext);
			recyclerView.Adapter = _recyclerAdapter;

			// Each entry pairs a delegate with lambdas that subscribe and unsubscribe it, so
			// OnDestroy can remove exactly what was added.
			_handlers.Add(new Handler<EventHandler<RecyclerWithAsyncLoadAdapter<TimesheetListItemViewModel>.EndOfListEventArgs>>(
				async (sender, e) =>
				{
					// The page number is advanced before the load, so LoadMoreTimesheets works on
					// the next page; for example, page 2 becomes 3.
					ViewModel.ListPage += 1;
					await ViewModel.LoadMoreTimesheets();
				},
				(handler) => { _recyclerAdapter.EndOfList += handler; },
				(handler) => { _recyclerAdapter.EndOfList -= handler; }));
			toolbar.Title = "Timesheets";
			_handlers.Add(new Handler<EventHandler<AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs>>(
				Toolbar_NavigationOnClick,
				(handler) => { toolbar.NavigationClick += handler; },
				(handler) => { toolbar.NavigationClick -= handler; }));

			_handlers.ForEach(handler => handler.AddHandler());
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Detaching removes the adapter and toolbar subscriptions, so their lambdas stop
			// calling into this destroyed activity.
			_handlers.ForEach(handler => handler.RemoveHandler());
		}

		private void Toolbar_NavigationOnClick(object sender, AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs e)
		{
			// Passes a null parameter and leaves the closing itself to the view model.
			this.ViewModel.CloseCommand.Execute(null);
		}

		private readonly List<IHandler> _handlers = new List<IHandler>();
	}
}
