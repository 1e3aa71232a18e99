/*
 * Lays out a bound list of asset hierarchy rows for a timesheet, each holding two
 * ExtendedSpinners: one for asset groups and one for assets. When a row is bound to a
 * TimesheetAssetHierarchyViewModel, each spinner gets a filter manager that matches selections by
 * _id, a text filter view backed by the view model's text filter view model, and the view model's
 * populate function to load its items.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Models;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Binding.Views;
using System.Linq;

namespace NormeTix.Droid.CustomViews
{
    public class TimesheetAssetHierarchyLayout : MvxLinearLayout
    {
        public TimesheetAssetHierarchyLayout(Context context, IAttributeSet attrs) : base(context, attrs, new TimesheetAssetHierarchyAdapter(context))
        {
        }
    }

    public class TimesheetAssetHierarchyAdapter : MvxAdapterWithChangedEvent
    {
        public TimesheetAssetHierarchyAdapter(Context context) : base(context)
        {
        }

        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            // The view is bound first, so SetupFilters works on controls that already hold this
            // row's data context.
            var view = base.GetBindableView(convertView, dataContext, parent, templateId);

            if (dataContext is TimesheetAssetHierarchyViewModel viewModel)
            {
                SetupFilters(view, viewModel);
            }

            return view;
        }

        /// <summary>
        /// This runs on every bind, so a recycled row gets new filter managers and adds more filter
        /// views each time.
        /// </summary>
        private void SetupFilters(View view, TimesheetAssetHierarchyViewModel viewModel)
        {
            var groupsSpinner = view.FindViewById<ExtendedSpinner>(Resource.Id.timesheet_item_asset_hierarchy_groupsspinner);

            // Comparison reports an item as selected when any entry in the list has the same _id.
            // Null entries are skipped, and a null list matches nothing.
            groupsSpinner.FilterManager = new ExtendedSpinner.ExtendedSpinnerFilterManager<int, AssetGroup>(groupsSpinner)
            {
                Comparison = (list, asset) =>
                {
                    if (list == null)
                        return false;

                    return list.Any(a => a?._id == asset._id);
                }
            };

            var assetGroupFilterView = new TextSpinnerFilterView<int, AssetGroup>(Context)
            {
                FilterViewModel = viewModel.AssetGroupTextFilterViewModel,
            };

            groupsSpinner.AddFilterView(assetGroupFilterView);
            groupsSpinner.PopulateAction = viewModel.PopulateGroupsFunction;


            var assetsSpinner = view.FindViewById<ExtendedSpinner>(Resource.Id.timesheet_item_asset_hierarchy_assetsspinner);

            assetsSpinner.FilterManager = new ExtendedSpinner.ExtendedSpinnerFilterManager<int, AssetCore>(assetsSpinner)
            {
                Comparison = (list, asset) =>
                {
                    if (list == null)
                        return false;

                    return list.Any(a => a?._id == asset._id);
                }
            };

            var assetFilterView = new TextSpinnerFilterView<int, AssetCore>(Context)
            {
                FilterViewModel = viewModel.AssetTextFilterViewModel,
            };

            assetsSpinner.AddFilterView(assetFilterView);
            assetsSpinner.PopulateAction = viewModel.PopulateAssetsFunction;
        }
    }
}
