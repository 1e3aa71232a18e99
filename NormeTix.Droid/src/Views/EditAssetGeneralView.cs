/*
 * Shows the general asset fields in a tab, applies a numeric filter to the two cost inputs, and
 * marks the invalid field with an info box when validation fails. The info box is attached to the
 * scroll view. PositionInvalidView maps the view model's invalid field to a spinner, hands it to
 * the box, and flags whether it lies scrolled out of view above. Tapping the content area closes
 * the keyboard. The validation event is subscribed in OnStart and unsubscribed in OnDestroy.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using NormeTix.Droid.CustomViews;
using NormeTix.ViewModels;
using System;
using static NormeTix.ViewModels.EditAssetGeneralViewModel;

namespace NormeTix.Droid.Views
{
    [MvxTabLayoutPresentation(TabLayoutResourceId = Resource.Id.tabLayout, ViewPagerResourceId = Resource.Id.viewPager,
        Title = "General", ActivityHostViewModelType = typeof(EditAssetTabViewModel))]
    [Register(nameof(EditAssetGeneralView))]
    public class EditAssetGeneralView : MvxFragment<EditAssetGeneralViewModel>
    {
        private global::Android.Views.View _view;
        private InfoBox _infoInvalid;
        private AndroidX.Core.Widget.NestedScrollView _scrollParent;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            _view = this.BindingInflate(Resource.Layout.EditAsset, null);

            _infoInvalid = _view.FindViewById<InfoBox>(Resource.Id.infoInvalid);
            _scrollParent = _view.FindViewById<AndroidX.Core.Widget.NestedScrollView>(Resource.Id.scrollParent);
            _infoInvalid.ParentView = _scrollParent;

            // Must run after inflation, since it looks up the cost inputs in _view.
            SetFieldRestrictions();
            
            _view.FindViewById<LinearLayout>(Resource.Id.contentLinearLayout).Click += (sender, e) =>
            {
                InputHelper.CloseKeyboard(Activity);
            };

            return _view;
        }

        private void SetFieldRestrictions()
        {
            // Each cost field gets its own filter instance with the same pattern. If the layout
            // lacks a field, that field is skipped.
            var etOriginalCost = _view.FindViewById<Google.Android.Material.TextField.TextInputEditText>(Resource.Id.etOriginalCost);
            if(etOriginalCost != null)
                etOriginalCost.SetFilters(new IInputFilter[] {new NumericFilter("0000000000.00")});
        
            var etReplacementCost = _view.FindViewById<Google.Android.Material.TextField.TextInputEditText>(Resource.Id.etReplacementCost);
            if(etReplacementCost != null)
                etReplacementCost.SetFilters(new IInputFilter[] {new NumericFilter("0000000000.00")});
        }


        public override void OnStart()
        {
            base.OnStart();
            // Paired with the removal in OnDestroy; between the two calls, each failed validation
            // repositions the marker.
            ViewModel.Validated += ViewModel_Validated;
        }

        private void ViewModel_Validated(object sender, ValidationEventArgs e)
        {
            // Only failed validations move the marker; a successful one leaves the info box as it
            // is.
            if (!e.Valid)
            {
                PositionInvalidView();
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel.Validated -= ViewModel_Validated;
        }

        /// <summary>
        /// Only classification and stage map to views; any other field returns null and no marker
        /// is shown.
        /// </summary>
        private View GetInvalidFieldView(Field? field)
        {
            switch (field)
            {
                case Field.Classification:
                    return _view.FindViewById<ExtendedSpinner>(Resource.Id.extSpinnerType);
                case Field.Stage:
                    return _view.FindViewById<ExtendedSpinner>(Resource.Id.extSpinnerStatus);
                default:
                    return null;
            }
        }

        private void PositionInvalidView()
        {
            // When there is no invalid field, or the field is not one that GetInvalidFieldView
            // maps, nothing is marked.
            if (!ViewModel.InvalidField.HasValue) return;
            var view = GetInvalidFieldView(ViewModel.InvalidField);
            if (view == null) return;
            // The info box gets the spinner first, so it points at the field whatever the scroll
            // check below decides.
            _infoInvalid.SelectedView = view;

            var rect = new Rect();
            view.GetDrawingRect(rect);
            // Converts the spinner's local rect into scroll view coordinates so it can be compared
            // with the scroll offset.
            _scrollParent.OffsetDescendantRectToMyCoords(view, rect);

            // Set when the spinner's bottom is above the visible top, e.g. bottom 120 with ScrollY
            // 400. The |= never clears a flag that is already set.
            ViewModel.InvalidDisplayed |= rect.Bottom < _scrollParent.ScrollY;
        }
    }
}
