/*
 * Text search boxes that act as filters for an ExtendedSpinner. Each inflates the same layout and
 * copies every text change into its view model's Text. The two-parameter view reloads the
 * spinner's filters on every change. The three-parameter view reloads on every change only when
 * ApplyFilterOnChange is on; otherwise it waits for the keyboard's search or Enter action. Both
 * need FilterViewModel to hold a text filter view model before the user types.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using NormeTix.ViewModels.DropDown;
using Google.Android.Material.TextField;
using Android.Views.InputMethods;

namespace NormeTix.Droid.CustomViews
{
    public class TextSpinnerFilterView<TKey, T> : FrameLayout, IExtendedSpinnerFilterView<TKey, T>,
        IExtendedSpinnerFilterView where T : class
    {
        public TextSpinnerFilterView(Context context) : base(context)
        {
            Initialise();
        }

        public TextSpinnerFilterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialise();
        }

        public TextSpinnerFilterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialise();
        }

        #region UI Elements

        private Google.Android.Material.TextField.TextInputEditText _editSearch;

        #endregion

        /// <summary>
        /// Null unless FilterViewModel is a TextDropDownFilterViewModel with the same type
        /// arguments.
        /// </summary>
        TextDropDownFilterViewModel<TKey, T> ViewModel => FilterViewModel as TextDropDownFilterViewModel<TKey, T>;

        public IDropDownCustomFilterViewModel<TKey, T> FilterViewModel { get; set; }

        public ExtendedSpinner Spinner { get; set; }

        public View View => this;

        private void Initialise()
        {
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.x_asset_database_filter_text, this);

            _editSearch = view.FindViewById<TextInputEditText>(Resource.Id.edit_search_filter);
            // Text changes made in code also fire this, so they reload the spinner too.
            _editSearch.TextChanged += (sender, e) =>
            {
                ViewModel.Text = _editSearch.Text;
                Spinner?.ApplyFiltersAndReload(this, false);
            };
        }

        public void Enable(bool enable)
        {
            _editSearch.Enabled = enable;
        }

        public void RequestFocus()
        {
            _editSearch?.RequestFocus();
        }

        /// <summary>
        /// Focus is taken from the edit box, and is false if it does not exist.
        /// </summary>
        public override bool IsFocused => _editSearch?.IsFocused ?? false;
    }

    /// <summary>
    /// Variant bound to a filter type TFilter; it can also be used where only the two-parameter
    /// filter view interface is expected.
    /// </summary>
    public class TextSpinnerFilterView<TKey, T, TFilter> : FrameLayout, IExtendedSpinnerFilterView<TKey, T, TFilter>
        where T : class
    {
        public TextSpinnerFilterView(Context context) : base(context)
        {
            Initialise();
        }

        public TextSpinnerFilterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialise();
        }

        public TextSpinnerFilterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialise();
        }
        private void Initialise()
        {
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.x_asset_database_filter_text, this);

            _editSearch = view.FindViewById<TextInputEditText>(Resource.Id.edit_search_filter);

            _editSearch.TextChanged += _editSearch_TextChanged;

            // ImeNull is the action id reported for a hardware Enter key, so that key also
            // triggers a search. This path runs only when filtering on change is off; otherwise
            // Handled is set to false, which leaves the action to the system, such as closing the
            // keyboard for Done.
            _editSearch.EditorAction += (sender, e) =>
            {
                if (!ApplyFilterOnChange && (e.ActionId == ImeAction.Search || e.ActionId == ImeAction.ImeNull))
                {
                    // Passes true here, unlike the false passed on text changes.
                    Spinner?.ApplyFiltersAndReload(this, true);
                    e.Handled = true;
                    return;
                }

                e.Handled = false;
            };
        }

        public void Enable(bool enable)
        {
            _editSearch.Enabled = enable;
        }

        public void RequestFocus()
        {
            _editSearch?.RequestFocus();
        }

        public override bool IsFocused => _editSearch?.IsFocused ?? false;

        #region UI Elements

        private Google.Android.Material.TextField.TextInputEditText _editSearch;
        private bool _applyFilterOnChange;

        #endregion

        TextDropDownFilterViewModel<TKey, T, TFilter> ViewModel => FilterViewModel as TextDropDownFilterViewModel<TKey, T, TFilter>;

        /// <summary>
        /// The explicit implementation returns the same view model through the two-parameter
        /// interface.
        /// </summary>
        IDropDownCustomFilterViewModel<TKey, T> IExtendedSpinnerFilterView<TKey, T>.FilterViewModel => FilterViewModel;

        public IDropDownCustomFilterViewModel<TKey, T, TFilter> FilterViewModel { get; set; }

        public ExtendedSpinner Spinner { get; set; }

        public View View => this;

        /// <summary>
        /// Exposes the edit box itself to callers.
        /// </summary>
        public View FilteringView => _editSearch;

        /// <summary>
        /// The field starts false, but the setter, which also sets the keyboard action, runs only
        /// when assigned. Until then the edit box keeps the IME options from the layout, while
        /// Search and Enter still trigger a reload. The setter needs _editSearch, which the
        /// constructors create.
        /// </summary>
        public bool ApplyFilterOnChange { get => _applyFilterOnChange;
            set
            {
                _applyFilterOnChange = value;
                if (value)
                {
                    _editSearch.SetImeActionLabel("Ok", ImeAction.Search);
                    _editSearch.ImeOptions = ImeAction.Done;
                }
                else
                {
                    _editSearch.SetImeActionLabel("Search", ImeAction.Search);
                    _editSearch.ImeOptions = ImeAction.Search;
                }
            } }

        /// <summary>
        /// Text is copied to the view model even when no reload follows, so it is current when a
        /// later search action applies the filters.
        /// </summary>
        private void _editSearch_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            ViewModel.Text = _editSearch.Text;
            
            if (ApplyFilterOnChange)
                Spinner?.ApplyFiltersAndReload(this, false);
        }
    }
}
