/*
 * Shows an asset's attribute groups in a tab and, when the view model reports a failed validation,
 * points an info box at the invalid field inside the scroll view. The layout is inflated with
 * bindings, and the info box is given the scroll view as its parent. The validation subscription
 * is kept in a handler list: it is attached when the view is created, detached and attached again
 * on start, and detached with the view.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using NormeTix.Droid.CustomViews;
using NormeTix.ViewModels;
using System.Collections.Generic;

namespace NormeTix.Droid.Views
{
    [MvxTabLayoutPresentation(TabLayoutResourceId = Resource.Id.tabLayout, ViewPagerResourceId = Resource.Id.viewPager,
        Title = "Attributes", ActivityHostViewModelType = typeof(EditAssetTabViewModel))]
    [Register(nameof(EditAssetAttributeView))]
    public class EditAssetAttributeView : MvxFragment<EditAssetAttributeViewModel>
    {
        /// <summary>
        /// Each entry pairs a subscribe lambda with an unsubscribe lambda. The list is cleared in
        /// OnDestroyView, so a recreated view starts with a fresh pair.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        private global::Android.Views.View _view;
        private InfoBox _infoInvalid;
        private AndroidX.Core.Widget.NestedScrollView _scrollParent;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            
            _view = this.BindingInflate(Resource.Layout.EditAssetAttributeGroups, null);

            _infoInvalid = _view.FindViewById<InfoBox>(Resource.Id.infoInvalid);
            _scrollParent = _view.FindViewById<AndroidX.Core.Widget.NestedScrollView>(Resource.Id.scrollParent);
            _infoInvalid.ParentView = _scrollParent;

            _handlers.Add(new Handler(() => { ViewModel.Validated += ViewModel_Validated; },
                () => { ViewModel.Validated -= ViewModel_Validated; }));
            _handlers.ForEach(handler => handler.AddHandler());

            return _view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // The remove runs first so the add below does not stack a second Validated
            // subscription on top of the one made in OnCreateView.
            _handlers.ForEach(handler => handler.RemoveHandler());
            _handlers.ForEach(handler => handler.AddHandler());
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Unsubscribes before clearing, so the view model no longer calls into a fragment
            // whose view is gone.
            _handlers.ForEach(handler => handler.RemoveHandler());
            _handlers.Clear();
        }

        private void ViewModel_Validated(object sender, ValidationEventArgs e)
        {
            if (!e.Valid)
            {
                PositionInvalidView();
            }
        }

        /// <summary>
        /// Takes child groupIndex of groupLinearLayout, finds its AssetAttributeLayout, then takes
        /// child index of that layout. A missing level yields null; for example, (1, 2) is the
        /// third field of the second group.
        /// </summary>
        private View GetInvalidFieldView(int groupIndex, int index)
        {
            var layout = _view.FindViewById<MvvmCross.Platforms.Android.Binding.Views.MvxLinearLayout>(Resource.Id.groupLinearLayout);
            var groupLinear = layout.GetChildAt(groupIndex)?.FindViewById<AssetAttributeLayout>(Resource.Id.assetAttributeLayout);
            return groupLinear?.GetChildAt(index);
        }

        private void PositionInvalidView()
        {
            // Both indexes are needed to locate the field, so if either is missing nothing is
            // marked.
            if (!ViewModel.InvalidAssetAttributeIndex.HasValue || !ViewModel.InvalidAssetAttributeGroupIndex.HasValue) return;
            var view = GetInvalidFieldView(ViewModel.InvalidAssetAttributeGroupIndex.Value, ViewModel.InvalidAssetAttributeIndex.Value);
            if (view == null) return;
            _infoInvalid.SelectedView = view;

            var rect = new Rect();
            view.GetDrawingRect(rect);
            // Moves the field's own drawing rect into the scroll view's coordinates so that its
            // bottom can be compared with ScrollY.
            _scrollParent.OffsetDescendantRectToMyCoords(view, rect);

            // True when the field's bottom lies above the visible top, e.g. bottom 300 with
            // ScrollY 500. The |= keeps a flag that is already true from being reset by a later
            // call.
            ViewModel.InvalidDisplayed |= rect.Bottom < _scrollParent.ScrollY;
        }
    }
}
