// Stands in for the Android platform: Android.Views, Android.Views.InputMethods and Android.Util.
// Nothing is drawn or measured; a view holds what it is given (a fragment's view, once attached, fills the phone's
// 1080 by 1920 screen), and FindViewById makes one view per id.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }

    public class View : Java.Lang.Object
    {
        readonly Dictionary<int, View> _views = new Dictionary<int, View>();

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public int Id { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public void RequestLayout() { }
        public virtual bool Enabled { get; set; } = true;
        public virtual bool IsFocused { get; private set; }
        public bool Clickable { get; set; }
        public bool Selected { get; set; }
        public bool FocusableInTouchMode { get; set; }
        /// <summary>
        /// Any parent counts, including one that FindViewById gives; Android counts a view as
        /// attached only once its hierarchy is in a window.
        /// </summary>
        public bool IsAttachedToWindow => Parent != null;
        public int MeasuredHeight => Height;
        public Android.Content.Res.Resources Resources => Context?.Resources;
        public IOnFocusChangeListener OnFocusChangeListener { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public float Alpha { get; set; } = 1;
        public float TranslationY { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public int ScrollX { get; set; }
        public int ScrollY { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Android.Graphics.Drawables.Drawable Background { get; set; }
        public Android.Content.Res.ColorStateList BackgroundTintList { get; set; }
        public IBinder WindowToken => null;
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;
        public event EventHandler<ViewAttachedToWindowEventArgs> ViewAttachedToWindow;

        /// <summary>The view goes into its window under this parent, and says so; with no layout pass, it fills the phone's screen.</summary>
        internal void Attach(IViewParent parent)
        {
            Parent = parent;
            Width = 1080;
            Height = 1920;
            ViewAttachedToWindow?.Invoke(this, new ViewAttachedToWindowEventArgs(this));
        }

        /// <summary>Raises Click, as a tap on the view does.</summary>
        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>A touch on the view: its Touch handlers take it, else its own OnTouchEvent.</summary>
        public bool DispatchTouchEvent(MotionEvent e)
        {
            var touch = new TouchEventArgs(true, e);
            Touch?.Invoke(this, touch);
            // Touch handlers run even on a disabled view, and children never see the event;
            // Android checks Enabled first and dispatches through the hierarchy.
            return Touch != null && touch.Handled || OnTouchEvent(e);
        }

        /// <summary>The views made under this one, for the device stand-in to find the one it touches.</summary>
        public IEnumerable<View> Views
        {
            get
            {
                lock (_views)
                    return _views.Values.ToList();
            }
        }

        /// <summary>The view made for this id, once; a later lookup for another type replaces it.</summary>
        public T FindViewById<T>(int id) where T : View => (T)Find(id, typeof(T));

        /// <summary>The view made for this id, or a new one of the class the app's layouts give the id.</summary>
        public View FindViewById(int id) => Find(id, null);

        /// <summary>
        /// The view class that the app's layouts give each id, by the name the layout XML uses (such
        /// as "AutoCompleteTextView" or "normetix.droid.customviews.TaskLayout"); the app fills it as it loads.
        /// </summary>
        public static Dictionary<int, string> LayoutViewClasses { get; } = new Dictionary<int, string>();

        View Find(int id, Type type)
        {
            lock (_views)
            {
                // A lookup never returns null here, where Android returns null for an id that is
                // not in the hierarchy.
                if (_views.TryGetValue(id, out var view) && (type == null || type.IsInstanceOfType(view)))
                    return view;
                type ??= LayoutViewClasses.TryGetValue(id, out var name) ? LayoutClass(name, typeof(View)) ?? typeof(View) : typeof(View);
                var made = (View)(type.GetConstructor(new[] { typeof(Context) }) != null
                    ? Activator.CreateInstance(type, Context)
                    : Activator.CreateInstance(type, Context, null));
                made.Id = id;
                made.Parent = this as IViewParent;
                _views[id] = made;
                return made;
            }
        }

        /// <summary>The loaded class of that kind (a view, or a fragment) with the layout name's last part as its name, the one whose full name matches first.</summary>
        internal static Type LayoutClass(string layoutName, Type kind) =>
            AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic).SelectMany(LoadableTypes)
                .Where(type => kind.IsAssignableFrom(type) && type.Name == layoutName.Substring(layoutName.LastIndexOf('.') + 1))
                .OrderBy(type => string.Equals(type.FullName, layoutName, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .FirstOrDefault();

        static IEnumerable<Type> LoadableTypes(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }

        /// <summary>
        /// Always 0, where Android returns the top position plus TranslationY.
        /// </summary>
        public float GetY() => 0;

        static int _lastGeneratedId;

        /// <summary>
        /// Counts up without limit; Android wraps its generated ids back to 1 at a fixed ceiling.
        /// </summary>
        public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref _lastGeneratedId);

        /// <summary>Takes the focus, telling the focus listener.</summary>
        public bool RequestFocus()
        {
            // Always succeeds and tells the listener even when already focused; Android refuses
            // unfocusable, hidden or disabled views and calls the listener only on a change.
            IsFocused = true;
            OnFocusChangeListener?.OnFocusChange(this, true);
            return true;
        }

        public void ClearFocus()
        {
            IsFocused = false;
            OnFocusChangeListener?.OnFocusChange(this, false);
        }

        public View FindFocus() => IsFocused ? this : null;

        /// <summary>
        /// Each call adds one more handler, so earlier listeners still fire, and Clickable is left
        /// alone; Android replaces the listener and makes the view clickable.
        /// </summary>
        public void SetOnClickListener(IOnClickListener listener) => Click += (sender, e) => listener.OnClick(this);

        public void SetPadding(int left, int top, int right, int bottom) { }

        public void SetBackgroundResource(int resid) => Background = new Android.Graphics.Drawables.Drawable { ResourceId = resid };

        /// <summary>With no layout pass, a view's rectangles are its size at the origin.</summary>
        public void GetDrawingRect(Android.Graphics.Rect outRect) => outRect.Set(0, 0, Width, Height);
        public void GetHitRect(Android.Graphics.Rect outRect) => outRect.Set(0, 0, Width, Height);
        public void GetWindowVisibleDisplayFrame(Android.Graphics.Rect outRect) => outRect.Set(0, 0, Width, Height);

        public void SetBackgroundColor(Android.Graphics.Color color) => Background = new Android.Graphics.Drawables.ColorDrawable(color);

        public bool Post(Java.Lang.IRunnable action)
        {
            // Runs the action at once on the calling thread; Android queues it for the main
            // thread.
            action.Run();
            return true;
        }

        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        protected virtual void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Android.Graphics.Rect previouslyFocusedRect) { }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { }

        public virtual void Draw(Android.Graphics.Canvas canvas) { }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnFocusChangeListener
        {
            void OnFocusChange(View v, bool hasFocus);
        }

        public class LayoutChangeEventArgs : EventArgs { }

        public class ViewAttachedToWindowEventArgs : EventArgs
        {
            public ViewAttachedToWindowEventArgs(View attachedView) { AttachedView = attachedView; }

            public View AttachedView { get; }
        }

        public static class MeasureSpec
        {
            /// <summary>
            /// No masking here, so a size of 2^30 or more runs into the mode bits; Android's
            /// version masks them off.
            /// </summary>
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => size | (int)mode;
        }
    }

    public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }

    public enum FocusSearchDirection { Backward = 1, Forward = 2, Left = 17, Up = 33, Right = 66, Down = 130 }

    public interface IViewParent
    {
        IViewParent Parent { get; }
    }

    public interface IBinder { }

    /// <summary>Animations end at once: each value is set and the end action runs.</summary>
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View _view;

        public ViewPropertyAnimator(View view) { _view = view; }

        public ViewPropertyAnimator WithLayer() => this;
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public ViewPropertyAnimator SetStartDelay(long startDelay) => this;

        public ViewPropertyAnimator Alpha(float value)
        {
            _view.Alpha = value;
            return this;
        }

        public ViewPropertyAnimator TranslationY(float value)
        {
            _view.TranslationY = value;
            return this;
        }

        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable)
        {
            runnable.Run();
            return this;
        }
    }

    /// <summary>
    /// Layout is not computed here: a handler added to GlobalLayout hears the next layout pass, which
    /// comes on the main thread's next turn (at once where there is no main thread).
    /// </summary>
    public class ViewTreeObserver : Java.Lang.Object
    {
        public bool IsAlive => true;

        public event EventHandler GlobalLayout
        {
            // Each handler runs once and removing one does nothing; Android calls a handler on
            // every layout pass until it is removed.
            add => MainThread.Post(() => value(this, EventArgs.Empty));
            remove { }
        }
    }

    /// <summary>Runs work on the main thread's next turn, as Android's main looper does (at once where there is no main thread).</summary>
    internal static class MainThread
    {
        internal static void Post(Action action)
        {
            if (Android.App.Application.SynchronizationContext is System.Threading.SynchronizationContext mainThread)
                mainThread.Post(_ => action(), null);
            else
                action();
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => _children.Count;

        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;
        public event EventHandler<ChildViewRemovedEventArgs> ChildViewRemoved;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public int IndexOfChild(View child) => _children.IndexOf(child);

        public void AddView(View child) => AddView(child, -1, child.LayoutParameters);
        public void AddView(View child, int index) => AddView(child, index, child.LayoutParameters);
        public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            // There is no check that the child already has a parent; Android throws
            // IllegalStateException then, while here the child stays in its old parent's list too.
            _children.Insert(index < 0 ? _children.Count : index, child);
            child.Parent = this;
            OnViewAdded(child);
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
        }

        public virtual void OnViewAdded(View child) { }

        public void RemoveView(View view)
        {
            // The child's Parent stays set, where Android clears it.
            if (_children.Remove(view))
                ChildViewRemoved?.Invoke(this, new ChildViewRemovedEventArgs(this, view));
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children.ToArray())
                RemoveView(child);
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public void OffsetDescendantRectToMyCoords(View descendant, Android.Graphics.Rect rect) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public int TopMargin { get; set; }
            public int BottomMargin { get; set; }
            public int LeftMargin { get; set; }
            public int RightMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }

        public class ChildViewAddedEventArgs : EventArgs
        {
            public ChildViewAddedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }
            public View Child { get; }
        }

        public class ChildViewRemovedEventArgs : EventArgs
        {
            public ChildViewRemovedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }
            public View Child { get; }
        }
    }

    /// <summary>Inflating makes an empty layout; its views come from FindViewById.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context _context;

        public LayoutInflater(Context context) { _context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            // Nothing is added to the root here, where Android inflates the layout into it.
            if (attachToRoot && root != null)
                return root;
            // The layout resource becomes the view's Id, which Android inflation does not do.
            return new Android.Widget.FrameLayout(_context) { Id = resource };
        }
    }

    [Flags]
    public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Top = 48, Bottom = 80, Center = 17, Start = 8388611, End = 8388613 }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerUp = 6, HoverMove = 7, HoverExit = 10 }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            X = x;
            Y = y;
        }

        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action;
        public int ActionIndex => 0;
        public int PointerCount => 1;
        public float X { get; }
        public float Y { get; }

        public float GetX() => X;
        public float GetY() => Y;
        public float GetX(int pointerIndex) => X;
        public float GetY(int pointerIndex) => Y;
    }

    public class ScaleGestureDetector : Java.Lang.Object
    {
        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { }

        public float ScaleFactor { get; set; } = 1;
        public bool IsInProgress { get; set; }
        public float FocusX { get; set; }
        public float FocusY { get; set; }

        /// <summary>
        /// Always false and never calls the listener, so no scale gesture is ever seen.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e) => false;

        public interface IOnScaleGestureListener { }

        public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
        {
            public virtual bool OnScale(ScaleGestureDetector detector) => false;
            public virtual bool OnScaleBegin(ScaleGestureDetector detector) => true;
            public virtual void OnScaleEnd(ScaleGestureDetector detector) { }
        }
    }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 128 }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Attributes { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Attributes |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Attributes &= ~flags;
    }

    public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2 }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        bool IsVisible { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetTitle(string title);
        IMenuItem SetIcon(int iconRes);
        void SetShowAsAction(ShowAsAction actionEnum);
    }

    public interface IMenu
    {
        bool HasVisibleItems { get; }
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        void RemoveItem(int id);
        void Clear();
    }

    /// <summary>A menu whose items are made once per id, on first use; a removed item stays away until the menu is cleared.</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        readonly List<MenuItem> _items = new List<MenuItem>();
        readonly HashSet<int> _removed = new HashSet<int>();

        public bool HasVisibleItems => _items.Exists(i => i.IsVisible);

        public IMenuItem FindItem(int id)
        {
            // An unknown id makes a new item here, where Android returns null.
            if (_removed.Contains(id))
                return null;
            var item = _items.Find(i => i.ItemId == id);
            if (item == null)
                _items.Add(item = new MenuItem(id));
            return item;
        }

        public IMenuItem GetItem(int index) => _items[index];

        public void RemoveItem(int id)
        {
            _items.RemoveAll(i => i.ItemId == id);
            _removed.Add(id);
        }

        public void Clear()
        {
            _items.Clear();
            _removed.Clear();
        }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            _removed.Remove(itemId);
            // The same id reuses one item, and group and order are ignored; Android adds a new
            // item on each call.
            return FindItem(itemId).SetTitle(title);
        }
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int itemId) { ItemId = itemId; }

        public int ItemId { get; }
        public string TitleFormatted { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public int IconRes { get; private set; }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            return this;
        }

        public IMenuItem SetTitle(string title)
        {
            TitleFormatted = title;
            return this;
        }

        public IMenuItem SetIcon(int iconRes)
        {
            IconRes = iconRes;
            return this;
        }

        public void SetShowAsAction(ShowAsAction actionEnum) { }
    }

    public class MenuInflater : Java.Lang.Object
    {
        /// <summary>
        /// Leaves the menu as it is; Android fills it from the menu resource.
        /// </summary>
        public void Inflate(int menuRes, IMenu menu) { }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { ImeNull = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }

    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Neither call touches a keyboard, and hiding always reports false.
        /// </summary>
        public void ToggleSoftInput(ShowFlags showFlags, int hideFlags) { }
        public bool HideSoftInputFromWindow(IBinder windowToken, int flags) => false;
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        bool GetAttributeBooleanValue(int index, bool defaultValue);
        int GetAttributeIntValue(int index, int defaultValue);
        int GetAttributeListValue(int index, string[] options, int defaultValue);
        int GetAttributeResourceValue(int index, int defaultValue);
    }
}
