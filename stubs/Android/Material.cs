// Stands in for the Android platform: the Google.Android.Material widgets (tabs, buttons, text fields, chips, bottom navigation).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.Tabs
{
    public class TabLayout : global::Android.Widget.FrameLayout
    {
        public const int ModeScrollable = 0;
        public const int ModeFixed = 1;

        readonly List<Tab> _tabs = new List<Tab>();
        AndroidX.ViewPager.Widget.ViewPager _viewPager;
        int _selected;

        public TabLayout(Context context) : base(context) { }
        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int TabMode { get; set; }

        /// <summary>The pager's page count once set up with one; otherwise the tabs asked for so far.</summary>
        public int TabCount => _viewPager?.Adapter?.Count ?? _tabs.Count;

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        /// <summary>
        /// The tabs follow the pager's pages: when they change, the tabs are made again and the
        /// pager's page is selected, raising TabSelected, as Material's TabLayout does.
        /// </summary>
        public void SetupWithViewPager(AndroidX.ViewPager.Widget.ViewPager viewPager)
        {
            _viewPager = viewPager;
            viewPager.DataSetChanged = () =>
            {
                _tabs.Clear();
                _selected = -1;
                GetTabAt(viewPager.Adapter?.Count > 0 ? viewPager.CurrentItem : -1)?.Select();
            };
        }

        /// <summary>The tab at this index, made once; null outside the pager's pages.</summary>
        public Tab GetTabAt(int index)
        {
            if (index < 0 || (_viewPager?.Adapter != null && index >= _viewPager.Adapter.Count))
                return null;
            while (_tabs.Count <= index)
                _tabs.Add(new Tab(this, _tabs.Count));
            return _tabs[index];
        }

        public class Tab : Java.Lang.Object
        {
            readonly TabLayout _parent;

            internal Tab(TabLayout parent, int position)
            {
                _parent = parent;
                Position = position;
            }

            public int Position { get; }

            public string Text { get; private set; }

            public Tab SetText(string text)
            {
                Text = text;
                return this;
            }

            /// <summary>
            /// Selects the tab, moving the pager to it and raising TabSelected on its layout when it
            /// was not the selected tab already (the first tab is, once there are tabs).
            /// </summary>
            public void Select()
            {
                if (_parent._viewPager != null)
                    _parent._viewPager.CurrentItem = Position;
                if (_parent._selected == Position)
                    return;
                _parent._selected = Position;
                _parent.TabSelected?.Invoke(_parent, new TabSelectedEventArgs(this));
            }
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab) { Tab = tab; }

            public Tab Tab { get; }
        }
    }
}

namespace Google.Android.Material.Button
{
    public class MaterialButton : global::Android.Widget.Button
    {
        public MaterialButton(Context context) : base(context) { }
        public MaterialButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Drawable Icon { get; set; }
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context) : base(context) { }
        public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TextInputLayout : global::Android.Widget.LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { }
        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Hint { get; set; }
        public string Error { get; set; }
    }
}

namespace Google.Android.Material.Chip
{
    public class Chip : CheckBox
    {
        public Chip(Context context) : base(context) { }

        public Drawable ChipIcon { get; set; }
        public bool ChipIconVisible { get; set; }
        public float ChipIconSize { get; set; }
        public float ChipStartPadding { get; set; }
    }

    public class ChipGroup : global::Android.Widget.LinearLayout
    {
        public ChipGroup(Context context) : base(context) { }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : global::Android.Widget.FrameLayout
    {
        int _selectedItemId;

        /// <summary>Its first child is its menu view, as on Android.</summary>
        public BottomNavigationView(Context context) : base(context)
        {
            AddView(new BottomNavigationMenuView(context));
        }

        public IMenu Menu { get; } = new global::Android.Views.Menu();

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        /// <summary>Setting the selection raises NavigationItemSelected, as a tap on the item does.</summary>
        public int SelectedItemId
        {
            get => _selectedItemId;
            set
            {
                _selectedItemId = value;
                NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(Menu.FindItem(value)));
            }
        }

        public void InflateMenu(int resId) { }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(IMenuItem item) { Item = item; }

            public IMenuItem Item { get; }
        }
    }

    public class BottomNavigationMenuView : ViewGroup
    {
        public BottomNavigationMenuView(Context context) : base(context) { }
    }

    public class BottomNavigationItemView : global::Android.Widget.FrameLayout
    {
        public BottomNavigationItemView(Context context) : base(context) { }
    }
}
