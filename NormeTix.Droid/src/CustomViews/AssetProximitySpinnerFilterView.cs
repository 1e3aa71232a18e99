/*
 * Drop-down filter panel that narrows an asset list to assets near the user, using a "near me"
 * check box and a seek bar for the range in metres. The controls write to an
 * AssetProximityDropDownFilterViewModel found through DataSourceViewModel, then ask the owning
 * ExtendedSpinner's filter manager to reload from its data source. Changes flow both ways: user
 * edits push values into the view model, and setting DataSourceViewModel or finishing a reload
 * pulls values back into the controls. The _triggerEvents flag stops the controls' own change
 * events from writing back while those values are being set from code.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Models;
using NormeTix.ViewModels.DropDown;
using System.Threading.Tasks;
using static Android.Widget.SeekBar;

namespace NormeTix.Droid.CustomViews
{
    public class AssetProximitySpinnerFilterView : FrameLayout, IExtendedSpinnerDataSourceView<int, AssetCore, AssetFilter>
    {
        CheckBox _chkEnabled;
        SeekBar _seekRange;
        TextView _tvTitle;

        /// <summary>
        /// The range runs from 100 to 5000 metres; the seek bar stores only the offset above the
        /// minimum.
        /// </summary>
        readonly int _minRange = 100;
        readonly int _maxRange = 5000;

        bool _triggerEvents = true;

        public AssetProximitySpinnerFilterView(Context context) : base(context)
        {
            Initialise();
        }

        public AssetProximitySpinnerFilterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialise();
        }

        public AssetProximitySpinnerFilterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialise();
        }

        void Initialise()
        {
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.asset_proximity_spinner_filter_view, this);

            _chkEnabled = view.FindViewById<CheckBox>(Resource.Id.filter_asset_near_me);
            _seekRange = view.FindViewById<SeekBar>(Resource.Id.filter_asset_range_seekbar);
            _tvTitle = view.FindViewById<TextView>(Resource.Id.filter_asset_range_text);

            _seekRange.Enabled = _chkEnabled.Selected;
            // Max is 4900, so progress 0 means 100 m and progress 4900 means 5000 m.
            _seekRange.Max = _maxRange - _minRange;

            // The range is applied only when the user lifts their finger, so dragging does not
            // start a reload for every step; for example, progress 400 sets Range to 500.
            _seekRange.StopTrackingTouch += async (sender, e) =>
            {
                if (_triggerEvents)
                {
                    ViewModel.Range = _seekRange.Progress + _minRange;
                    await ApplyFilter();
                }
            };
            _chkEnabled.CheckedChange += async (sender, e) =>
            {
                if (_triggerEvents && (ViewModel != null))
                {
                    ViewModel.ProximityEnabled = _chkEnabled.Checked;
                    _seekRange.Enabled = ViewModel.ProximityEnabled;
                    await ApplyFilter();
                }
            };
        }

        #region Data Handling

        void UpdateViewsFromViewModel()
        {
            // Setting Checked from code raises CheckedChange; clearing the flag first keeps that
            // from writing back into the view model and starting another reload.
            _triggerEvents = false;
            var title = "Filter by proximity";

            _seekRange.Progress = ViewModel?.Range == null ? _minRange : ViewModel.Range - _minRange;
            _chkEnabled.Enabled = ViewModel?.SelectionEnabled ?? false;
            _chkEnabled.Checked = ViewModel?.ProximityEnabled ?? false;
            _seekRange.Enabled = ViewModel?.ProximityEnabled ?? false;
            // For example, with proximity on and Range 500 the title reads "Filter by proximity
            // (500m)"; with proximity off it is the plain title followed by a space.
            _tvTitle.Text = $"{title} {(ViewModel?.ProximityEnabled ?? false ? string.Format("({0}m)", ViewModel?.Range ?? 0) : string.Empty)}";
            _triggerEvents = true;
        }

        /// <summary>
        /// Both controls are disabled while the data source reloads, so the user cannot change the
        /// filter halfway through a load.
        /// </summary>
        async Task ApplyFilter()
        {
            _seekRange.Enabled = false;
            _chkEnabled.Enabled = false;

            if (Spinner != null)
            {
                // Passing true reloads the data through the spinner's filter manager; with no
                // spinner attached, only the controls are refreshed.
                await Spinner.FilterManagerWithDataSource.LoadFromDataSource(true);
            }

            UpdateViewsFromViewModel();

            _seekRange.Enabled = ViewModel?.ProximityEnabled ?? false;
            _chkEnabled.Enabled = true;
        }

        /// <summary>
        /// The check box is usable only when the view model allows selection, and the seek bar also
        /// needs proximity to be on.
        /// </summary>
        public void Enable(bool enable)
        {
            _chkEnabled.Enabled = enable && (ViewModel?.SelectionEnabled ?? false);
            _seekRange.Enabled = enable && (ViewModel?.SelectionEnabled ?? false) && (ViewModel?.ProximityEnabled ?? false);
        }

        AssetProximityDropDownFilterViewModel ViewModel => DataSourceViewModel as AssetProximityDropDownFilterViewModel;

        #endregion

        #region Properties

        IDropDownCustomFilterDataSourceViewModel<int, AssetCore, AssetFilter> _dataSourceViewModel;

        /// <summary>
        /// Assigning a view model refreshes every control at once, so the panel shows its values
        /// without waiting for a user action.
        /// </summary>
        public IDropDownCustomFilterDataSourceViewModel<int, AssetCore, AssetFilter> DataSourceViewModel
        {
            get => _dataSourceViewModel;
            set
            {
                _dataSourceViewModel = value;
                UpdateViewsFromViewModel();
            }
        }
        public View View => this;
        public ExtendedSpinner Spinner { get; set; }

        #endregion
    }
}
