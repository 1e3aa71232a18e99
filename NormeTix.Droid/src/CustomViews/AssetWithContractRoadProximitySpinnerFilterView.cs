/*
 * Filter panel for a spinner of assets with contract roads: the user switches a proximity filter
 * on and picks a range between 100 and 5000. Input from the checkbox or the seek bar is written
 * into the view model. ApplyFilter then reloads the spinner's data source and redraws the controls
 * from the view model. A _triggerEvents flag stops that redraw's own control changes from running
 * the handlers again. DataSourceViewModel must be assigned before the controls are used, because
 * the handlers and the refresh dereference the view model.
 */
using System;
using System.Runtime.Serialization.Formatters;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Models.Composite;
using NormeTix.ViewModels.DropDown;
using Google.Android.Material.TextField;

namespace NormeTix.Droid.CustomViews
{
    public class AssetWithContractRoadProximitySpinnerFilterView : FrameLayout, IExtendedSpinnerDataSourceView<int, AssetWithContractRoad, AssetWithContractRoadFilter>
    {
        public AssetWithContractRoadProximitySpinnerFilterView(Context context) : base(context)
        {
            Initialise();
        }

        public AssetWithContractRoadProximitySpinnerFilterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialise();
        }

        public AssetWithContractRoadProximitySpinnerFilterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialise();
        }

        #region UI Elements

        private CheckBox _chkEnabled;
        private SeekBar _seekRange;
        private TextView _tvTitle;

        #endregion
        /// <summary>
        /// Seek bar progress is an offset from MIN_RANGE, so progress 0..4900 maps to a range of
        /// 100..5000.
        /// </summary>
        readonly int MIN_RANGE = 100;
        readonly int MAX_RANGE = 5000;

        private void Initialise()
        {
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.x_proximity_selection, this);

            _chkEnabled = view.FindViewById<CheckBox>(Resource.Id.chk_enable_proximity);
            _seekRange = view.FindViewById<SeekBar>(Resource.Id.slider_proximity_selection);
            _tvTitle = view.FindViewById<TextView>(Resource.Id.tv_title_proximity);

            _seekRange.Enabled = _chkEnabled.Selected;

            // A Max of 4900 puts the top of the bar at MAX_RANGE once MIN_RANGE is added back.
            _seekRange.Max = MAX_RANGE - MIN_RANGE;

            // This fires only when the finger lifts, so a drag causes one reload, not one per
            // progress step; progress 1400 becomes Range 1500.
            _seekRange.StopTrackingTouch += async (sender, e) =>
            {
                if (_triggerEvents)
                {
                    ViewModel.Range = _seekRange.Progress + MIN_RANGE;
                    await ApplyFilter();
                }
            };

            // This also fires when code sets Checked, which is why the _triggerEvents guard is
            // needed.
            _chkEnabled.CheckedChange += async (sender, e) =>
            {
                if (_triggerEvents)
                {
                    ViewModel.ProximityEnabled = _chkEnabled.Checked;
                    _seekRange.Enabled = ViewModel.ProximityEnabled;
                    await ApplyFilter();
                }
            };
        }

        /// <summary>
        /// Cleared while UpdateViewsFromViewModel assigns control values, so the handlers above
        /// ignore those changes made in code and do not call ApplyFilter again in a loop.
        /// </summary>
        private bool _triggerEvents = true;
        private void UpdateViewsFromViewModel()
        {
            _triggerEvents = false;
            var title = "Filter by proximity";
            // Converts the stored range back to a bar offset; Range 1500 sets progress 1400.
            _seekRange.Progress = ViewModel?.Range == null ? MIN_RANGE : ViewModel.Range - MIN_RANGE;
            _chkEnabled.Enabled = ViewModel.SelectionEnabled;
            _chkEnabled.Checked = ViewModel.ProximityEnabled;
            _seekRange.Enabled = ViewModel.ProximityEnabled;

            // The title shows the range only while proximity is on, e.g. "Filter by proximity
            // (1500m)".
            _tvTitle.Text =
                $"{title} {(ViewModel.ProximityEnabled ? $"({ViewModel.Range}m)" : "")}";

            _triggerEvents = true;
        }

        /// <summary>
        /// Both controls are disabled while the reload is awaited, so a second filter change cannot
        /// start part-way through. Afterwards the views are refreshed from the view model and
        /// enabled again, the seek bar only when proximity is on. With no Spinner set, only the
        /// refresh and re-enable happen.
        /// </summary>
        private async Task ApplyFilter()
        {
            _seekRange.Enabled = false;
            _chkEnabled.Enabled = false;
            if (Spinner != null)
                await Spinner.FilterManagerWithDataSource.LoadFromDataSource(true);
            UpdateViewsFromViewModel();
            _seekRange.Enabled = ViewModel.ProximityEnabled;
            _chkEnabled.Enabled = true;
        }

        /// <summary>
        /// The checkbox needs both enable and the view model's SelectionEnabled; the seek bar also
        /// needs the box to be checked.
        /// </summary>
        public void Enable(bool enable)
        {
            _chkEnabled.Enabled = ViewModel.SelectionEnabled && enable;
            _seekRange.Enabled = (ViewModel.SelectionEnabled && _chkEnabled.Checked) && enable;
        }

        /// <summary>
        /// Null when the assigned data source view model is of another type.
        /// </summary>
        AssetWithContractRoadProximityDropDownFilterViewModel ViewModel => DataSourceViewModel as AssetWithContractRoadProximityDropDownFilterViewModel;

        IDropDownCustomFilterDataSourceViewModel<int, AssetWithContractRoad, AssetWithContractRoadFilter> _dataSourceViewModel;

        public IDropDownCustomFilterDataSourceViewModel<int, AssetWithContractRoad, AssetWithContractRoadFilter> DataSourceViewModel
        {
            get => _dataSourceViewModel;
            // Assigning a view model pushes its values into the controls at once.
            set
            {
                _dataSourceViewModel = value;
                UpdateViewsFromViewModel();
            }
        }

        public View View => this;

        public ExtendedSpinner Spinner { get ; set ; }
    }
}
