/*
 * Shows the alerts screen: OnCreate loads the layout, makes its toolbar the support action bar,
 * and routes toolbar clicks to the view model. The back arrow runs CloseCommand, and the mark-read
 * item runs ReadAllCommand. The sort/filter item opens a full-screen popup bound to
 * FilterOptionsViewModel; its list forwards the chosen option and then closes the popup.
 */
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using NormeTix.Droid.CustomViews;
using NormeTix.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NormeTix.Droid.Views
{
    [Activity(Label = "Alerts", Theme = "@style/AppThemeNoActionBar",
         ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AlertActivityView : MvxActivity<AlertActivityViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.AlertsActivityView);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            // Making the toolbar the support action bar is what places the menu inflated in
            // OnCreateOptionsMenu on it.
            SetSupportActionBar(toolbar);

            // Back Button Settings
            toolbar.NavigationClick += Toolbar_NavigationClick;

            // Menu Settings
            toolbar.MenuItemClick += Toolbar_MenuItemClick;
        }

        private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            ViewModel.CloseCommand.Execute(null);
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            // Inflates the alert options into the supplied menu, then leaves the return value,
            // which decides whether the menu is shown, to the base class.
            MenuInflater.Inflate(Resource.Menu.AlertOptionsMenu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            // Any other menu item id matches no case and does nothing.
            switch (e.Item.ItemId)
            {
                case Resource.Id.action_sort_filter:
                    // The popup layout is inflated through a binding context whose data context is
                    // FilterOptionsViewModel, so its list binds to the filter options rather than
                    // to the alerts view model.
                    var view = new MvxAndroidBindingContext(this, this, ViewModel.FilterOptionsViewModel)
                        .BindingInflate(Resource.Layout.OptionListItemsView, null);

                    var list = view.FindViewById<MvxListView>(Resource.Id.mvx_list_options);
                    // Match-parent in both directions makes the popup cover the screen, and the
                    // final true makes it focusable so it takes input while open.
                    var popup = new PopupWindow(view, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, true);

                    // Needs to be set before binding with MVVM-Cross command. DataBinding state ignores ItemClick in restore.
                    list.ItemClick = new MvxCommand<OptionItemViewModel>((selected) =>
                    {
                        ViewModel.FilterOptionsViewModel.OptionSelectedCommandAction(selected);
                        popup.Dismiss();
                    });

                    var bg = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.popup_opaque, null);
                    // SetAlpha takes 0 to 255, so 0x78 (120) draws the popup background at a
                    // little under half opacity.
                    bg.SetAlpha(0x78);
                    popup.SetBackgroundDrawable(bg);
                    popup.AnimationStyle = Resource.Style.PopupAnimation;

                    var layout = view.FindViewById<LinearLayout>(Resource.Id.frame_root);
                    // Centred with zero offsets; because the popup fills the screen, frame_root
                    // only serves as the anchor view here.
                    popup.ShowAtLocation(layout, Android.Views.GravityFlags.Center, 0, 0);

                    // Dismiss if you click on the background
                    layout.Click += (s, ev) => popup.Dismiss();
                    break;

                case Resource.Id.action_mark_read:
                    ViewModel.ReadAllCommand.Execute(null);
                    break;
            }
        }
    }
}
