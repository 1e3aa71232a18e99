// Stands in for the Android platform: Android.Widget. Widgets hold what they are given and draw nothing.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{

    public class TextView : View
    {
        string _text = "";

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        /// <summary>
        /// defStyleRes is dropped in this stub, and only the style attribute reaches the base view.
        /// Android also applies the style resource that is given.
        /// </summary>
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr) { }
        public TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>Setting the text raises TextChanged, as typing does.</summary>
        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(new Java.Lang.String(_text)));
            }
        }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;
        /// <summary>
        /// Nothing in this stub raises EditorAction. On Android, pressing the IME action key raises
        /// it.
        /// </summary>
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public Android.Graphics.Color TextColor { get; private set; }
        public GravityFlags Gravity { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public int MaxLines { get; private set; }
        public Android.Text.InputTypes InputType { get; set; }
        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
        public Android.Text.IInputFilter[] Filters { get; private set; } = new Android.Text.IInputFilter[0];

        /// <summary>
        /// The buffer type is ignored here, and the text is always kept as a plain string. Android
        /// would keep a spannable or editable copy.
        /// </summary>
        public void SetText(string text, BufferType type) => Text = text;
        public void SetTextColor(Android.Graphics.Color color) => TextColor = color;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        /// <summary>
        /// This stub stores a null array as given. Android throws IllegalArgumentException when the
        /// filters are null.
        /// </summary>
        public void SetFilters(Android.Text.IInputFilter[] filters) => Filters = filters;
        public void SetImeActionLabel(string label, Android.Views.InputMethods.ImeAction actionId) { }
        /// <summary>
        /// This method is empty in the stub, so the text size never changes. On Android, this call
        /// turns on uniform auto-sizing.
        /// </summary>
        public void SetAutoSizeTextTypeUniformWithConfiguration(int autoSizeMinTextSize, int autoSizeMaxTextSize, int autoSizeStepGranularity, int unit) { }

        public enum BufferType { Normal, Spannable, Editable }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId)
            {
                Handled = handled;
                ActionId = actionId;
            }

            public bool Handled { get; set; }
            public Android.Views.InputMethods.ImeAction ActionId { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        bool _checked;

        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>Changing the state raises CheckedChange, as a tap does.</summary>
        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }

        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) => Drawable = drawable;
        public void SetImageResource(int resId) => Drawable = new Android.Graphics.Drawables.Drawable { ResourceId = resId };
        /// <summary>
        /// Scale type and view-bounds adjustment are ignored here. Android's ImageView applies them
        /// when it lays out the image.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }
        public void SetAdjustViewBounds(bool adjustViewBounds) { }

        public enum ScaleType { FitCenter, CenterCrop, CenterInside }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public void SetHorizontalGravity(GravityFlags horizontalGravity) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public Dictionary<LayoutRules, int> Rules { get; } = new Dictionary<LayoutRules, int>();

            public void AddRule(LayoutRules verb) => Rules[verb] = -1;
            public void AddRule(LayoutRules verb, int subject) => Rules[verb] = subject;
        }
    }

    public enum LayoutRules { AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12 }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context) { }
        public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public static Spec InvokeSpec(int start) => new Spec(start);

        public class Spec : Java.Lang.Object
        {
            public Spec(int start) { Start = start; }

            public int Start { get; }
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(Spec rowSpec, Spec columnSpec) : base(WrapContent, WrapContent)
            {
                RowSpec = rowSpec;
                ColumnSpec = columnSpec;
            }

            public Spec RowSpec { get; }
            public Spec ColumnSpec { get; }
            public GravityFlags Gravity { get; private set; }

            public void SetGravity(GravityFlags gravity) => Gravity = gravity;
        }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual int GetItemViewType(int position) => 0;
        public virtual int ViewTypeCount => 1;
        /// <summary>
        /// This method is empty here, so no observer hears of the change. On Android, the attached
        /// list is told to refresh its rows.
        /// </summary>
        public void NotifyDataSetChanged() { }
    }

    public interface IFilterable
    {
        Filter Filter { get; }
    }

    public class ArrayAdapter<T> : BaseAdapter, IFilterable where T : Java.Lang.Object
    {
        readonly List<T> _items;

        /// <summary>
        /// The context and resource id are ignored, and only a copy of the items is kept.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { _items = new List<T>(objects); }

        public override int Count => _items.Count;
        public override Java.Lang.Object GetItem(int position) => _items[position];
        /// <summary>
        /// This returns convertView unchanged, and it may be null. Android's ArrayAdapter inflates
        /// or reuses a row and sets the item's text in it.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) => convertView;

        /// <summary>
        /// This is null here, where Android's ArrayAdapter returns a prefix filter over its items.
        /// So AutoCompleteTextView.PerformFiltering filters nothing unless a subclass overrides
        /// this.
        /// </summary>
        public virtual Filter Filter => null;

        public void Add(T item) => _items.Add(item);
        public void Clear() => _items.Clear();
    }

    public abstract class Filter : Java.Lang.Object
    {
        protected abstract FilterResults PerformFiltering(ICharSequence constraint);
        protected abstract void PublishResults(ICharSequence constraint, FilterResults results);

        /// <summary>Filters at once, on the calling thread.</summary>
        public void InvokeFilter(ICharSequence constraint) => PublishResults(constraint, PerformFiltering(constraint));

        public class FilterResults : Java.Lang.Object
        {
            public Java.Lang.Object Values { get; set; }
            public int Count { get; set; }
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        // Nothing scrolls on this device: the first row is always the first visible one.
        public int FirstVisiblePosition => 0;

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class GridView : AdapterView
    {
        public GridView(Context context) : base(context) { }
        public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public GridView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public BaseAdapter Adapter { get; set; }
        /// <summary>
        /// This defaults to 0 here, while Android starts it at 2. As a result, EnoughToFilter holds
        /// even for empty text.
        /// </summary>
        public int Threshold { get; set; }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public virtual bool EnoughToFilter() => Text.Length >= Threshold;

        public void ShowDropDown() { }

        /// <summary>
        /// The key code is ignored, and filtering runs at once on the calling thread.
        /// </summary>
        protected void PerformFiltering(string text, int keyCode) => (Adapter as IFilterable)?.Filter?.InvokeFilter(new Java.Lang.String(text));

        protected virtual ICharSequence ConvertSelectionToStringFormatted(Java.Lang.Object selectedItem) => selectedItem as ICharSequence ?? new Java.Lang.String(selectedItem?.ToString());
    }

    public class SeekBar : View
    {
        public SeekBar(Context context) : base(context) { }

        public int Max { get; set; }
        /// <summary>
        /// Progress is stored as set, without the clamping into the range up to Max that Android
        /// applies.
        /// </summary>
        public int Progress { get; set; }

        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }

            public SeekBar SeekBar { get; }
        }
    }

    public class PopupWindow : Java.Lang.Object
    {
        public PopupWindow(View contentView) { ContentView = contentView; }
        public PopupWindow(View contentView, int width, int height) : this(contentView, width, height, false) { }
        public PopupWindow(View contentView, int width, int height, bool focusable)
        {
            ContentView = contentView;
            Width = width;
            Height = height;
            Focusable = focusable;
        }

        public View ContentView { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Focusable { get; set; }
        public int AnimationStyle { get; set; }
        public Android.Graphics.Drawables.Drawable Background { get; private set; }
        public bool IsShowing { get; private set; }

        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable background) => Background = background;
        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y) => IsShowing = true;
        public void ShowAsDropDown(View anchor) => IsShowing = true;
        public void ShowAsDropDown(View anchor, int xoff, int yoff) => IsShowing = true;
        public void ShowAsDropDown(View anchor, int xoff, int yoff, GravityFlags gravity) => IsShowing = true;

        public void Dismiss() => IsShowing = false;
    }

    public class ListPopupWindow : Java.Lang.Object
    {
        public ListPopupWindow(Context context, IAttributeSet attrs) { }
        public ListPopupWindow(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public bool IsShowing { get; private set; }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        /// <summary>
        /// The adapter is dropped here, so the popup never lists any rows.
        /// </summary>
        public void SetAdapter(IListAdapter adapter) { }

        public void Show() => IsShowing = true;
        public void Dismiss() => IsShowing = false;
    }

    public interface IListAdapter { }
}
