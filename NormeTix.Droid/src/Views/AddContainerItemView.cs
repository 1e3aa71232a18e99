/*
 * Activity that shows a toolbar layout, routes the toolbar's navigation button to the view model's
 * close command, and gives the view model a WaitUntilTopmost callback bound to this activity. The
 * callback is set in OnCreate and cleared through the handler list in OnDestroy.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using NormeTix.Droid.Extensions;
using NormeTix.Extensions;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace NormeTix.Droid.Views
{
    [MvxActivityPresentation]
    [Activity(Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AddContainerItemView : ClosableActivity<AddContainerItemViewModel>
    {
        private readonly List<IHandler> _handlers = new List<IHandler>();
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.view_addcontaineritem);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.NavigationClick += Toolbar_NavigationOnClick;
            ViewModel.WaitUntilTopmost = async () => await this.WaitUntilTopmost(1000);
            // The first lambda sets the same callback with the 1000 argument, and the second sets
            // the property to null. RemoveHandler in OnDestroy therefore leaves the view model
            // with no callback into a destroyed activity.
            _handlers.Add(new Handler(
                () => ViewModel.WaitUntilTopmost = async () => await this.WaitUntilTopmost(1000),
                () => ViewModel.WaitUntilTopmost = null
                ));
            _handlers.ForEach(handler => handler.AddHandler());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _handlers.ForEach(handler => handler.RemoveHandler());
        }

        
        void Toolbar_NavigationOnClick(object sender, EventArgs e)
        {
            // The null-conditional call does nothing when no close command is set.
            ViewModel.CloseCommand?.Execute(null);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }
    }
}
