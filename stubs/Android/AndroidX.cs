// Stands in for the Android platform: the AndroidX libraries (AppCompat, Fragment, Core, ConstraintLayout, ViewPager, RecyclerView, CardView).
// A committed fragment is attached to its host and taken through its lifecycle up to resumed, as the fragment manager does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.App
{

    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// The toolbar is ignored, and each call makes a fresh ActionBar whose title is not tied to
        /// the toolbar. AppCompat instead wraps the toolbar it is given.
        /// </summary>
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar();
    }

    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }
        public bool DisplayHomeAsUpEnabled { get; private set; }
        public bool DisplayShowTitleEnabled { get; private set; } = true;

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;
        public void SetDisplayShowTitleEnabled(bool showTitle) => DisplayShowTitleEnabled = showTitle;
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        public new class Builder : Android.App.AlertDialog.Builder
        {
            public Builder(Context context) : base(context) { }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Title { get; set; }
        public Drawable NavigationIcon { get; set; }
        public IMenu Menu { get; } = new Android.Views.Menu();

        public event EventHandler<NavigationClickEventArgs> NavigationClick;
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public class NavigationClickEventArgs : EventArgs { }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(IMenuItem item) { Item = item; }

            public IMenuItem Item { get; }
            public bool Handled { get; set; } = true;
        }
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Android.App.Activity
    {
        public FragmentManager SupportFragmentManager { get; }

        public FragmentActivity() { SupportFragmentManager = new FragmentManager(this, null); }

        /// <summary>0 created, 1 started, 2 resumed: its fragments go through the same steps with it.</summary>
        internal int State { get; private set; }

        protected internal override void OnStart()
        {
            base.OnStart();
            State = 1;
            SupportFragmentManager.Dispatch(fragment => fragment.OnStart());
        }

        protected internal override void OnResume()
        {
            base.OnResume();
            State = 2;
            SupportFragmentManager.Dispatch(fragment => fragment.OnResume());
        }

        protected internal override void OnPause()
        {
            State = 1;
            SupportFragmentManager.Dispatch(fragment => fragment.OnPause());
            base.OnPause();
        }

        protected internal override void OnStop()
        {
            State = 0;
            SupportFragmentManager.Dispatch(fragment => fragment.OnStop());
            base.OnStop();
        }

        /// <summary>Its fragments are destroyed with it.</summary>
        protected internal override void OnDestroy()
        {
            foreach (var fragment in SupportFragmentManager.Fragments)
                SupportFragmentManager.Remove(fragment);
            base.OnDestroy();
        }
    }

    public class Fragment : Java.Lang.Object
    {
        FragmentManager _childFragmentManager;

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Android.Content.Res.Resources Resources => Activity?.Resources;
        public View View { get; internal set; }
        public string Tag { get; internal set; }
        public bool IsAdded => Activity != null;
        public bool IsDetached { get; internal set; }
        public bool RetainInstance { get; set; }
        public bool HasOptionsMenu { get; set; }

        public FragmentManager ChildFragmentManager => _childFragmentManager ??= new FragmentManager(Activity, this);

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        /// <summary>
        /// The request code is dropped and the intent is simply started. So OnActivityResult is
        /// never called from here, as it would be on Android.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => Activity?.StartActivity(intent);
    }

    /// <summary>Holds the fragments added to an activity or to a parent fragment.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity _activity;
        readonly Fragment _parent;
        readonly List<(Fragment Fragment, int ContainerViewId)> _added = new List<(Fragment, int)>();

        public FragmentManager(FragmentActivity activity, Fragment parent)
        {
            _activity = activity;
            _parent = parent;
        }

        /// <summary>The fragments added, read as a whole: the device lists them from its own thread while the main thread changes them.</summary>
        public IList<Fragment> Fragments
        {
            get
            {
                lock (_added)
                    return _added.Select(a => a.Fragment).ToList();
            }
        }
        /// <summary>
        /// This is always 0, because AddToBackStack records nothing and PopBackStack does nothing.
        /// Android keeps back-stack entries and pops them.
        /// </summary>
        public int BackStackEntryCount => 0;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => _added.Select(a => a.Fragment).FirstOrDefault(f => f.Tag == tag);

        /// <summary>The fragment added under this id; else one of the fragment class the layouts give the id, added as inflating the layout adds it.</summary>
        public Fragment FindFragmentById(int id)
        {
            var fragment = _added.LastOrDefault(a => a.ContainerViewId == id).Fragment;
            if (fragment == null && View.LayoutViewClasses.TryGetValue(id, out var name) && View.LayoutClass(name, typeof(Fragment)) is Type type)
                Add(id, fragment = (Fragment)Activator.CreateInstance(type), null);
            return fragment;
        }

        public void PopBackStack() { }

        internal void Add(int containerViewId, Fragment fragment, string tag)
        {
            fragment.Activity = _activity;
            fragment.Tag = tag ?? fragment.Tag;
            lock (_added)
                _added.Add((fragment, containerViewId));
            var container = _parent?.View as ViewGroup;
            fragment.OnCreate(null);
            fragment.View = fragment.OnCreateView(LayoutInflater.From(_activity), container, null);
            if (fragment.View?.IsAttachedToWindow == false)
                fragment.View.Attach((IViewParent)container ?? _activity?.FindViewById(Android.Resource.Id.Content) as IViewParent);
            fragment.OnViewCreated(fragment.View, null);
            // It comes up as far as its activity is.
            if ((_activity?.State ?? 2) >= 1)
                fragment.OnStart();
            if ((_activity?.State ?? 2) >= 2)
                fragment.OnResume();
        }

        /// <summary>A lifecycle step of the activity, for each fragment and the fragments each holds.</summary>
        internal void Dispatch(Action<Fragment> step)
        {
            foreach (var fragment in Fragments)
            {
                step(fragment);
                fragment.ChildFragmentManager.Dispatch(step);
            }
        }

        internal void Remove(Fragment fragment)
        {
            lock (_added)
                if (_added.RemoveAll(a => a.Fragment == fragment) == 0)
                    return;
            // These four steps run whatever state the fragment reached. A fragment that was never
            // started still gets OnPause and OnStop, which Android would skip. After the
            // activity's own OnStop, a fragment removed in OnDestroy gets them a second time.
            fragment.OnPause();
            fragment.OnStop();
            fragment.OnDestroyView();
            fragment.OnDestroy();
            fragment.View = null;
            fragment.Activity = null;
        }

        internal void Replace(int containerViewId, Fragment fragment, string tag)
        {
            foreach (var old in _added.Where(a => a.ContainerViewId == containerViewId && a.Fragment != fragment).ToList())
                Remove(old.Fragment);
            if (!fragment.IsAdded)
                Add(containerViewId, fragment, tag);
        }
    }

    /// <summary>The operations run in order when the transaction is committed.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager _manager;
        readonly List<Action> _operations = new List<Action>();

        public FragmentTransaction(FragmentManager manager) { _manager = manager; }

        FragmentTransaction Operation(Action operation)
        {
            _operations.Add(operation);
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Operation(() => _manager.Add(containerViewId, fragment, tag));
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Operation(() => _manager.Replace(containerViewId, fragment, tag));
        public FragmentTransaction Remove(Fragment fragment) => Operation(() => _manager.Remove(fragment));
        public FragmentTransaction AddToBackStack(string name) => this;

        /// <summary>As on Android, the operations run later on the main thread (at once where there is none).</summary>
        public int Commit()
        {
            var operations = _operations.ToList();
            _operations.Clear();
            MainThread.Post(() => operations.ForEach(operation => operation()));
            // This always returns 0. Android returns the back-stack entry id, or a negative number
            // when the transaction was not added to the back stack.
            return 0;
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Drawable GetDrawable(Context context, int id) => context?.GetDrawable(id);

        /// <summary>Resource colours are not read: every colour is black.</summary>
        public static int GetColor(Context context, int id) => Color.Black;
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// The URI is just the authority followed by the file's absolute path. Android's
        /// FileProvider instead maps the path through the paths configured for the provider.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);
    }
}

