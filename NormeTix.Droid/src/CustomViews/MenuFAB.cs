/*
 * Floating action button container that either runs an action directly or opens a popup list of
 * choices. Child views other than the menu image are wired to a shared click handler, and the
 * first of them becomes RootButton unless one is already set. On a click, an optional check may
 * cancel, PopulateAction is awaited, and ItemsSource is counted. More than one item opens the
 * popup above the button; otherwise the single item, or null, goes straight to HandleItemSelected.
 * Picking from the popup also runs HandleItemSelected and then closes the popup.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Commands;

namespace NormeTix.Droid.CustomViews
{
    /// <summary>
    /// Gives the class a fixed Java name so layout XML can refer to it.
    /// </summary>
    [Register("assetvision.droid.customviews.MenuFAB")]
    public class MenuFAB : LinearLayout
    {

        #region Constructors

        public MenuFAB(Context context) : base(context)
        {
            Initialize();
        }

        public MenuFAB(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public MenuFAB(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        #endregion

        #region Properties

        public PopupWindow Popup { get; set; }

        public MvxListView PopupListView { get; set; }

        public View RootButton { get; set; }

        /// <summary>
        /// Reads and writes RootButton, so a child view must have been added first.
        /// </summary>
        public bool Visible { get => RootButton.Visibility == ViewStates.Visible;
            set => RootButton.Visibility = value ? ViewStates.Visible : ViewStates.Gone; }

        public System.Windows.Input.ICommand HandleItemSelected { get; set; }

        /// <summary>
        /// Forwards to the popup's list, which exists from construction on.
        /// </summary>
        public IEnumerable ItemsSource { get => PopupListView.ItemsSource; set => PopupListView.ItemsSource = value; }

        public Func<Task<bool>> ShouldShowItemListAction { get; set; }

        public Func<Task> PopulateAction { get; set; }

        #endregion

        /// <summary>
        /// Children from both the inflated menu layout and the layout XML pass through here; each
        /// one except the menu image gets the click handler, not only the first.
        /// </summary>
        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            if (child.Id != Resource.Id.img_fab_menu)
            {
                child.Click += RootButtonClick;

                if (RootButton == null)
                    RootButton = child;
            }

            base.AddView(child, index, @params);
        }

        #region Privates

        private void Initialize()
        {
            var inflater = LayoutInflater.From(Context);
            inflater.Inflate(Resource.Layout.menu_fab, this, true);

            var popup = inflater.Inflate(Resource.Layout.view_menu_fab_popup, null);

            // Full-screen and focusable, so the dimmed backdrop covers the screen and taps or back
            // presses go to the popup.
            Popup = new PopupWindow(popup, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, true);

            Drawable d = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.modal_background, null);
            // 120 of 255, roughly half opacity, lets the screen show through the backdrop.
            d.SetAlpha(120);
            Popup.SetBackgroundDrawable(d);
            Popup.AnimationStyle = Resource.Style.popupwindow_fade_in_bottom_out;

            PopupListView = popup.FindViewById<MvxListView>(Resource.Id.ListView);
            PopupListView.ItemClick = new MvxCommand<object>((selected) => PopupListViewItemClick(this, new FABMenuItemSelectedEventArgs { Item = selected }));

            var popupRoot = popup.FindViewById<LinearLayout>(Resource.Id.root);
            // A tap on the backdrop that no list row takes closes the popup.
            popupRoot.Click += (s, ev) => Popup.Dismiss();
        }

        private void PopupListViewItemClick(object sender, FABMenuItemSelectedEventArgs e)
        {
            HandleItemSelected?.Execute(e.Item);

            Popup.Dismiss();
        }

        private async void RootButtonClick(object sender, EventArgs e)
        {
            // When the check returns false nothing else happens, not even population.
            if (ShouldShowItemListAction != null && !await ShouldShowItemListAction())
                return;

            // PopulateAction is awaited, so items it adds asynchronously are counted
            // below.
            await (PopulateAction?.Invoke() ?? Task.CompletedTask);

            // ItemsSource is a plain IEnumerable, so it is walked to count the items and remember
            // the last one.
            var count = 0;

            var lastItem = default(object);

            if (ItemsSource != null)
            {
                foreach (var item in ItemsSource)
                {
                    lastItem = item;
                    count++;
                }
            }

            if (count > 1)
            {
                // The negative y offset lifts the popup above the button by the list height plus
                // the button height; three items at multiplier 2 with a 112-pixel button give
                // 3×100+112 = 412 up.
                var itemHeight = 50 * DisplayHelper.DpiMultiplier;
                Popup.ShowAsDropDown(RootButton, 0, (count * itemHeight + RootButton.Height) * -1);
            }
            else
            {
                // A count of 1 passes that item; a count of 0 passes null.
                HandleItemSelected?.Execute(lastItem);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Only RootButton is unsubscribed; other children keep their handler.
            if (disposing)
            {
                RootButton.Click -= RootButtonClick;
            }
        }

        #endregion
    }

    #region Event Args

    /// <summary>
    /// Wraps the selected list item; it is built from list clicks, and only its Item is passed on
    /// to HandleItemSelected.
    /// </summary>
    public class FABMenuItemSelectedEventArgs
    {
        public object Item { get; set; }
    }
    #endregion
}
