/*
 * Shows the alert list fragment in the activity's content frame and connects the activity toolbar
 * to its view model. OnCreateView inflates the bound layout, sets the toolbar title and registers
 * navigation and menu-item callbacks as add/remove pairs. OnDestroyView detaches and empties those
 * pairs, so a recreated view starts with a fresh set. OnResume and OnPause set the view model's
 * IsVisible flag. The filter menu item opens a full-screen popup bound to the filter options view
 * model, and the mark-read item runs the read-all command.
 */
using System;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using NormeTix.Droid;
using NormeTix.Droid.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using NormeTix.ViewModels;
using MvvmCross.Presenters.Attributes;
using NormeTix.Droid.CustomViews;
using Android.Views;
using Android.OS;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NormeTix.Droid.Views
{
    [MvxFragmentPresentation(FragmentContentId = Resource.Id.content_frame)]
    public class AlertView : MvxFragment<AlertViewModel>
    {
        private View _rootView;
        /// <summary>
        /// Each entry pairs a callback with the code that subscribes and unsubscribes it.
        /// OnCreateView fills the list and OnDestroyView empties it.
        /// </summary>
        List<IHandler> _handlers = new List<IHandler>();
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            _rootView = this.BindingInflate(Resource.Layout.fragment_alert_list, null);
            // The toolbar is looked up on the activity, not in this fragment's layout, so it can
            // outlive this view. That is why its handlers are removed in OnDestroyView.
            var toolbar = Activity.FindViewById<Toolbar>(Resource.Id.Toolbar);
            toolbar.Title = "Alerts";
            _handlers.Add(new Handler<EventHandler<Toolbar.NavigationClickEventArgs>>(Toolbar_NavigationOnClick, handler => toolbar.NavigationClick += handler, handler => toolbar.NavigationClick -= handler));
            _handlers.Add(new Handler<EventHandler<Toolbar.MenuItemClickEventArgs>>(Toolbar_MenuItemClick, handler => toolbar.MenuItemClick += handler, handler => toolbar.MenuItemClick -= handler));
            // Neither toolbar callback is live until this call, which runs after both pairs are in
            // the list.
            _handlers.ForEach(handler => handler.AddHandler());

            HasOptionsMenu = true;

            return _rootView;
        }
        public override void OnResume()
        {
            base.OnResume();
            ViewModel.IsVisible = true;
        }
        public override void OnPause()
        {
            base.OnPause();

            if (ViewModel != null)
            {
                ViewModel.IsVisible = false;
            }
        }
        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Detaching before clearing matters: clearing alone would drop the remove actions and
            // leave the toolbar events still calling into this fragment.
            _handlers.ForEach(handler => handler.RemoveHandler());
            _handlers.Clear();
        }
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.alert_menu, menu);
        }
        void Toolbar_NavigationOnClick(object sender, EventArgs e)
        {
            ViewModel.SettingsCommand?.Execute(null);
        }
        void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.menuAlertsFilter:
                    // use fancier binding inflate here so view model matches fragment
                    var popupView = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context, ViewModel.FilterOptionsViewModel).BindingInflate(Resource.Layout.popup_options, null);
                    var list = popupView.FindViewById<MvxListView>(Resource.Id.popup_options);

                    // The popup is focusable and fills the screen in both directions, so the
                    // tinted background set below covers the fragment behind it.
                    var popup = new PopupWindow(popupView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, true);
                    // Picking an option passes it to the filter options view model and then closes
                    // the popup.
                    list.ItemClick = new MvxCommand<OptionItemViewModel>(
                        selected =>
                        {
                            ViewModel.FilterOptionsViewModel.OptionSelectedCommandAction(selected);
                            popup.Dismiss();
                        });

                    var tint = ResourcesCompat.GetDrawable(Resources, Resource.Color.popupbackground, null);
                    // Alpha runs from 0 to 255, so 120 leaves the background about 47% opaque (120
                    // / 255).
                    tint.SetAlpha(120);
                    popup.SetBackgroundDrawable(tint);
                    popup.AnimationStyle = Resource.Style.PopupWindowAnimationSlideFromRight;
                    popup.ShowAtLocation(_rootView, Android.Views.GravityFlags.Center, 0, 0);
                    // Tapping the area with id popup_stop_click closes the popup without choosing
                    // an option.
                    popupView.FindViewById<LinearLayout>(Resource.Id.popup_stop_click).Click += (s, ev) =>
                    {
                        popup.Dismiss();
                    };
                    break;
                case Resource.Id.menuAlertMarkRead:
                    ViewModel.ReadAllCommand.Execute(null);
                    break;
            }
        }
    }
}
