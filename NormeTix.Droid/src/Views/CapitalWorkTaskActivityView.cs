/*
 * Lets the user pick capital works tasks and confirm them from the toolbar. OnCreate inflates the
 * layout and makes the toolbar the action bar. It then wires the navigation tap to the ViewModel's
 * close command and menu taps to Toolbar_MenuItemClick. OnCreateOptionsMenu fills that toolbar
 * with the cancel and confirm menu, and the confirm item runs the ViewModel's confirm command.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using NormeTix.ViewModels;
using static NormeTix.DatabaseValue;
using Google.Android.Material.Tabs;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;

using static Android.Widget.AdapterView;

namespace NormeTix.Droid.Views
{
    /// <summary>
    /// Job picker whose only toolbar action is confirming the selected capital works tasks.
    /// </summary>
    [Activity(Label = "Jobs", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CapitalWorkTaskActivityView : ClosableActivity<CapitalWorkTaskActivityViewModel>
    {
        private readonly List<IHandler> _handlers = new List<IHandler>();
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.view_capitalworktasksactivity);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            // Making the toolbar the support action bar is what lets OnCreateOptionsMenu inflate
            // its menu into this toolbar.
            SetSupportActionBar(toolbar);
            toolbar.NavigationClick += Toolbar_NavigationClick;

            var tabs = FindViewById<TabLayout>(Resource.Id.tabs);

            // Menu clicks go through the handler list so OnDestroy detaches them together.
            _handlers.Add(new Handler<EventHandler<Toolbar.MenuItemClickEventArgs>>(
                Toolbar_MenuItemClick,
                h => toolbar.MenuItemClick += h,
                h => toolbar.MenuItemClick -= h
                ));


            // Attaching only after every wrapper is in the list means OnDestroy removes the same
            // set that was added.
            _handlers.ForEach(handler => handler.AddHandler());
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            // This is the same cancel and confirm menu resource that the inspections screen uses
            // in multi-select mode.
            MenuInflater.Inflate(Resource.Menu.menu_toolbarcancelconfirm, menu);
            // Unlike the inspections screen, the confirm title here is fixed rather than taken
            // from the ViewModel.
            menu.FindItem(Resource.Id.menuConfirm)?.SetTitle("Confirm");
            // Returning true lets the inflated menu be shown.
            return true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _handlers.ForEach(handler => handler.RemoveHandler());
        }


        void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            ViewModel.CloseCommand.Execute(null);
        }

        void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {

            switch (e.Item.ItemId)
            {
                // Only confirm is handled; other menu ids are ignored.
                case Resource.Id.menuConfirm:
                    // With the null-conditional call, a tap does nothing when the ViewModel has no
                    // confirm command.
                    ViewModel.ConfirmSelectedCapitalWorkTasksCommand?.Execute(null);
                    break;
            }
        }

    }
}