namespace AndroidX.Core.Content.Resources
{
    public static class ResourcesCompat
    {
        /// <summary>
        /// The resources and theme are ignored, and the drawable only carries the id.
        /// </summary>
        public static Drawable GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => new Drawable { ResourceId = id };
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Android.App.Notification _notification = new Android.App.Notification();

            /// <summary>
            /// The context and channel id are ignored, and SetSmallIcon below keeps no icon.
            /// </summary>
            public Builder(Context context, string channelId) { }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetAutoCancel(bool autoCancel)
            {
                if (autoCancel)
                    _notification.Flags |= Android.App.NotificationFlags.AutoCancel;
                return this;
            }

            public Android.App.Notification Build() => _notification;
        }
    }
}

namespace AndroidX.Core.Graphics
{
    public enum BlendModeCompat { SrcAtop }

    public static class BlendModeColorFilterCompat
    {
        public static ColorFilter CreateBlendModeColorFilterCompat(int color, BlendModeCompat blendModeCompat) => new PorterDuffColorFilter(new Color(color), PorterDuff.Mode.SrcAtop);
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    public class RoundedBitmapDrawable : Android.Graphics.Drawables.Drawable
    {
        public bool Circular { get; set; }
    }

    public static class RoundedBitmapDrawableFactory
    {
        /// <summary>
        /// The file path is ignored and no bitmap is loaded, so the drawable is empty.
        /// </summary>
        public static RoundedBitmapDrawable Create(Android.Content.Res.Resources res, string filepath) => new RoundedBitmapDrawable();
    }

    public static class DrawableCompat
    {
        public static Android.Graphics.Drawables.Drawable Wrap(Android.Graphics.Drawables.Drawable drawable) => drawable;
    }
}

namespace AndroidX.Core.Widget
{
    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context) : base(context) { }
        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public NestedScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public event EventHandler<ScrollChangeEventArgs> ScrollChange;

        public class ScrollChangeEventArgs : EventArgs { }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context) { }
        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ConstraintLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public int EndToEnd { get; set; }
            public int BottomToBottom { get; set; }
            public float MatchConstraintPercentWidth { get; set; }
            public float MatchConstraintPercentHeight { get; set; }
        }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        internal Action DataSetChanged;

        public abstract int Count { get; }

        /// <summary>Tells the pager (and the tab layout set up with it) that the pages changed.</summary>
        public void NotifyDataSetChanged() => DataSetChanged?.Invoke();
    }

    public class ViewPager : ViewGroup
    {
        PagerAdapter _adapter;
        internal Action DataSetChanged;

        public ViewPager(Context context) : base(context) { }

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                if (value != null)
                    value.DataSetChanged = () => DataSetChanged?.Invoke();
                DataSetChanged?.Invoke();
            }
        }
        public int OffscreenPageLimit { get; set; }
        /// <summary>
        /// The value is stored as set and is not clamped to the adapter's pages, as it would be on
        /// Android.
        /// </summary>
        public int CurrentItem { get; set; }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }

            public View ItemView { get; }
            public int LayoutPosition { get; internal set; }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public abstract int ItemCount { get; }
            public virtual int GetItemViewType(int position) => 0;
        }
    }
}
