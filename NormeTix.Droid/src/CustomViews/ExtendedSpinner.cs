/*
 * Provides a dropdown-style picker control. It inflates its own label layout, reads custom XML
 * attributes, and builds a PopupWindow around an MvvmCross list. The popup is either single-select
 * (shown as a dialog or a dropdown) or multi-select with OK, Cancel and Clear buttons. Choices are
 * reported both through .NET events and through bound ICommands. Optional nested manager classes
 * keep a full item list and a filtered list: filter views inserted into the popup narrow the full
 * list, and the data-source manager can first reload the full list from a data-source view. Filter
 * and data-source views registered before the popup exists are queued and replayed once Initialize
 * has built it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using NormeTix.Droid.Extensions;
using NormeTix.ViewModels;
using NormeTix.ViewModels.DropDown;
using Google.Android.Material.Button;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.Views;

namespace NormeTix.Droid.CustomViews
{
    /// <summary>
    /// All three constructors funnel into Initialize, passing the attribute set when one is given
    /// so that XML-declared options are read.
    /// </summary>
    public class ExtendedSpinner : ConstraintLayout
    {
        public ExtendedSpinner(Context context) : base(context)
        {
            Initialize(null);
        }

        public ExtendedSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(attrs);
        }

        public ExtendedSpinner(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(attrs);
        }

        /// <summary>
        /// Raised by a single-select item tap with the tapped item, and by Clear in single-select
        /// mode with an empty args object whose Item is null.
        /// </summary>
        public event EventHandler<ExtendedSpinnerItemSelectedEventArgs> ItemSelected;

        /// <summary>
        /// Raised by OK and by Clear in multi-select mode, carrying an array of the current
        /// CheckedItems.
        /// </summary>
        public event EventHandler<ExtendedSpinnerMultipleItemsSelectedEventArgs> MultipleItemsSelected;

        /// <summary>
        /// Raised by the nested data-source manager after it replaces the full item list.
        /// </summary>
        public event EventHandler DataSourceChanged;

        /// <summary>
        /// Container in the popup that filter and data-source views are inserted into; it is found
        /// only for the multi-select and dialog single-select layouts, so it stays null for the
        /// single-select dropdown layout.
        /// </summary>
        private LinearLayout _linExtendedSpinnerPopup;

        private TextView _tvTitle;

        private TextView _tvSelectedItems;

        /// <summary>
        /// Actions queued by SetDataSourceView and AddFilterView while Popup is null; Initialize
        /// runs them once, after Popup and PopupListView are created.
        /// </summary>
        List<Action> _postPopupInflate = new List<Action>();

        private IExtendedSpinnerDataSourceManager _filterManagerWithDataSource;

        public IExtendedSpinnerFilterManager FilterManager { get; set; }

        /// <summary>
        /// Setting this also replaces FilterManager with the same object when it implements
        /// IExtendedSpinnerFilterManager, or with null when it does not, so it overrides any
        /// earlier FilterManager assignment.
        /// </summary>
        public IExtendedSpinnerDataSourceManager FilterManagerWithDataSource
        {
            get => _filterManagerWithDataSource;
            set
            {
                _filterManagerWithDataSource = value;
                FilterManager = value as IExtendedSpinnerFilterManager;
            }
        }

        private string _selectedText;

        /// <summary>
        /// Backing store for SelectedItem; the label text shown is this object's ToString.
        /// </summary>
        private object _selectedItem;

        /// <summary>
        /// Set only from a dropdownWidth attribute that parses as an integer; it is assigned
        /// directly to PopupWindow.Width on open, so it is in pixels, and when absent the anchor
        /// view's width is used.
        /// </summary>
        private int? _dropdownWidth;

        /// <summary>
        /// Snapshot of the items that were checked when the multi-select popup was opened; Cancel
        /// puts CheckedItems back to this list.
        /// </summary>
        private List<ICheckableViewModel> _previousCheckedItems = new List<ICheckableViewModel>();

        public PopupWindow Popup { get; set; }

        public MvxListView PopupListView { get; set; }

        public ConstraintLayout ConLoading { get; set; }

        public TextView TextView { get; set; }

        public TextView UnselectedTextView { get; set; }

        public TextView FixedLabelView { get; set; }

        public ImageView Icon { get; set; }

        public TextView TooManyItemsTextView { get; set; }

        public MaterialButton CancelButton { get; set; }

        public MaterialButton OkButton { get; set; }

        public MaterialButton ClearButton { get; set; }

        private bool _enabled = true;
        /// <summary>
        /// Keeps its own flag instead of the base state and signals it through the background tint:
        /// black when enabled, transparent when disabled. TextViewClick checks it only after the
        /// multi-select checked-state sync, so that sync still runs when the control is disabled.
        /// </summary>
        public override bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                if (_enabled)
                    BackgroundTintList = ColorStateList.ValueOf(Color.Black);
                else
                    BackgroundTintList = ColorStateList.ValueOf(Color.Transparent);
            }
        }

        public bool IsMultiSelect { get; set; }

        public bool ShowClearButton { get; set; }

        /// <summary>
        /// Reads and writes UnselectedTextView directly, so it works only after Initialize has
        /// found that view.
        /// </summary>
        public string UnselectedMessage
        {
            get => UnselectedTextView.Text;
            set => UnselectedTextView.Text = value;
        }

        /// <summary>
        /// A non-blank label forces the label view visible and hides both the selected and
        /// unselected texts; assigning a blank value changes only the text and leaves the
        /// visibilities as they were.
        /// </summary>
        public string FixedLabelText
        {
            get => FixedLabelView.Text;
            set
            {
                FixedLabelView.Text = value;
                if (IsFixedLabel)
                {
                    FixedLabelView.Visibility = ViewStates.Visible;
                    TextView.Visibility = ViewStates.Gone;
                    UnselectedTextView.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Whitespace-only label text counts as no fixed label.
        /// </summary>
        public bool IsFixedLabel => !string.IsNullOrWhiteSpace(FixedLabelText);

        /// <summary>
        /// The setter writes only TextView.Text and does not adjust which of the three labels is
        /// visible.
        /// </summary>
        public string SelectedText
        {
            get => _selectedText;
            set => TextView.Text = value;
        }

        /// <summary>
        /// Visibility rule: a fixed label wins; otherwise empty text shows the unselected message.
        /// For example, assigning null gives empty text, so UnselectedTextView becomes visible and
        /// TextView is hidden.
        /// </summary>
        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                TextView.Text = _selectedItem?.ToString();
                if (IsFixedLabel)
                {
                    FixedLabelView.Visibility = ViewStates.Visible;
                    TextView.Visibility = ViewStates.Gone;
                    UnselectedTextView.Visibility = ViewStates.Gone;
                }
                else
                {
                    if (string.IsNullOrEmpty(TextView.Text))
                    {
                        TextView.Visibility = ViewStates.Gone;
                        UnselectedTextView.Visibility = ViewStates.Visible;
                        FixedLabelView.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        TextView.Visibility= ViewStates.Visible;
                        UnselectedTextView.Visibility = ViewStates.Gone;
                        FixedLabelView.Visibility = ViewStates.Gone;
                    }
                }
            }
        }

        /// <summary>
        /// Without a manager the list view is assigned directly. With a manager the value becomes
        /// the full source and an unawaited reload starts with no triggering filter and no loading
        /// indicator, so the list view only changes when that task finishes. The getter always
        /// reads the list view, so with filters it returns the filtered list.
        /// </summary>
        public IList ItemsSource
        {
            get => PopupListView.ItemsSource as IList;
            set
            {
                if (FilterManager == null)
                {
                    PopupListView.ItemsSource = value;
                }
                else
                {
                    FilterManager.FullItemsSource = value;
                    FilterManager.ApplyFiltersAndReload(null, false).DoNotAwait();
                }
            }
        }

        /// <summary>
        /// Null hides the popup's count label. When the popup layout has no such label, the setter
        /// does nothing and the getter returns null.
        /// </summary>
        public string SelectedItemCount
        {
            get => _tvSelectedItems?.Text;
            set
            {
                if (_tvSelectedItems == null)
                    return;

                _tvSelectedItems.Text = value;
                _tvSelectedItems.Visibility = value == null ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// Behaves like SelectedItemCount: null hides the title, and a layout without a title view
        /// turns the setter into a no-op.
        /// </summary>
        public string Title
        {
            get => _tvTitle?.Text;
            set
            {
                if (_tvTitle == null)
                    return;

                _tvTitle.Text = value;
                _tvTitle.Visibility = value == null ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        private List<ICheckableViewModel> _checkedItems = new List<ICheckableViewModel>();
        /// <summary>
        /// Only assigning a new list refreshes the label text; changing the list in place does not,
        /// which is why ClearButton_Click calls SetTextviewFromCheckedItems itself.
        /// </summary>
        public List<ICheckableViewModel> CheckedItems
        {
            get => _checkedItems;
            set
            {
                _checkedItems = value;
                SetTextviewFromCheckedItems();
            }
        }

        /// <summary>
        /// Invoked on every open before the popup is shown; the returned task is not awaited, so
        /// the popup appears straight away.
        /// </summary>
        public Func<Task> PopulateAction { get; set; }

        public bool ShowAsDropDown { get; set; }

        public bool EndAlign { get; set; }

        public ICommand HandleItemSelected { get; set; }

        public ICommand HandleMultipleItemsAccepted { get; set; }

        public ICommand Cancelled { get; set; }

        /// <summary>
        /// Joins each checked item's Name with ", "; for example, items named A and B give "A, B".
        /// A null or empty list gives empty text, which shows the unselected message unless a fixed
        /// label is set.
        /// </summary>
        private void SetTextviewFromCheckedItems()
        {
            TextView.Text = string.Join(", ", CheckedItems?.ToList().ConvertAll(c => c.Name) ?? new List<string>());
            if (IsFixedLabel)
            {
                FixedLabelView.Visibility = ViewStates.Visible;
                TextView.Visibility = ViewStates.Gone;
                UnselectedTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                if (string.IsNullOrEmpty(TextView.Text))
                {
                    TextView.Visibility = ViewStates.Gone;
                    UnselectedTextView.Visibility = ViewStates.Visible;
                    FixedLabelView.Visibility = ViewStates.Gone;
                }
                else
                {
                    TextView.Visibility = ViewStates.Visible;
                    UnselectedTextView.Visibility = ViewStates.Gone;
                    FixedLabelView.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// The order of steps matters. The label views are looked up before the attributes are
        /// read, because several attribute cases write to them. The popup layout is chosen after
        /// the attributes, because isMultiSelect and spinnerMode decide which layout is inflated.
        /// The popup must exist before the queued actions run.
        /// </summary>
        private void Initialize(IAttributeSet attrs)
        {
            var layoutInflater = LayoutInflater.From(Context);
            layoutInflater.Inflate(Resource.Layout.customview_extendedspinner, this);

            TextView = FindViewById<TextView>(Resource.Id.txtExtendedSpinner);
            UnselectedTextView = FindViewById<TextView>(Resource.Id.tvExtendedSpinnerUnselected);
            FixedLabelView = FindViewById<TextView>(Resource.Id.txtExtendedSpinnerLabel);
            Icon = FindViewById<ImageView>(Resource.Id.imgExtendedSpinner);

            // Each GetWindowVisibleDisplayFrame call overwrites rect, so the last call decides its
            // value; the dialog-mode popup is later sized to this frame.
            var rect = new Rect();
            TextView.GetWindowVisibleDisplayFrame(rect);
            UnselectedTextView.GetWindowVisibleDisplayFrame(rect);
            FixedLabelView.GetWindowVisibleDisplayFrame(rect);

            string title = null;
            if (attrs != null)
            {
                // Attributes are matched by bare name, whatever their namespace, and unknown names
                // are ignored.
                for (var i = 0; i < attrs.AttributeCount; i++)
                {
                    var name = attrs.GetAttributeName(i);
                    switch (name)
                    {
                        case "isMultiSelect":
                            IsMultiSelect = attrs.GetAttributeBooleanValue(i, false);
                            break;
                        case "showClearButton":
                            ShowClearButton = attrs.GetAttributeBooleanValue(i, false);
                            break;
                        case "unselectedMessage":
                            if (!string.IsNullOrEmpty(attrs.GetAttributeValue(i)))
                                UnselectedMessage = attrs.GetAttributeValue(i);
                            break;
                        case "spinnerMode":
                            // GetAttributeListValue returns the value's index in the array,
                            // falling back to 0; "dropdown" therefore gives 1.
                            var mode = attrs.GetAttributeListValue(i, new[] { "dialog", "dropdown" }, 0);
                            switch (mode)
                            {
                                //dropdown
                                case 1:
                                    ShowAsDropDown = true;
                                    break;
                                default:
                                    ShowAsDropDown = false;
                                    break;
                            }
                            break;
                        case "alignment":
                            // "end" maps to index 1 and turns on end alignment; anything else
                            // falls back to start.
                            var align = attrs.GetAttributeListValue(i, new[] { "start", "end" }, 0);
                            switch (align)
                            {
                                case 1:
                                    EndAlign = true;
                                    break;
                                default:
                                    EndAlign = false;
                                    break;
                            }
                            break;
                        case "icon":
                            // A result of 0 means no resource was given, so the layout's own icon
                            // state is kept.
                            var icon = attrs.GetAttributeResourceValue(i, 0);
                            if (icon != 0)
                            {
                                var drawable = ContextCompat.GetDrawable(Context, icon);
                                Icon.SetImageDrawable(drawable);
                                Icon.Visibility = ViewStates.Visible;
                            }
                            break;
                        case "maxLines":
                            // A value of zero or less leaves the TextView's default line limit in
                            // place.
                            var maxLines = attrs.GetAttributeIntValue(i, 0);
                            if (maxLines > 0)
                                TextView.SetMaxLines(maxLines);
                            break;
                        case "title":
                            // Kept in a local and applied later, because the title view lives in
                            // the popup layout, which has not been inflated yet.
                            title = attrs.GetAttributeValue(i);
                            break;
                        case "fixedLabel":
                            FixedLabelText = attrs.GetAttributeValue(i);
                            break;
                        case "dropdownWidth":
                            // A value such as "200dp" fails int.TryParse and is ignored; only
                            // plain numbers are used.
                            if (int.TryParse(attrs.GetAttributeValue(i), out var width))
                                _dropdownWidth = width;
                            break;
                    }
                }
            }

            if (IsFixedLabel)
            {
                FixedLabelView.Visibility = ViewStates.Visible;
                TextView.Visibility = ViewStates.Gone;
                UnselectedTextView.Visibility = ViewStates.Gone;
            }

            View view = null;
            // Multi-select always uses the multi-select layout, whatever spinnerMode says, but
            // ShowAsDropDown still decides how that popup is sized and shown.
            if (IsMultiSelect)
            {
                // Going through the setter also clears the label text, so the unselected message
                // shows until something is checked.
                CheckedItems = new List<ICheckableViewModel>();
                view = layoutInflater.Inflate(Resource.Layout.customview_extendedspinner_popup_multiselect_dropdown, null);
                _linExtendedSpinnerPopup = view.FindViewById<LinearLayout>(Resource.Id.linFilterViews);
            }
            else
            {
                if (ShowAsDropDown)
                {
                    view = layoutInflater.Inflate(Resource.Layout.customview_extendedspinner_popup_singleselect_dropdown, null);
                }
                else
                {
                    view = layoutInflater.Inflate(Resource.Layout.customview_extendedspinner_popup, null);
                    _linExtendedSpinnerPopup = view.FindViewById<LinearLayout>(Resource.Id.linFilterViews);
                    ConLoading = view.FindViewById<ConstraintLayout>(Resource.Id.conLoading);
                }
            }

            // Some layouts have no title or count view; the Title and SelectedItemCount setters
            // tolerate the resulting nulls.
            _tvTitle = view.FindViewById<TextView>(Resource.Id.txtExtendedSpinnerPopupTitle);
            _tvSelectedItems = view.FindViewById<TextView>(Resource.Id.txtExtendedSpinnerPopupSelectedItems);
            
            
            Title = title;

            // Buttons missing from the chosen layout come back null, which is why their click
            // handlers are attached behind null checks below.
            CancelButton = view.FindViewById<MaterialButton>(Resource.Id.btnExtendedSpinnerPopupCancel);
            OkButton = view.FindViewById<MaterialButton>(Resource.Id.btnExtendedSpinnerPopupOk);
            ClearButton = view.FindViewById<MaterialButton>(Resource.Id.btnExtendedSpinnerPopupClear);

            if (!ShowClearButton && ClearButton != null)
                ClearButton.Visibility = ViewStates.Invisible;

            TooManyItemsTextView = view.FindViewById<TextView>(Resource.Id.txtExtendedSpinnerTooManyItems);


            // Dropdown popups wrap their content and get their width when opened; dialog popups
            // take the size of the visible display frame measured above.
            if (ShowAsDropDown)
            {
                Popup = new PopupWindow(view, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            }
            else
            {
                Popup = new PopupWindow(view, rect.Width(), rect.Height());
            }

            PopupListView = view.FindViewById<MvxListView>(Resource.Id.lvExtendedSpinnerPopup);

            // Runs only after Popup is non-null, so each queued SetDataSourceView or AddFilterView
            // call passes its null check and does its work instead of queuing itself again.
            _postPopupInflate.ForEach((action) =>
            {
                action.Invoke();
            });

            if (EndAlign)
            {
                TextView.TextAlignment = TextAlignment.ViewEnd;
                TextView.Gravity = GravityFlags.End;
                PopupListView.ItemTemplateId = Resource.Layout.customview_extendedspinner_popup_item_deprecated_end;
            }

            // A focusable popup takes input focus, so views inside it, such as filter text fields,
            // can receive keyboard input.
            Popup.Focusable = true;
            Popup.ContentView.FocusableInTouchMode = true;

            // Every tap goes through PopupListViewItemClick, which ignores it in multi-select
            // mode; there, checking is reported through the list's ItemChecked event instead.
            PopupListView.ItemClick = new MvxCommand<object>((selected) =>
            {
                PopupListViewItemClick(this, new ExtendedSpinnerItemSelectedEventArgs() { Item = selected });
            });

            // Only a CheckableListView raises ItemChecked; each change recounts the checked items
            // for the popup header.
            if (PopupListView is CheckableListView listView)
            {
                listView.ItemChecked += ListView_ItemChecked;
            }
            // A click anywhere on the control opens the popup.
            Click += TextViewClick;

            if (CancelButton != null)
                CancelButton.Click += CancelButton_Click;
            if (OkButton != null)
                OkButton.Click += OkButton_Click;
            if (ClearButton != null)
                ClearButton.Click += ClearButton_Click;
        }

        /// <summary>
        /// Counts checked items in the full source rather than the filtered one, so checked items
        /// hidden by a filter are still counted; for example, 3 checked items give "3 Selected",
        /// and 0 gives null, which hides the label.
        /// </summary>
        private void UpdateSelectedCount()
        {
            var selected = new List<ICheckableViewModel>();
            var items = FilterManager != null ? FilterManager.FullItemsSource : ItemsSource;
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item is ICheckableViewModel checkableItem && checkableItem.Checked)
                    {
                        selected.Add(checkableItem);
                    }
                }
            }

            SelectedItemCount = selected.Count == 0 ? null : $"{selected.Count} Selected";
        }

        private void ListView_ItemChecked(object sender, CheckableListViewCheckedEventArgs e)
        {
            UpdateSelectedCount();
        }

        /// <summary>
        /// Puts back the snapshot taken on open. The items' own Checked flags are not reset here,
        /// but they are synced from CheckedItems again the next time the popup opens.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            if (IsMultiSelect)
            {
                CheckedItems = _previousCheckedItems;
            }

            Cancelled?.Execute(null);
            Popup.Dismiss();
        }

        /// <summary>
        /// Collects checked items from the full source, so selections hidden by the current filters
        /// are kept. The event and the command each receive an array built from the same items.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            var items = new List<ICheckableViewModel>();
            foreach (var item in (FilterManager != null ? FilterManager.FullItemsSource : ItemsSource) ?? new ArrayList())
            {
                if (item is ICheckableViewModel c && c.Checked)
                    items.Add(c);
            }

            CheckedItems = items;
            
            MultipleItemsSelected?.Invoke(this, new ExtendedSpinnerMultipleItemsSelectedEventArgs { Items = CheckedItems.ToArray() });
            HandleMultipleItemsAccepted?.Execute(items.ToArray());

            Popup.Dismiss();
        }

        /// <summary>
        /// Multi-select empties CheckedItems in place and refreshes the label explicitly.
        /// Single-select reports a selection with a null item. Both modes then execute Cancelled
        /// and close the popup.
        /// </summary>
        private void ClearButton_Click(object sender, EventArgs e)
        {
            if (IsMultiSelect)
            {
                CheckedItems.Clear();
                SetTextviewFromCheckedItems();
                MultipleItemsSelected?.Invoke(this, new ExtendedSpinnerMultipleItemsSelectedEventArgs { Items = CheckedItems.ToArray() });
                HandleMultipleItemsAccepted?.Execute(CheckedItems.ToArray());
            }
            else
            {
                ItemSelected?.Invoke(this, new ExtendedSpinnerItemSelectedEventArgs());
                HandleItemSelected?.Execute(null);
            }

            Cancelled?.Execute(null);
            Popup.Dismiss();
        }

        /// <summary>
        /// Does nothing in multi-select mode. In single-select mode it reports the tapped item
        /// through both the event and the command, then closes the popup.
        /// </summary>
        private void PopupListViewItemClick(object sender, ExtendedSpinnerItemSelectedEventArgs e)
        {
            if (!IsMultiSelect)
            {
                ItemSelected?.Invoke(this, e);
                HandleItemSelected?.Execute(e.Item);

                Popup.Dismiss();
            }
        }

        /// <summary>
        /// The order of steps matters: the keyboard is closed, then in multi-select mode every
        /// item's Checked flag is synced from CheckedItems and the snapshot for Cancel is taken,
        /// and only then is Enabled checked. For example, with CheckedItems IDs 2 and 5 and source
        /// IDs 1, 2 and 5, items 2 and 5 become checked and make up the snapshot.
        /// </summary>
        private void TextViewClick(object sender, EventArgs e)
        {
            if (TextView.Context is Activity activity)
                InputHelper.CloseKeyboard(activity);

            if (IsMultiSelect)
            {
                _previousCheckedItems = new List<ICheckableViewModel>();
                var source = FilterManager != null ? FilterManager.FullItemsSource : ItemsSource;
                if (source != null)
                {
                    foreach (var item in source)
                    {
                        if (item is ICheckableViewModel checkable)
                        {
                            // Matching is by ID, not by reference, so CheckedItems may hold
                            // objects from an earlier item list.
                            var checkedItem = CheckedItems.Find(i => i.ID == checkable.ID);
                            checkable.Checked = checkedItem != null;

                            if (checkable.Checked)
                                _previousCheckedItems.Add(checkable);
                        }
                    }
                }
            }

            if (!Enabled)
                return;

            PopulateAction?.Invoke();
            if (ShowAsDropDown)
            {
                // The anchor is whichever label is showing: the selected text, otherwise the fixed
                // label when one is set, otherwise the unselected message.
                View anchor = TextView.Visibility == ViewStates.Visible ? TextView : (IsFixedLabel ? FixedLabelView : UnselectedTextView);
                // For example, dropdownWidth="300" makes the popup 300 pixels wide; without it,
                // the popup matches the anchor's current width.
                Popup.Width = _dropdownWidth ?? anchor.Width;

                if (EndAlign)
                {
                    Popup.ShowAsDropDown(anchor, 0, 0, GravityFlags.End);
                }
                else
                {
                    Popup.ShowAsDropDown(anchor, 0, 0);
                }
            }
            else
            {
                // In dialog mode the popup is shown horizontally centered in this view's window
                // rather than anchored to a label.
                Popup.ShowAtLocation(this, GravityFlags.CenterHorizontal, 0, 0);
            }
        }

        /// <summary>
        /// Requires FilterManagerWithDataSource, a FilterManager and the popup's filter container
        /// to be set. The view is inserted at the given index, or at the top. When no filters exist
        /// yet, 4 dp of top padding, scaled by DpiMultiplier, is added. A queued call is replayed
        /// without its index, so the view then goes to position 0.
        /// </summary>
        public void SetDataSourceView(IExtendedSpinnerDataSourceView dataSourceView, int? index = null)
        {
            if (Popup == null)
            {
                _postPopupInflate.Add(new Action(() =>
                {
                    SetDataSourceView(dataSourceView);
                }));
                return;
            }

            FilterManagerWithDataSource.DataSourceCustomView = dataSourceView;
            _linExtendedSpinnerPopup.AddView(dataSourceView.View, index ?? 0);

            if (FilterManager.Filters.Count() == 0)
                _linExtendedSpinnerPopup.SetPadding(0, 4 * DisplayHelper.DpiMultiplier, 0, 0);

            dataSourceView.Spinner = this;
        }
        /// <summary>
        /// Registers the filter with the manager first, so the default index, Filters.Count() - 1,
        /// places it after the filters added before; for example, the third filter goes to index 2.
        /// Top padding is added only for the first filter, and only when no data-source view
        /// already exists.
        /// </summary>
        public void AddFilterView(IExtendedSpinnerFilterView filterView, int? index = null)
        {
            if (Popup == null)
            {
                _postPopupInflate.Add(new Action(() =>
                {
                    AddFilterView(filterView);
                }));
                return;
            }

            FilterManager.AddFilter(filterView);
            _linExtendedSpinnerPopup.AddView(filterView.View, index ?? FilterManager.Filters.Count() - 1);

            if (FilterManager.Filters.Count() == 1)
            {
                if (FilterManagerWithDataSource?.DataSourceCustomView == null)
                    _linExtendedSpinnerPopup.SetPadding(0, 4 * DisplayHelper.DpiMultiplier, 0, 0);
            }

            filterView.Spinner = this;
        }

        /// <summary>
        /// Does nothing when no filter manager is set.
        /// </summary>
        public async Task ApplyFiltersAndReload(IExtendedSpinnerFilterView filterView, bool showLoading)
        {
            if (FilterManager != null)
                await FilterManager.ApplyFiltersAndReload(filterView, showLoading);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                TextView.Click -= TextViewClick;
            }
        }

        #region managers
        /// <summary>
        /// Keeps typed full and filtered lists. Each registered filter narrows the filtered list by
        /// testing every item with Comparison against that filter's result dictionary, so the final
        /// list is the intersection of all filter results.
        /// </summary>
        public class ExtendedSpinnerFilterManager<TKey, T> : IExtendedSpinnerFilterManager where T : class
        {
            protected readonly ExtendedSpinner _spinner;

            protected IList<T> _filteredItemsSource;
            protected IList<T> _fullItemsSource;

            protected List<IExtendedSpinnerFilterView<TKey, T>> _typedFilters = new List<IExtendedSpinnerFilterView<TKey, T>>();

            /// <summary>
            /// By default an item passes only when the filter's result contains it; a null result
            /// rejects every item.
            /// </summary>
            public Func<OrderedDictionary<TKey, T>, T, bool> Comparison { get; set; } = (list, item) => list?.Contains(item) ?? false;

            public ExtendedSpinnerFilterManager(ExtendedSpinner spinner)
            {
                _spinner = spinner;
            }

            /// <summary>
            /// Only values that implement IList&lt;T&gt; are stored; any other value, null
            /// included, clears the filtered list.
            /// </summary>
            public IList FilteredItemsSource
            {
                get => _filteredItemsSource as IList;
                set
                {
                    if (value is IList<T> typed)
                    {
                        _filteredItemsSource = typed;
                    }
                    else
                    {
                        _filteredItemsSource = null;
                    }
                }
            }

            /// <summary>
            /// Stores a copy of the new items and gives each typed filter its own fresh copy as
            /// SourceList. It also clears FilteredList on every filter except the data-source view,
            /// so those filters recompute on the next apply. The work runs through PLINQ, so the
            /// filter view models' setters may run on background threads.
            /// </summary>
            public IList FullItemsSource
            {
                get => _fullItemsSource as IList;
                set
                {
                    if (value is IEnumerable<T> typed)
                    {
                        _fullItemsSource = typed.ToList();
                        _typedFilters.AsParallel().ForAll((custom) =>
                        {
                            custom.FilterViewModel.SourceList = new List<T>(typed);

                            if (custom != DataSourceCustomView)
                                custom.FilterViewModel.FilteredList = null;
                        });
                    }
                    else
                    {
                        _fullItemsSource = null;
                    }
                }
            }

            public IExtendedSpinnerDataSourceView DataSourceCustomView { get; set; }

            public IExtendedSpinnerFilterView<TKey, T> TypedDataSourceCustomView => DataSourceCustomView as IExtendedSpinnerFilterView<TKey, T>;

            protected Func<IExtendedSpinnerFilterView<TKey, T>, OrderedDictionary<TKey, T>, Task<bool>> DataSourceFromFilter { get; set; }

            public IEnumerable<IExtendedSpinnerFilterView> Filters { get; protected set; }

            /// <summary>
            /// Filters whose generic type does not match are skipped without an error; Filters
            /// stays null until the first call.
            /// </summary>
            public virtual void AddFilter(IExtendedSpinnerFilterView filter)
            {
                if (filter is IExtendedSpinnerFilterView<TKey, T> typedFilter)
                {
                    _typedFilters.Add(typedFilter);
                }
                Filters = _typedFilters;
            }

            public virtual async Task ApplyFiltersAndReload(IExtendedSpinnerFilterView filterView, bool showLoading)
            {
                await ApplyTypedFiltersAndReload(filterView as IExtendedSpinnerFilterView<TKey, T>, showLoading);
            }

            /// <summary>
            /// Shows the loading state via RunOnUiThread when asked. With no filters, the filtered
            /// list is the full list. Otherwise the data-source delegate may reload the list; if it
            /// does not, the first filter's result seeds the list, and every remaining filter
            /// narrows it. For example, with full list A, B, C, a first filter giving A, B and a
            /// second giving B, C, the result is B.
            /// </summary>
            private async Task ApplyTypedFiltersAndReload(IExtendedSpinnerFilterView<TKey, T> customFilter, bool showLoading)
            {
                IExtendedSpinnerFilterView focused = null;

                if (showLoading)
                {
                    _spinner.Context?.GetActivity()?.RunOnUiThread(() =>
                    {
                        focused = Filters.FirstOrDefault(f => f.IsFocused);
                        if (_spinner.ConLoading != null)
                            _spinner.ConLoading.Visibility = ViewStates.Visible;
                        Filters.ToList().ForEach((filter) => filter.Enable(false));
                    });
                }

                if (Filters == null || Filters.ToList().Count == 0)
                {
                    FilteredItemsSource = FullItemsSource;
                    _spinner.PopupListView.ItemsSource = FilteredItemsSource;
                }
                else
                {
                    // The triggering filter's list is computed only here, and only the data-source
                    // delegate uses it.
                    var filterList = customFilter != null ? await customFilter.FilterViewModel.FilterList() : null;
                    var customFilters = Filters.Select(f => f as IExtendedSpinnerFilterView<TKey, T>).ToList();

                    // Without a delegate, or when the delegate returns false, the first filter
                    // provides the starting list.
                    if (DataSourceFromFilter == null || await DataSourceFromFilter(customFilter, filterList) == false)
                    {
                        // The first filter's FilterList runs through Task.Run when it has no
                        // cached result, and its FilteredList is read afterwards.
                        if (customFilters[0]?.FilterViewModel?.FilteredList == null)
                            await Task.Run(() => customFilters[0]?.FilterViewModel?.FilterList());

                        FilteredItemsSource = customFilters[0].FilterViewModel.FilteredList;
                        // Removed so that the seeding filter is not applied to its own result a
                        // second time.
                        customFilters.Remove(customFilters[0]);
                    }

                    customFilters.ForEach(filter =>
                    {
                        FilteredItemsSource = _filteredItemsSource.Where(item => Comparison(filter.FilterViewModel.FilteredList, item)).ToList();
                    });
                    _spinner.PopupListView.ItemsSource = FilteredItemsSource;
                }

                if (showLoading)
                {
                    _spinner.Context?.GetActivity()?.RunOnUiThread(() =>
                    {
                        if (_spinner.ConLoading != null)
                            _spinner.ConLoading.Visibility = ViewStates.Gone;
                        Filters.ToList().ForEach((filter) => filter.Enable(true));
                        focused?.RequestFocus();
                    });
                }

                // The checked count is refreshed after every filter pass.
                _spinner.UpdateSelectedCount();
            }

        }

        /// <summary>
        /// Adds data-source reloading. The delegate set in the constructor takes over when a
        /// data-source view exists and either it or nothing triggered the apply: it reloads the
        /// full list without a loading indicator and returns true, so the base class skips seeding
        /// from the first filter.
        /// </summary>
        public class ExtendedSpinnerDataSourceManager<TKey, T, TFilter> : ExtendedSpinnerFilterManager<TKey, T>, IExtendedSpinnerDataSourceManager where T : class
        {
            protected List<IExtendedSpinnerFilterView<TKey, T, TFilter>> _typedFiltersWithFilter = new List<IExtendedSpinnerFilterView<TKey, T, TFilter>>();

            public ExtendedSpinnerDataSourceManager(ExtendedSpinner spinner) : base(spinner)
            {
                DataSourceFromFilter = async (IExtendedSpinnerFilterView<TKey, T> customFilter, OrderedDictionary<TKey, T> filterList) =>
                {
                    if (DataSourceCustomView != null && (DataSourceCustomView == customFilter || customFilter == null))
                    {
                        await this.LoadFromDataSource(false);
                        return true;
                    }
                    return false;
                };
            }

            public new IExtendedSpinnerDataSourceView<TKey, T, TFilter> TypedDataSourceCustomView => DataSourceCustomView as IExtendedSpinnerDataSourceView<TKey, T, TFilter>;

            public bool TooManyResults { get; set; }

            /// <summary>
            /// Only filters with all three type arguments are accepted, and each is stored in both
            /// lists so that plain filtering and data-source reloads see it.
            /// </summary>
            public override void AddFilter(IExtendedSpinnerFilterView filter)
            {
                if (filter is IExtendedSpinnerFilterView<TKey, T, TFilter> typedFilter)
                {
                    _typedFiltersWithFilter.Add(typedFilter);

                    _typedFilters.Add(typedFilter);
                }
                Filters = _typedFilters;
            }

            /// <summary>
            /// A filter flagged ReloadOnChange forces a data-source reload with the loading state;
            /// any other change only re-filters the current list.
            /// </summary>
            public override async Task ApplyFiltersAndReload(IExtendedSpinnerFilterView customFilter, bool showLoading)
            {
                if (customFilter is IExtendedSpinnerFilterView<TKey, T, TFilter> typedFilterModel && typedFilterModel.FilterViewModel?.ReloadOnChange == true)
                {
                    await this.LoadFromDataSource(true);
                }
                else
                {
                    await base.ApplyFiltersAndReload(customFilter, showLoading);
                }
            }

            /// <summary>
            /// Passes the ApplyFilter of each reload-on-change filter to the data source. A null
            /// result means too many items: the full list becomes empty, every filter is switched
            /// to ReloadOnChange and the too-many message is shown. After the new list is
            /// published, the other filters each get a copy of it and recompute their results in
            /// parallel.
            /// </summary>
            public async Task LoadFromDataSource(bool showLoading)
            {
                IExtendedSpinnerFilterView focused = null;

                if (showLoading)
                {
                    _spinner.Context?.GetActivity()?.RunOnUiThread(() =>
                    {
                        focused = Filters.FirstOrDefault(f => f.IsFocused);
                        if (_spinner.ConLoading != null)
                            _spinner.ConLoading.Visibility = ViewStates.Visible;
                        Filters.ToList().ForEach((filter) => filter.Enable(false));
                    });
                }

                // Requires a data-source view whose generic types match this manager; otherwise
                // TypedDataSourceCustomView is null.
                var filterList = await TypedDataSourceCustomView.DataSourceViewModel.FilterList(_typedFiltersWithFilter.Where(filter => filter.FilterViewModel.ReloadOnChange && filter.FilterViewModel.ApplyFilter != null).Select((filter) => filter.FilterViewModel.ApplyFilter).ToList());

                if (filterList == null)
                {
                    TooManyResults = TypedDataSourceCustomView.DataSourceViewModel.TooManyItems;
                    _fullItemsSource = Array.Empty<T>();
                    // Once the result has been too large, any later filter change goes back to the
                    // data source instead of filtering the empty list.
                    _typedFiltersWithFilter?.ForEach((filter) => filter.FilterViewModel.ReloadOnChange = true);
                    var tv = _spinner?.TooManyItemsTextView;
                    if (tv != null)
                        _spinner.Context?.GetActivity()?.RunOnUiThread(() => tv.Visibility = ViewStates.Visible);
                }
                else
                {
                    TooManyResults = false;
                    _fullItemsSource = filterList.Values.ToList();
                    var tv = _spinner?.TooManyItemsTextView;
                    if (tv != null)
                        _spinner.Context?.GetActivity()?.RunOnUiThread(() => tv.Visibility = ViewStates.Gone);
                }

                // The filtered list starts as the whole new list; when this reload is triggered
                // from the base apply, the remaining filters then narrow it.
                FilteredItemsSource = FullItemsSource;
                _spinner.PopupListView.ItemsSource = FilteredItemsSource;
                _spinner.DataSourceChanged?.Invoke(this, new EventArgs());

                await Task.Run(() =>
                {
                    // The data-source view is left out, because it produced the list.
                    _typedFiltersWithFilter.Where(filter => filter != DataSourceCustomView).AsParallel().ForAll((custom) =>
                    {
                        if (_fullItemsSource == null)
                            return;

                        custom.FilterViewModel.SourceList = new List<T>(_fullItemsSource);

                        custom.FilterViewModel.FilterList();
                    });
                });

                if (showLoading)
                {
                    _spinner.Context?.GetActivity()?.RunOnUiThread(() =>
                    {
                        if (_spinner.ConLoading != null)
                            _spinner.ConLoading.Visibility = ViewStates.Gone;
                        Filters.ToList().ForEach((filter) => filter.Enable(true));
                        focused?.RequestFocus();
                    });
                }
            }
        }

        /// <summary>
        /// The spinner uses this interface to set the full item list, to read the filters and to
        /// trigger re-filtering, without knowing the generic types.
        /// </summary>
        public interface IExtendedSpinnerFilterManager
        {
            IList FullItemsSource { get; set; }

            IList FilteredItemsSource { get; set; }

            IEnumerable<IExtendedSpinnerFilterView> Filters { get; }

            void AddFilter(IExtendedSpinnerFilterView filter);

            Task ApplyFiltersAndReload(IExtendedSpinnerFilterView filterView, bool showLoading);
        }

        /// <summary>
        /// The spinner uses this interface to attach the data-source view; LoadFromDataSource
        /// fetches a new full list from that view.
        /// </summary>
        public interface IExtendedSpinnerDataSourceManager
        {
            IExtendedSpinnerDataSourceView DataSourceCustomView { get; set; }
            
            IEnumerable<IExtendedSpinnerFilterView> Filters { get; }

            Task LoadFromDataSource(bool showLoading);
        }
        #endregion
    }
}
